using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// What the opponents share: the crooks' alarm, the cover a police car gives its officers, free
    /// standing spots and how well the villains fight.
    /// </summary>
    public static class SwingOpponentAI
    {
        /// <summary>The box of a parked police car its officers take cover behind.</summary>
        public struct CoverAnchor
        {
            /// <summary>True while the car is parked and its officers out.</summary>
            public bool ready;
            /// <summary>The car's centre and heading (degrees).</summary>
            public Vector3 pos;
            public float yaw;
            /// <summary>Half its width and half its length.</summary>
            public float halfW, halfL;
        }

        /// <summary>True once a crook has fired: the crooks all know there is a fight.</summary>
        public static bool CrookAlarm;
        /// <summary>Where the alarm was raised.</summary>
        public static Vector3 CrookAlarmSite;
        /// <summary>The car each patrol officer keeps to.</summary>
        public static readonly Dictionary<SwingOpponent, CoverAnchor> PatrolCover = new Dictionary<SwingOpponent, CoverAnchor>();
        /// <summary>True while the police fight him too.</summary>
        public static bool PolicePlayerAggro;
        /// <summary>How well the villains fight, 0 to 1.</summary>
        public static float VillainSkill = 0.5f;
        /// <summary>The beat of a web pull's pulse, cycling 0 to 1.</summary>
        public static float WebPullPhase => Time.time % 1f;

        /// <summary>True when a man at fromX, fromZ can't step to x, z at height y.</summary>
        public static bool FootBlocked(float x, float z, float y, float fromX, float fromZ)
            => throw new System.NotImplementedException("gap");

        /// <summary>Moves spot to the nearest free standing spot; false when there is none near.</summary>
        public static bool FreeStandingSpot(ref Vector3 spot) => throw new System.NotImplementedException("gap");

        /// <summary>True when a man can stand at x, z at height y.</summary>
        public static bool StandingSpotFree(float x, float z, float y) => throw new System.NotImplementedException("gap");
    }
}
