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

        /// <summary>Sets the pane's width vector (metres); pigeons perch on its sill.</summary>
        public void Configure(Vector3 across) { _across = across; SwingPigeons.Perch(GetComponent<Renderer>(), 2); }

        /// <summary>True once the pane is broken open.</summary>
        public bool Broken => _broken;

        void OnEnable() { if (!_all.Contains(this)) _all.Add(this); }
        void OnDisable() { _all.Remove(this); }

        /// <summary>A round meets this pane.</summary>
        /// <remarks>Any round breaks it open: the pane is gone, its frame an opening.</remarks>
        public void Shot(Vector3 at, Vector3 dir, SwingGlassCracks.Round round) => Break(at, "a " + round.ToString().ToLowerInvariant() + " round");

        /// <summary>Breaks the pane open at at, by what broke it ("he", "a rifle round"): teeth of
        /// glass are left in its frame.</summary>
        public void Break(Vector3 at, string by)
        {
            if (_broken) return;
            _broken = true;
            var c = GetComponent<Collider>();
            if (c != null) c.enabled = false;
            var r = GetComponent<Renderer>();
            SwingGlassShards.LeaveTeeth(r);
            if (r != null) r.enabled = false;
            Debug.Log($"[SWING] apartment glass · {by} breaks a pane open at ({at.x:0.0}, {at.y:0.0}, {at.z:0.0})");
        }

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
        public static void ShootOpenAlong(Vector3 a, Vector3 b, SwingGlassCracks.Round round)
        {
            Vector3 d = b - a;
            float len = d.magnitude;
            if (len < 1e-6f) return;
            var ray = new Ray(a, d / len);
            for (int i = _all.Count - 1; i >= 0; i--)
            {
                var g = _all[i];
                if (g == null || g._broken) continue;
                var c = g.GetComponent<Collider>();
                if (c != null && c.Raycast(ray, out var hit, len)) g.Shot(hit.point, ray.direction, round);
            }
        }

        /// <summary>
        /// True when a broken pane is within reach ahead of p along fwd; opening is its centre,
        /// outward the way out through it and sillY the height of its sill.
        /// </summary>
        public static bool TryFindOpening(Vector3 p, Vector3 fwd, float reach, out Vector3 opening, out Vector3 outward, out float sillY)
        {
            opening = default; outward = default; sillY = 0f;
            float best = float.MaxValue;
            foreach (var g in _all)
            {
                if (g == null || !g._broken) continue;
                Vector3 c = g.transform.position;
                // The nearest point of the pane's width to him, on the level.
                // The width was given in the frame the pane stands in (the tower's plan).
                Vector3 half = (g.transform.parent != null ? g.transform.parent.TransformVector(g._across) : g._across) * 0.5f;
                Vector3 along = half.sqrMagnitude > 1e-8f ? half.normalized : Vector3.right;
                float k = Mathf.Clamp(Vector3.Dot(p - c, along), -half.magnitude, half.magnitude);
                Vector3 near = c + along * k;
                Vector3 to = near - p;
                to.y = 0f;
                float dist = to.magnitude;
                if (dist > reach || dist >= best) continue;
                // Ahead of him, not behind or beside.
                if (dist > 0.05f && Vector3.Dot(to / dist, fwd.normalized) < 0.5f) continue;
                // Out is across the pane, the way from him through it.
                Vector3 n = Vector3.Cross(Vector3.up, along).normalized;
                if (Vector3.Dot(n, c - p) < 0f) n = -n;
                var r = g.GetComponent<Renderer>();
                best = dist;
                opening = c;
                outward = n;
                sillY = r != null ? r.bounds.min.y : c.y;
            }
            return best < float.MaxValue;
        }
    }
}
