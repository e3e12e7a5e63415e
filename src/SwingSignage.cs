using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The city's lit signs and billboards, some of them the Times screens the news plays on.
    /// </summary>
    public sealed class SwingSignage : MonoBehaviour
    {
        /// <summary>Goes up each time the signs are built anew.</summary>
        public static int Built { get; private set; }
        /// <summary>How many boards there are.</summary>
        public static int BoardCount { get; private set; }
        /// <summary>The look of a screen showing a picture.</summary>
        public static Material ScreenLook => throw new System.NotImplementedException("gap");

        /// <summary>Sign glow ×, 1 for as authored.</summary>
        public float glowScale = 1f;
        /// <summary>Sign edge spill ×.</summary>
        public float spillScale = 1f;
        /// <summary>Sign light reach ×.</summary>
        public float reachScale = 1f;

        /// <summary>True when board is a Times screen: its centre, right and facing, width and height.</summary>
        public static bool TimesScreen(int board, out Vector3 centre, out Vector3 right, out Vector3 normal, out float width, out float height)
            => throw new System.NotImplementedException("gap");

        /// <summary>True while board is unbroken.</summary>
        public static bool BoardWhole(int board) => throw new System.NotImplementedException("gap");
    }
}
