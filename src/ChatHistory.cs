/*
 * Keeps a list of recently sent slash commands and lets the up and down arrow keys bring them back
 * into the chat input box while the player is typing. A Harmony prefix on the chat send records
 * the box's text before it goes out. Add keeps only trimmed lines that start with "/", moves a
 * repeated line to the end and caps the list. Update has to be called every frame: it reads arrow
 * presses, walks the list through Step with a shared cursor, and on the following frame moves the
 * caret to the end of the recalled text.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace DevToolsUnlocked
{
    public static class ChatHistory
    {
        /// <summary>
        /// Once the list grows past this count, the oldest line is dropped.
        /// </summary>
        const int Max = 50;
        static readonly List<string> Lines = new List<string>();
        static readonly FieldInfo InstanceField = AccessTools.Field(typeof(ChatManager), "_instance");
        static readonly FieldInfo InputField = AccessTools.Field(typeof(ChatManager), "_chatInputField");
        /// <summary>
        /// Cursor into Lines, shared by Update and Add; -1 means the player is not browsing and the
        /// box holds fresh text.
        /// </summary>
        static int _index = -1;
        /// <summary>
        /// Set when Update has replaced the box's text, so the next Update call can move this box's
        /// caret to the end.
        /// </summary>
        static TMP_InputField _moveCaret;

        public static IReadOnlyList<string> All { get { return Lines; } }
        public static string Last { get { return Lines.Count > 0 ? Lines[Lines.Count - 1] : null; } }

        /// <summary>
        /// Moves index by step and returns the line to show, "" after stepping past the newest
        /// line, or null to leave the box alone. With 3 lines: index -1 and step -1 give index 2,
        /// the newest; index 0 and step -1 stay at 0; index 2 and step +1 give 3, which becomes -1
        /// and returns "".
        /// </summary>
        public static string Step(ref int index, int step)
        {
            if (Lines.Count == 0) return null;
            if (index < 0)
            {
                // Pressing down while not browsing has nothing newer to show.
                if (step > 0) return null;
                index = Lines.Count - 1;
            }
            else
            {
                index = System.Math.Max(0, index + step);
                if (index >= Lines.Count) index = -1;
            }
            return index < 0 ? "" : Lines[index];
        }

        public static void Add(string line)
        {
            if (string.IsNullOrWhiteSpace(line) || !line.TrimStart().StartsWith("/"))
            {
                return;
            }
            line = line.Trim();
            // Removing any equal earlier copy keeps a single entry per command, now placed as the
            // newest.
            Lines.Remove(line);
            Lines.Add(line);
            if (Lines.Count > Max) Lines.RemoveAt(0);
            // Resetting the cursor makes the next up arrow start from the newest line.
            _index = -1;
        }

        public static void Update()
        {
            if (_moveCaret != null)
            {
                // Setting both the caret and string positions to the text length puts the cursor
                // after the last character.
                _moveCaret.caretPosition = _moveCaret.stringPosition = _moveCaret.text.Length;
                _moveCaret = null;
            }
            if (!ChatManager.IsTyping)
            {
                // Closing the chat ends browsing, so the next session starts from the newest line.
                _index = -1;
                return;
            }
            Keyboard keyboard = Keyboard.current;
            if (keyboard == null || Lines.Count == 0) return;

            int direction = keyboard.upArrowKey.wasPressedThisFrame ? -1
                          : keyboard.downArrowKey.wasPressedThisFrame ? 1 : 0;
            if (direction == 0) return;

            // ChatManager's _instance is static, so it is read with a null target.
            var instance = InstanceField?.GetValue(null);
            TMP_InputField field = InputField?.GetValue(instance) as TMP_InputField;
            if (field == null) return;

            string text = Step(ref _index, direction);
            if (text == null) return;
            field.text = text;
            // The box puts the caret back where the last keystroke left it.
            _moveCaret = field;
        }
    }

    /// <summary>Remember what was typed so the arrow keys can bring it back.</summary>
    [HarmonyPatch(typeof(ChatManager), "SendTypedMessage")]
    internal static class SendTypedMessagePatch
    {
        static readonly FieldInfo InputField = AccessTools.Field(typeof(ChatManager), "_chatInputField");

        static void Prefix(ChatManager __instance)
        {
            TMP_InputField field = InputField?.GetValue(__instance) as TMP_InputField;
            if (field != null) ChatHistory.Add(field.text);
        }
    }
}
