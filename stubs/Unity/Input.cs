// Stand-in of Unity's Input System (UnityEngine.InputSystem, .Controls, .UI): a keyboard the host and tests press
// keys on; a press reads as wasPressedThisFrame during the next frame only.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>The Input System's key names and order (None is 0); config files keep keys by these names.</summary>
    public enum Key
    {
        None = 0,
        Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket,
        Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete,
        CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        OEM1, OEM2, OEM3, OEM4, OEM5
    }

    public class Keyboard
    {
        readonly KeyControl[] _keys;
        readonly HashSet<Key> _pressed = new();

        Keyboard()
        {
            var keys = (Key[])Enum.GetValues(typeof(Key));
            _keys = new KeyControl[keys.Length];
            foreach (Key key in keys)
                _keys[(int)key] = new KeyControl(key);
            var all = new KeyControl[keys.Length - 1];
            Array.Copy(_keys, 1, all, 0, all.Length);
            allKeys = all;
        }

        public static Keyboard current { get; } = new Keyboard();

        /// <summary>Every key but None, in Key order.</summary>
        public IReadOnlyList<KeyControl> allKeys { get; }

        public KeyControl this[Key key] => _keys[(int)key];

        /// <summary>The key reads as pressed during the next frame only.</summary>
        public void Press(Key key) => _pressed.Add(key);

        internal void BeginFrame()
        {
            foreach (Key key in _pressed)
                _keys[(int)key].wasPressedThisFrame = true;
            _pressed.Clear();
        }

        internal void EndFrame()
        {
            foreach (KeyControl control in _keys)
                control.wasPressedThisFrame = false;
        }

        internal void Clear()
        {
            _pressed.Clear();
            EndFrame();
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl
    {
        internal KeyControl(Key keyCode)
        {
            this.keyCode = keyCode;
        }

        public Key keyCode { get; }

        public bool wasPressedThisFrame { get; internal set; }
    }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : UIBehaviour
    {
    }
}
