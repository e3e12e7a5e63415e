using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace Swing.UnityPort
{
    public sealed partial class SwingSettingsMenu : MonoBehaviour
    {
        // The measures of the bank's panel, in its own units: a row's height, a panel's width,
        // the padding inside it, a line of text, the label size and its line spacing.
        private const float HIT = 44f, PANEL = 360f, PAD = 12f, LINE = 22f, L = 18f, LS = 1.2f;

        /// <summary>
        /// A labelled slider under parent, from min to max, over a getter and a setter. txt, when
        /// given, writes the value out; the value is passed through as the getter gives it. A
        /// value saved by an earlier run is put into the game first; every move then writes the
        /// static and saves what it reads back.
        /// </summary>
        void Slider<T>(Transform parent, string label, float min, float max, Func<T> get, Action<T> set,
                       Func<float, string> txt = null)
        {
            float Read() => Convert.ToSingle(get(), CultureInfo.InvariantCulture);
            void Write(float v) => set((T)Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture));
            var s = BankRow<UnityEngine.UI.Slider>(parent, label, Read, Write,
                v => txt != null ? txt(v) : v.ToString("0.##", CultureInfo.InvariantCulture), out var show);
            s.minValue = min; s.maxValue = max;
            // Whole-number statics move in whole steps.
            s.wholeNumbers = typeof(T) == typeof(int);
            s.SetValueWithoutNotify(Read());
            s.onValueChanged.AddListener(v => show(v));
        }

        /// <summary>A labelled on/off switch under parent, over a getter and a setter, saved as 1 or 0.</summary>
        void Toggle(Transform parent, string label, Func<bool> get, Action<bool> set)
        {
            var t = BankRow<UnityEngine.UI.Toggle>(parent, label, () => get() ? 1f : 0f, v => set(v > 0.5f),
                v => v > 0.5f ? "ON" : "OFF", out var show);
            t.SetIsOnWithoutNotify(get());
            t.onValueChanged.AddListener(on => show(on ? 1f : 0f));
        }

        /// <summary>A block of text under parent, offset by at and sized by size.</summary>
        void Rect(Transform parent, Vector2 at, Vector2 size, string text, float fontSize)
        {
            var go = new GameObject("text", typeof(RectTransform));
            BankPlace(go, parent, at, size);
            var t = go.AddComponent<Text>();
            t.text = text;
            t.fontSize = Mathf.RoundToInt(fontSize);
        }

        /// <summary>
        /// A bank row's object under parent, named for its label, with the control and the text
        /// that shows the label and the value. The row is saved like a console row, under
        /// PrefPrefix + the container's name + "." + label: a saved value is written into the
        /// game as the row is built, so it holds from the start. show is the control's change:
        /// it writes the static, saves what it reads back and shows it.
        /// </summary>
        C BankRow<C>(Transform parent, string label, Func<float> read, Action<float> write,
                     Func<float, string> fmt, out Action<float> show) where C : Component
        {
            var go = new GameObject(label, typeof(RectTransform));
            BankPlace(go, parent, Vector2.zero, new Vector2(PANEL * 2 - PAD * 2, HIT));
            var text = go.AddComponent<Text>();
            text.fontSize = Mathf.RoundToInt(L);
            string key = PrefPrefix + parent.name + "." + label;
            void Show() => text.text = label + "   " + fmt(read());
            if (PlayerPrefs.HasKey(key)) write(PlayerPrefs.GetFloat(key));
            Show();
            show = v => { write(v); PlayerPrefs.SetFloat(key, read()); PlayerPrefs.Save(); Show(); };
            return go.AddComponent<C>();
        }

        /// <summary>Puts a new bank object under parent, below the one before it, offset by at.</summary>
        static void BankPlace(GameObject go, Transform parent, Vector2 at, Vector2 size)
        {
            int n = parent.childCount;
            float y = 0f;
            if (n > 0 && parent.GetChild(n - 1) is RectTransform last) y = last.anchoredPosition.y - last.sizeDelta.y;
            go.transform.SetParent(parent, false);
            var rt = (RectTransform)go.transform;
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0f, 1f);
            rt.anchoredPosition = new Vector2(PAD + at.x, y + at.y);
            rt.sizeDelta = size;
        }
    }
}
