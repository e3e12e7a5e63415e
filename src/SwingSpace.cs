using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Space over the city: the ship 4,200 m up, low gravity on the way and none at the top.
    /// </summary>
    public sealed class SwingSpace : MonoBehaviour
    {
        /// <summary>True while he is in space.</summary>
        public static bool InSpace { get; private set; }
        /// <summary>True while the space map is up.</summary>
        public static bool SpaceMap { get; private set; }
        /// <summary>True while space is on in this city.</summary>
        public static bool Active { get; private set; }
        /// <summary>True once he has found the ship.</summary>
        public static bool Discovered { get; private set; }
        /// <summary>The ship's hangar deck, in metres.</summary>
        public static Vector3 HangarDeck { get; private set; }
        /// <summary>How much of gravity pulls at his height, 1 on the ground.</summary>
        public static float GravityScale { get; private set; } = 1f;
        /// <summary>How much air there is at his height, 1 on the ground.</summary>
        public static float AirScale { get; private set; } = 1f;
        /// <summary>True while he can climb to space (stairs, fire escapes and the hall). Default
        /// from SwingSettingsDialed "world.climb to space".</summary>
        public static bool Climb = true;

        /// <summary>His vertical speed after the ceiling of the sky: at p, vy now, vy at the step's
        /// start, over dt.</summary>
        public static float CeilingVy(Vector3 p, float vy, float startVy, float dt)
        {
            if (!InSpace && GravityScale >= 1f) return vy;
            throw new System.NotImplementedException("gap");
        }

        /// <summary>Starts the game in space mode.</summary>
        public static void EnterSpaceMode() => throw new System.NotImplementedException("gap");
    }
}
