using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Subtitles for what people say.
    /// </summary>
    public sealed class SwingSubtitle : MonoBehaviour
    {
        static SwingSubtitle _it;
        string _who, _line;
        float _until = -1f;
        bool _story;

        /// <summary>The line up now, or null.</summary>
        public static string Now => _it != null && Time.unscaledTime < _it._until ? _it._line : null;

        /// <summary>Shows who says line for seconds; story lines are kept apart from the street's.</summary>
        public static void Say(string who, string line, float seconds, bool story)
        {
            if (string.IsNullOrEmpty(line)) return;
            if (_it == null)
            {
                var go = new GameObject("~SwingSubtitle");
                DontDestroyOnLoad(go);
                _it = go.AddComponent<SwingSubtitle>();
            }
            // A street line never talks over a story line that is still up.
            if (!story && _it._story && Now != null) return;
            _it._who = who; _it._line = line; _it._story = story;
            _it._until = Time.unscaledTime + Mathf.Max(0.5f, seconds) + 0.3f;
            Debug.Log("[SWING] subtitle · " + (string.IsNullOrEmpty(who) ? "" : who + ": ") + line);
        }

        void Awake() { useGUILayout = false; }

        void OnGUI()
        {
            if (Now == null || Event.current.type != EventType.Repaint || SwingHomeScreen.HudSuppressed && !_story) return;
            GUI.depth = -40;
            float k = SwingUI.K, W = Screen.width, H = Screen.height;
            string text = string.IsNullOrEmpty(_who) ? _line : _who + ":  " + _line;
            float w = SwingUI.Width(text, 26f, false) + 40f * k;
            var r = new Rect((W - w) * 0.5f, H * 0.82f, w, 44f * k);
            SwingUI.Plate(r, 0.6f);
            SwingUI.Text(r, text, 26f, _story ? SwingUI.Paper : SwingUI.Dim, TextAnchor.MiddleCenter);
        }
    }
}
