/*
 * Holds global rule values that other code reads, switching between a default set and a chapter
 * set. Indoors, Yard and LastMen each apply the chapter values through Chapter, then set FireCap
 * and EngageSu for that entry point, while Reset restores the defaults. On can only be set inside
 * this class: it is true after any chapter entry point and false after Reset. Fresh runs Reset
 * when Unity registers subsystems, before the first scene loads.
 */
using UnityEngine;

namespace Swing.UnityPort
{
    public static class SwingArmyRules
    {
        public static bool On { get; private set; }

        /// <summary>
        /// Sets every rule except FireCap and EngageSu, so each caller must set those two, or
        /// values from the earlier state remain.
        /// </summary>
        private static void Chapter()
        {
            On = true;
            FootHealth = 34f;
            ArmourHealth = 68f;
            ChaseSu = 20.3f;
            ArmourChaseSu = 10.7f;
            NoFlee = true;
            Tactics = false;
            CorpseSeen = 12f;
            CorpseUnseen = 4f;
            NoCredit = SwingArmy.Police;
            Torches = true;
            ThrowDamage = 80f;
            ThrowLandRadiusSu = 13.5f;
            ThrowAlways = true;
            ThrowMinSu = 20f;
            ThrowConeDeg = 60f;
            SlamCentre = 45f;
            LockReachSu = 304f;
            LockDropSu = 372f;
            SnapDeg = 20f;
            TruckHp = 10f;
            TruckLitAfter = 1.5f;
            WreckBlowsAfter = 1.5f;
        }

        public static void Indoors()
        {
            Chapter();
            FireCap = 4;
            EngageSu = 420f;
        }

        /// <summary>
        /// Yard and LastMen set the same pair, FireCap 6 and EngageSu 1352, against Indoors' 4 and
        /// 420.
        /// </summary>
        public static void Yard()
        {
            Chapter();
            FireCap = 6;
            EngageSu = 1352f;
        }

        public static void LastMen()
        {
            Chapter();
            FireCap = 6;
            EngageSu = 1352f;
        }

        /// <summary>
        /// These values match the field initializers below, so a changed default must be changed in
        /// both places. Calling Reset after any chapter then gives back the exact load-time state.
        /// </summary>
        public static void Reset()
        {
            On = false;
            FootHealth = 100f;
            ArmourHealth = 100f;
            FireCap = 0;
            EngageSu = 420f;
            ChaseSu = 0f;
            ArmourChaseSu = 0f;
            NoFlee = false;
            Tactics = true;
            CorpseSeen = 42.5f;
            CorpseUnseen = 42.5f;
            NoCredit = false;
            Torches = false;
            ThrowDamage = 0f;
            ThrowLandRadiusSu = 0f;
            ThrowAlways = false;
            ThrowMinSu = 45f;
            ThrowConeDeg = 44f;
            SlamCentre = 30f;
            LockReachSu = 95f;
            LockDropSu = 125f;
            SnapDeg = 0f;
            TruckHp = 0f;
            TruckLitAfter = float.PositiveInfinity;
            WreckBlowsAfter = float.PositiveInfinity;
        }

        /// <summary>
        /// Static fields can keep their values between play sessions when domain reload is skipped,
        /// so this puts the defaults back at startup.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Fresh()
        {
            Reset();
        }

        /// <summary>
        /// These are plain public fields, so any code may change them directly, and Chapter and
        /// Reset overwrite them wholesale.
        /// </summary>
        public static float FootHealth = 100f;
        public static float ArmourHealth = 100f;
        public static int FireCap = 0;
        public static float EngageSu = 420f;
        public static float ChaseSu = 0f;
        public static float ArmourChaseSu = 0f;
        public static bool NoFlee = false;
        public static bool Tactics = true;
        public static float CorpseSeen = 42.5f;
        public static float CorpseUnseen = 42.5f;
        public static bool NoCredit = false;
        public static bool Torches = false;
        public static float ThrowDamage = 0f;
        public static float ThrowLandRadiusSu = 0f;
        public static bool ThrowAlways = false;
        public static float ThrowMinSu = 45f;
        public static float ThrowConeDeg = 44f;
        public static float SlamCentre = 30f;
        public static float LockReachSu = 95f;
        public static float LockDropSu = 125f;
        public static float SnapDeg = 0f;
        public static float TruckHp = 0f;
        public static float TruckLitAfter = float.PositiveInfinity;
        public static float WreckBlowsAfter = float.PositiveInfinity;
    }
}
