// Stand-in for the game's chat box and pause menu (ChatManager, OnlineChatManager, SteamManager, PauseManager), written for this project's build and tests.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FishNet.Object;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class ChatManager : MonoBehaviour
{
    private static ChatManager _instance;
    public static List<string> Lines = new List<string>();
    public static bool IsTyping;
    private TMP_InputField _chatInputField;
    private TextMeshProUGUI _messageText;

    public static ChatManager Instance => _instance;
    public TMP_InputField InputField => _chatInputField;

    internal void Wire(TMP_InputField field, TextMeshProUGUI messages)
    {
        _chatInputField = field;
        _messageText = messages;
    }

    private void Awake() => _instance = this;

    private void Update()
    {
        if (IsTyping && Keyboard.current.enterKey.wasPressedThisFrame) SendTypedMessage();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void ChatMessage(string message)
    {
        Lines.Add(message);
        if (_instance != null) _instance._messageText.text = string.Join("\n", Lines);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ToggleChat(bool to)
    {
        IsTyping = to;
        if (to) _chatInputField.ActivateInputField();
        else _chatInputField.DeactivateInputField();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SendTypedMessage()
    {
        string text = _chatInputField.text;
        _chatInputField.text = "";
        ToggleChat(false);
        if (string.IsNullOrWhiteSpace(text)) return;
        if (text.StartsWith("/")) DazedCommands.IsServerCommand(text);
        else Server.Instance.SendChatMessage(text, null);
    }
}

public class OnlineChatManager : NetworkBehaviour
{
    public static OnlineChatManager Instance;

    private void Awake() => Instance = this;

    public void SendChatMessage(ulong lobby, string message) => ChatManager.ChatMessage(message);
}

public static class SteamManager
{
    public static CSteamID CurrentLobbyID;
}

public class PauseManager : MonoBehaviour
{
    private static PauseManager _instance;
    public static bool IsPaused;
    private GameObject _pauseMenu;
    private GameObject _mainMenuButton;

    internal void Wire(GameObject pauseMenu, GameObject mainMenuButton)
    {
        _pauseMenu = pauseMenu;
        _mainMenuButton = mainMenuButton;
    }

    private void Awake() => _instance = this;

    private void Update()
    {
        if (Keyboard.current.escapeKey.wasPressedThisFrame) PauseInput();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PauseInput()
    {
        IsPaused = !IsPaused;
        _pauseMenu.SetActive(IsPaused);
    }
}
