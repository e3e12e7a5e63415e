using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The character studio, where he picks his suit, skin and headgear.</summary>
    public sealed class SwingCharacterEditor : MonoBehaviour
    {
        /// <summary>True while the studio is open; it owns the screen and the input.</summary>
        public static bool Active { get; private set; }

        /// <summary>How the closet is shown, 1 to 3 (the row's Def is 3).</summary>
        public static int ClosetStyle = 3;

        /// <summary>Dresses him in the saved look: the rig under the player's object, if he has one.</summary>
        public static void WearSaved()
        {
            var motor = FindFirstObjectByType<SwingPlayerMotor>();
            var rig = motor ? motor.GetComponentInChildren<SwingProceduralRig>(true) : null;
            if (rig) SwingCharacterSkin.Apply(rig, SwingCharacterSkin.Load());
        }
    }
}
