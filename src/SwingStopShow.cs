using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Stops the show for a lesson: the game holds still on one move, with its button, what to do
    /// and how, until he does it.
    /// </summary>
    public sealed class SwingStopShow : MonoBehaviour
    {
        /// <summary>Real seconds a hold lasts at most before it lets the show go on by itself.</summary>
        const float Longest = 8f;
        /// <summary>The world's time scale while the show is held.</summary>
        const float Still = 0.05f;

        static SwingStopShow _it;
        string _key, _what, _how;
        System.Func<Vector3?> _mark;
        float _since;
        bool _clock;

        /// <summary>True while the show is stopped.</summary>
        public static bool Holding { get; private set; }

        /// <summary>Stops the show on a move: its button, what and how, marked where mark says (null, or a null answer: nowhere).</summary>
        public static void Hold(string key, string what, string how, System.Func<UnityEngine.Vector3?> mark)
        {
            if (_it == null)
            {
                var go = new GameObject("~SwingStopShow");
                DontDestroyOnLoad(go);
                _it = go.AddComponent<SwingStopShow>();
            }
            _it._key = key; _it._what = what; _it._how = how; _it._mark = mark;
            _it._since = Time.unscaledTime;
            // The world is held only when no other scene holds its clock.
            _it._clock = SwingSpiderSense.Override < 0f;
            if (_it._clock) SwingSpiderSense.Override = Still;
            Holding = true;
            Debug.Log("[SWING] stop and show · " + what + " (" + key + ")");
        }

        /// <summary>Lets the show go on, saying why in the log.</summary>
        public static void Release(string why)
        {
            if (!Holding) return;
            Holding = false;
            if (_it != null && _it._clock && Mathf.Approximately(SwingSpiderSense.Override, Still)) SwingSpiderSense.Override = -1f;
            if (_it != null) { _it._clock = false; _it._mark = null; }
            Debug.Log("[SWING] stop and show · let go: " + why);
        }

        void Awake() { useGUILayout = false; }

        void OnDestroy()
        {
            if (_it != this) return;
            Release("put away");
            _it = null;
        }

        void Update()
        {
            if (Holding && Time.unscaledTime - _since > Longest) Release("the hold ran out");
        }

        void OnGUI()
        {
            if (!Holding || Event.current.type != EventType.Repaint) return;
            GUI.depth = -45;
            SwingTeachBox.Draw(_what, SwingAsk.Named(_key, null), default, _how);
            Vector3? at = null;
            try { at = _mark?.Invoke(); } catch (System.Exception e) { Debug.LogException(e); }
            var cam = Camera.main;
            if (at.HasValue && cam != null)
            {
                Vector3 s = cam.WorldToScreenPoint(at.Value);
                if (s.z > 0f)
                {
                    float k = SwingUI.K;
                    SwingInk.Outline(new Rect(s.x - 24f * k, Screen.height - s.y - 24f * k, 48f * k, 48f * k), 3f * k, SwingUI.Paper);
                }
            }
        }
    }
}
