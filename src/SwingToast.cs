using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Toasts: short notes at the top of the screen. A small object draws them while any is up.
    /// </summary>
    public sealed class SwingToast : MonoBehaviour
    {
        /// <summary>How a note reads.</summary>
        public enum Rank { Info, Bad }

        sealed class Note
        {
            public string text, key;
            public Rank rank;
            public float until;
        }

        static readonly List<Note> _notes = new List<Note>();
        static SwingToast _it;

        /// <summary>Shows text of rank for seconds; a new note with the same key replaces the old.</summary>
        public static void Say(string text, Rank rank, float seconds, string key)
        {
            if (string.IsNullOrEmpty(text)) return;
            if (!string.IsNullOrEmpty(key)) _notes.RemoveAll(n => n.key == key);
            _notes.Add(new Note { text = text, key = key, rank = rank, until = Time.unscaledTime + seconds });
            if (!_it)
            {
                var go = new GameObject("~SwingToast");
                DontDestroyOnLoad(go);
                _it = go.AddComponent<SwingToast>();
            }
        }

        /// <summary>Takes every note down.</summary>
        public static void Forget() { _notes.Clear(); }

        void OnGUI()
        {
            _notes.RemoveAll(n => Time.unscaledTime >= n.until);
            if (_notes.Count == 0) return;
            float k = Mathf.Max(0.55f, Screen.height / 1080f);
            float w = 720f * k, h = 44f * k, y = 24f * k;
            var style = new GUIStyle(GUI.skin.label)
            {
                fontSize = Mathf.RoundToInt(18f * k), fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter
            };
            foreach (var n in _notes)
            {
                var r = new Rect((Screen.width - w) * 0.5f, y, w, h);
                Color was = GUI.color;
                GUI.color = n.rank == Rank.Bad ? new Color(0.5f, 0.1f, 0.1f, 0.9f) : new Color(0.05f, 0.06f, 0.08f, 0.9f);
                GUI.DrawTexture(r, Texture2D.whiteTexture);
                GUI.color = was;
                style.normal.textColor = n.rank == Rank.Bad ? new Color(1f, 0.8f, 0.78f) : new Color(0.96f, 0.97f, 0.98f);
                GUI.Label(r, n.text, style);
                y += h + 6f * k;
            }
        }
    }
}
