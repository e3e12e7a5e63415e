using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The route drawn on the map from him to the waypoint: to the nearest crossing, along the
    /// street grid to the crossing nearest the pin, and on to the pin.
    /// </summary>
    public static class SwingRoute
    {
        const float U = 6.76f;
        /// <summary>How often the route is worked out again when not asked for now, seconds.</summary>
        const float Every = 0.5f;

        static readonly List<Vector2> _pts = new List<Vector2>(8);
        static float _at = -10f;

        /// <summary>True while there is a route to show.</summary>
        public static bool Showing => Count > 1;
        /// <summary>How many points the route has.</summary>
        public static int Count { get; private set; }
        /// <summary>The route's colour.</summary>
        public static Color Tint => new Color(0.25f, 0.75f, 1f);

        /// <summary>Point i of the route, x and z in source units.</summary>
        public static Vector2 At(int i) => _pts[Mathf.Clamp(i, 0, _pts.Count - 1)];

        /// <summary>Brings the route up to date for motor; now asks for it this frame.</summary>
        public static void Tick(SwingPlayerMotor motor, bool now)
        {
            if (!SwingWaypoint.Active || motor == null) { _pts.Clear(); Count = 0; return; }
            if (!now && Time.unscaledTime - _at < Every) return;
            _at = Time.unscaledTime;
            Vector3 p = motor.transform.position * U;
            Vector2 from = new Vector2(p.x, p.z), to = SwingWaypoint.Target;
            _pts.Clear();
            Add(from);
            Vector2 a = Crossing(from), b = Crossing(to);
            // Along the street of the first crossing, then the one of the last.
            Add(a);
            Add(new Vector2(b.x, a.y));
            Add(b);
            Add(to);
            Count = _pts.Count;
        }

        /// <summary>The street crossing nearest a point: streets run at half cells.</summary>
        static Vector2 Crossing(Vector2 q)
        {
            float cx = SwingCityBoxes.CellX, cz = SwingCityBoxes.CellZ;
            return new Vector2((Mathf.Round(q.x / cx - 0.5f) + 0.5f) * cx, (Mathf.Round(q.y / cz - 0.5f) + 0.5f) * cz);
        }

        /// <summary>Adds a point unless it repeats the last one.</summary>
        static void Add(Vector2 q)
        {
            if (_pts.Count > 0 && (_pts[_pts.Count - 1] - q).sqrMagnitude < 0.01f) return;
            _pts.Add(q);
        }
    }
}
