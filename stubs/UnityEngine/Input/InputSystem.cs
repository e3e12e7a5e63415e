// Stand-in for the Unity engine (headless): the Input System's devices (Keyboard, Mouse, Gamepad)
// and the keys that the scripted input can name. Their state is set by Headless.ScriptedInput.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>Keyboard keys by their Input System names; input files name keys this way.</summary>
    public enum Key
    {
        /// <summary>
        /// Only part of the Input System's keys are listed, so names it lacks (Quote, Slash, F1 and
        /// the like) are not keys here, and the numeric values differ from those of the Input
        /// System's Key enum.
        /// </summary>
        None = 0,
        Space, Enter, Tab, Backquote, Comma, Period, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl,
        Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, Delete,
        NumpadEnter, NumpadPlus, NumpadMinus,
    }

    /// <summary>A connected input device.</summary>
    public abstract class InputDevice
    {
        public string displayName { get; protected set; }

        /// <summary>Clears the pressed/released-this-frame flags of every control.</summary>
        internal abstract void BeginFrame();
    }

    public sealed class Keyboard : InputDevice
    {
        /// <summary>
        /// A keyboard is always present in this stub, so current is never null, while the Input
        /// System gives null when no keyboard is connected.
        /// </summary>
        static Keyboard _current = new Keyboard();
        /// <summary>The keyboard; the headless player always has one.</summary>
        public static Keyboard current => _current;

        readonly Dictionary<Key, KeyControl> _keys = new Dictionary<Key, KeyControl>();

        Keyboard()
        {
            displayName = "Keyboard";
            foreach (Key k in System.Enum.GetValues(typeof(Key)))
                if (k != Key.None) _keys[k] = new KeyControl();
            anyKey = new ButtonControl();
        }

        internal static void Reset() => _current = new Keyboard();

        internal KeyControl Get(Key k) => _keys[k];
        internal IEnumerable<KeyControl> AllKeys => _keys.Values;

        internal override void BeginFrame()
        {
            foreach (var k in _keys.Values) k.BeginFrame();
            anyKey.BeginFrame();
        }

        /// <summary>Brings anyKey in line with the keys after the frame's actions.</summary>
        internal void SyncAnyKey()
        {
            bool any = false;
            foreach (var k in _keys.Values) any |= k.isPressed;
            anyKey.Set(any);
        }

        /// <summary>Down while any key is down.</summary>
        public ButtonControl anyKey { get; }

        /// <summary>
        /// Only some keys have a property here (there is no bKey or fKey, for example), while the
        /// Input System's Keyboard has one for every key and also an indexer by Key.
        /// </summary>
        public KeyControl spaceKey => _keys[Key.Space];
        public KeyControl enterKey => _keys[Key.Enter];
        public KeyControl backquoteKey => _keys[Key.Backquote];
        public KeyControl commaKey => _keys[Key.Comma];
        public KeyControl periodKey => _keys[Key.Period];
        public KeyControl backslashKey => _keys[Key.Backslash];
        public KeyControl leftBracketKey => _keys[Key.LeftBracket];
        public KeyControl rightBracketKey => _keys[Key.RightBracket];
        public KeyControl minusKey => _keys[Key.Minus];
        public KeyControl equalsKey => _keys[Key.Equals];
        public KeyControl aKey => _keys[Key.A];
        public KeyControl cKey => _keys[Key.C];
        public KeyControl dKey => _keys[Key.D];
        public KeyControl eKey => _keys[Key.E];
        public KeyControl gKey => _keys[Key.G];
        public KeyControl iKey => _keys[Key.I];
        public KeyControl jKey => _keys[Key.J];
        public KeyControl kKey => _keys[Key.K];
        public KeyControl lKey => _keys[Key.L];
        public KeyControl mKey => _keys[Key.M];
        public KeyControl pKey => _keys[Key.P];
        public KeyControl qKey => _keys[Key.Q];
        public KeyControl rKey => _keys[Key.R];
        public KeyControl sKey => _keys[Key.S];
        public KeyControl tKey => _keys[Key.T];
        public KeyControl vKey => _keys[Key.V];
        public KeyControl wKey => _keys[Key.W];
        public KeyControl xKey => _keys[Key.X];
        public KeyControl yKey => _keys[Key.Y];
        public KeyControl zKey => _keys[Key.Z];
        public KeyControl digit1Key => _keys[Key.Digit1];
        public KeyControl digit2Key => _keys[Key.Digit2];
        public KeyControl digit3Key => _keys[Key.Digit3];
        public KeyControl digit4Key => _keys[Key.Digit4];
        public KeyControl digit5Key => _keys[Key.Digit5];
        public KeyControl digit6Key => _keys[Key.Digit6];
        public KeyControl tabKey => _keys[Key.Tab];
        public KeyControl leftShiftKey => _keys[Key.LeftShift];
        public KeyControl rightShiftKey => _keys[Key.RightShift];
        public KeyControl leftAltKey => _keys[Key.LeftAlt];
        public KeyControl rightAltKey => _keys[Key.RightAlt];
        public KeyControl escapeKey => _keys[Key.Escape];
        public KeyControl leftArrowKey => _keys[Key.LeftArrow];
        public KeyControl rightArrowKey => _keys[Key.RightArrow];
        public KeyControl upArrowKey => _keys[Key.UpArrow];
        public KeyControl downArrowKey => _keys[Key.DownArrow];
        public KeyControl backspaceKey => _keys[Key.Backspace];
        public KeyControl numpadEnterKey => _keys[Key.NumpadEnter];
        public KeyControl numpadPlusKey => _keys[Key.NumpadPlus];
        public KeyControl numpadMinusKey => _keys[Key.NumpadMinus];
    }

    public sealed class Mouse : InputDevice
    {
        /// <summary>
        /// Likewise, a mouse is always present here, so current is never null, while the Input
        /// System gives null when no mouse is connected.
        /// </summary>
        static Mouse _current = new Mouse();
        /// <summary>The mouse; the headless player always has one.</summary>
        public static Mouse current => _current;

        Mouse() { displayName = "Mouse"; }

        internal static void Reset() => _current = new Mouse();

        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();
        public ButtonControl middleButton { get; } = new ButtonControl();
        /// <summary>Pointer position in pixels, origin bottom-left.</summary>
        public Vector2Control position { get; } = new Vector2Control();
        /// <summary>Pointer motion this frame in pixels, y up.</summary>
        public Vector2Control delta { get; } = new Vector2Control();
        /// <summary>Wheel motion this frame.</summary>
        public Vector2Control scroll { get; } = new Vector2Control();

        internal ButtonControl Button(int i) => i == 0 ? leftButton : i == 1 ? rightButton : middleButton;

        internal override void BeginFrame()
        {
            leftButton.BeginFrame(); rightButton.BeginFrame(); middleButton.BeginFrame();
            delta.Set(0f, 0f);
            scroll.Set(0f, 0f);
        }
    }

    public sealed class Gamepad : InputDevice
    {
        static Gamepad _current;
        /// <summary>The gamepad, or null while none is connected (until a script first uses it).</summary>
        public static Gamepad current => _current;

        Gamepad() { displayName = "Gamepad"; }

        /// <summary>Connects the gamepad if none is, and returns it.</summary>
        internal static Gamepad Connect() => _current ??= new Gamepad();
        internal static void Reset() => _current = null;

        public ButtonControl buttonSouth { get; } = new ButtonControl();
        public ButtonControl buttonEast { get; } = new ButtonControl();
        public ButtonControl buttonWest { get; } = new ButtonControl();
        public ButtonControl buttonNorth { get; } = new ButtonControl();
        public ButtonControl startButton { get; } = new ButtonControl();
        public ButtonControl selectButton { get; } = new ButtonControl();
        public ButtonControl leftShoulder { get; } = new ButtonControl();
        public ButtonControl rightShoulder { get; } = new ButtonControl();
        public ButtonControl leftTrigger { get; } = new ButtonControl();
        public ButtonControl rightTrigger { get; } = new ButtonControl();
        public ButtonControl leftStickButton { get; } = new ButtonControl();
        public ButtonControl rightStickButton { get; } = new ButtonControl();
        public StickControl leftStick { get; } = new StickControl();
        public StickControl rightStick { get; } = new StickControl();
        public DpadControl dpad { get; } = new DpadControl();

        /// <summary>The button names that input files use, lower case.</summary>
        internal static readonly List<string> ButtonNames = new List<string>
        {
            "south", "east", "west", "north", "start", "select", "leftshoulder", "rightshoulder", "lefttrigger",
            "righttrigger", "leftstickbutton", "rightstickbutton", "dpadup", "dpaddown", "dpadleft", "dpadright",
        };

        /// <summary>A button by the name the input files use, or null.</summary>
        internal ButtonControl Button(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "south": return buttonSouth;
                case "east": return buttonEast;
                case "west": return buttonWest;
                case "north": return buttonNorth;
                case "start": return startButton;
                case "select": return selectButton;
                case "leftshoulder": return leftShoulder;
                case "rightshoulder": return rightShoulder;
                case "lefttrigger": return leftTrigger;
                case "righttrigger": return rightTrigger;
                case "leftstickbutton": return leftStickButton;
                case "rightstickbutton": return rightStickButton;
                case "dpadup": return dpad.up;
                case "dpaddown": return dpad.down;
                case "dpadleft": return dpad.left;
                case "dpadright": return dpad.right;
                default: return null;
            }
        }

        internal override void BeginFrame()
        {
            foreach (var b in new[] { buttonSouth, buttonEast, buttonWest, buttonNorth, startButton, selectButton,
                                      leftShoulder, rightShoulder, leftTrigger, rightTrigger, leftStickButton, rightStickButton,
                                      dpad.up, dpad.down, dpad.left, dpad.right })
                b.BeginFrame();
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>A button (or trigger): value 0..1, pressed at 0.5 or more.</summary>
    public class ButtonControl
    {
        float _value;
        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; private set; }
        public bool wasReleasedThisFrame { get; private set; }

        public float ReadValue() => _value;

        internal void BeginFrame() { wasPressedThisFrame = wasReleasedThisFrame = false; }

        internal void Set(bool down) => SetValue(down ? 1f : 0f);

        internal void SetValue(float v)
        {
            _value = v;
            bool down = v >= 0.5f;
            if (down && !isPressed) wasPressedThisFrame = true;
            if (!down && isPressed) wasReleasedThisFrame = true;
            isPressed = down;
        }
    }

    /// <summary>One keyboard key.</summary>
    public class KeyControl : ButtonControl { }

    /// <summary>A two-axis value.</summary>
    public class Vector2Control
    {
        float _x, _y;
        internal void Set(float x, float y) { _x = x; _y = y; }
        internal void Add(float x, float y) { _x += x; _y += y; }

        /// <summary>The value as it arrives from the device, before processors.</summary>
        public virtual Vector2 ReadUnprocessedValue() => new Vector2(_x, _y);

        public virtual Vector2 ReadValue() => ReadUnprocessedValue();
    }

    /// <summary>A thumbstick: ReadValue applies the radial dead zone (0.125..0.925).</summary>
    public class StickControl : Vector2Control
    {
        const float Min = 0.125f, Max = 0.925f;

        public override Vector2 ReadValue()
        {
            Vector2 raw = ReadUnprocessedValue();
            float mag = (float)System.Math.Sqrt(raw.x * raw.x + raw.y * raw.y);
            if (mag < Min) return new Vector2(0f, 0f);
            float scaled = (System.Math.Min(mag, Max) - Min) / (Max - Min);
            return new Vector2(raw.x / mag * scaled, raw.y / mag * scaled);
        }
    }

    /// <summary>A d-pad: four buttons read together as a vector (diagonals normalized).</summary>
    public class DpadControl : Vector2Control
    {
        public ButtonControl up { get; } = new ButtonControl();
        public ButtonControl down { get; } = new ButtonControl();
        public ButtonControl left { get; } = new ButtonControl();
        public ButtonControl right { get; } = new ButtonControl();

        public override Vector2 ReadUnprocessedValue()
        {
            float x = (right.isPressed ? 1f : 0f) - (left.isPressed ? 1f : 0f);
            float y = (up.isPressed ? 1f : 0f) - (down.isPressed ? 1f : 0f);
            if (x != 0f && y != 0f) { x *= 0.70710678f; y *= 0.70710678f; }
            return new Vector2(x, y);
        }
    }
}
