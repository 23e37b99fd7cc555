/*
 * The dev tools panel that the panel key opens. It is built from UiKit's widgets on first open, on
 * an overlay Canvas of its own that survives scene loads: a title bar that moves the window, every
 * command as a button, the names the selected command's argument takes, the favorites, a command
 * field with its star and Run buttons, a log of every chat line and reply, and a hint bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace DevToolsUnlocked;

internal static class DevPanel
{
    private const int MaxLog = 200;
    private const int MaxNames = 60;

    /// <summary>Every AddLog line, newest last; kept while the panel is closed or not built.</summary>
    private static readonly List<string> LogLines = [];

    private static GameObject _root;
    private static Canvas _canvas;
    private static RectTransform _window;
    private static TextMeshProUGUI _title;
    private static TextMeshProUGUI _log;
    private static TextMeshProUGUI _hint;
    private static TMP_InputField _field;
    private static Transform _names;
    private static Transform _favorites;

    /// <summary>The destructive command waiting for its second click, and its button.</summary>
    private static CommandInfo _armed;
    private static Button _armedButton;
    /// <summary>The panel's own place in ChatHistory, apart from the chat box's.</summary>
    private static int _historyIndex = -1;
    /// <summary>The field text the names list was last built for.</summary>
    private static string _namesFor;

    public static bool IsOpen => _root != null && _root.activeSelf;

    public static void Toggle()
    {
        if (IsOpen) Close();
        else Open();
    }

    private static void Open()
    {
        // A destroyed root compares equal to null, so the panel is built again after it is gone.
        if (_root == null) Build();
        _root.SetActive(true);
        _title.text = Plugin.PluginName + " " + Plugin.PluginVersion + "  (" + Plugin.PanelKeyName() + ")";
        SetHint(null);
        ShowLog();
        ApplyScale();
    }

    public static void Close()
    {
        Disarm();
        if (_root != null) _root.SetActive(false);
    }

    /// <summary>Costs nothing until the panel is built; then guards typing and reads the field's keys.</summary>
    public static void Update()
    {
        if (_root == null) return;
        TypingGuard.Update();
        if (!IsOpen) return;
        if (_field.text != _namesFor) ShowNames();

        Keyboard keyboard = Keyboard.current;
        if (keyboard == null || !_field.isFocused) return;
        if (keyboard.enterKey.wasPressedThisFrame) RunField();
        else if (keyboard.upArrowKey.wasPressedThisFrame) Recall(-1);
        else if (keyboard.downArrowKey.wasPressedThisFrame) Recall(1);
    }

    public static void KeepCursorFree()
    {
        if (!IsOpen) return;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    public static void AddLog(string line)
    {
        if (line == null) return;
        LogLines.Add(line);
        if (LogLines.Count > MaxLog) LogLines.RemoveAt(0);
        if (IsOpen) ShowLog();
    }

    /// <summary>Null shows the default hint, which names the panel key.</summary>
    public static void SetHint(string text)
    {
        if (_hint != null) _hint.text = text ?? "Hover a command for its help, click it to run it. " + Plugin.PanelKeyName() + " closes the panel.";
    }

    // ------------------------------------------------------------------ building

    private static void Build()
    {
        UiKit.Resolve();
        _root = new GameObject("DevToolsUnlocked Panel", typeof(RectTransform));
        UnityEngine.Object.DontDestroyOnLoad(_root);
        _canvas = _root.AddComponent<Canvas>();
        _canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        _canvas.sortingOrder = 500;
        _root.AddComponent<GraphicRaycaster>();

        Image window = UiKit.Panel(_root.transform, "Window", UiKit.PanelColor);
        _window = window.rectTransform;
        _window.sizeDelta = new Vector2(1100, 760);
        VerticalLayoutGroup body = UiKit.Column(window.transform, 8, new RectOffset(12, 12, 12, 12));
        UiKit.Stretch((RectTransform)body.transform);

        HorizontalLayoutGroup bar = UiKit.Row(body.transform);
        DragMove move = bar.gameObject.AddComponent<DragMove>();
        move.Target = _window;
        move.Canvas = _canvas;
        _title = UiKit.Label(bar.transform, "", UiKit.FontSize, UiKit.Accent);
        UiKit.Size(_title, flexWidth: 1);
        UiKit.Button(bar.transform, "X", Close, UiKit.RowHeight, hint: "Close the panel");

        RectTransform commands = UiKit.Scroll(body.transform, out _);
        AddGroup(commands, "Game", Commands.Game);
        AddGroup(commands, Plugin.PluginName, Commands.Mod);

        _names = UiKit.Grid(body.transform, 200, 5, UiKit.RowHeight - 8).transform;
        _favorites = UiKit.Row(body.transform).transform;
        ShowFavorites();

        HorizontalLayoutGroup line = UiKit.Row(body.transform);
        _field = UiKit.Input(line.transform, "/command arguments");
        UiKit.Button(line.transform, "Star", Star, 70, UiKit.Accent, "Star or unstar the line in the field");
        UiKit.Button(line.transform, "Run", RunField, 90, hint: "Run the line (Enter); Up and Down recall earlier commands");

        RectTransform log = UiKit.Scroll(body.transform, out _);
        _log = UiKit.Label(log, "", UiKit.SmallFont, wrap: true);
        _hint = UiKit.Label(body.transform, "", UiKit.SmallFont, UiKit.TextDim);

        Image grip = UiKit.Panel(window.transform, "Resize", UiKit.TextDim);
        grip.rectTransform.anchorMin = grip.rectTransform.anchorMax = grip.rectTransform.pivot = new Vector2(1, 0);
        grip.rectTransform.sizeDelta = new Vector2(18, 18);
        DragResize resize = grip.gameObject.AddComponent<DragResize>();
        resize.Target = _window;
        resize.Canvas = _canvas;

        Plugin.PanelScale.SettingChanged += (_, _) => ApplyScale();
    }

    /// <summary>A title as /help titles it, then a button for each command.</summary>
    private static void AddGroup(Transform parent, string title, IEnumerable<CommandInfo> commands)
    {
        UiKit.Label(parent, "<b>" + title + "</b>", UiKit.FontSize, UiKit.Accent);
        Transform grid = UiKit.Grid(parent, 340, 3).transform;
        foreach (CommandInfo command in commands)
        {
            Button button = null;
            button = UiKit.Button(grid, command.Usage, () => Click(command, button),
                textColor: command.Destructive ? UiKit.Danger : null, hint: command.Help);
        }
    }

    /// <summary>The screen height over 1080, times the Panel Scale setting.</summary>
    private static void ApplyScale()
    {
        if (_canvas == null) return;
        _canvas.scaleFactor = Screen.height / 1080f * Plugin.PanelScale.Value;
        DragMove.KeepOnScreen(_window);
    }

    // ------------------------------------------------------------------ commands

    private static void Click(CommandInfo command, Button button)
    {
        if (!string.IsNullOrEmpty(command.Args))
        {
            Disarm();
            SetField("/" + command.Name + " ");
            return;
        }
        // A destructive command turns into a prompt first; the second click confirms it.
        if (command.Destructive && Plugin.RequireConfirm.Value && _armed != command)
        {
            Disarm();
            _armed = command;
            _armedButton = button;
            UiKit.SetButtonText(button, "Click again: " + command.Usage);
            return;
        }
        Disarm();
        Commands.Execute("/" + command.Name + (command.Destructive ? " " + Commands.ConfirmWord : ""));
    }

    private static void Disarm()
    {
        if (_armed != null && _armedButton != null) UiKit.SetButtonText(_armedButton, _armed.Usage);
        _armed = null;
        _armedButton = null;
    }

    private static void RunField()
    {
        string line = _field.text;
        if (string.IsNullOrWhiteSpace(line)) return;
        ChatHistory.Add(line);
        _historyIndex = -1;
        SetField("");
        Commands.Execute(line);
    }

    private static void Recall(int step)
    {
        string line = ChatHistory.Step(ref _historyIndex, step);
        if (line != null) SetField(line);
    }

    private static void SetField(string text)
    {
        _field.text = text;
        _field.ActivateInputField();
        _field.caretPosition = _field.stringPosition = text.Length;
    }

    // ------------------------------------------------------------------ argument names

    /// <summary>
    /// The names the field's command takes, filtered by the word being typed; each button puts its
    /// name in place of that word.
    /// </summary>
    private static void ShowNames()
    {
        _namesFor = _field.text;
        UiKit.Clear(_names);
        string text = _field.text.TrimStart();
        int space = text.IndexOf(' ');
        if (!text.StartsWith("/") || space < 0) return;
        string name = text.Substring(1, space).Trim().ToLowerInvariant();
        if (!Commands.ByName.TryGetValue(name, out CommandInfo command)) return;

        string typed = text.Substring(text.LastIndexOf(' ') + 1);
        string before = text.Substring(0, text.LastIndexOf(' ') + 1);
        foreach (KeyValuePair<string, string> entry in Names(command.Args)
            .Where(e => e.Key.IndexOf(typed, StringComparison.OrdinalIgnoreCase) >= 0 || e.Value.IndexOf(typed, StringComparison.OrdinalIgnoreCase) >= 0)
            .Take(MaxNames))
        {
            UiKit.Button(_names, entry.Key, () => SetField(before + entry.Value + " "));
        }
    }

    /// <summary>Label and value of each name an argument takes.</summary>
    private static IEnumerable<KeyValuePair<string, string>> Names(string args)
    {
        if (args.Contains("<item|boat>"))
            return SkinTools.AllTargets().Select(t => Pair(t.Label, t.IsBoat ? "boat" : t.ID.ToString()));
        if (args.Contains("<item>") || args.Contains("<creature>"))
            return Commands.SpawnableNames().Select(n => Pair(n, n));
        if (args.Contains("<scene>"))
            return Commands.IslandNames().Select(n => Pair(n, n));
        if (args.Contains("player"))
            return PlayerManager.Players.Where(p => p != null).Select(p => Pair(p.SteamName, p.SteamName)).Append(Pair("all", "all"));
        return [];
    }

    private static KeyValuePair<string, string> Pair(string label, string value) => new(label, value);

    // ------------------------------------------------------------------ favorites and log

    private static List<string> Favorites() => Plugin.Favorites.Value.Split(['|'], StringSplitOptions.RemoveEmptyEntries).ToList();

    private static void Star()
    {
        string line = _field.text.Trim();
        if (line.Length == 0) return;
        List<string> favorites = Favorites();
        if (!favorites.Remove(line)) favorites.Add(line);
        Plugin.Favorites.Value = string.Join("|", favorites);
        ShowFavorites();
    }

    private static void ShowFavorites()
    {
        UiKit.Clear(_favorites);
        foreach (string line in Favorites())
        {
            UiKit.Button(_favorites, line, () => Commands.Execute(line), textColor: UiKit.Accent, hint: "Starred: click to run");
        }
    }

    private static void ShowLog()
    {
        if (_log != null) _log.text = string.Join("\n", LogLines);
    }
}
