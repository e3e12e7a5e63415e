using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// A window pane of the apartment tower. A shot breaks it open, and an open pane is a way in
    /// or out that he can climb through.
    /// </summary>
    public sealed class SwingApartmentGlass : MonoBehaviour
    {
        static readonly List<SwingApartmentGlass> _all = new List<SwingApartmentGlass>();

        /// <summary>The pane's width vector, in metres, along the wall.</summary>
        Vector3 _across;
        bool _broken;

        /// <summary>Sets the pane's width vector (metres).</summary>
        public void Configure(Vector3 across) { _across = across; }

        void OnEnable() { if (!_all.Contains(this)) _all.Add(this); }
        void OnDisable() { _all.Remove(this); }

        /// <summary>A round meets this pane.</summary>
        public void Shot(Vector3 at, Vector3 dir, SwingGlassCracks.Round round) => throw new System.NotImplementedException("gap");

        /// <summary>How open the air is near p: 1 beside a broken pane, 0 with none within reach.</summary>
        public static float OpeningNear(Vector3 p, float reach)
        {
            float best = 0f;
            foreach (var g in _all)
            {
                if (g == null || !g._broken) continue;
                float d = Vector3.Distance(g.transform.position, p);
                if (d < reach) best = Mathf.Max(best, 1f - d / reach);
            }
            return best;
        }

        /// <summary>Breaks every pane a round from a to b (metres) passes through.</summary>
        public static void ShootOpenAlong(Vector3 a, Vector3 b, SwingGlassCracks.Round round) { if (_all.Count > 0) throw new System.NotImplementedException("gap"); }

        /// <summary>
        /// True when a broken pane is within reach ahead of p along fwd; opening is its centre,
        /// outward the way out through it and sillY the height of its sill.
        /// </summary>
        public static bool TryFindOpening(Vector3 p, Vector3 fwd, float reach, out Vector3 opening, out Vector3 outward, out float sillY)
        {
            opening = default; outward = default; sillY = 0f;
            foreach (var g in _all)
                if (g != null && g._broken) throw new System.NotImplementedException("gap");
            return false;
        }
    }
}
