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

        /// <summary>True once a crook has fired: the crooks all know there is a fight, till it is over.</summary>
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

        /// <summary>How wide a man stands, source units.</summary>
        const float Girth = 2.2f;
        /// <summary>The highest step up he takes in one stride (a kerb is 1.5).</summary>
        const float StepUp = 3f;

        /// <summary>True when a man at fromX, fromZ can't step to x, z at height y.</summary>
        public static bool FootBlocked(float x, float z, float y, float fromX, float fromZ)
        {
            // A step out of a spot that is already blocked is let through when it leaves the
            // blocker, so a man stood up inside one can walk out of it.
            if (StandingSpotFree(x, z, y)) return SwingCityBoxes.StreetSurfaceHeightAt(x, z) - y > StepUp;
            return StandingSpotFree(fromX, fromZ, y) || BlockerDepth(x, z, y) >= BlockerDepth(fromX, fromZ, y);
        }

        /// <summary>Moves spot to the nearest free standing spot; false when there is none near.</summary>
        public static bool FreeStandingSpot(ref Vector3 spot)
        {
            float y = SwingCityBoxes.StreetSurfaceHeightAt(spot.x, spot.z);
            if (StandingSpotFree(spot.x, spot.z, y)) { spot.y = y; return true; }
            // Rings out to 40 u, twelve bearings each, nearest first.
            for (float r = 4f; r <= 40f; r += 4f)
                for (int b = 0; b < 12; b++)
                {
                    float a = b * Mathf.PI / 6f + r * 0.1f;
                    float x = spot.x + Mathf.Cos(a) * r, z = spot.z + Mathf.Sin(a) * r;
                    float gy = SwingCityBoxes.StreetSurfaceHeightAt(x, z);
                    if (!StandingSpotFree(x, z, gy)) continue;
                    spot = new Vector3(x, gy, z);
                    return true;
                }
            return false;
        }

        /// <summary>True when a man can stand at x, z at height y.</summary>
        public static bool StandingSpotFree(float x, float z, float y)
        {
            // His knees and chest both have to be clear of the city's boxes.
            if (SwingCityBoxes.BlocksWalker(x, z, y + 2f, Girth) || SwingCityBoxes.BlocksWalker(x, z, y + 9f, Girth)) return false;
            if (SwingWalkBlockers.Blocked(x, z, y, 0.3f, false)) return false;
            if (SwingTraffic.CarAt(x, z, null, Girth) != null) return false;
            return !SwingLooseCars.LooseCarAt(x, z, Girth);
        }

        /// <summary>How many of the rings round x, z (4 u apart, out to 12 u) are blocked: how deep
        /// into a blocker the spot is.</summary>
        static int BlockerDepth(float x, float z, float y)
        {
            int n = 0;
            for (float r = 4f; r <= 12f; r += 4f)
                for (int b = 0; b < 8; b++)
                {
                    float a = b * Mathf.PI / 4f;
                    if (!StandingSpotFree(x + Mathf.Cos(a) * r, z + Mathf.Sin(a) * r, y)) n++;
                }
            return n;
        }
    }
}
