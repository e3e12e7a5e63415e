using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>His fists: the combo he is in, its stage and progress, his fight stance and the shake of a blow.</summary>
    public sealed class SwingCombat : MonoBehaviour
    {
        /// <summary>A blow of a combo.</summary>
        public enum Kind { Jab, Punch, Kick }

        /// <summary>True while a blow is thrown.</summary>
        public bool Active { get; private set; }
        /// <summary>The blow thrown.</summary>
        public Kind ComboKind { get; private set; }
        /// <summary>The combo's stage, from 0.</summary>
        public int Stage { get; private set; }
        /// <summary>How far the blow has gone, 0 to 1.</summary>
        public float Progress { get; private set; }
        /// <summary>How far he stands in his fight stance, 0 to 1.</summary>
        public float FightStance { get; private set; }
        /// <summary>True when he leads with his right.</summary>
        public bool Southpaw { get; private set; }
        /// <summary>True while a blow turns him to face FacingOverrideYaw.</summary>
        public bool FacingOverride { get; private set; }
        public float FacingOverrideYaw { get; private set; }

        float _shake;

        /// <summary>Raises the camera shake to at least amount.</summary>
        public void RaiseShake(float amount) { _shake = Mathf.Max(_shake, amount); }

        /// <summary>Which side leads a web strike at a combo stage: below 0 the left, else the right.</summary>
        public static float WebLeadSide(int stage) => throw new System.NotImplementedException("gap");
    }
}
