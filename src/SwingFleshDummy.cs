using System;
using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Wounds on bodies built of flesh: rounds that open holes in a standing body, in the
    /// crossfire, along a line, and into a body that is already down.
    /// </summary>
    public sealed class SwingFleshDummy : MonoBehaviour
    {
        /// <summary>Above 0 while the hits dealt are not rounds (a web strike), so no bullet holes open.</summary>
        public static int NotARound;

        /// <summary>Source units a metre.</summary>
        const float U = 6.76f;
        /// <summary>How near a node's middle a round must pass to strike the body, metres.</summary>
        const float LimbRadius = 0.3f;
        /// <summary>Seconds a wound takes to open full.</summary>
        const float OpenTime = 0.25f;
        /// <summary>The wounds that tear a body apart.</summary>
        const int RuinAt = 14;

        sealed class Wound { public Transform mark; public float born, size; }
        sealed class Body { public readonly List<Wound> wounds = new List<Wound>(); public bool ruined; }

        static readonly Dictionary<Transform, Body> _bodies = new Dictionary<Transform, Body>();
        static readonly HashSet<SwingEnemyMesh> _kept = new HashSet<SwingEnemyMesh>();
        static readonly Dictionary<SwingEnemyMesh, SwingOpponent> _keptOf = new Dictionary<SwingEnemyMesh, SwingOpponent>();
        static Material _woundMat;

        /// <summary>A round opens a hole in the body; ruined runs once it is torn apart.</summary>
        public static void Shot(SwingEnemyMesh f, Vector3 at, Vector3 dir, float hole, Color cloth, Action ruined = null, Action killed = null, Action hurt = null)
        {
            if (!Open(f, at, hole, ruined)) return;
            // A round to the head kills outright; one to the body hurts.
            if (InHead(f, at)) killed?.Invoke();
            else hurt?.Invoke();
        }

        /// <summary>A round from someone else's gun passes through the body.</summary>
        public static void Crossfire(SwingEnemyMesh f, Vector3 at, Vector3 dir, float hole, Color cloth, Action ruined = null, Action hurt = null)
        {
            // Only a stray round through the head does him the grave harm.
            if (Open(f, at, hole, ruined) && InHead(f, at)) hurt?.Invoke();
        }

        static bool InHead(SwingEnemyMesh f, Vector3 at)
            => f.Rig != null && f.Rig.BoneHead != null && Vector3.Distance(at, f.Rig.BoneHead.position) < LimbRadius;

        /// <summary>True when the line a to b passes through the body; p0 is where it enters.</summary>
        public static bool LineOn(SwingEnemyMesh f, Color cloth, SwingRigRagdoll rag, Vector3 a, Vector3 b, out Vector3 p0)
        {
            p0 = b;
            if (rag != null) return Nearest(rag.N, a, b, LimbRadius, out p0, out _);
            if (f == null || f.Rig == null || !f.Rig.RigBuilt) return false;
            var joints = f.Rig.ReadRagdollJointsSource();
            return Nearest(joints, a, b, LimbRadius, out p0, out _);
        }

        /// <summary>True when a round from from to to trips over a limp body; trip is where.</summary>
        public static bool LimpAlong(Vector3 from, Vector3 to, float hole, out Vector3 trip)
        {
            trip = to;
            // The kept corpses whose men have left the director's hands.
            foreach (var m in _kept)
            {
                if (m.Limp == null || m.root == null || !m.root.gameObject.activeInHierarchy) continue;
                if (_keptOf.TryGetValue(m, out var o) && o != null && !o.corpseRemoved) continue;
                if (Nearest(m.Limp.N, from, to, LimbRadius * hole, out trip, out _)) { Open(m, trip, hole, null); return true; }
            }
            return false;
        }

        /// <summary>True when the body's limp form is kept as a corpse.</summary>
        public static bool Kept(SwingEnemyMesh m) => m != null && _kept.Contains(m);

        /// <summary>Keeps the opponent's limp body as a corpse, mapped to its joints; keep runs when kept.</summary>
        public static void Keeps(SwingEnemyMesh m, SwingOpponent o, int[] jmap, Action keep)
        {
            if (m == null || !_kept.Add(m)) return;
            _keptOf[m] = o;
            keep?.Invoke();
        }

        /// <summary>True when the line from to to passes near the downed opponent's body.</summary>
        public static bool Near(SwingOpponent o, int[] jmap, Vector3 from, Vector3 to)
            => o != null && o.N != null && Nearest(o.N, from, to, 1f, out _, out _);

        /// <summary>A round into an opponent who is down: true when it struck; at is where.</summary>
        public static bool RoundIntoDown(SwingEnemyMesh m, Color cloth, SwingOpponent o, int[] jmap, Vector3 from, Vector3 to, float hole,
            Action kill, Action hurt, Action keep, bool crossfire, out Vector3 at)
        {
            at = to;
            if (o == null || o.N == null || !Nearest(o.N, from, to, LimbRadius, out at, out int node)) return false;
            if (!Kept(m)) Keeps(m, o, jmap, keep);
            Open(m, at, hole, null);
            // Into the head of a man down, the round finishes him.
            if (node == 2) kill?.Invoke();
            return true;
        }

        /// <summary>A round into a ragdoll that is down (the rival): true when it struck; at is where.</summary>
        public static bool RoundIntoDown(SwingEnemyMesh m, Color cloth, SwingRigRagdoll rag, int[] jmap, Vector3 from, Vector3 to, float hole,
            Action ruined, Action hurt, Action struck, bool crossfire, out Vector3 at)
        {
            at = to;
            if (rag == null || !Nearest(rag.N, from, to, LimbRadius, out at, out _)) return false;
            Open(m, at, hole, ruined);
            hurt?.Invoke();
            struck?.Invoke();
            return true;
        }

        /// <summary>How far a wound of this age (seconds) has opened, 0 to 1.</summary>
        public static float Opening(float age)
        {
            float u = Mathf.Clamp01(age / OpenTime);
            return u * u * (3f - 2f * u);
        }

        /// <summary>Pushes every body's wounds to its renderers.</summary>
        public static void PushEvery()
        {
            float now = Time.time;
            foreach (var b in _bodies.Values)
                foreach (var w in b.wounds)
                    if (w.mark != null) w.mark.localScale = Vector3.one * (w.size * Opening(now - w.born) / Mathf.Max(1e-4f, w.mark.parent != null ? w.mark.parent.lossyScale.x : 1f));
        }

        /// <summary>Heals every wound on the body under root.</summary>
        public static void Clear(Transform root)
        {
            if (root == null || !_bodies.TryGetValue(root, out var b)) return;
            foreach (var w in b.wounds) if (w.mark != null) Destroy(w.mark.gameObject);
            _bodies.Remove(root);
        }

        /// <summary>Opens a wound of hole's size at (metres) on the nearest bone; false when the body
        /// takes none (no body, not a round, gore off). Runs ruined once it is torn apart.</summary>
        static bool Open(SwingEnemyMesh f, Vector3 at, float hole, Action ruined)
        {
            if (f == null || f.root == null || NotARound > 0) return false;
            if (!_bodies.TryGetValue(f.root, out var b)) { b = new Body(); _bodies[f.root] = b; }
            Transform bone = NearestBone(f, at);
            if (_woundMat == null) _woundMat = new Material(Shader.Find("Unlit/Color")) { name = "Wound", color = new Color(0.35f, 0.02f, 0.02f) };
            var mark = SwingPrimitives.Create(bone != null ? bone : f.root, "Wound", PrimitiveType.Sphere, _woundMat);
            mark.position = at;
            mark.localScale = Vector3.zero;
            b.wounds.Add(new Wound { mark = mark, born = Time.time, size = 0.04f * Mathf.Max(0.5f, hole) });
            if (!b.ruined && b.wounds.Count >= RuinAt) { b.ruined = true; ruined?.Invoke(); }
            return true;
        }

        static Transform NearestBone(SwingEnemyMesh f, Vector3 at)
        {
            var rig = f.Rig;
            if (rig == null || !rig.RigBuilt) return null;
            Transform best = null;
            float bd = float.MaxValue;
            foreach (var t in new[] { rig.BoneRoot, rig.BoneUpperBody, rig.BoneThoracic, rig.BoneHead, rig.BoneShoulderL, rig.BoneShoulderR,
                rig.BoneElbowL, rig.BoneElbowR, rig.BoneWristL, rig.BoneWristR, rig.BoneHipL, rig.BoneHipR, rig.BoneKneeL, rig.BoneKneeR })
            {
                if (t == null) continue;
                float d = (t.position - at).sqrMagnitude;
                if (d < bd) { bd = d; best = t; }
            }
            return best;
        }

        /// <summary>The node (source units) nearest the line a to b (metres), if within radius
        /// (metres): where along the line it is met, and which node.</summary>
        static bool Nearest(SwingRigRagdoll.Node[] nodes, Vector3 a, Vector3 b, float radius, out Vector3 at, out int node)
        {
            var p = new Vector3[nodes.Length];
            for (int i = 0; i < nodes.Length; i++) p[i] = nodes[i].pos;
            return Nearest(p, a, b, radius, out at, out node);
        }

        static bool Nearest(Vector3[] source, Vector3 a, Vector3 b, float radius, out Vector3 at, out int node)
        {
            at = b;
            node = -1;
            Vector3 ab = b - a;
            float l2 = ab.sqrMagnitude, bestT = float.MaxValue;
            for (int i = 0; i < source.Length; i++)
            {
                Vector3 p = source[i] / U;
                float t = l2 > 1e-8f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / l2) : 0f;
                Vector3 q = a + ab * t;
                if ((q - p).sqrMagnitude > radius * radius || t >= bestT) continue;
                bestT = t;
                at = q;
                node = i;
            }
            return node >= 0;
        }
    }
}
