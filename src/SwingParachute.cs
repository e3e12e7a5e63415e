using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The parachute: free fall, the canopy opening, steering and the landing. While it holds him
    /// it owns his body. Style picks the model; "Six" tunes the sixth (the canopy and its cloth),
    /// "Seven" the seventh (a jointed canopy).
    /// </summary>
    public static class SwingParachute
    {
        /// <summary>True while the parachute holds him (falling with it or under the canopy).</summary>
        public static bool Holding { get; private set; }
        /// <summary>True while he falls with the canopy still packed.</summary>
        public static bool FreeFalling { get; private set; }
        /// <summary>His acceleration while free falling, m/s².</summary>
        public static Vector3 Acceleration { get; private set; }

        /// <summary>Which model flies. Default from SwingSettingsDialed "game.parachute style".</summary>
        public static int Style = 7;
        /// <summary>Opening time, s. Default from SwingSettingsDialed "game.parachute 6 · opening time".</summary>
        public static float SixOpenTime = 0.95f;
        /// <summary>Canopy size, m².</summary>
        public static float SixArea = 20f;
        /// <summary>Trim speed, m/s.</summary>
        public static float SixTrim = 11f;
        /// <summary>Turn rate. Default from SwingSettingsDialed "game.parachute 6 · turn rate".</summary>
        public static float SixTurn = 1.3f;
        /// <summary>Bank max, degrees.</summary>
        public static float SixBankMax = 45f;
        /// <summary>Pendulum damping.</summary>
        public static float SixDamp = 0.9f;
        /// <summary>Flare strength.</summary>
        public static float SixFlare = 1f;
        /// <summary>Camera distance, m. Default from SwingSettingsDialed "game.parachute 6 · camera distance".</summary>
        public static float SixCamDist = 23f;
        /// <summary>Camera lag, s. Default from SwingSettingsDialed "game.parachute 6 · camera lag".</summary>
        public static float SixCamLag = 0.35f;
        /// <summary>Collision forgiveness. Default from SwingSettingsDialed "game.parachute 6 · collision forgiveness".</summary>
        public static float SixForgive = 0.5f;
        /// <summary>Turn physics.</summary>
        public static float SixTurnPhys = 0.7f;
        /// <summary>Wind. Default from SwingSettingsDialed "game.parachute 6 · wind".</summary>
        public static float SixWind = 0.15f;
        /// <summary>Flare physics.</summary>
        public static float SixFlarePhys = 0.8f;
        /// <summary>Tracking.</summary>
        public static float SixTrack = 0.8f;
        /// <summary>Pendulum speed.</summary>
        public static float SixSwing = 1.8f;
        /// <summary>Fabric detail, a whole number. Default from SwingSettingsDialed "game.parachute 6 · fabric detail".</summary>
        public static float SixFabDetail = 3f;
        /// <summary>Fabric stiffness.</summary>
        public static float SixFabStiff = 1f;
        /// <summary>Fabric porosity.</summary>
        public static float SixFabPorosity = 0.3f;
        /// <summary>Fabric feedback.</summary>
        public static float SixFabFeed = 0.3f;
        /// <summary>The seventh's bone stiffness.</summary>
        public static float SevenStiff = 60f;
        /// <summary>The seventh's joint limit, degrees.</summary>
        public static float SevenLimit = 40f;
        /// <summary>How much of the seventh's cloth is held to its ribs, 0 to 1.</summary>
        public static float SevenAttach = 0.25f;
        /// <summary>True while the seventh's cloth collides with itself.</summary>
        public static bool SevenSelf = true;

        /// <summary>Lets go of the parachute at once; nothing happens when it doesn't hold him.</summary>
        public static void LetGo()
        {
            if (!Holding) return;
            Holding = false;
            FreeFalling = false;
            Acceleration = Vector3.zero;
        }
    }
}
