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
        public static bool Holds(Vector3 p) => ZoneOf(p) != null;

        /// <summary>True when x, z (source units) lies on the bridge.</summary>
        public static bool OnBridge(float x, float z)
        {
            if (!Built) return false;
            Vector3 l = _root.InverseTransformPoint(new Vector3(x / U, 0f, z / U));
            return Mathf.Abs(l.x) <= BridgeWidth * 0.5f && l.z >= 0f && l.z <= BridgeLength;
        }

        /// <summary>The zone p is in, or null.</summary>
        public static Zone ZoneOf(Vector3 p)
        {
            if (!Built) return null;
            foreach (var z in _zones) if (z.box.Contains(p)) return z;
            return null;
        }

        /// <summary>Shuts a blast door over the seconds.</summary>
        public static void CloseBlastDoor(int door, float seconds)
        {
            if (!Built || door < 0 || door >= _doors.Count) return;
            var d = _doors[door];
            d.shut = true;
            d.speed = 1f / Mathf.Max(0.01f, seconds);
            Debug.Log("[SWING] dam · blast door " + door + " shutting over " + seconds.ToString("0.0") + " s");
        }

        /// <summary>Puts the dam back as it was built: doors open, props in place.</summary>
        public static void ResetState()
        {
            if (!Built) return;
            foreach (var d in _doors) { d.shut = false; d.t = 0f; d.Place(); }
            for (int i = 0; i < LooseProps.Count; i++)
                if (LooseProps[i] != null) LooseProps[i].SetPositionAndRotation(_propHomes[i].Item1, _propHomes[i].Item2);
        }

        // ---- the build -------------------------------------------------------------------------

        /// <summary>Source units to the metre.</summary>
        const float U = 6.76f;
        /// <summary>The bridge's length and width, m.</summary>
        const float BridgeLength = 120f, BridgeWidth = 10f;
        /// <summary>How far along the island the gate wall and the dam's axis stand, m from the city end.</summary>
        const float GateAlong = 140f, AxisAlong = 175f;
        /// <summary>The chamber's inner radius and height, m; the control room's floor over it.</summary>
        const float ChamberR = 14f, ChamberH = 17.5f, ControlFloor = 6f;
        /// <summary>Width and height of a doorway, m.</summary>
        const float DoorW = 8f, DoorH = 5f;

        /// <summary>The zones: the chamber and the control room.</summary>
        static readonly List<Zone> _zones = new List<Zone>();
        static readonly List<Door> _doors = new List<Door>();
        static readonly List<(Vector3, Quaternion)> _propHomes = new List<(Vector3, Quaternion)>();
        static Transform _root;
        static Material _concrete, _steel, _glass;

        /// <summary>A blast door: its panel, open above its doorway, shut down in it.</summary>
        sealed class Door
        {
            public Transform panel;
            public Vector3 open, closed;
            public bool shut;
            public float t, speed;
            public void Place() => panel.localPosition = Vector3.Lerp(open, closed, t);
        }

        /// <summary>Moves the blast doors that are shutting.</summary>
        sealed class Doors : MonoBehaviour
        {
            void Update()
            {
                foreach (var d in _doors)
                {
                    if (!d.shut || d.t >= 1f || d.panel == null) continue;
                    d.t = Mathf.Min(1f, d.t + d.speed * Time.deltaTime);
                    d.Place();
                }
            }
        }

        /// <summary>Builds the dam with its bridge's city end at cityEnd (on the quay, metres), the
        /// bridge running out along yaw (degrees) to the island: the island's slab, the gate wall, the
        /// chamber with its core, three doorways and the control room's window over it, the roof and
        /// the light mast, the guard posts and the chamber's loose crates. Placeholder shapes.</summary>
        public static void Build(Vector3 cityEnd, float yaw)
        {
            Clear();
            _root = new GameObject("Dam").transform;
            _root.SetPositionAndRotation(cityEnd, Quaternion.Euler(0f, yaw, 0f));
            _root.gameObject.AddComponent<Doors>();
            _concrete = new Material(Shader.Find("Standard")) { name = "DamConcrete", color = new Color(0.6f, 0.6f, 0.58f) };
            _steel = new Material(Shader.Find("Standard")) { name = "DamSteel", color = new Color(0.35f, 0.37f, 0.4f) };
            _glass = new Material(Shader.Find("Standard")) { name = "DamGlass", color = new Color(0.6f, 0.8f, 0.9f, 0.3f) };

            // The bridge, its rails, and the island at its far end, their tops at the street's.
            Solid("Bridge deck", new Vector3(0f, -0.5f, BridgeLength * 0.5f), new Vector3(BridgeWidth, 1f, BridgeLength), _concrete);
            Solid("Bridge rail", new Vector3(-BridgeWidth * 0.5f, 0.55f, BridgeLength * 0.5f), new Vector3(0.3f, 1.1f, BridgeLength), _steel);
            Solid("Bridge rail", new Vector3(BridgeWidth * 0.5f, 0.55f, BridgeLength * 0.5f), new Vector3(0.3f, 1.1f, BridgeLength), _steel);
            Solid("Island", new Vector3(0f, -5f, BridgeLength + 50f), new Vector3(100f, 10f, 100f), _concrete);
            // The gate wall across the island, its gate on the bridge's line.
            float side = (100f - 12f) * 0.5f;
            Solid("Gate wall", new Vector3(-(6f + side * 0.5f), 2.5f, GateAlong), new Vector3(side, 5f, 1f), _concrete);
            Solid("Gate wall", new Vector3(6f + side * 0.5f, 2.5f, GateAlong), new Vector3(side, 5f, 1f), _concrete);
            AddDoor("The gate", new Vector3(0f, 0f, GateAlong), 0f, 12f);

            // The chamber: twelve wall panels round the axis, the way in towards the bridge (180°),
            // the side doors at 90° and 270°, the control room's window at 0°.
            Vector3 axis = new Vector3(0f, 0f, AxisAlong);
            float panel = 2f * (ChamberR + 0.5f) * Mathf.Tan(15f * Mathf.Deg2Rad) + 0.2f;
            for (int i = 0; i < 12; i++)
            {
                float deg = i * 30f;
                var rot = Quaternion.Euler(0f, deg, 0f);
                Vector3 at = axis + rot * new Vector3(0f, 0f, ChamberR + 0.5f);
                bool doorway = deg == 90f || deg == 180f || deg == 270f, window = deg == 0f;
                float from = doorway ? DoorH : 0f;
                if (window)
                {
                    Solid("Chamber wall", at + Vector3.up * (ControlFloor + 0.5f) * 0.5f, new Vector3(panel, ControlFloor + 0.5f, 1f), _concrete, rot);
                    Solid("Control room glass", at + Vector3.up * (ControlFloor + 2f), new Vector3(panel, 3f, 0.1f), _glass, rot);
                    from = ControlFloor + 3.5f;
                }
                Solid("Chamber wall", at + Vector3.up * (from + ChamberH) * 0.5f, new Vector3(panel, ChamberH - from, 1f), _concrete, rot);
                if (doorway) AddDoor("Blast door", axis + rot * new Vector3(0f, 0f, ChamberR + 0.5f), deg, DoorW);
            }
            Solid("Roof", axis + Vector3.up * (ChamberH + 0.5f), new Vector3(34f, 1f, 34f), _concrete);
            Solid("Light mast", axis + Vector3.up * (ChamberH + 3.3f), new Vector3(0.5f, 4.6f, 0.5f), _steel);
            LightTop = T(axis + Vector3.up * (ChamberH + 5.6f));
            var lamp = new GameObject("Mast light").AddComponent<Light>();
            lamp.transform.SetParent(_root, false);
            lamp.transform.position = LightTop;
            lamp.range = 60f;
            // The core on the axis, its jewel over it, and the chamber's own light.
            Solid("Core", axis + Vector3.up * 1.5f, new Vector3(3f, 3f, 3f), _steel);
            ChamberCentre = T(axis);
            JewelCentre = T(axis + Vector3.up * 3.4f);
            var hall = new GameObject("Chamber light").AddComponent<Light>();
            hall.transform.SetParent(_root, false);
            hall.transform.position = T(axis + Vector3.up * 12f);
            hall.range = 30f;
            ChamberDoorAt = T(axis + new Vector3(0f, 0f, -(ChamberR + 0.5f)));

            // The control room behind the window, over the chamber: its floor, the step the men
            // stand on at the glass, its walls and ceiling.
            Vector3 room = axis + new Vector3(0f, ControlFloor, ChamberR + 4f);
            Solid("Control room floor", room + Vector3.down * 0.25f, new Vector3(12f, 0.5f, 6f), _concrete);
            Solid("Control room step", axis + new Vector3(0f, ControlFloor + 0.25f, ChamberR + 1.6f), new Vector3(10f, 0.5f, 1.2f), _steel);
            Solid("Control room back", room + new Vector3(0f, 1.75f, 3f), new Vector3(12f, 3.5f, 0.5f), _concrete);
            Solid("Control room side", room + new Vector3(-6f, 1.75f, 0f), new Vector3(0.5f, 3.5f, 6f), _concrete);
            Solid("Control room side", room + new Vector3(6f, 1.75f, 0f), new Vector3(0.5f, 3.5f, 6f), _concrete);
            Solid("Control room ceiling", room + new Vector3(0f, 3.75f, 0f), new Vector3(12f, 0.5f, 6f), _concrete);
            ControlRoomWindow = T(axis + new Vector3(0f, ControlFloor + 2f, ChamberR + 0.5f));
            ControlRoomWindowNormal = _root.rotation * Vector3.back;
            for (int i = 0; i < 5; i++)
                WindowPosts.Add(new Post { at = T(axis + new Vector3(-4f + 2f * i, ControlFloor, ChamberR + 1.6f)), yaw = yaw + 180f });

            // Where he comes and goes: the bridge's ends and the gate.
            BridgeCityEnd = T(Vector3.zero);
            BridgeIslandEnd = T(new Vector3(0f, 0f, BridgeLength));
            BridgeIslandEndYaw = yaw;
            OutsideGate = T(new Vector3(0f, 0f, GateAlong));
            OutsideGateYaw = yaw;
            // The guards' posts: either side of the bridge's end and of the gate, facing the bridge,
            // and two inside the chamber facing its way in.
            foreach (var (x, z) in new[] { (-7f, BridgeLength + 3f), (7f, BridgeLength + 3f), (-10f, GateAlong + 3f), (10f, GateAlong + 3f) })
                GuardPosts.Add(new Post { at = T(new Vector3(x, 0f, z)), yaw = yaw + 180f });
            foreach (float deg in new[] { 135f, 225f })
                GuardPosts.Add(new Post { at = T(axis + Quaternion.Euler(0f, deg, 0f) * new Vector3(0f, 0f, 11f)), yaw = yaw + 180f });

            // The zones, boxes in the world (the dam is laid along a quarter turn).
            _zones.Add(new Zone { name = "chamber", box = Box(axis + Vector3.up * ChamberH * 0.5f, new Vector3(2f * ChamberR, ChamberH, 2f * ChamberR)) });
            _zones.Add(new Zone { name = "control room", box = Box(room + Vector3.up * 1.75f, new Vector3(12f, 3.5f, 6f)) });

            // The chamber's loose crates, one of them where the signal's scene wants the floor clear.
            Vector3 e = Vector3.back, n = Vector3.right;
            foreach (var (x, z) in new[] { (6.6f, 3.6f), (-5f, 7f), (3f, -8f), (-8f, -4f) })
            {
                var crate = Solid("Chamber crate", axis + e * x + n * z + Vector3.up * 0.5f, Vector3.one, _steel);
                LooseProps.Add(crate);
                _propHomes.Add((crate.position, crate.rotation));
            }
            Built = true;
            Debug.Log("[SWING] dam · built: the bridge from " + BridgeCityEnd.ToString("0") + " to the island at "
                + BridgeIslandEnd.ToString("0") + ", the chamber at " + ChamberCentre.ToString("0") + ", " + _doors.Count + " blast doors, "
                + GuardPosts.Count + " guard posts, " + WindowPosts.Count + " window posts");
        }

        /// <summary>Takes the dam down; a play session starts without it.</summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        public static void Clear()
        {
            if (_root != null) Object.Destroy(_root.gameObject);
            _root = null;
            _zones.Clear(); _doors.Clear(); _propHomes.Clear();
            GuardPosts.Clear(); WindowPosts.Clear(); LooseProps.Clear();
            Built = false;
        }

        /// <summary>A point of the dam's own space in the world.</summary>
        static Vector3 T(Vector3 local) => _root.TransformPoint(local);

        /// <summary>A box of the dam's own space as a box in the world.</summary>
        static Bounds Box(Vector3 local, Vector3 size)
        {
            Vector3 s = _root.rotation * size;
            return new Bounds(T(local), new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
        }

        static Transform Solid(string name, Vector3 local, Vector3 size, Material mat, Quaternion? turn = null)
        {
            var t = SwingPrimitives.Create(_root, name, PrimitiveType.Cube, mat);
            t.localPosition = local;
            t.localRotation = turn ?? Quaternion.identity;
            t.localScale = size;
            t.gameObject.AddComponent<BoxCollider>();
            return t;
        }

        /// <summary>A blast door in the doorway at local, the doorway facing deg (degrees) and width
        /// wide; open, it hangs over the doorway.</summary>
        static void AddDoor(string name, Vector3 local, float deg, float width)
        {
            var rot = Quaternion.Euler(0f, deg, 0f);
            var panel = Solid(name, local + Vector3.up * DoorH * 1.5f, new Vector3(width, DoorH, 0.4f), _steel, rot);
            _doors.Add(new Door { panel = panel, open = panel.localPosition, closed = local + Vector3.up * DoorH * 0.5f });
        }
    }
}
