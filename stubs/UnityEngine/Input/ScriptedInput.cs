// Stand-in for the Unity engine (headless): scripted input. The player loads an input file (or a
// test adds actions); each frame's actions drive Keyboard.current, Mouse.current, Gamepad.current,
// the old Input class and the IMGUI events of that frame.
//
// Input file: one action a line; blank lines and lines starting with # are skipped.
//   FRAME key down|up|press KEYNAME        KEYNAME an Input System Key name (Space, Escape, W, Enter, UpArrow...)
//   FRAME mouse move X Y
//   FRAME mouse down|up|click X Y [left|right|middle]
//   FRAME mouse scroll DY
//   FRAME pad stick left|right X Y
//   FRAME pad button NAME down|up|press    NAME south east west north start select leftShoulder
//                                          rightShoulder leftTrigger rightTrigger dpadUp dpadDown
//                                          dpadLeft dpadRight leftStickButton rightStickButton
//   FRAME text SOME TEXT                   typed characters
// "press" and "click" go down on FRAME and up on the next frame. X Y are screen pixels with the
// origin at the top left, y down, as IMGUI counts them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine.InputSystem;

namespace UnityEngine.Headless
{
    public static class ScriptedInput
    {
        sealed class Step { public int Frame; public long Seq; public Action<int> Run; }

        static readonly List<Step> _steps = new List<Step>();
        static readonly List<Step> _later = new List<Step>();
        static long _seq;
        // The pointer in IMGUI pixels (origin top left); NaN until the script first places it.
        static float _mx = float.NaN, _my = float.NaN;

        /// <summary>Reads an input file and adds its actions.</summary>
        public static void Load(string path)
        {
            string[] lines = File.ReadAllLines(path);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0 || line[0] == '#') continue;
                int cut = line.IndexOfAny(new[] { ' ', '\t' });
                try
                {
                    if (cut < 0 || !int.TryParse(line.Substring(0, cut), NumberStyles.Integer, CultureInfo.InvariantCulture, out int frame))
                        throw new FormatException("a line starts with its frame number and then the action");
                    Add(frame, line.Substring(cut + 1));
                }
                catch (FormatException e)
                {
                    throw new FormatException(path + ":" + (i + 1) + ": " + e.Message + ": " + line, e);
                }
            }
        }

        /// <summary>Adds one action (the line without its frame number) for the given frame.</summary>
        public static void Add(int frame, string action)
        {
            _steps.Add(new Step { Frame = frame, Seq = _seq++, Run = Parse((action ?? "").Trim()) });
        }

        /// <summary>Clears the script and every device's state.</summary>
        public static void Reset()
        {
            _steps.Clear();
            _later.Clear();
            _mx = _my = float.NaN;
            Keyboard.Reset();
            Mouse.Reset();
            Gamepad.Reset();
            GUIHost.ResetState();
        }

        /// <summary>
        /// Starts a frame: clears last frame's this-frame flags and mouse motion, then applies the
        /// actions due by this frame (the ups of last frame's presses and clicks first) and queues
        /// their IMGUI events.
        /// </summary>
        public static void BeginFrame(int frame)
        {
            Keyboard.current.BeginFrame();
            Mouse.current.BeginFrame();
            Gamepad.current?.BeginFrame();
            GUIHost.Pending.Clear();
            SyncPosition();
            RunDue(_later, frame);
            RunDue(_steps, frame);
            Keyboard.current.SyncAnyKey();
        }

        /// <summary>The pointer in IMGUI pixels (origin top left); the screen centre until placed.</summary>
        internal static Vector2 PointerTopLeft()
        {
            if (float.IsNaN(_mx)) return new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            return new Vector2(_mx, _my);
        }

        static void RunDue(List<Step> list, int frame)
        {
            var due = list.FindAll(s => s.Frame <= frame);
            if (due.Count == 0) return;
            list.RemoveAll(s => s.Frame <= frame);
            due.Sort((a, b) => a.Frame != b.Frame ? a.Frame.CompareTo(b.Frame) : a.Seq.CompareTo(b.Seq));
            foreach (var s in due) s.Run(frame);
        }

        static void Later(int frame, Action run) =>
            _later.Add(new Step { Frame = frame + 1, Seq = _seq++, Run = _ => run() });

        static Action<int> Parse(string action)
        {
            string[] w = action.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) throw new FormatException("empty action");
            switch (w[0].ToLowerInvariant())
            {
                case "key":
                {
                    Need(w, 3, 3);
                    Key key = ParseKey(w[2]);
                    switch (w[1].ToLowerInvariant())
                    {
                        case "down": return _ => KeyDown(key);
                        case "up": return _ => KeyUp(key);
                        case "press": return f => { KeyDown(key); Later(f, () => KeyUp(key)); };
                    }
                    throw new FormatException("key takes down, up or press");
                }
                case "mouse":
                {
                    if (w.Length < 2) throw new FormatException("mouse needs move, down, up, click or scroll");
                    string what = w[1].ToLowerInvariant();
                    if (Array.IndexOf(new[] { "move", "down", "up", "click", "scroll" }, what) < 0)
                        throw new FormatException("mouse takes move, down, up, click or scroll");
                    if (what == "scroll")
                    {
                        Need(w, 3, 3);
                        float dy = Num(w[2]);
                        return _ => Scroll(dy);
                    }
                    if (what == "move")
                    {
                        Need(w, 4, 4);
                        float x = Num(w[2]), y = Num(w[3]);
                        return _ => MoveTo(x, y);
                    }
                    Need(w, 4, 5);
                    float bx = Num(w[2]), by = Num(w[3]);
                    int button = w.Length < 5 ? 0 : ParseButton(w[4]);
                    switch (what)
                    {
                        case "down": return _ => MouseButton(bx, by, button, true);
                        case "up": return _ => MouseButton(bx, by, button, false);
                        default:
                            return f => { MouseButton(bx, by, button, true); Later(f, () => MouseButton(bx, by, button, false)); };
                    }
                }
                case "pad":
                {
                    if (w.Length >= 2 && w[1].Equals("stick", StringComparison.OrdinalIgnoreCase))
                    {
                        Need(w, 5, 5);
                        bool left = w[2].Equals("left", StringComparison.OrdinalIgnoreCase);
                        if (!left && !w[2].Equals("right", StringComparison.OrdinalIgnoreCase))
                            throw new FormatException("pad stick takes left or right");
                        float x = Num(w[3]), y = Num(w[4]);
                        return _ => { var pad = Gamepad.Connect(); (left ? pad.leftStick : pad.rightStick).Set(x, y); };
                    }
                    if (w.Length >= 2 && w[1].Equals("button", StringComparison.OrdinalIgnoreCase))
                    {
                        Need(w, 4, 4);
                        string name = w[2];
                        if (Gamepad.ButtonNames.IndexOf(name.ToLowerInvariant()) < 0)
                            throw new FormatException("no gamepad button named " + name);
                        switch (w[3].ToLowerInvariant())
                        {
                            case "down": return _ => Gamepad.Connect().Button(name).Set(true);
                            case "up": return _ => Gamepad.Connect().Button(name).Set(false);
                            case "press":
                                return f => { Gamepad.Connect().Button(name).Set(true); Later(f, () => Gamepad.Connect().Button(name).Set(false)); };
                        }
                        throw new FormatException("pad button takes down, up or press");
                    }
                    throw new FormatException("pad takes stick or button");
                }
                case "text":
                {
                    int at = action.IndexOfAny(new[] { ' ', '\t' });
                    string text = at < 0 ? "" : action.Substring(at + 1);
                    return _ => { foreach (char c in text) Queue(EventType.KeyDown, KeyCode.None, c, 0, default); };
                }
            }
            throw new FormatException("unknown action " + w[0]);
        }

        static void Need(string[] w, int min, int max)
        {
            if (w.Length < min || w.Length > max) throw new FormatException("wrong number of words");
        }

        static float Num(string s)
        {
            if (!float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
                throw new FormatException("not a number: " + s);
            return v;
        }

        static Key ParseKey(string s)
        {
            if (!Enum.TryParse(s, true, out Key k) || k == Key.None || !Enum.IsDefined(typeof(Key), k))
                throw new FormatException("no key named " + s);
            return k;
        }

        static int ParseButton(string s)
        {
            switch (s.ToLowerInvariant())
            {
                case "left": return 0;
                case "right": return 1;
                case "middle": return 2;
            }
            throw new FormatException("mouse button is left, right or middle");
        }

        static void KeyDown(Key key)
        {
            var k = Keyboard.current.Get(key);
            if (k.isPressed) return;
            k.Set(true);
            Queue(EventType.KeyDown, Input.CodeOf(key), '\0', 0, default);
        }

        static void KeyUp(Key key) => Keyboard.current.Get(key).Set(false);

        static void MoveTo(float x, float y)
        {
            Vector2 was = PointerTopLeft();
            if (!float.IsNaN(_mx) && was.x == x && was.y == y) return;
            _mx = x; _my = y;
            // Input System motion counts y up, the opposite of IMGUI pixels.
            Mouse.current.delta.Add(x - was.x, was.y - y);
            SyncPosition();
            var m = Mouse.current;
            bool held = m.leftButton.isPressed || m.rightButton.isPressed || m.middleButton.isPressed;
            Queue(held ? EventType.MouseDrag : EventType.MouseMove, KeyCode.None, '\0', 0, new Vector2(x - was.x, y - was.y));
        }

        static void MouseButton(float x, float y, int button, bool down)
        {
            MoveTo(x, y);
            var b = Mouse.current.Button(button);
            if (b.isPressed == down) return;
            b.Set(down);
            Queue(down ? EventType.MouseDown : EventType.MouseUp, KeyCode.None, '\0', button, default);
        }

        static void Scroll(float dy)
        {
            Mouse.current.scroll.Add(0f, dy);
            // IMGUI wheel deltas count down the screen, the other way from the Input System.
            Queue(EventType.ScrollWheel, KeyCode.None, '\0', 0, new Vector2(0f, -dy));
        }

        static void SyncPosition()
        {
            Vector2 p = PointerTopLeft();
            Mouse.current.position.Set(p.x, Screen.height - p.y);
        }

        static void Queue(EventType type, KeyCode key, char c, int button, Vector2 delta)
        {
            GUIHost.Pending.Add(new Event(type, PointerTopLeft()) { keyCode = key, character = c, button = button, delta = delta });
        }
    }
}
