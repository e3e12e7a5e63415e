using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// His state in a fight, on his body: the shake of a blow, knocked down and locked out of
    /// control, and the rounds that hit him.
    /// </summary>
    public sealed class SwingPlayerCombatState : MonoBehaviour
    {
        /// <summary>True while he is knocked down.</summary>
        public bool IsDown { get; private set; }
        /// <summary>True while a blow or a fall holds him still.</summary>
        public bool ControlLocked { get; private set; }
        /// <summary>His feet, in source units.</summary>
        public Vector3 SourcePos => transform.position * SwingPlayerMotor.SourceUnitsPerMetre;

        /// <summary>Adds amount (0 to 1) to the camera's shake.</summary>
        public void AddShake(float amount) => throw new System.NotImplementedException("gap");

        /// <summary>The rival's punch lands on him from the way nx, nz; heavy for the last of a combo.</summary>
        public void TakeRivalBlow(float nx, float nz, bool heavy) => throw new System.NotImplementedException("gap");

        /// <summary>He flinches for seconds.</summary>
        public void Flinch(float seconds) => throw new System.NotImplementedException("gap");

        /// <summary>A round hits him from the way nx, nz; rifle for a rifle's. Returns true when the
        /// round flies on past him.</summary>
        public bool TakeBullet(float nx, float nz, bool rifle) => throw new System.NotImplementedException("gap");
    }
}
