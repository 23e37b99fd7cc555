// The start: does BepInEx's part (loads the plugin as its chainloader does) and the game's part (the
// stand-in world, keys, chat and menus), then reads one action a line from standard input (README.md).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BepInEx.Bootstrap;
using DevToolsUnlocked;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Samples.RebindUI;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
World world = World.Build(asClient: args.Contains("--client"));
Chainloader.Load(typeof(Plugin));
Frame.Run();
int chatShown = 0, sentShown = 0;
ShowNewChat();

string line;
while ((line = Console.ReadLine()) != null)
{
    string word = line.Split(' ')[0];
    string rest = line.Substring(word.Length).Trim();
    switch (word)
    {
        case "key":
            Key pressed = ParseKey(rest);
            if (pressed != Key.None) Keyboard.current.Press(pressed);
            break;
        case "chat":
            ChatManager.Instance.ToggleChat(true);
            Console.WriteLine(ChatManager.IsTyping ? "(the chat box is open)" : "(the chat box didn't open)");
            break;
        case "screen":
            Show();
            break;
        case "click":
            PanelButton(rest)?.onClick.Invoke();
            break;
        case "hover":
            foreach (IPointerEnterHandler handler in PanelButton(rest)?.GetComponents<IPointerEnterHandler>() ?? [])
                handler.OnPointerEnter(new PointerEventData(EventSystem.current));
            break;
        case "type":
            TMP_InputField field = Panel()?.GetComponentInChildren<TMP_InputField>();
            if (field == null) { Console.WriteLine("(the panel is closed)"); break; }
            field.ActivateInputField();
            field.text += rest;
            break;
        case "friend":
            world.Server.SendChatMessage(rest, world.Friend.Owner);
            break;
        case "controls":
            world.ControlsMenu.SetActive(false);
            world.ControlsMenu.SetActive(true);
            Frame.Run();
            foreach (Transform column in world.ControlsMenu.transform)
                foreach (Transform row in column)
                    Console.WriteLine("[" + column.name + "] " + string.Join(" | ", row.GetComponentsInChildren<TMP_Text>().Select(t => t.text)));
            break;
        case "rebind":
            RebindActionUI keyboardSlot = world.ControlsMenu.GetComponentInChildren<DevToolsRow>(true)?.GetComponentsInChildren<RebindActionUI>(true)
                .FirstOrDefault(ui => ui.ResolveActionAndBinding(out InputAction action, out int index) && action.bindings[index].groups == ModInput.KeyboardGroup);
            if (keyboardSlot == null) { Console.WriteLine("(open the Controls menu first: controls)"); break; }
            Key newKey = ParseKey(rest);
            if (newKey == Key.None) break;
            keyboardSlot.StartInteractiveRebind();
            Frame.Run();
            Keyboard.current.Press(newKey);
            Frame.Run();
            Console.WriteLine("Dev Tools Panel key: " + keyboardSlot.bindingText.text);
            break;
        case "lang":
            LocalizationSettings.SelectedLocale = Locale.CreateLocale(rest);
            break;
        case "wait":
            if (!float.TryParse(rest, out float seconds)) { Console.WriteLine("(wait takes a number of seconds)"); break; }
            for (float waited = 0; waited < seconds; waited += 0.25f) Frame.Run(0.25f);
            break;
        default:
            // Typed into the game's chat box and sent, as a player does.
            ChatManager.Instance.ToggleChat(true);
            if (!ChatManager.IsTyping) { Console.WriteLine("(the chat box didn't open)"); break; }
            ChatManager.Instance.InputField.text = line;
            ChatManager.Instance.SendTypedMessage();
            break;
    }
    Frame.Run();
    ShowNewChat();
}

void ShowNewChat()
{
    for (; chatShown < ChatManager.Lines.Count; chatShown++) Console.WriteLine("chat> " + ChatManager.Lines[chatShown]);
    for (; sentShown < world.Server.SentToHost.Count; sentShown++) Console.WriteLine("to host> " + world.Server.SentToHost[sentShown]);
}

Key ParseKey(string name)
{
    string control = name.ToLowerInvariant() switch { "up" => "upArrow", "down" => "downArrow", _ => name };
    Key key = Keyboard.Find("<Keyboard>/" + control)?.keyCode ?? Key.None;
    if (key == Key.None) Console.WriteLine("(no key called \"" + name + "\")");
    return key;
}

GameObject Panel() => UnityEngine.Object.FindObjectsOfType<Canvas>().Select(c => c.gameObject).FirstOrDefault(go => go.name == "DevToolsUnlocked Panel");

Button PanelButton(string text)
{
    Button[] buttons = Panel()?.GetComponentsInChildren<Button>() ?? [];
    string Label(Button b) => b.GetComponentInChildren<TMP_Text>().text;
    Button button = buttons.FirstOrDefault(b => Label(b).Equals(text, StringComparison.OrdinalIgnoreCase))
        ?? buttons.FirstOrDefault(b => Label(b).Contains(text, StringComparison.OrdinalIgnoreCase));
    if (button == null) Console.WriteLine("(no panel button shows \"" + text + "\")");
    return button;
}

void Show()
{
    GameObject panel = Panel();
    Console.WriteLine(panel == null ? "[the dev panel is closed]" : "[the dev panel]");
    if (panel != null)
    {
        // Visible texts in order; an empty field shows its placeholder.
        foreach (TMP_Text text in panel.GetComponentsInChildren<TMP_Text>())
        {
            TMP_InputField field = text.GetComponentInParent<TMP_InputField>();
            if (text.text.Length > 0 && (field == null || (text == field.placeholder) == (field.text.Length == 0)))
                Console.WriteLine("  " + text.text.Replace("\n", "\n  "));
        }
    }
    Console.WriteLine("[chat]");
    foreach (string chat in ChatManager.Lines.TakeLast(8)) Console.WriteLine("  " + chat);
    Console.WriteLine("[cursor " + Cursor.lockState + ", paused " + PauseManager.IsPaused + ", money $" + MoneyManager.Dollars + " / " + MoneyManager.Euros + " euro, island " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + "]");
    foreach (Player player in PlayerManager.Players)
        Console.WriteLine("[" + player.SteamName + ": health " + player.Health + ", hunger " + player.Hunger + (player.GodMode ? ", god mode" : "") + (player.IsDead ? ", dead" : "") + ", at " + player.transform.position + ", kill scores shown " + player.KillScore.Shown.Count + "]");
    Console.WriteLine("[spawned: " + string.Join(", ", world.Server.Spawned.Select(go => go.name + (go.GetComponent<Creature>() is { } c ? (c.IsDead ? " dead" : "") + (c.IsDrip ? " drip" : "") : ""))) + "]");
}
