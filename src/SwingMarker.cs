using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The markers over places and people in the world, posted each frame by what owns them.</summary>
    public static class SwingMarker
    {
        /// <summary>What a marker marks.</summary>
        public enum Kind { Place, Story, Danger }

        /// <summary>Map markers (the row's Def is 1).</summary>
        public static bool Places = true;
        /// <summary>Small place markers (the row's Def is 1).</summary>
        public static bool Minor = true;
        /// <summary>Marker distances (the row's Def is 1).</summary>
        public static bool Distances = true;
        /// <summary>How far markers are seen, in metres (the row's Def is 2600).</summary>
        public static float Range = 2600f;

        struct Mark
        {
            public Vector3 at;
            public string label, note;
            public Kind kind;
            public bool distance;
        }

        static readonly List<Mark> _marks = new List<Mark>();
        static int _frame = -1;

        /// <summary>Posts a marker at at (metres) for this frame: its label, kind, a note under it and whether it shows the distance.</summary>
        public static void Post(Vector3 at, string label, Kind kind, string note = null, bool distance = true)
        {
            if (_frame != Time.frameCount) { _frame = Time.frameCount; _marks.Clear(); }
            _marks.Add(new Mark { at = at, label = label, kind = kind, note = note, distance = distance });
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Spawn()
        {
            if (Object.FindAnyObjectByType<View>()) return;
            var go = new GameObject("~SwingMarker") { hideFlags = HideFlags.HideAndDontSave };
            Object.DontDestroyOnLoad(go);
            go.AddComponent<View>();
        }

        /// <summary>Draws this frame's markers where the main camera sees them: the label, the note
        /// under it and the distance, while the HUD is up.</summary>
        sealed class View : MonoBehaviour
        {
            void OnGUI()
            {
                if (Event.current.type != EventType.Repaint || _frame != Time.frameCount || !SwingHud.Play) return;
                var cam = Camera.main;
                if (cam == null) return;
                float k = SwingUI.K;
                Vector3 eye = cam.transform.position;
                foreach (var m in _marks)
                {
                    // Place markers follow the settings; story and danger markers always show.
                    if (m.kind == Kind.Place && !Places) continue;
                    float far = Vector3.Distance(eye, m.at);
                    if (far > Range) continue;
                    Vector3 s = cam.WorldToScreenPoint(m.at);
                    if (s.z <= 0f) continue;
                    float x = s.x, y = Screen.height - s.y;
                    Color c = m.kind == Kind.Danger ? SwingUI.DangerC : m.kind == Kind.Story ? SwingUI.HeroC : SwingUI.White;
                    SwingUI.Text(new Rect(x - 150f * k, y - 30f * k, 300f * k, 28f * k), m.label, 20f, c, TextAnchor.MiddleCenter, true);
                    string under = m.note;
                    if (m.distance && Distances) under = (under != null ? under + "  ·  " : "") + SwingType.Metres(far);
                    if (under != null)
                        SwingUI.Text(new Rect(x - 150f * k, y - 4f * k, 300f * k, 22f * k), under, 15f, SwingUI.Dim, TextAnchor.MiddleCenter);
                }
            }
        }
    }
}
