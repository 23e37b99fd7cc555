// Stand-in for the game's loaded world (network, players, chat, menus, items, scenes), the one builder shared by the example and tests.
using System;
using System.Collections.Generic;
using System.Linq;
using FishNet.Connection;
using FishNet.Object;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Samples.RebindUI;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public sealed class World
{
    public static World Current { get; private set; }
    public Player Local { get; private set; }
    public Player Friend { get; private set; }
    public Server Server { get; private set; }
    public GameObject ControlsMenu { get; private set; }

    public static World Build(bool asClient = false)
    {
        Frame.Reset();
        ChatManager.Lines.Clear();
        ChatManager.IsTyping = false;
        ClientSettings.ToggleCheats(false);
        MoneyManager.Dollars = MoneyManager.Euros = 0;
        PauseManager.IsPaused = false;
        SlotMachine.IsRolling = SlotMachine.ExcludeBoat = false;
        SlotMachineManager.SetCheatSkin(null, 255);
        PlayerManager.Players.Clear();
        LocalizationSettings.SelectedLocale = Locale.CreateLocale("en");
        Keyboard.current = new Keyboard();

        var world = new World();
        new GameObject("EventSystem", typeof(EventSystem));
        var network = new GameObject("Network");
        world.Server = Networked(network.AddComponent<Server>(), asClient);
        Networked(network.AddComponent<OnlineChatManager>(), asClient);
        SteamManager.CurrentLobbyID = new CSteamID(109775240000000001UL);

        BuildChat();
        BuildPause();
        var camera = new GameObject("Main Camera", typeof(Camera));
        camera.transform.position = new Vector3(0f, 1f, 0f);
        GameInfo.CurCamera = camera.GetComponent<Camera>();
        GameInfo.Input = new GameObject("Input").AddComponent<PlayerInput>();
        GameInfo.Input.actions = BuildActions();

        world.Local = AddPlayer(asClient ? "Guest" : "Host", new NetworkConnection(0, true), Vector3.zero, asClient);
        world.Friend = AddPlayer("Friend", new NetworkConnection(1, false), new Vector3(10f, 0f, 0f), asClient);
        Player.LocalPlayer = world.Local;

        BuildItems();
        SceneManager.BuildList.Clear();
        foreach (string scene in new[] { "Main Menu", "Starter Island", "Coral Reef", "Mini Island A", "Mini Island B" })
            SceneManager.BuildList.Add("Assets/Scenes/" + scene + ".unity");
        // The stub's SceneManager.LoadScene makes build index 1 the active scene at once. Unity
        // instead finishes a LoadScene call on the next frame, so GetActiveScene there still
        // returns the previous scene right after this call.
        SceneManager.LoadScene(1);

        world.ControlsMenu = BuildControlsMenu(GameInfo.Input.actions);
        return Current = world;
    }

    private static T Networked<T>(T behaviour, bool asClient) where T : NetworkBehaviour
    {
        behaviour.IsServerInitialized = !asClient;
        behaviour.IsClientInitialized = true;
        return behaviour;
    }

    private static GameObject Ui(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    private static TextMeshProUGUI Text(string name, Transform parent, string text)
    {
        var label = Ui(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    private static Sprite FrameSprite(string name) => new Sprite { name = name, border = new Vector4(8f, 8f, 8f, 8f) };

    private static void BuildChat()
    {
        var canvas = Ui("Chat", null, typeof(Canvas));
        TextMeshProUGUI messages = Text("Messages", canvas.transform, "");
        var field = Ui("ChatInput", canvas.transform, typeof(Image)).AddComponent<TMP_InputField>();
        field.GetComponent<Image>().sprite = FrameSprite("ChatFrame");
        field.textComponent = Text("Text", field.transform, "");
        canvas.AddComponent<ChatManager>().Wire(field, messages);
    }

    private static void BuildPause()
    {
        var pause = new GameObject("PauseManager").AddComponent<PauseManager>();
        GameObject menu = Ui("PauseMenu", pause.transform);
        menu.SetActive(false);
        GameObject button = Ui("MainMenuButton", menu.transform, typeof(Image), typeof(Button));
        button.GetComponent<Image>().sprite = FrameSprite("ButtonFrame");
        button.GetComponent<Button>().targetGraphic = button.GetComponent<Image>();
        Text("Text", button.transform, "Main Menu");
        pause.Wire(menu, button);
    }

    private static InputActionAsset BuildActions()
    {
        var asset = ScriptableObject.CreateInstance<InputActionAsset>();
        var player = new InputActionMap("Player");
        var ui = new InputActionMap("UI");
        asset.AddActionMap(player);
        asset.AddActionMap(ui);
        player.AddAction("Move", InputActionType.Value);
        foreach (string name in new[] { "Jump", "Interact", "ChangeBait", "Pause" }) player.AddAction(name, InputActionType.Button);
        ui.AddAction("Navigate", InputActionType.Value);
        ui.AddAction("Submit", InputActionType.Button);
        void Bind(InputActionMap map, string action, string path, string groups) =>
            map.AddBinding(new InputBinding { id = Guid.NewGuid(), action = action, path = path, groups = groups });
        Bind(player, "Jump", "<Keyboard>/space", "Keyboard");
        Bind(player, "Interact", "<Keyboard>/e", "Keyboard");
        Bind(player, "ChangeBait", "<Keyboard>/b", "Keyboard");
        Bind(player, "ChangeBait", "<Gamepad>/dpad/up", "Controller");
        Bind(player, "Pause", "<Keyboard>/escape", "Keyboard");
        Bind(ui, "Submit", "<Keyboard>/enter", "Keyboard");
        player.Enable();
        ui.Enable();
        return asset;
    }

    private static Player AddPlayer(string name, NetworkConnection owner, Vector3 position, bool asClient)
    {
        var player = Networked(new GameObject(name).AddComponent<Player>(), asClient);
        player.SteamName = name;
        player.Owner = owner;
        player.transform.position = position;
        player.CamObject = new GameObject("Camera").transform;
        player.CamObject.SetParent(player.transform);
        player.CamObject.localPosition = new Vector3(0f, 1.6f, 0f);
        PlayerManager.Players.Add(player);
        return player;
    }

    private static void BuildItems()
    {
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        var table = new Dictionary<string, Item>();
        Item Add(string key, byte id, string name, int cost, int worth, bool creature = false)
        {
            var go = new GameObject(key);
            go.transform.SetParent(prefabs.transform);
            var item = go.AddComponent<Item>();
            item.Setup(id, name, cost, worth, creature ? Currency.Euro : Currency.Dollar);
            if (creature) go.AddComponent<Creature>();
            return table[key] = item;
        }
        Add("shark", 20, "Shark", 0, 120, true);
        Add("tuna", 21, "Tuna", 0, 40, true);
        Add("boss", 22, "Kraken", 0, 1000, true);
        Item rod = Add("fishingrod", 1, "Fishing Rod", 50, 10);
        rod.SkinPreset = Skins(("Default", Rarity.NONE), ("Carbon", Rarity.COMMON), ("Coral", Rarity.RARE), ("Golden", Rarity.LEGENDARY), ("Prototype", Rarity.NONE));
        Item hat = Add("hat", 2, "Hat", 20, 5);
        hat.SkinPreset = Skins(("Default", Rarity.NONE), ("Straw", Rarity.COMMON), ("Pirate", Rarity.RARE), ("Crown", Rarity.LEGENDARY));
        Add("bait", 3, "Bait", 5, 1);
        Add("mapfragment", 4, "Map Fragment", 0, 0).IsQuestItem = true;
        GameInfo.SetSpawnables(table);
        GameInfo.ItemWithSkinsforCommands = new[] { rod, hat };

        BoatManager.Boat = new GameObject("Boat").AddComponent<Boat>();
        BoatManager.Boat.SkinPreset = Skins(("Default", Rarity.NONE), ("Red", Rarity.COMMON), ("Racing", Rarity.RARE), ("Ghost Ship", Rarity.LEGENDARY));
        new GameObject("SlotMachine").AddComponent<SlotMachine>();
        SlotMachine.AvailableItems = new[] { rod, hat };

        SaveManager.NewSave();
        SaveManager.UnlockSkin(rod.ID, 1);
        SaveManager.UnlockSkin(hat.ID, 2);
        SaveManager.UnlockSkin(255, 1);
    }

    private static SkinPreset Skins(params (string name, Rarity rarity)[] skins)
    {
        var preset = ScriptableObject.CreateInstance<SkinPreset>();
        preset.Skins = skins.Select(s => new ItemSkin { Name = s.name, Rarity = s.rarity }).ToList();
        return preset;
    }

    // Two columns of rows; each row: a localized label and a rebind button per binding, chained up and down.
    private static GameObject BuildControlsMenu(InputActionAsset actions)
    {
        GameObject menu = Ui("ControlsMenu", null);
        menu.SetActive(false);
        var columns = new[] { new[] { "Jump", "Interact", "ChangeBait" }, new[] { "Pause" } };
        var labels = new Dictionary<string, (string en, string fr)>
        {
            ["Jump"] = ("Jump", "Sauter"), ["Interact"] = ("Interact", "Interagir"),
            ["ChangeBait"] = ("Change Bait", "Changer d'appât"), ["Pause"] = ("Pause", "Pause"),
        };
        for (int c = 0; c < columns.Length; c++)
        {
            GameObject column = Ui("Column" + (c + 1), menu.transform, typeof(VerticalLayoutGroup));
            Selectable above = null;
            foreach (string name in columns[c])
            {
                GameObject row = Ui(name, column.transform, typeof(HorizontalLayoutGroup));
                TextMeshProUGUI label = Text("Label", row.transform, labels[name].en);
                label.gameObject.AddComponent<LocalizeStringEvent>().Entries = new Dictionary<string, string> { ["en"] = labels[name].en, ["fr"] = labels[name].fr };
                InputAction action = actions.FindAction(name);
                foreach (InputBinding binding in action.bindings)
                {
                    Button button = Ui("Rebind " + binding.groups, row.transform, typeof(Image), typeof(Button)).GetComponent<Button>();
                    var ui = button.gameObject.AddComponent<RebindActionUI>();
                    ui.Setup(action, binding.id);
                    ui.actionLabel = label;
                    ui.bindingText = Text("BindingText", button.transform, "");
                    ui.rebindOverlay = Ui("RebindOverlay", button.transform);
                    ui.rebindPrompt = Text("Prompt", ui.rebindOverlay.transform, "Press a key...");
                    ui.rebindOverlay.SetActive(false);
                    button.onClick.AddListener(ui.StartInteractiveRebind);
                    Link(above, button);
                    above = button;
                }
            }
        }
        return menu;
    }

    private static void Link(Selectable above, Selectable below)
    {
        Navigation nav = below.navigation;
        nav.mode = Navigation.Mode.Explicit;
        nav.selectOnUp = above;
        below.navigation = nav;
        if (above == null) return;
        nav = above.navigation;
        nav.selectOnDown = below;
        above.navigation = nav;
    }
}
