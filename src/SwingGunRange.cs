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

        /// <summary>The range building's root, and its box in its own space (door at the origin, +z in).</summary>
        static Transform _root;
        static Bounds _inside;
        /// <summary>Width of the doorway, m.</summary>
        const float DoorWidth = 6f;

        /// <summary>True when p is inside the range building.</summary>
        public static bool Holds(Vector3 p)
        {
            if (!Built) return false;
            return _root != null && _inside.Contains(_root.InverseTransformPoint(p));
        }

        /// <summary>How open the range's front is near p, 0 shut to 1 in the doorway.</summary>
        public static float FrontOpenNear(Vector3 p)
        {
            if (!Built) return 0f;
            // Full in the doorway, falling off over 12 m from it, inside or out.
            Vector3 l = _root.InverseTransformPoint(p);
            float across = Mathf.Max(0f, Mathf.Abs(l.x) - DoorWidth * 0.5f);
            return Mathf.Clamp01(1f - new Vector2(across, l.z).magnitude / 12f);
        }

        /// <summary>Breaks the drill's crates, once it is done.</summary>
        public static void DrillCratesBreak()
        {
            if (Drill == null) return;
            // The crates go from the house; they stand again when the range is built anew.
            foreach (var c in new[] { Drill.crateA, Drill.crateB })
                if (c != null && c.gameObject.activeSelf)
                {
                    SwingSfx.Scene("crate_break", c.position, 1f, 8f);
                    c.gameObject.SetActive(false);
                }
        }

        /// <summary>Builds the range with its door at door, the building running in along yaw
        /// (degrees): a floor, walls with the doorway, the lesson's lanes on the left, the shoot
        /// house's three rooms on the right, and the drill's crates before them. Placeholder shapes.</summary>
        public static void Build(Vector3 door, float yaw)
        {
            Clear();
            _root = new GameObject("GunRange").transform;
            _root.SetPositionAndRotation(door, Quaternion.Euler(0f, yaw, 0f));
            _inside = new Bounds(new Vector3(0f, 3f, 20f), new Vector3(30f, 6f, 40f));
            var wall = new Material(Shader.Find("Standard")) { name = "RangeWall", color = new Color(0.55f, 0.53f, 0.5f) };
            var wood = new Material(Shader.Find("Standard")) { name = "RangeCrate", color = new Color(0.5f, 0.36f, 0.2f) };
            // The floor slab stands on its own, so the range can sit on the quay's edge or a pier.
            Solid("Floor", new Vector3(0f, -0.5f, 20f), new Vector3(30f, 1f, 40f), wall);
            Solid("Back wall", new Vector3(0f, 3f, 40f), new Vector3(30f, 6f, 0.4f), wall);
            Solid("Left wall", new Vector3(-15f, 3f, 20f), new Vector3(0.4f, 6f, 40f), wall);
            Solid("Right wall", new Vector3(15f, 3f, 20f), new Vector3(0.4f, 6f, 40f), wall);
            float side = (30f - DoorWidth) * 0.5f;
            Solid("Front wall, left", new Vector3(-(DoorWidth * 0.5f + side * 0.5f), 3f, 0f), new Vector3(side, 6f, 0.4f), wall);
            Solid("Front wall, right", new Vector3(DoorWidth * 0.5f + side * 0.5f, 3f, 0f), new Vector3(side, 6f, 0.4f), wall);
            // A screen just inside the doorway keeps the street's sight off the rings behind it.
            Solid("Door screen", new Vector3(0f, 3f, 2f), new Vector3(12f, 6f, 0.4f), wall);
            Solid("Lane divider", new Vector3(0f, 1.5f, 24f), new Vector3(0.3f, 3f, 32f), wall);

            Door = _root.position;
            LessonRing = At(-8f, 0f, 5f);
            HouseRing = At(8f, 0f, 5f);
            HouseFinish = At(8f, 0f, 37f);

            // The lesson's stages down the left lanes: each with its weapon, rounds and boards.
            AddStage("PISTOL", "HIT EVERY BOARD", SwingGunner.Weapon.Pistol, 30, 0f, new[] { -12f, -8f, -4f }, 12f);
            AddStage("RIFLE", "HIT EVERY BOARD", SwingGunner.Weapon.Rifle, 60, 0f, new[] { -13f, -10f, -6f, -3f }, 24f);
            AddStage("MOVERS", "HIT THEM AS THEY SHOW", SwingGunner.Weapon.Rifle, 60, 1.6f, new[] { -12f, -8f, -4f }, 30f);
            AddStage("SNIPER", "HIT THE FAR BOARDS", SwingGunner.Weapon.Sniper, 10, 0f, new[] { -11f, -5f }, 38f);

            // The shoot house: three rooms one behind another, each with hostiles and a friendly.
            for (int i = 0; i < 3; i++)
            {
                float z0 = 12f + i * 8.5f;
                // The room's 13 m across and 8 m deep, turned with the building into the world's axes.
                Vector3 size = _root.rotation * new Vector3(13f, 6f, 8f);
                var room = new Room { box = new Bounds(At(8f, 3f, z0 + 4f), new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z))) };
                Solid("House wall " + i, new Vector3(5f, 1.5f, z0), new Vector3(5.5f, 3f, 0.25f), wall);
                Solid("House wall " + i + "b", new Vector3(12.5f, 1.5f, z0), new Vector3(4.5f, 3f, 0.25f), wall);
                room.targets.Add(Board(new Vector3(4f, 0f, z0 + 6f), SwingRangeTarget.Kind.Hostile, false));
                room.targets.Add(Board(new Vector3(12f, 0f, z0 + 7f), SwingRangeTarget.Kind.Hostile, false));
                room.targets.Add(Board(new Vector3(8f, 0f, z0 + 7.5f), SwingRangeTarget.Kind.Friendly, false));
                Rooms.Add(room);
            }

            // The cover drill before the house: two crates, a red behind each, and a blue.
            Drill = new CoverDrill
            {
                crateA = Crate(new Vector3(6f, 0.6f, 8f), wood),
                crateB = Crate(new Vector3(11f, 0.6f, 10f), wood),
                red1 = Board(new Vector3(5f, 0f, 11.5f), SwingRangeTarget.Kind.Hostile, false),
                red2 = Board(new Vector3(12.5f, 0f, 11.5f), SwingRangeTarget.Kind.Hostile, false),
                blue = Board(new Vector3(10f, 0f, 11.5f), SwingRangeTarget.Kind.Friendly, false),
            };
            Built = true;
            Debug.Log("[SWING] gun range · built at " + door.ToString("0") + ": " + Stages.Count + " lesson stages, "
                + Rooms.Count + " house rooms, the cover drill");
        }

        /// <summary>Takes the range down.</summary>
        public static void Clear()
        {
            if (_root != null) Object.Destroy(_root.gameObject);
            _root = null;
            Stages.Clear();
            Rooms.Clear();
            Drill = null;
            Built = false;
        }

        static Vector3 At(float x, float y, float z) => _root.TransformPoint(new Vector3(x, y, z));

        static Transform Solid(string name, Vector3 local, Vector3 size, Material mat)
        {
            var t = SwingPrimitives.Create(_root, name, PrimitiveType.Cube, mat);
            t.localPosition = local;
            t.localScale = size;
            t.gameObject.AddComponent<BoxCollider>();
            return t;
        }

        static Transform Crate(Vector3 local, Material mat) => Solid("Drill crate", local, new Vector3(1.6f, 1.2f, 1.2f), mat);

        static void AddStage(string name, string goal, SwingGunner.Weapon weapon, int rounds, float exposure, float[] xs, float z)
        {
            var stage = new Stage { name = name, goal = goal, weapon = weapon, startRounds = rounds, exposure = exposure };
            foreach (float x in xs) stage.targets.Add(Board(new Vector3(x, 0f, z), SwingRangeTarget.Kind.Hostile, exposure <= 0f));
            Stages.Add(stage);
        }

        /// <summary>A pop-up board standing at local, facing the door.</summary>
        static SwingRangeTarget Board(Vector3 local, SwingRangeTarget.Kind kind, bool practice)
        {
            var go = new GameObject(kind == SwingRangeTarget.Kind.Hostile ? "Board (hostile)" : "Board (friendly)");
            go.transform.SetParent(_root, false);
            go.transform.localPosition = local + Vector3.up * 1.1f;
            go.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            var mat = new Material(Shader.Find("Standard"))
            { name = "Board", color = kind == SwingRangeTarget.Kind.Hostile ? new Color(0.8f, 0.15f, 0.12f) : new Color(0.2f, 0.4f, 0.85f) };
            var face = SwingPrimitives.Create(go.transform, "Face", PrimitiveType.Cube, mat);
            face.localScale = new Vector3(0.6f, 1.8f, 0.05f);
            go.AddComponent<BoxCollider>().size = new Vector3(0.6f, 1.8f, 0.05f);
            var t = go.AddComponent<SwingRangeTarget>();
            t.kind = kind;
            t.practice = practice;
            return t;
        }
    }
}
