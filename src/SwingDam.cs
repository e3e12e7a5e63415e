using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The dam on the island, with its bridge to the city, its chamber and control room, its
    /// guard posts, and the hybrid look of its flooded room (SETTINGS &gt; HYBRID). Places are in metres.
    /// </summary>
    public static class SwingDam
    {
        /// <summary>A post a guard stands at: where, and facing which yaw (degrees).</summary>
        public struct Post
        {
            public Vector3 at;
            public float yaw;
            public Quaternion Rotation => Quaternion.Euler(0f, yaw, 0f);
        }

        /// <summary>A zone of the dam (a room, a walkway) that keeps its own rules.</summary>
        public sealed class Zone
        {
            public string name;
            public Bounds box;
        }

        public static bool HybridFirstFish = true;
        public static bool HybridSpots = true;
        public static bool HybridShafts = true;
        public static float HybridFloods = 0.3f;
        public static float HybridRoom = 0.4f;
        public static float HybridCaustics = 0.75f;
        public static float HybridLight = 0.8f;
        public static float HybridFlash = 0.75f;

        /// <summary>True once the dam is built in this city.</summary>
        public static bool Built { get; private set; }

        public static Vector3 BridgeCityEnd { get; private set; }
        public static Vector3 BridgeIslandEnd { get; private set; }
        public static float BridgeIslandEndYaw { get; private set; }
        public static Vector3 OutsideGate { get; private set; }
        public static float OutsideGateYaw { get; private set; }
        /// <summary>The top of the light mast.</summary>
        public static Vector3 LightTop { get; private set; }
        public static Vector3 ChamberCentre { get; private set; }
        public static Vector3 ChamberDoorAt { get; private set; }
        public static Vector3 JewelCentre { get; private set; }
        public static Vector3 ControlRoomWindow { get; private set; }
        public static Vector3 ControlRoomWindowNormal { get; private set; }

        public static readonly List<Post> GuardPosts = new List<Post>();
        public static readonly List<Post> WindowPosts = new List<Post>();
        /// <summary>The loose props of the chamber, that scenes move out of the way.</summary>
        public static readonly List<Transform> LooseProps = new List<Transform>();

        /// <summary>How far under the sea he is, 0 above it to 1 deep.</summary>
        public static float SeaUnder01 { get; private set; }

        /// <summary>True when p is inside the dam.</summary>
        public static bool Holds(Vector3 p)
        {
            if (!Built) return false;
            throw new System.NotImplementedException("gap");
        }

        /// <summary>True when x, z (source units) lies on the bridge.</summary>
        public static bool OnBridge(float x, float z)
        {
            if (!Built) return false;
            throw new System.NotImplementedException("gap");
        }

        /// <summary>The zone p is in, or null.</summary>
        public static Zone ZoneOf(Vector3 p)
        {
            if (!Built) return null;
            throw new System.NotImplementedException("gap");
        }

        /// <summary>Shuts a blast door over the seconds.</summary>
        public static void CloseBlastDoor(int door, float seconds) => throw new System.NotImplementedException("gap");

        /// <summary>Puts the dam back as it was built: doors open, props in place.</summary>
        public static void ResetState() => throw new System.NotImplementedException("gap");
    }
}
