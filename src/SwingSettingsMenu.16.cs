using System;
using UnityEngine;

namespace Swing.UnityPort
{
    public sealed partial class SwingSettingsMenu : MonoBehaviour
    {
        // The measures of the bank's panel, in its own units: a row's height, a panel's width,
        // the padding inside it, a line of text, the label size and its line spacing.
        private const float HIT = 44f, PANEL = 360f, PAD = 12f, LINE = 22f, L = 18f, LS = 1.2f;

        /// <summary>
        /// A labelled slider under parent, from min to max, over a getter and a setter. txt, when
        /// given, writes the value out; the value is passed through as the getter gives it.
        /// </summary>
        void Slider<T>(Transform parent, string label, float min, float max, Func<T> get, Action<T> set,
                       Func<float, string> txt = null)
            => throw new NotImplementedException("gap");

        /// <summary>A labelled on/off switch under parent, over a getter and a setter.</summary>
        void Toggle(Transform parent, string label, Func<bool> get, Action<bool> set)
            => throw new NotImplementedException("gap");

        /// <summary>A block of text under parent, offset by at and sized by size.</summary>
        void Rect(Transform parent, Vector2 at, Vector2 size, string text, float fontSize)
            => throw new NotImplementedException("gap");
    }
}
