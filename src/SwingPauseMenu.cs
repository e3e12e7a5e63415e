using UnityEngine;
using UnityEngine.InputSystem;

namespace Swing.UnityPort
{
    /// <summary>
    /// The pause menu, over the game when he presses escape or start in a level that has one of
    /// its own (the gun range's lesson and shoot house) or over the photo pause (P): resume, restart,
    /// leave, the settings, or quit to the title cards.
    /// </summary>
    public static class SwingPauseMenu
    {
        static float _scaleBefore = 1f;
        static View _view;
        /// <summary>The frame QUIT TO HOME was picked on, or -1.</summary>
        static int _quitFrame = -1;

        /// <summary>True while the pause menu is up.</summary>
        public static bool Up { get; private set; }
        /// <summary>True while it shows (up, or still fading).</summary>
        public static bool Showing => Up;
        /// <summary>True while the room's page of it is up.</summary>
        public static bool RoomUp { get; private set; }
        /// <summary>True while it wants the escape key for itself: while it is up, in a level with a
        /// pause menu of its own, and over the photo pause, whose escape the input layer leaves to a menu.</summary>
        public static bool TakesEscape => Up || SwingRangeMission.Running || PhotoPaused;

        /// <summary>True while the input layer's photo pause (P) is up.</summary>
        static bool PhotoPaused
        {
            get { var input = Object.FindAnyObjectByType<SwingInput>(); return input && input.MenuOpen; }
        }

        /// <summary>Closes it and goes back to the game; nothing happens when it is down.</summary>
        public static void Resume()
        {
            if (!Up) return;
            Up = false;
            RoomUp = false;
            // Time was stopped only outside a room, so only there is it started again.
            if (!SwingNet.InRoom) Time.timeScale = _scaleBefore;
            Tell(false);
            Debug.Log("[SWING] pause · resumed");
        }

        /// <summary>Escape pressed while it is up: back one page, or closed. While it is down, it opens.</summary>
        public static void Escape()
        {
            if (!Up) { Open(); return; }
            if (RoomUp) { RoomUp = false; return; }
            Resume();
        }

        static void Open()
        {
            // Over the photo pause, the menu takes the stopped game over from it.
            var input = Object.FindAnyObjectByType<SwingInput>();
            if (input && input.MenuOpen) input.SetMenuOpen(false);
            _quitFrame = -1;
            Up = true;
            RoomUp = false;
            // A frozen scale is saved as 1, so resuming never restores a stopped game; a room's
            // game runs on for everyone else.
            _scaleBefore = Time.timeScale > 0f ? Time.timeScale : 1f;
            if (!SwingNet.InRoom) Time.timeScale = 0f;
            if (_view == null)
            {
                var go = new GameObject("~SwingPauseMenu") { hideFlags = HideFlags.HideAndDontSave };
                Object.DontDestroyOnLoad(go);
                _view = go.AddComponent<View>();
            }
            _view.Opened();
            Tell(true);
            Debug.Log("[SWING] pause · up");
        }

        /// <summary>The input layer is told a menu is up while this or the settings are.</summary>
        static void Tell(bool up)
        {
            var input = Object.FindAnyObjectByType<SwingInput>();
            if (input) input.SetSettingsOpen(up || SwingSettingsMenu.IsOpen || SwingHomeScreen.Active);
        }

        /// <summary>What the menu lists now: restart and leave only while the range runs.</summary>
        static string[] Items() => SwingRangeMission.Running
            ? new[] { "RESUME", "RESTART", "LEAVE THE RANGE", "SETTINGS", "QUIT TO HOME" }
            : new[] { "RESUME", "SETTINGS", "QUIT TO HOME" };

        static void Pick(string item)
        {
            switch (item)
            {
                case "RESUME": Resume(); break;
                case "RESTART": Resume(); SwingMissionMenu.DoRetry(); break;
                case "LEAVE THE RANGE": Resume(); SwingMissionMenu.StandDown(); break;
                case "SETTINGS": if (SwingSettingsMenu.Instance != null) SwingSettingsMenu.Instance.OpenPanel(); break;
                // Waits a frame, so the cards that come back don't read the same press; QuitToHome
                // puts the menu away with the rest of play, and while a save is busy it stays up.
                case "QUIT TO HOME": _quitFrame = Time.frameCount; break;
            }
        }

        /// <summary>Reads the menu's keys and draws it, while it is up and the settings are not over it.</summary>
        sealed class View : MonoBehaviour
        {
            int _sel, _openedFrame = -1;
            /// <summary>True while the settings were over it last frame: their back press that closed
            /// them is theirs, and doesn't close this too.</summary>
            bool _under;
            Rect[] _rects = new Rect[0];

            public void Opened() { _sel = 0; _openedFrame = Time.frameCount; }

            void Update()
            {
                if (_quitFrame >= 0)
                {
                    if (Time.frameCount > _quitFrame) { _quitFrame = -1; SwingHomeScreen.QuitToHome(); }
                    return;
                }
                bool under = _under;
                _under = SwingSettingsMenu.IsOpen;
                if (!Up || _under || under || Time.frameCount == _openedFrame) return;
                var items = Items();
                _sel = Mathf.Clamp(_sel, 0, items.Length - 1);
                var kb = Keyboard.current; var gp = Gamepad.current;
                bool up = kb != null && (kb.upArrowKey.wasPressedThisFrame || kb.wKey.wasPressedThisFrame) || gp != null && gp.dpad.up.wasPressedThisFrame;
                bool down = kb != null && (kb.downArrowKey.wasPressedThisFrame || kb.sKey.wasPressedThisFrame) || gp != null && gp.dpad.down.wasPressedThisFrame;
                if (up) _sel = (_sel - 1 + items.Length) % items.Length;
                if (down) _sel = (_sel + 1) % items.Length;
                bool pick = kb != null && (kb.enterKey.wasPressedThisFrame || kb.spaceKey.wasPressedThisFrame) || gp != null && gp.buttonSouth.wasPressedThisFrame;
                bool back = kb != null && kb.backspaceKey.wasPressedThisFrame || gp != null && gp.buttonEast.wasPressedThisFrame;
                var ms = Mouse.current;
                if (ms != null && ms.leftButton.wasPressedThisFrame)
                {
                    Vector2 p = ms.position.ReadValue();
                    p.y = Screen.height - p.y;
                    for (int i = 0; i < _rects.Length && i < items.Length; i++)
                        if (_rects[i].Contains(p)) { _sel = i; pick = true; }
                }
                if (pick) Pick(items[_sel]);
                else if (back) Escape();
            }

            void OnGUI()
            {
                if (!Up || SwingSettingsMenu.IsOpen || Event.current.type != EventType.Repaint) return;
                GUI.depth = -50;
                float W = Screen.width, H = Screen.height, k = SwingUI.K;
                SwingInk.Fill(new Rect(0, 0, W, H), new Color(0f, 0f, 0f, 0.7f));
                var items = Items();
                float bw = 520f * k, bh = Mathf.Round(64f * k), gap = Mathf.Round(14f * k);
                float total = 120f * k + items.Length * (bh + gap);
                var box = new Rect(Mathf.Round((W - bw - 80f * k) * 0.5f), Mathf.Round((H - total) * 0.5f), bw + 80f * k, total + 40f * k);
                SwingBox.Draw(box, 1f, false);
                SwingType.Caps(new Rect(box.x + 40f * k, box.y + 24f * k, bw, 80f * k), "PAUSED", 60f, SwingUI.White);
                if (_rects.Length != items.Length) _rects = new Rect[items.Length];
                for (int i = 0; i < items.Length; i++)
                {
                    _rects[i] = new Rect(box.x + 40f * k, box.y + 120f * k + i * (bh + gap), bw, bh);
                    SwingMenu.Button(_rects[i], items[i], i == _sel, true, 1f);
                }
            }
        }
    }
}
