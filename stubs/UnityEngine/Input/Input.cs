// Stand-in for the Unity engine (headless): the old Input class and KeyCode. It reads the same
// scripted state as Keyboard.current and Mouse.current.
using System.Collections.Generic;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    /// <summary>Key codes of the old input manager (and of IMGUI key events).</summary>
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Space = 32,
        A = 97,
        C = 99,
        D = 100,
        K = 107,
        R = 114,
        S = 115,
        W = 119,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        KeypadEnter = 271,
        RightShift = 303,
        LeftShift = 304,
    }

    public static class Input
    {
        static readonly Dictionary<KeyCode, Key> _keys = new Dictionary<KeyCode, Key>
        {
            { KeyCode.Backspace, Key.Backspace }, { KeyCode.Tab, Key.Tab }, { KeyCode.Return, Key.Enter },
            { KeyCode.Space, Key.Space }, { KeyCode.A, Key.A }, { KeyCode.C, Key.C }, { KeyCode.D, Key.D },
            { KeyCode.K, Key.K }, { KeyCode.R, Key.R }, { KeyCode.S, Key.S }, { KeyCode.W, Key.W },
            { KeyCode.UpArrow, Key.UpArrow }, { KeyCode.DownArrow, Key.DownArrow },
            { KeyCode.RightArrow, Key.RightArrow }, { KeyCode.LeftArrow, Key.LeftArrow },
            { KeyCode.KeypadEnter, Key.NumpadEnter }, { KeyCode.RightShift, Key.RightShift },
            { KeyCode.LeftShift, Key.LeftShift },
        };

        /// <summary>The KeyCode of an Input System key, None when it has none here.</summary>
        internal static KeyCode CodeOf(Key key)
        {
            foreach (var kv in _keys) if (kv.Value == key) return kv.Key;
            return KeyCode.None;
        }

        public static bool GetKey(KeyCode key) => _keys.TryGetValue(key, out var k) && Keyboard.current.Get(k).isPressed;

        public static bool GetKeyDown(KeyCode key) => _keys.TryGetValue(key, out var k) && Keyboard.current.Get(k).wasPressedThisFrame;

        public static bool GetMouseButton(int button) => button >= 0 && button <= 2 && Mouse.current.Button(button).isPressed;

        public static bool GetMouseButtonDown(int button) => button >= 0 && button <= 2 && Mouse.current.Button(button).wasPressedThisFrame;

        /// <summary>True on the frame that any key or mouse button went down.</summary>
        public static bool anyKeyDown
        {
            get
            {
                foreach (var k in Keyboard.current.AllKeys) if (k.wasPressedThisFrame) return true;
                for (int i = 0; i < 3; i++) if (Mouse.current.Button(i).wasPressedThisFrame) return true;
                return false;
            }
        }

        /// <summary>Pointer position in pixels, origin bottom-left, z 0.</summary>
        public static Vector3 mousePosition
        {
            get { Vector2 p = Mouse.current.position.ReadValue(); return new Vector3(p.x, p.y, 0f); }
        }

        /// <summary>Wheel motion this frame.</summary>
        public static Vector2 mouseScrollDelta => Mouse.current.scroll.ReadValue();
    }
}
