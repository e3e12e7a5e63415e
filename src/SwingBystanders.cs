using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The people on the street: each walker, what hits them, who gets the blame, how they see
    /// him (his fame), and the people sitting in cars. Places are in source units.
    /// </summary>
    public sealed class SwingBystanders : MonoBehaviour
    {
        /// <summary>Whose side a person is on, for the blame.</summary>
        public enum Side { Civilian, Officer }

        /// <summary>What struck someone.</summary>
        public enum Harm { Web, Car, Blast }

        /// <summary>A walker's look and loyalties.</summary>
        public sealed class Ped
        {
            /// <summary>Whose side a walker takes in a fight.</summary>
            public enum Side { None, Rival }
        }

        /// <summary>A uniform's colours per body part, as 0xRRGGBB.</summary>
        public sealed class Outfit
        {
            public int head, chest, arms, hands, pelvis, legs, feet;
        }

        /// <summary>One person on the street.</summary>
        public sealed class Civ
        {
            public Transform root;
            /// <summary>The feet, and the chest, in source units.</summary>
            public Vector3 pos, chest;
            public float scale = 1f;
            public SwingEnemyMesh mesh;
            /// <summary>The shirt's material, for the colour of the cloth a round carries.</summary>
            public Material shirt;
            /// <summary>"stand", "ragdoll", ...</summary>
            public string state = "stand";
            public bool isDead, posted, routeActive, wasHeld, mark;
            public float hitCd, downT, pullVX, pullVZ, moveSpeed, panicT, facing;
            public Ped.Side side;
        }

        /// <summary>A blow that can reach people seated in cars: where, how far, which way, how hard, and whose.</summary>
        public struct SeatBlow
        {
            public Vector3 at, dir;
            public float reach, cone, force, up, cost;
            public Harm harm;
            public bool his;
            public string why;
            /// <summary>The car not to strike (his own), or null.</summary>
            public Transform @not;
            /// <summary>The one body it is aimed at, or null for any.</summary>
            public Transform only;

            /// <summary>True when the blow can reach into cars; seated says whether seated people are the ones asked about.</summary>
            public bool Reaches(bool seated) => throw new System.NotImplementedException("gap");
            /// <summary>How far into the blow p lies (0 at its heart, 1 at its edge), or below 0 out of it.</summary>
            public float Near(Vector3 p, float pad, bool cone) => throw new System.NotImplementedException("gap");
            /// <summary>True when the blow kills at this depth into it.</summary>
            public bool LethalAt(float near) => throw new System.NotImplementedException("gap");
            /// <summary>The fraction of a man's health the blow takes at this depth.</summary>
            public float ManAt(float near) => throw new System.NotImplementedException("gap");
            /// <summary>The way the blow throws someone at p.</summary>
            public Vector3 Way(Vector3 p) => throw new System.NotImplementedException("gap");
        }

        /// <summary>The bystanders in the scene, or null.</summary>
        public static SwingBystanders Instance { get; private set; }

        /// <summary>Fame on: civilians know his name.</summary>
        public static bool FameOn = true;
        /// <summary>Fame is held at its most after this many (fame units).</summary>
        public static float FameFullAt = 30f;
        /// <summary>How far people notice him, in metres.</summary>
        public static float FameReach = 20f;
        /// <summary>At how much fame fans rush him most.</summary>
        public static float FameFansMost = 0.5f;
        /// <summary>The fan chance test: 0 all, 1 none.</summary>
        public static float FameTest = 0.5f;
        /// <summary>How much gore a runner-down slam makes, 1 = 100% (game.slam gore = 45).</summary>
        public static float SlamGore = 0.45f;

        /// <summary>The fan-rush row's label for a fame level.</summary>
        public static string FameName(float v) => v < 0.005f ? "any fame" : "fame " + Mathf.RoundToInt(v * 100f) + "%";

        /// <summary>Everyone on the street.</summary>
        public readonly List<Civ> Civs = new List<Civ>();
        /// <summary>How many cameo walkers stand about the busy corners.</summary>
        public int cameos = 60;

        void Awake() { Instance = this; }
        void OnDestroy() { if (Instance == this) Instance = null; }

        static Civ Nearest(float x, float y, float z, float r, bool down)
        {
            var me = Instance;
            if (me == null) return null;
            Civ best = null;
            float bestD = r * r;
            foreach (var c in me.Civs)
            {
                if (c == null || c.root == null || (c.state != "stand") != down) continue;
                float dx = c.pos.x - x, dz = c.pos.z - z;
                if (y < c.pos.y - 1f || y > c.pos.y + 16f * c.scale) continue;
                float d = dx * dx + dz * dz;
                if (d < bestD) { bestD = d; best = c; }
            }
            return best;
        }

        /// <summary>The standing person within r of x, z whose height span holds y, or null.</summary>
        public static Civ CivAt(float x, float y, float z, float r) => Nearest(x, y, z, r, false);

        /// <summary>The person down (fallen or dead) within r of x, z, or null.</summary>
        public static Civ DownAt(float x, float y, float z, float r) => Nearest(x, y, z, r, true);

        /// <summary>The person down that a round from from to to meets, or null; end is where.</summary>
        public static Civ DownAlong(Vector3 from, Vector3 to, float hole, bool his, out Vector3 end)
        {
            end = to;
            if (Instance == null || Instance.Civs.Count == 0) return null;
            throw new System.NotImplementedException("gap");
        }

        /// <summary>Hits a person: the push dx, dz, force and lift; lethal kills, head and region say where.</summary>
        public static void Hit(Civ c, float dx, float dz, float force, float up, bool lethal = false, bool head = false, int region = -1, bool gore = true) => throw new System.NotImplementedException("gap");

        /// <summary>His blow on a person; true when it counts as his fair doing.</summary>
        public static bool HisBlow(Civ c, float dx, float dz, float force, float up, bool thrown, float delay = 0f) => throw new System.NotImplementedException("gap");

        /// <summary>Puts a person's hurt or death on his record: cost and why, at at (metres).</summary>
        public static void ByHim(Civ c, bool dead, float cost, string why, Vector3 at) => throw new System.NotImplementedException("gap");

        /// <summary>Puts the hurt or death of someone of a side on his record.</summary>
        public static void ByHim(Side side, bool dead, bool killed, float cost, string why, Vector3 at) => throw new System.NotImplementedException("gap");

        /// <summary>A blow reaches people seated in cars; returns how many it struck.</summary>
        public static int HitSeated(SeatBlow b) => throw new System.NotImplementedException("gap");

        /// <summary>A blow at at within reach reaches people seated in cars; returns how many it struck.</summary>
        public static int HitSeated(Vector3 at, float reach, float dx, float dz, float force, float up, bool lethal, Harm harm,
            bool his, float cost, string why, bool thrown = false, Transform not = null)
            => HitSeated(new SeatBlow { at = at, reach = reach, dir = new Vector3(dx, 0f, dz), force = force, up = up,
                harm = harm, his = his, cost = cost, why = why, @not = not });

        /// <summary>True when the officer can take the blow in his seat now.</summary>
        public static bool SeatReady(SwingOpponent officer, in SeatBlow b) => throw new System.NotImplementedException("gap");

        /// <summary>An officer in his seat is hurt or killed by the blow.</summary>
        public static void SeatHurt(SwingOpponent officer, in SeatBlow b, Side side, bool thrown, bool dead, Vector3 at, bool flinch) => throw new System.NotImplementedException("gap");

        /// <summary>Makes the person a ragdoll to throw; null when they can't be one.</summary>
        public static SwingRigRagdoll EnsureRagdoll(Civ c, bool now) => throw new System.NotImplementedException("gap");

        /// <summary>Scatters the people around x, z.</summary>
        public static void TriggerAlert(float x, float z) { if (Instance != null) throw new System.NotImplementedException("gap"); }

        /// <summary>True when p can't be seen from the camera.</summary>
        public static bool HiddenFromView(Vector3 p) => throw new System.NotImplementedException("gap");

        /// <summary>True when a thing of the radius at p is out of sight of the camera.</summary>
        public static bool OutOfSight(Vector3 p, float radius) => throw new System.NotImplementedException("gap");

        /// <summary>True when he is near Times Square, where the crowds are.</summary>
        public static bool NearTimesSquare() => throw new System.NotImplementedException("gap");

        /// <summary>Shortens a car's gap ahead for the walkers crossing its lane.</summary>
        public static float WalkerGapForLane(SwingTraffic.Car c, float gap) => Instance == null || Instance.Civs.Count == 0 ? gap : throw new System.NotImplementedException("gap");
    }
}
