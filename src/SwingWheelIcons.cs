using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The ability wheel's icons.
    /// </summary>
    public static class SwingWheelIcons
    {
        /// <summary>The icons' art is not in the build: each ability gets a blank placeholder of this many pixels a side.</summary>
        const int Size = 64;
        static readonly Dictionary<string, Texture2D> _icons = new Dictionary<string, Texture2D>();

        /// <summary>The icon of the named ability.</summary>
        public static Texture2D Ability(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (_icons.TryGetValue(name, out var tex) && tex) return tex;
            tex = new Texture2D(Size, Size, TextureFormat.RGBA32, false) { name = "Icon_" + name, hideFlags = HideFlags.HideAndDontSave };
            var clear = new Color32[Size * Size];
            tex.SetPixels32(clear);
            tex.Apply(false, false);
            _icons[name] = tex;
            return tex;
        }
    }
}
