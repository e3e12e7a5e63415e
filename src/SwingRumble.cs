namespace Swing.UnityPort
{
    /// <summary>
    /// The pad's rumble for blows, catches and the web.
    /// </summary>
    public static class SwingRumble
    {
        /// <summary>True while the pad rumbles.</summary>
        public static bool Enabled = true;
        /// <summary>The PlayStation pad's rumble, 1 for full.</summary>
        public static float PsGain = 1f;

        /// <summary>A rumble: low and high motors, for seconds, with delay and fade.</summary>
        public static void Pulse(float low, float high, float seconds, float delay = 0f, float fade = 0f)
            => throw new System.NotImplementedException("gap");

        /// <summary>The rumble of catching something.</summary>
        public static void Catch() => throw new System.NotImplementedException("gap");

        /// <summary>The rumble of a slam.</summary>
        public static void Slam() => throw new System.NotImplementedException("gap");

        /// <summary>The rumble of a blow; heavy for the last of a combo.</summary>
        public static void Strike(bool heavy) => throw new System.NotImplementedException("gap");

        /// <summary>The rumble of a web shot from a hand.</summary>
        public static void WebShot(bool left) => throw new System.NotImplementedException("gap");

        /// <summary>The rumble of a web catching.</summary>
        public static void WebCatch(bool left) => throw new System.NotImplementedException("gap");

        /// <summary>The rumble of topping out a climb.</summary>
        public static void ClimbTopOut() => throw new System.NotImplementedException("gap");
    }
}
