using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The route drawn on the map from him to the waypoint.
    /// </summary>
    public static class SwingRoute
    {
        /// <summary>True while there is a route to show.</summary>
        public static bool Showing => Count > 1;
        /// <summary>How many points the route has.</summary>
        public static int Count { get; private set; }
        /// <summary>The route's colour.</summary>
        public static Color Tint => new Color(0.25f, 0.75f, 1f);

        /// <summary>Point i of the route, x and z in source units.</summary>
        public static Vector2 At(int i) => throw new System.NotImplementedException("gap");

        /// <summary>Brings the route up to date for motor; now asks for it this frame.</summary>
        public static void Tick(SwingPlayerMotor motor, bool now) => throw new System.NotImplementedException("gap");
    }
}
