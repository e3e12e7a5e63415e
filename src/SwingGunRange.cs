using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The gun range: its door, the shooting lesson's stages, the shoot house's rooms and the
    /// cover drill, with the rings where each starts and ends. Places are in metres.
    /// </summary>
    public static class SwingGunRange
    {
        /// <summary>One stage of the shooting lesson.</summary>
        public sealed class Stage
        {
            public string name, goal;
            public SwingGunner.Weapon weapon;
            /// <summary>Rounds he starts the stage with.</summary>
            public int startRounds;
            /// <summary>Seconds each target stays up in a patterned stage; 0 or less, all stand at once.</summary>
            public float exposure;
            public List<SwingRangeTarget> targets = new List<SwingRangeTarget>();
        }

        /// <summary>One room of the shoot house; its targets spring up as he enters it.</summary>
        public sealed class Room
        {
            public bool sprung;
            public Bounds box;
            public List<SwingRangeTarget> targets = new List<SwingRangeTarget>();

            /// <summary>True when p stands in the room.</summary>
            public bool Holds(Vector3 p) => box.Contains(p);
        }

        /// <summary>The cover drill's props: two crates and three targets.</summary>
        public sealed class CoverDrill
        {
            public Transform crateA, crateB;
            public SwingRangeTarget red1, red2, blue;
        }

        /// <summary>True once the range is built in this city.</summary>
        public static bool Built { get; private set; }
        public static Vector3 Door { get; private set; }
        public static Vector3 LessonRing { get; private set; }
        public static Vector3 HouseRing { get; private set; }
        public static Vector3 HouseFinish { get; private set; }
        public static readonly List<Stage> Stages = new List<Stage>();
        public static readonly List<Room> Rooms = new List<Room>();
        /// <summary>The cover drill, or null when the house has none.</summary>
        public static CoverDrill Drill { get; private set; }

        /// <summary>True when p is inside the range building.</summary>
        public static bool Holds(Vector3 p)
        {
            if (!Built) return false;
            throw new System.NotImplementedException("gap");
        }

        /// <summary>How open the range's front is near p, 0 shut to 1 in the doorway.</summary>
        public static float FrontOpenNear(Vector3 p)
        {
            if (!Built) return 0f;
            throw new System.NotImplementedException("gap");
        }

        /// <summary>Breaks the drill's crates, once it is done.</summary>
        public static void DrillCratesBreak() { if (Drill != null) throw new System.NotImplementedException("gap"); }
    }
}
