// Starts the stand-in world and the plugin as the example does, and acts as the player.
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using DevToolsUnlocked;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

public abstract class GameTest
{
    protected World World;

    protected GameTest(bool client = false) => World = Start(client);

    /// <summary>
    /// A fresh world with the plugin loaded as the chainloader does; keepConfig is a restart. The
    /// patches of the last start are taken off first, as a new game process would not have them.
    /// </summary>
    protected static World Start(bool client = false, bool keepConfig = false)
    {
        new Harmony(Plugin.PluginGuid).UnpatchAll(Plugin.PluginGuid);
        if (!keepConfig && Directory.Exists("BepInEx")) Directory.Delete("BepInEx", true);
        World world = World.Build(client);
        Chainloader.Load(typeof(Plugin));
        Frame.Run();
        return world;
    }

    /// <summary>Typed into the chat box and sent, as a player does.</summary>
    protected static void Say(string line)
    {
        ChatManager.Instance.ToggleChat(true);
        ChatManager.Instance.InputField.text = line;
        ChatManager.Instance.SendTypedMessage();
        Frame.Run();
    }

    protected static void Press(Key key)
    {
        Keyboard.current.Press(key);
        Frame.Run();
    }

    protected static void Wait(float seconds)
    {
        for (float t = 0; t < seconds; t += 0.5f) Frame.Run(0.5f);
    }

    protected static string Chat => string.Join("\n", ChatManager.Lines);
    protected static string Last => ChatManager.Lines.LastOrDefault();

    protected static GameObject Panel => Object.FindObjectsOfType<Canvas>().Select(c => c.gameObject).FirstOrDefault(g => g.name == "DevToolsUnlocked Panel");
    protected static string PanelText => string.Join("\n", Panel.GetComponentsInChildren<TMP_Text>().Select(t => t.text));
    protected static TMP_InputField Field => Panel.GetComponentInChildren<TMP_InputField>();

    protected static void Click(string label)
    {
        Panel.GetComponentsInChildren<Button>().First(b => b.GetComponentInChildren<TMP_Text>().text.Contains(label)).onClick.Invoke();
        Frame.Run();
    }

    protected static void Type(string text)
    {
        Field.ActivateInputField();
        Field.text += text;
        Frame.Run();
    }

    protected static string BackupFolder => Path.Combine(Commands.DataFolder, "skin-backups");
}
