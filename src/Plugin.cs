/*
 * Serves as the BepInEx entry point: Awake binds the config entries and applies every Harmony
 * patch in this assembly, Start builds the panel key and hands it to ControlsMenu, and each frame
 * Update drives the other helpers and toggles the panel when the key is pressed. If the key can't
 * be built, _input stays null, and both Update and PanelKeyName check for that.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;

namespace DevToolsUnlocked
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "velsaro.howtofish.devtoolsunlocked";
        public const string PluginName = "DevToolsUnlocked";
        public const string PluginVersion = "1.0.0";

        internal static ManualLogSource Log;

        internal static ConfigEntry<bool> RequireConfirm;
        internal static ConfigEntry<bool> AllowAchievements;
        internal static ConfigEntry<float> PanelScale;
        internal static ConfigEntry<bool> ClientCommands;
        internal static ConfigEntry<string> Favorites;

        private static ModInput _input;
        private ConfigEntry<string> _bindings;

        private void Awake()
        {
            Log = Logger;

            RequireConfirm = Config.Bind("Safety", "RequireConfirm", true,
                "Commands that change the save for good (/allskins, /noskins, /finishgame, journal resets...) need \"confirm\" typed after them, or a second click in the panel.");
            AllowAchievements = Config.Bind("Safety", "AllowAchievementCommands", false,
                "Allow /unlockachievements and /lockachievements, which change your real Steam achievements.");
            ClientCommands = Config.Bind("Multiplayer", "ClientCommands", true,
                "When you host: run the safe commands (spawn, godmode, islands, slot machine... not the ones that change the save) that players with this mod send. Everyone sees in the chat who used what.");
            // BepInEx limits the scale to the 0.5 to 3 range given here.
            PanelScale = Config.Bind("Panel", "Scale", 1f,
                new ConfigDescription("Size of the dev tools panel (on top of the automatic scaling for the screen height).", new AcceptableValueRange<float>(0.5f, 3f)));
            Favorites = Config.Bind("Panel", "Favorites", "",
                "Command lines starred in the panel, separated by |.");
            // Kept in an instance field until Start passes it to ModInput, which reads and writes
            // it.
            _bindings = Config.Bind("Controls", "BindingOverrides", "",
                "Rebinds made in the game's Controls menu (Dev Tools Panel row). Clear to restore the default (F8).");

            // PatchAll with the assembly applies all [HarmonyPatch] classes defined in it,
            // including those in the other files.
            new Harmony(PluginGuid).PatchAll(typeof(Plugin).Assembly);
            Log.LogInfo(PluginName + " " + PluginVersion + " loaded");
        }

        private void Start()
        {
            try
            {
                // A failure here is only logged: _input stays null and the panel key is never
                // checked in Update.
                _input = new ModInput(_bindings);
                ControlsMenu.Init(_input);
            }
            catch (Exception e)
            {
                Log.LogError("Could not create the panel key: " + e);
            }
        }

        private void Update()
        {
            ControlsMenu.ProcessPending();
            ChatHistory.Update();
            Remote.Update();
            // A press is ignored when TypingGuard.KeyTypesText reports the action's key is text
            // input; otherwise the toggle runs before DevPanel.Update in the same frame.
            if (_input != null && _input.OpenPanel.WasPressedThisFrame() && !TypingGuard.KeyTypesText(_input.OpenPanel)) DevPanel.Toggle();
            DevPanel.Update();
            DevPanel.KeepCursorFree();
        }

        private void LateUpdate()
        {
            // KeepCursorFree is called both at the end of Update and here, after the Update calls
            // of the frame.
            DevPanel.KeepCursorFree();
        }

        public static string PanelKeyName()
        {
            try
            {
                if (_input != null)
                {
                    // MaskByGroup finds the first binding in the Keyboard group; -1 means there is
                    // none.
                    int keyboard = _input.OpenPanel.GetBindingIndex(InputBinding.MaskByGroup(ModInput.KeyboardGroup));
                    if (keyboard >= 0)
                    {
                        string display = _input.OpenPanel.GetBindingDisplayString(keyboard);
                        // An empty display string falls through to the default name below.
                        if (!string.IsNullOrEmpty(display)) return display;
                    }
                }
            }
            catch (Exception) { }
            // Any exception, a null _input or a missing keyboard binding gives "F8", the default
            // binding.
            return "F8";
        }
    }
}
