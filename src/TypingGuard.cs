/*
 * Turns off the game's own input actions while a text field in the open dev panel has focus, so
 * keys typed into the field don't also drive the game, and turns exactly those actions back on
 * once focus leaves. Each Update call checks IsTyping and then either disables what is still
 * enabled or restores the recorded list. KeyTypesText lets input handlers ask whether a key press
 * is going into a field.
 */
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace DevToolsUnlocked;

internal static class TypingGuard
{
    /// <summary>
    /// Holds only actions this class switched off, so Restore never re-enables actions the game
    /// disabled itself.
    /// </summary>
    private static readonly List<InputAction> Disabled = [];

    public static bool IsTyping
    {
        get
        {
            if (!DevPanel.IsOpen || EventSystem.current == null)
            {
                return false;
            }

            UnityEngine.GameObject selected = EventSystem.current.currentSelectedGameObject;
            TMPro.TMP_InputField field = selected != null ? selected.GetComponent<TMPro.TMP_InputField>() : null;
            return field != null && field.isFocused;
        }
    }

    public static void Update()
    {
        try
        {
            if (IsTyping)
            {
                DisableGameActions();
            }
            else
            {
                Restore();
            }
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError($"Typing guard failed: {e}");
            Disabled.Clear();
        }
    }

    public static bool KeyTypesText(InputAction action)
    {
        // Returns false when nothing is typed into or when the control is not a keyboard key.
        // While typing, for example, A gives true and F5 gives false.
        if (!IsTyping || action.activeControl is not KeyControl key)
        {
            return false;
        }

        // function keys and Escape still reach the game
        return key.keyCode is < Key.F1 or > Key.F12
            && key.keyCode != Key.Escape;
    }

    private static void DisableGameActions()
    {
        PlayerInput input = GameInfo.Input;
        if (input == null || input.actions == null)
        {
            return;
        }

        foreach (InputActionMap map in input.actions.actionMaps)
        {
            // The UI map stays active so clicks and typing in the panel still work.
            if (map.name.Equals("UI", System.StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            foreach (InputAction action in map.actions)
            {
                // Disable runs on every call while typing, so skipping already disabled actions
                // keeps Disabled free of duplicates; Pause is left on.
                if (!action.enabled || action.name == "Pause")
                {
                    continue;
                }

                action.Disable();
                Disabled.Add(action);
            }
        }
    }

    private static void Restore()
    {
        if (Disabled.Count == 0)
        {
            return;
        }

        foreach (InputAction action in Disabled)
        {
            action?.Enable();
        }
        Disabled.Clear();
    }
}
