namespace Swing.UnityPort
{
    /// <summary>
    /// The ragdolls' tunables: how hard blows throw a body, its joint limits, its motors and the
    /// shake of its parts.
    /// </summary>
    public static class SwingRagConfig
    {
        /// <summary>A punch's impulse. Default from SwingSettingsDialed "rag.punch force".</summary>
        public static float PunchForce = 66f;
        /// <summary>A kick's impulse.</summary>
        public static float KickForce = 84f;
        /// <summary>A web swing's impulse.</summary>
        public static float WebForce = 90f;
        /// <summary>How far up a blow throws (0 spins it round the feet).</summary>
        public static float Up = 32f;
        /// <summary>True while knees and elbows bend like real ones.</summary>
        public static bool JointAngleLimits = true;
        /// <summary>Knee and elbow max bend, degrees.</summary>
        public static float KneeElbowMaxBend = 150f;
        /// <summary>Knee and elbow hyperextension, degrees past straight.</summary>
        public static float KneeElbowMaxHyper = 6f;
        /// <summary>True while a body doesn't fold through itself.</summary>
        public static bool BodyLimits = true;
        /// <summary>Motors: staggering to keep its feet, arms out to break a fall, writhing when down.</summary>
        public static bool MotorBalance = true, MotorBrace = true, MotorWrithe = true;
        /// <summary>The motors' strength ×: the joints' drive, springs at full reach.</summary>
        public static float MotorStrength = 1f;
        /// <summary>How much the hips, spine, chest and neck quake when hit.</summary>
        public static float ShakeHips = 1f, ShakeSpine = 1f, ShakeChest = 1f, ShakeNeck = 1f;
        /// <summary>How much a hit spins the hips, spine, chest and neck about the back-to-belly
        /// axis, and the hips about the left-to-right axis (QuakeSide).</summary>
        public static float QuakeHips = 0.5f, QuakeSpine = 0.5f, QuakeChest = 0.5f, QuakeNeck = 0.5f, QuakeSide = 0.5f;
        /// <summary>How much the rig is married to his ragdoll when he dies, and when he reels or sprawls.</summary>
        public static float PlayerRigWeight = 0.5f, PlayerReelScatterWeight = 0.5f;
        /// <summary>Ground snap: how long a landing's drop takes, s.</summary>
        public static float DropDuration = 0.15f;
        /// <summary>Ground snap: how long a landing blends, s.</summary>
        public static float GroundSnap = 0.3f;
    }
}
