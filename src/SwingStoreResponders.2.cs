using System;
using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    public sealed partial class SwingStoreResponders : MonoBehaviour
    {
        /// <summary>The responses on the street now, live or leaving.</summary>
        private static readonly List<Response> _responses = new List<Response>();

        /// <summary>Sends fire and/or police to an incident at a point; returns whether any went.</summary>
        public static bool DispatchTo(Vector3 at, bool fire, bool police, string what, int floor)
        {
            throw new NotImplementedException("gap");
        }

        /// <summary>How many responses are live on the street.</summary>
        public static int LiveIncidents
        {
            get
            {
                int n = 0;
                foreach (Response r in _responses)
                {
                    if (r.live) n++;
                }
                return n;
            }
        }

        /// <summary>The free gap ahead of a traffic car in its lane, shortened by any responder in
        /// the way. With no response on the street the gap is unchanged.</summary>
        public static float NarrowGapForLane(SwingTraffic.Car c, float gap)
        {
            if (_responses.Count == 0) return gap;
            throw new NotImplementedException("gap");
        }

        /// <summary>The responder's car nearest to a source-unit point within pad, or null; dist is
        /// how far it is.</summary>
        public static SwingTraffic.Car ShellNear(float x, float z, float pad, SwingTraffic.Car skip, out float dist)
        {
            dist = float.MaxValue;
            if (_responses.Count == 0) return null;
            throw new NotImplementedException("gap");
        }

        /// <summary>A blast at a source-unit point strikes the responders' cars in its radius;
        /// returns how many it struck.</summary>
        public static int StrikeAt(Vector3 pointSource, float radiusSource, Vector3 originSource, float force, float lift, float spinAdd, bool falloff)
        {
            if (_responses.Count == 0) return 0;
            throw new NotImplementedException("gap");
        }

        /// <summary>A round from a to b hits someone riding in a responder's car; returns whether it
        /// did.</summary>
        public static bool ShootAboard(Vector3 a, Vector3 b, Vector3 vel, float holeScale, out bool lightOnly)
        {
            lightOnly = false;
            if (_responses.Count == 0) return false;
            throw new NotImplementedException("gap");
        }

        /// <summary>What a responder's car is.</summary>
        private enum Kind { Cruiser, Ambulance, FireTruck }

        /// <summary>One responder's car: its body, its lamps and sounds, and its drive.</summary>
        private sealed class Truck
        {
            public Kind kind;
            public string name = "";
            public float speed;
            public float rate;
            public float phase;
            public Transform root;
            public SwingTraffic.Car shell;
            /// <summary>The van that brought it, when it came as one.</summary>
            public SwingVan van;
            public Collider col;
            public Light light;
            public AudioSource siren;
            public AudioSource motor;
            public AudioLowPassFilter motorLp;
            public string motorClip;
            public float len;
            public float wid;
            public float tall;
            public float wheelR;
            public float wheelBase;
            public Renderer[] flashA, flashB, flashC, flashD;
            public Color colA, colB, colC, colD;
            public Renderer[] barLamps;
            public readonly Transform[] doors = new Transform[4];
            public readonly float[] doorSign = new float[4];
            public readonly float[] doorMax = new float[4];
            public readonly Vector3[] doorOut = new Vector3[4];
            public readonly List<Transform> spin = new List<Transform>();
            public readonly List<Transform> steerers = new List<Transform>();
            public List<MeshRenderer> unbaked;
            public List<GameObject> baked;
            public bool cabinShown;
            public bool driverShown;
            public bool driverIn;
            /// <summary>The responder at its wheel.</summary>
            public Hand wheel;
            public bool wheelDead;
            public bool blown;
            public bool burnt;
            public bool dark;
            public bool parked;
            public bool stuck;
            public bool thrown;
            public bool leaving;
            public bool reverse;
            public bool gone;
            public string goneNote = "";
            public float leaveT;
            public Vector3 leaveFrom;
            public float leaveYaw0;
            public float leaveYaw1;
            public readonly List<Vector2> pts = new List<Vector2>();
            public readonly List<float> acc = new List<float>();
            public float total;
            public float s;
            public float v;
            public float lastV;
            public float steer;
        }

        /// <summary>One responder: where he rides and how he is.</summary>
        private sealed class Hand
        {
            public string name = "";
            public Truck car;
            public bool inCar;
            /// <summary>His body in the seat, while he rides.</summary>
            public SwingCabCrew ride;
            public bool dead;
            public bool talking;
            public float crouch;
        }

        private sealed partial class Response
        {
            const float U = 6.76f;
            const string Mark = "[SWING] responders · ";
            /// <summary>Range of the cruiser's bar light, m.</summary>
            const float AmbulanceSpeed = 9f;
            /// <summary>Seconds of backing out before the drive-off path.</summary>
            const float Brake = 3.2f;
            /// <summary>Twice the braking, m/s²: v² over this is the stopping distance.</summary>
            const float SightWait = 14f;
            /// <summary>How far from the start the drive-off path runs, m.</summary>
            const float RideDropOut = 140f;
            /// <summary>Wheel radius, and the door badge's place along the body, m.</summary>
            const float SirenPeak = 0.36f;
            /// <summary>Size of the door star.</summary>
            const float HoseLevel = 0.2f;
            /// <summary>Red share of the door lettering.</summary>
            const float MotorLevel = 0.05f;
            /// <summary>Where the bar light sits along the roof, m.</summary>
            const float PumpLevel = 0.05f;
            /// <summary>A cruiser's cruising speed, m/s.</summary>
            const float PoliceSpeed = 14f;
            /// <summary>Room kept for the baked meshes of one car.</summary>
            const int MaxRiding = 16;
            static readonly Color Red = new Color(1f, 0.08f, 0.06f);
            static readonly Color Blue = new Color(0.1f, 0.3f, 1f);
            static readonly SwingBystanders.Outfit CopUniform = new SwingBystanders.Outfit
            {
                head = 13212280, chest = 1780298, arms = 1780298, hands = 13212280,
                pelvis = 1383468, legs = 1383468, feet = 855311
            };

            /// <summary>True while the response is on the street.</summary>
            public bool live;
            /// <summary>True when it answers the store, with lights and no siren.</summary>
            public bool store;
            private Transform _root;
            private readonly List<Truck> _trucks = new List<Truck>();
            private readonly List<Hand> _hands = new List<Hand>();
            /// <summary>The street's axis and its cross axis.</summary>
            private Vector3 _ax = Vector3.right, _az = Vector3.forward;
            /// <summary>The way the cars leave along the axis, and the way the traffic flows.</summary>
            private float _dir = 1f, _flow = 1f;
            /// <summary>The near outbound lane and the far lane, across the street.</summary>
            private float _zNearOut, _zFar;
            private bool _anyWreck;
            private bool _blockersDirty;
            private readonly Vector2[] _c4 = new Vector2[4];

            /// <summary>A 0xRRGGBB integer as a colour.</summary>
            static Color Hex(int rgb)
            {
                return new Color((rgb >> 16 & 255) / 255f, (rgb >> 8 & 255) / 255f, (rgb & 255) / 255f);
            }

            /// <summary>A plain lit material; em, when given, makes it glow.</summary>
            static Material Mat(string n, int rgb, float smooth, float metal, Color? em)
            {
                var mat = new Material(Shader.Find("Standard")) { name = n, color = Hex(rgb) };
                mat.SetFloat("_Glossiness", smooth);
                mat.SetFloat("_Metallic", metal);
                if (em.HasValue)
                {
                    mat.EnableKeyword("_EMISSION");
                    mat.SetColor("_EmissionColor", em.Value);
                }
                return mat;
            }

            /// <summary>A child with a mesh and material at a local position, in metres.</summary>
            static Transform Part(Transform parent, string name, Mesh mesh, Material mat, float x, float y, float z)
            {
                var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
                go.transform.SetParent(parent, false);
                go.GetComponent<MeshFilter>().sharedMesh = mesh;
                go.GetComponent<MeshRenderer>().sharedMaterial = mat;
                go.transform.localPosition = new Vector3(x, y, z);
                return go.transform;
            }

            /// <summary>A line of text on a part, facing along yawDeg; null when no text can be made.</summary>
            static Transform Label(Transform parent, string text, Vector3 local, float yawDeg, float size, Color col)
            {
                try
                {
                    var go = new GameObject("Label", typeof(MeshRenderer), typeof(TextMesh));
                    go.transform.SetParent(parent, false);
                    go.transform.localPosition = local;
                    go.transform.localRotation = Quaternion.Euler(0f, yawDeg, 0f);
                    var tm = go.GetComponent<TextMesh>();
                    var font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
                    tm.font = font;
                    tm.text = text;
                    tm.fontSize = 48;
                    tm.characterSize = size / 10f;
                    tm.anchor = TextAnchor.MiddleCenter;
                    tm.color = col;
                    return go.transform;
                }
                catch (Exception)
                {
                    return null;
                }
            }

            /// <summary>Lights a set of lamps in a colour, or puts them out.</summary>
            static void Glow(Renderer[] lamps, Color col, bool on)
            {
                if (lamps == null) return;
                foreach (Renderer r in lamps)
                {
                    if (r == null) continue;
                    Material m = r.material;
                    m.EnableKeyword("_EMISSION");
                    m.SetColor("_EmissionColor", on ? col : Color.black);
                }
            }

            /// <summary>Smoothstep of t clamped to 0..1.</summary>
            static float Smooth(float t)
            {
                t = Mathf.Clamp01(t);
                return t * t * (3f - 2f * t);
            }

            /// <summary>The point at t on the cubic Bezier a, b, c, d.</summary>
            static Vector2 Bez(Vector2 a, Vector2 b, Vector2 c, Vector2 d, float t)
            {
                float u = 1f - t;
                return u * u * u * a + 3f * u * u * t * b + 3f * u * t * t * c + t * t * t * d;
            }

            /// <summary>The yaw, in degrees, that faces along a direction.</summary>
            static float YawOf(Vector3 dir)
            {
                return Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
            }

            /// <summary>A world point in street terms: along the axis, and across it.</summary>
            Vector2 Loc(Vector3 p)
            {
                return new Vector2(Vector3.Dot(p, _ax), Vector3.Dot(p, _az));
            }

            /// <summary>The four corners of a body of a length and width centred at c and heading
            /// along h, in street terms, written into into.</summary>
            static void Corners(Vector2 c, Vector2 h, float len, float wid, Vector2[] into)
            {
                Vector2 f = h * (len * 0.5f);
                Vector2 r = new Vector2(-h.y, h.x) * (wid * 0.5f);
                into[0] = c + f + r;
                into[1] = c + f - r;
                into[2] = c - f - r;
                into[3] = c - f + r;
            }

            /// <summary>Respaces a path to points step apart; acc gets each point's distance along it.</summary>
            static void Resample(List<Vector2> path, float step, List<Vector2> pts, List<float> acc)
            {
                pts.Clear();
                acc.Clear();
                if (path == null || path.Count == 0 || step <= 0f) return;
                pts.Add(path[0]);
                acc.Add(0f);
                float along = 0f, next = step;
                for (int i = 1; i < path.Count; i++)
                {
                    Vector2 a = path[i - 1], b = path[i];
                    float seg = Vector2.Distance(a, b);
                    while (seg > 0f && next <= along + seg)
                    {
                        pts.Add(Vector2.Lerp(a, b, (next - along) / seg));
                        acc.Add(next);
                        next += step;
                    }
                    along += seg;
                }
            }

            /// <summary>Turns the wheels for the car's speed and steers the front ones.</summary>
            static void Wheels(Truck tr, float dt)
            {
                float turn = tr.wheelR > 0f ? tr.v * dt / tr.wheelR * Mathf.Rad2Deg : 0f;
                foreach (Transform t in tr.spin)
                {
                    if (t != null) t.localRotation = t.localRotation * Quaternion.Euler(turn, 0f, 0f);
                }
                foreach (Transform t in tr.steerers)
                {
                    if (t != null) t.localRotation = Quaternion.Euler(0f, tr.steer, 0f);
                }
            }

            // What follows is the responders' drive and the wreck: the traffic issue.

            /// <summary>The road's height under a point.</summary>
            float RoadY(Vector3 p) { throw new NotImplementedException("gap"); }
            /// <summary>Which side the kerb is on, -1 or 1.</summary>
            float KerbSide(Truck tr) { throw new NotImplementedException("gap"); }
            /// <summary>Whether anything stands in the car's way.</summary>
            bool InTheWay(Truck tr) { throw new NotImplementedException("gap"); }
            /// <summary>The distance to a wreck or body ahead within reach, or below zero for none.</summary>
            float DeadAhead(Truck tr, float reach, out Transform what) { throw new NotImplementedException("gap"); }
            /// <summary>The distance to him or what he left ahead within reach, or below zero for none.</summary>
            float HisAhead(Truck tr, float reach, out Transform what) { throw new NotImplementedException("gap"); }
            /// <summary>How many bodies he has left in the street.</summary>
            int HisLeftCount => throw new NotImplementedException("gap");
            /// <summary>The i-th body he left, with its size.</summary>
            Transform HisLeft(int i, out float len, out float wid, out bool car) { throw new NotImplementedException("gap"); }
            /// <summary>Whether a point can be seen from the camera.</summary>
            bool InSight(Vector3 p) { throw new NotImplementedException("gap"); }
            /// <summary>Puts the car at its distance along its path.</summary>
            void PlaceOnPath(Truck tr, float dt, float decel) { throw new NotImplementedException("gap"); }
            /// <summary>Merges the meshes under a root that don't move; keep names what stays live.
            /// Returns how many meshes it made.</summary>
            int Bake(Transform root, Func<Transform, bool> keep, List<MeshRenderer> unbaked, List<GameObject> baked) { throw new NotImplementedException("gap"); }
            /// <summary>Makes a baked car's meshes live again.</summary>
            void Unbake(Truck tr) { throw new NotImplementedException("gap"); }
            /// <summary>Brings the car's body up to date with its root.</summary>
            void Sync(Truck tr) { throw new NotImplementedException("gap"); }
            /// <summary>Leaves the car as a wreck where it lies.</summary>
            void Strand(Truck tr, string why) { throw new NotImplementedException("gap"); }
            /// <summary>Kills the responder at the wheel.</summary>
            void KillAtWheel(Truck tr, Vector3 away, Vector3 at, string why) { throw new NotImplementedException("gap"); }
            /// <summary>A looping sound on a part; lp is its low-pass filter.</summary>
            AudioSource Loop(Transform on, string clip, float minDist, float maxDist, out AudioLowPassFilter lp) { throw new NotImplementedException("gap"); }
        }
    }
}
