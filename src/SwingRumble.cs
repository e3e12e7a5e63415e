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
        {
            if (!Enabled || seconds <= 0f) return;
            float now = UnityEngine.Time.unscaledTime;
            // A stronger pulse replaces a weaker one still running; a weaker one waits its turn.
            if (now < Until && low + high < Low + High) return;
            // The PlayStation pad's motors are scaled by their own setting.
            float gain = SwingPrompt.PlayStation ? PsGain : 1f;
            Low = UnityEngine.Mathf.Clamp01(low * gain);
            High = UnityEngine.Mathf.Clamp01(high * gain);
            From = now + UnityEngine.Mathf.Max(0f, delay);
            Until = From + seconds + UnityEngine.Mathf.Max(0f, fade);
        }

        /// <summary>The motors' speeds of the last pulse, and when it starts and ends (unscaled time).</summary>
        public static float Low { get; private set; }
        public static float High { get; private set; }
        public static float From { get; private set; }
        public static float Until { get; private set; }

        /// <summary>The rumble of catching something.</summary>
        public static void Catch() => Pulse(0.45f, 0.3f, 0.12f, 0f, 0.08f);

        /// <summary>The rumble of a slam.</summary>
        public static void Slam() => Pulse(0.9f, 0.6f, 0.3f, 0f, 0.2f);

        /// <summary>The rumble of a blow; heavy for the last of a combo.</summary>
        public static void Strike(bool heavy) => Pulse(heavy ? 0.7f : 0.35f, heavy ? 0.5f : 0.45f, heavy ? 0.18f : 0.08f, 0f, heavy ? 0.1f : 0.04f);

        /// <summary>The rumble of a web shot from a hand.</summary>
        public static void WebShot(bool left) => Pulse(left ? 0.15f : 0.05f, left ? 0.05f : 0.15f, 0.06f);

        /// <summary>The rumble of a web catching.</summary>
        public static void WebCatch(bool left) => Pulse(left ? 0.35f : 0.2f, left ? 0.2f : 0.35f, 0.1f, 0f, 0.05f);

        /// <summary>The rumble of topping out a climb.</summary>
        public static void ClimbTopOut() => Pulse(0.4f, 0.3f, 0.15f, 0f, 0.1f);
    }
}
