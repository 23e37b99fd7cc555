// Stand-in for the Input System's keyboard (UnityEngine.InputSystem Keyboard, Key, KeyControl), written for this project's build and tests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit0, Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9,
        Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public abstract class InputControl
    {
        public string path { get; protected set; }
        public string displayName { get; protected set; }
    }

    public class Keyboard
    {
        public static Keyboard current { get; set; } = new Keyboard();

        readonly KeyControl[] keys = Enum.GetValues(typeof(Key)).Cast<Key>().Skip(1).Select(k => new KeyControl(k)).ToArray();

        public KeyControl this[Key key] => keys[(int)key - 1];
        public IReadOnlyList<KeyControl> allKeys => keys;
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl upArrowKey => this[Key.UpArrow];
        public KeyControl downArrowKey => this[Key.DownArrow];
        public KeyControl f8Key => this[Key.F8];

        public void Press(Key key) => this[key].pressed = true;

        public void EndFrame()
        {
            foreach (var k in keys) k.pressed = false;
        }

        public static KeyControl Find(string path) =>
            current?.keys.FirstOrDefault(k => string.Equals(k.path, path, StringComparison.OrdinalIgnoreCase));
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl : InputControl
    {
        internal bool pressed;

        internal KeyControl(Key key)
        {
            keyCode = key;
            string n = key.ToString();
            path = "<Keyboard>/" + char.ToLowerInvariant(n[0]) + n.Substring(1);
            displayName = Regex.Replace(n, "(?<=[a-z])(?=[A-Z])", " ");
        }

        public Key keyCode { get; }
        public bool isPressed => pressed;
        /// <summary>
        /// Same as isPressed here: Press sets both until Frame.Run calls EndFrame, so a key is down
        /// for one frame only. In Unity isPressed stays true while the key is held.
        /// </summary>
        public bool wasPressedThisFrame => pressed;
    }
}
