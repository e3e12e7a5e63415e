using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>Bodies fading away: how far each one has faded, and putting it back whole.</summary>
    public static class SwingCorpseFade
    {
        static readonly Dictionary<Transform, float> _alpha = new Dictionary<Transform, float>();

        /// <summary>True while the body is fading.</summary>
        public static bool IsFading(Transform root) => root != null && _alpha.ContainsKey(root);

        /// <summary>How much of the body is still seen, 1 = whole.</summary>
        public static float AlphaOf(Transform root) => root != null && _alpha.TryGetValue(root, out var a) ? a : 1f;

        /// <summary>Shows the body faded to alpha.</summary>
        public static void Apply(Transform root, float alpha)
        {
            if (root == null) return;
            alpha = Mathf.Clamp01(alpha);
            _alpha[root] = alpha;
            // Gone all the way, the body is not drawn at all.
            foreach (var r in root.GetComponentsInChildren<Renderer>(true))
            {
                r.enabled = alpha > 0f;
                var m = r.material;
                if (m == null) continue;
                Color c = m.color;
                c.a = alpha;
                m.color = c;
            }
        }

        /// <summary>Shows the body whole again and stops its fade.</summary>
        public static void Release(Transform root)
        {
            if (root == null || !_alpha.ContainsKey(root)) return;
            Apply(root, 1f);
            _alpha.Remove(root);
        }
    }
}
