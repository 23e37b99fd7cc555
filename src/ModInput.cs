/*
 * Builds a standalone Input System asset holding one button action, bound to F8 on the keyboard
 * and to an empty controller slot, and keeps player rebinds in a config string as override JSON.
 * The constructor adds the bindings before Load applies saved overrides, then listens for binding
 * changes on this asset and writes them back, so the config follows each rebind.
 */
using System;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.InputSystem;

namespace DevToolsUnlocked
{
    /// <summary>
    /// The panel's key, kept in its own actions asset. Binding overrides are saved in the config.
    /// </summary>
    public sealed class ModInput
    {
        /// <summary>
        /// Fixed binding IDs let overrides saved in one run find the same bindings in the next.
        /// </summary>
        public static readonly Guid OpenPanelKeyboardId = new Guid("8c41d2e7-5b39-4a6f-a0d8-71e9f3b2c501");
        public static readonly Guid OpenPanelControllerId = new Guid("8c41d2e7-5b39-4a6f-a0d8-71e9f3b2c502");

        public const string KeyboardGroup = "Keyboard";
        public const string ControllerGroup = "Controller";

        private readonly InputActionAsset _asset;
        private readonly InputActionMap _map;
        private readonly ConfigEntry<string> _overrides;

        public InputAction OpenPanel { get; }

        public ModInput(ConfigEntry<string> overrides)
        {
            _overrides = overrides;

            _asset = ScriptableObject.CreateInstance<InputActionAsset>();
            _asset.name = "DevToolsUnlockedInput";
            UnityEngine.Object.DontDestroyOnLoad(_asset);

            _map = new InputActionMap("DevToolsUnlocked");
            _asset.AddActionMap(_map);
            OpenPanel = _map.AddAction("OpenDevToolsPanel", InputActionType.Button);

            AddBinding(OpenPanel, OpenPanelKeyboardId, "<Keyboard>/f8", KeyboardGroup);
            // An empty path gives a controller binding with no control, which does nothing until
            // an override sets one.
            AddBinding(OpenPanel, OpenPanelControllerId, string.Empty, ControllerGroup);

            Load();
            InputSystem.onActionChange += OnActionChange;
            _map.Enable();
        }

        private void AddBinding(InputAction action, Guid id, string path, string group)
        {
            _map.AddBinding(new InputBinding { id = id, path = path, groups = group, action = action.name });
        }

        private void Load()
        {
            // An empty entry means no rebinds, so the default bindings stay.
            if (string.IsNullOrEmpty(_overrides.Value)) return;
            try
            {
                _asset.LoadBindingOverridesFromJson(_overrides.Value);
            }
            catch (Exception e)
            {
                // Bad JSON is logged and the constructor goes on to enable the map.
                Plugin.Log.LogWarning("Ignoring invalid saved bindings: " + e.Message);
            }
        }

        private void OnActionChange(object obj, InputActionChange change)
        {
            if (change != InputActionChange.BoundControlsChanged) return;
            // The callback's sender may be an action or a map; both are reduced to a map for the
            // check below, and an asset sender is compared directly.
            InputActionMap map = obj is InputAction action ? action.actionMap : obj as InputActionMap;
            if (map != _map && obj != _asset) return;

            string json = _asset.SaveBindingOverridesAsJson();
            // Comparing first leaves the config entry untouched when nothing differs.
            if (json != _overrides.Value) _overrides.Value = json;
        }
    }
}
