using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// His health: the rounds he can take with and without powers, going down, and where he comes
    /// back.
    /// </summary>
    public sealed class SwingPlayerDamage : MonoBehaviour
    {
        /// <summary>The one on his body, or null.</summary>
        public static SwingPlayerDamage Instance { get; private set; }
        /// <summary>True while he is down and dead.</summary>
        public static bool Dead { get; private set; }
        /// <summary>Rounds to kill him with powers.</summary>
        public static float HealthPowered = 6f;
        /// <summary>Rounds to kill him without powers.</summary>
        public static float HealthHuman = 3f;
        /// <summary>True while he can't die with powers (for testing).</summary>
        public static bool SuperLife;

        void Awake() { Instance = this; }
        void OnDestroy() { if (Instance == this) Instance = null; }

        /// <summary>Forgets the safe spot he comes back at.</summary>
        public static void ForgetSafeSpot() => throw new System.NotImplementedException("gap");
    }
}
