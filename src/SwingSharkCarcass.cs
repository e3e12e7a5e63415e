/*
 * Builds and runs a beached shark: Spawn caps live carcasses at four and works out a
 * lying-on-its-side pose, then Build lofts the hide into one skin mesh per segment, with hidden
 * anatomy blocks under each gap between rings, plus fins, marks, mouth and jaw. Hits reach
 * Redirect through the SwingBreakable that Build marks. Skin hits become wounds sent to the wound
 * shader, and open wounds reveal their gap's blocks. Joint damage calls Sever, whose torn piece
 * StepLoose then moves. Update runs gravity against a raycast floor, flexes the segments in bursts
 * that fade over 26 seconds, and handles despawning.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// What a beached shark turns into. It is a lofted hide in four segments (head, middle, rear, tail).
    /// Each segment takes wounds through the skin shader. A wound that opens shows the muscle, liver,
    /// gill and cartilage blocks lying under that stretch of hide. Enough wounds near a joint tear the
    /// body apart there, and the piece that comes off falls and settles on its own.
    public sealed class SwingSharkCarcass : MonoBehaviour
    {
        /// <summary>
        /// Every live carcass in spawn order, so index 0 is the oldest. Spawn adds to it, OnDestroy
        /// removes from it, and Spawn evicts from the front.
        /// </summary>
        static readonly List<SwingSharkCarcass> _all = new List<SwingSharkCarcass>();
        public static IReadOnlyList<SwingSharkCarcass> All => _all;

        // At most four at a time; the oldest goes first.
        public static SwingSharkCarcass Spawn(Vector3 pos, Quaternion rot, Vector3 vel, float jawDeg)
        {
            // Unity-destroyed entries compare equal to null, so this drops carcasses destroyed
            // elsewhere before the count is checked. Without it, dead entries would still count
            // toward the cap of four.
            for (int i = _all.Count - 1; i >= 0; i--) if (_all[i] == null) _all.RemoveAt(i);
            // The check is >= 4 and not > 4 so that the list holds at most four once the new
            // carcass is added below. The oldest is removed from the list before Destroy, because
            // OnDestroy's Remove runs later and would otherwise find it still there.
            while (_all.Count >= 4)
            {
                var oldest = _all[0];
                _all.RemoveAt(0);
                if (oldest != null) Destroy(oldest.gameObject);
            }
            var go = new GameObject("SharkCarcass");
            go.transform.SetPositionAndRotation(pos, rot);
            var s = go.AddComponent<SwingSharkCarcass>();
            // The starting velocity is kept and integrated by Update, so a carcass spawned moving
            // keeps drifting until the floor's friction damps it.
            s._vel = vel;
            // Lying over on its side, heading the way it was pointing.
            var fwd = rot * Vector3.forward;
            // Only the heading matters for the lying pose, so the forward axis is flattened onto
            // the ground plane. If the shark points nearly straight up or down the flattened
            // forward is almost zero, so its up axis is tried next and world forward is the last
            // fallback.
            fwd.y = 0f;
            if (fwd.sqrMagnitude < 0.01f) { fwd = rot * Vector3.up; fwd.y = 0f; }
            if (fwd.sqrMagnitude < 0.01f) fwd = Vector3.forward;
            fwd.Normalize();
            // With rot = identity: fwd = (0,0,1), right = Cross(up, fwd) = (1,0,0), rot*up =
            // (0,1,0) gives a dot of 0, so side = 1. The pose then looks along +z with its up axis
            // along +x, that is, lying on a flank.
            var right = Vector3.Cross(Vector3.up, fwd);
            // side picks which flank goes down: whichever way the shark's up axis was already
            // leaning, so it falls over the short way and not through a half turn.
            float side = Vector3.Dot(rot * Vector3.up, right) >= 0f ? 1f : -1f;
            s._lie = Quaternion.LookRotation(fwd, right * side);
            // Build needs _lie set first only for Update's later use, but it must run before the
            // carcass is added to _all.
            s.Build(jawDeg);
            _all.Add(s);
            return s;
        }

        void OnDestroy() => _all.Remove(this);

        // ==================================================================== build

        static float Rr(float a, float b)
        {
            return Random.Range(a, b);
        }

        /// <summary>
        /// Each band gets K+1 = 21 columns because the seam column at angle 0 is repeated at 2π,
        /// which closes the ring without wrapping indices.
        /// </summary>
        const int K = 20; // samples around each cross-section

        /// <summary>
        /// Smoothstep: clamps x to [0,1] and eases both ends, for example 0.25 gives 0.15625 and
        /// 0.5 gives 0.5. Shade and Cut use it to make soft colour edges.
        /// </summary>
        static float Smooth(float x)
        {
            x = Mathf.Clamp01(x);
            return x * x * (3f - 2f * x);
        }

        // ── material ──

        static Material _meat, _core, _bone, _red, _cart, _liver, _gill, _skinMat;

        /// <summary>
        /// Lazy, once per run: the materials are static and shared by every carcass, and a non-null
        /// _meat means the set is already built.
        /// </summary>
        static void Materials()
        {
            if (_meat != null) return;
            Shader s = Shader.Find("Standard");
            _meat = new Material(s) { name = "SharkMeat", color = new Color(0.90f, 0.76f, 0.72f) };
            _meat.SetFloat("_Glossiness", 0.55f);
            _core = new Material(s) { name = "SharkCore", color = new Color(0.42f, 0.05f, 0.08f) };
            _core.SetFloat("_Glossiness", 0.8f);
            _bone = new Material(s) { name = "SharkBone", color = new Color(0.90f, 0.87f, 0.78f) };
            _bone.SetFloat("_Glossiness", 0.3f);
            _red = new Material(s) { name = "SharkRedMuscle", color = new Color(0.42f, 0.06f, 0.08f) };
            _red.SetFloat("_Glossiness", 0.7f);
            _cart = new Material(s) { name = "SharkCartilage", color = new Color(0.82f, 0.86f, 0.84f) };
            _cart.SetFloat("_Glossiness", 0.45f);
            _liver = new Material(s) { name = "SharkLiver", color = new Color(0.60f, 0.49f, 0.31f) };
            _liver.SetFloat("_Glossiness", 0.8f);
            _gill = new Material(s) { name = "SharkGill", color = new Color(0.62f, 0.06f, 0.09f) };
            _gill.SetFloat("_Glossiness", 0.7f);
            // The wound shader is optional. If it is missing or unsupported, _skinMat stays null,
            // the skin falls back to SwingShark.SkinMaterial and Push returns early, so wounds are
            // still tracked but not drawn.
            Shader sh = Shader.Find("Swing/SharkSkin");
            _skinMat = sh != null && sh.isSupported
                ? new Material(sh) { name = "SharkSkinWounds" }
                : null;
        }

        // ==================================================== the hide, in pieces

        const int Sectors = 5;
        /// <summary>
        /// Gaps counts the bands between loft rings, so the loft needs Gaps+1 = 10 rings: Build
        /// reads ring indices up to Gaps, and the tail cap reads ring Gaps itself.
        /// </summary>
        const int Gaps = 9;

        /// <summary>
        /// Skin segments, and each skin collider mapped back to its segment, so Redirect can tell a
        /// skin hit from a panel hit with one dictionary lookup.
        /// </summary>
        readonly List<SkinSeg> _skins = new List<SkinSeg>(4);
        readonly Dictionary<Collider, SkinSeg> _skinByCol = new Dictionary<Collider, SkinSeg>();
        /// <summary>
        /// Fins and the lower jaw are panels. _byCol maps their colliders back to them for
        /// Redirect.
        /// </summary>
        readonly List<Panel> _panels = new List<Panel>(64);
        readonly Dictionary<Collider, Panel> _byCol = new Dictionary<Collider, Panel>();
        /// <summary>
        /// Anatomy blocks per gap, hidden until Reveal. _shown makes Reveal run at most once per
        /// gap.
        /// </summary>
        readonly List<Transform>[] _inside = new List<Transform>[Gaps];
        readonly bool[] _shown = new bool[Gaps];
        /// <summary>
        /// Seconds until the first hop once landed. Update counts it down before the landing check,
        /// so it may already be spent by the time the body first touches down.
        /// </summary>
        float _burstIn = 0.15f;

        /// <summary>
        /// A sentinel: anything below -900 means no floor has been found yet, and Update then seeds
        /// the floor from the spawn height.
        /// </summary>
        float _groundY = -999f;
        // How far the origin sits above the ground it lies on.
        float _rest = 0.78f;

        /// <summary>
        /// One property block reused by every Push on this carcass. Push reads the renderer's
        /// current block into it first, so other properties already set on the renderer are carried
        /// over.
        /// </summary>
        MaterialPropertyBlock _mpb;
        SwingBreakable _piece;
        /// <summary>
        /// Kinematic body created in Build. Update drives it with MovePosition/MoveRotation
        /// alongside the transform.
        /// </summary>
        Rigidbody _rb;
        Vector3 _vel;
        Quaternion _lie;
        /// <summary>
        /// _age drives fading liveliness and the 300 s limit, _burstFor/_burstAmp/_flopPh time one
        /// hop, _bend is the smoothed flex in 0..1, and _gone counts seconds spent far from the
        /// camera.
        /// </summary>
        float _age, _burstFor, _burstAmp, _flopPh, _bend, _gone;

        // ── the sever ──

        readonly float[] _jointHurt = new float[3];
        /// <summary>
        /// Per joint: hurt piles up in _jointHurt until Sever, and a non-null _loose entry marks
        /// that joint as torn and is what StepLoose moves.
        /// </summary>
        readonly Loose[] _loose = new Loose[3];
        /// <summary>
        /// The joints sit at the segment origins along the spine: head at 1.4, rear at -0.5 and
        /// tail at -2.4. JointRing gives the loft ring whose cross-section Cut uses for that
        /// joint's face.
        /// </summary>
        static readonly float[] JointZ = { 1.4f, -0.5f, -2.4f };
        static readonly int[] JointRing = { 4, 6, 8 };
        static readonly string[] JointName = { "at the gills", "behind the dorsal fin", "at the root of its tail" };

        // ── build ──

        Transform _head, _rear, _tail, _jaw;

        // The segment that gap's stretch of hide belongs to, and that segment's origin along the spine.
        Transform SegOf(int gap, out float originZ)
        {
            // Gaps 0–3 belong to the head, 4–5 to the middle (the root transform itself), 6–7 to
            // the rear and 8 to the tail. The out origin converts spine z into that segment's
            // local z.
            if (gap <= 3) { originZ = 1.4f; return _head; }
            if (gap <= 5) { originZ = 0f; return transform; }
            if (gap <= 7) { originZ = -0.5f; return _rear; }
            originZ = -2.4f;
            return _tail;
        }

        // The segment that lies at spine-local z, and its origin.
        Transform SegAtZ(float z, out float originZ)
        {
            // Same split as SegOf but by position: a z exactly on a joint goes to the segment
            // behind it, because the comparisons are strict.
            if (z > 1.4f) { originZ = 1.4f; return _head; }
            if (z > -0.5f) { originZ = 0f; return transform; }
            if (z > -2.4f) { originZ = -0.5f; return _rear; }
            originZ = -2.4f;
            return _tail;
        }

        void Build(float jawDeg)
        {
            Materials();
            // Loft rows are {z, half-width, half-height, centre height}, read from nose to tail
            // with z falling along the rows.
            var loft = SwingShark.Loft;

            // Head and rear under the root, the tail hanging off the rear.
            _head = new GameObject("Head").transform;
            _head.SetParent(transform, false);
            _head.localPosition = new Vector3(0f, 0f, 1.4f);
            _rear = new GameObject("Rear").transform;
            _rear.SetParent(transform, false);
            _rear.localPosition = new Vector3(0f, 0f, -0.5f);
            // The tail hangs off the rear at -1.9 rear-local, which is -2.4 on the spine, so
            // flexing the rear carries the tail until joint 2 is torn.
            _tail = new GameObject("Tail").transform;
            _tail.SetParent(_rear, false);
            _tail.localPosition = new Vector3(0f, 0f, -1.9f);

            var skin = SwingShark.SkinMaterial;
            var parts = new List<Transform>(160);
            for (int g = 0; g < Gaps; g++) _inside[g] = new List<Transform>(12);

            // Per body segment: vertices, colours, normals, triangles and the segment's origin z.
            var lists = new Dictionary<Transform, (List<Vector3> v, List<Color> c, List<Vector3> n, List<int> t, float oz)>();
            (List<Vector3> v, List<Color> c, List<Vector3> n, List<int> t, float oz) ListsFor(Transform at, float originZ)
            {
                if (!lists.TryGetValue(at, out var found))
                    lists[at] = found = (new List<Vector3>(256), new List<Color>(256), new List<Vector3>(256), new List<int>(1024), originZ);
                return found;
            }

            // The hide: one band per gap between loft rings, in its segment's mesh, with what lies
            // under that band hidden until it opens.
            for (int h = 0; h < Gaps; h++)
            {
                var seg = SegOf(h, out float oz);
                var L = ListsFor(seg, oz);
                // Vertices are laid out column by column, two per column (ring h, then ring h+1),
                // so column q starts at start + 2q. The quad math below depends on that order.
                int start = L.v.Count;
                for (int u = 0; u <= K; u++)
                {
                    float a = u / (float)K * Mathf.PI * 2f;
                    for (int w = 0; w < 2; w++)
                    {
                        int ring = h + w;
                        float z = loft[ring, 0], rw = loft[ring, 1], rh = loft[ring, 2], yc = loft[ring, 3];
                        // Positions are stored relative to the segment origin, so the mesh sits
                        // right once it is parented under a segment placed at oz.
                        L.v.Add(new Vector3(Mathf.Cos(a) * rw, yc + Mathf.Sin(a) * rh, z - oz));
                        L.c.Add(Shade(a, z));
                        // The normal is the gradient of the ellipse (x/rw)² + (y/rh)²: (cos/rw,
                        // sin/rh). The 0.02 floor avoids dividing by a ring of zero radius.
                        L.n.Add(new Vector3(Mathf.Cos(a) / Mathf.Max(rw, 0.02f), Mathf.Sin(a) / Mathf.Max(rh, 0.02f), 0f).normalized);
                    }
                }
                for (int q = 0; q < K; q++)
                {
                    // i0/i1 are column q on rings h and h+1, and i2/i3 are column q+1. Splitting
                    // the quad along i0–i3 gives two triangles.
                    int i0 = start + q * 2, i1 = i0 + 1, i2 = i0 + 2, i3 = i0 + 3;
                    var mid = (L.v[i0] + L.v[i3]) * 0.5f;
                    // The outward hint is the quad's midpoint taken from the band's average centre
                    // height, with z dropped, so Tri can wind each face to point away from the
                    // spine.
                    var outward = new Vector3(mid.x, mid.y - (loft[h, 3] + loft[h + 1, 3]) * 0.5f, 0f);
                    Tri(L.v, L.t, i0, i1, i3, outward);
                    Tri(L.v, L.t, i0, i3, i2, outward);
                }

                float z0 = loft[h, 0], z1 = loft[h + 1, 0];
                float mz = (z0 + z1) * 0.5f;
                float len = Mathf.Abs(z0 - z1);
                // Taking the smaller of the two rings keeps each block inside the narrower end of
                // its band.
                float hw = Mathf.Min(loft[h, 1], loft[h + 1, 1]);
                float hh = Mathf.Min(loft[h, 2], loft[h + 1, 2]);
                float cy = (loft[h, 3] + loft[h + 1, 3]) * 0.5f;
                // Bands narrower than 0.09 get skin but no anatomy blocks, so hits there never
                // reveal anything.
                if (hw < 0.09f) continue;
                bool skull = h >= 1 && h <= 3;
                bool gut = h >= 4 && h <= 6;
                // Each flank sx gets an upper and a lower block. In gut gaps 4–6 the lower one is
                // liver, otherwise muscle. A thin red-muscle strip sits at 0.83 of the half-width,
                // and gaps 2–3 also get gills.
                foreach (float sx in new[] { -1f, 1f })
                {
                    foreach (float sy in new[] { -1f, 1f })
                    {
                        if (gut && sy < 0f)
                            Part(seg, "Liver", _liver, new Vector3(sx * hw * 0.3f, cy - hh * 0.36f, mz - oz), Quaternion.identity,
                                new Vector3(hw * 0.5f, hh * 0.42f, len * 0.94f), SwingBreakable.Stuff.Flesh, parts, h);
                        else
                            Part(seg, "Muscle", _meat, new Vector3(sx * hw * 0.4f, cy + sy * hh * 0.4f, mz - oz), Quaternion.identity,
                                new Vector3(hw * 0.6f, hh * 0.6f, len * 0.96f), SwingBreakable.Stuff.Flesh, parts, h);
                    }
                    Part(seg, "Red muscle", _red, new Vector3(sx * hw * 0.83f, cy, mz - oz), Quaternion.identity,
                        new Vector3(hw * 0.12f, hh * 0.3f, len * 0.96f), SwingBreakable.Stuff.Flesh, parts, h);
                    if (h == 2 || h == 3)
                        Part(seg, "Gill", _gill, new Vector3(sx * hw * 0.62f, cy - hh * 0.05f, mz - oz), Quaternion.identity,
                            new Vector3(hw * 0.14f, hh * 0.62f, len * 0.8f), SwingBreakable.Stuff.Flesh, parts, h);
                }
                // Gap 0 gets no spine block, and gaps 1–3 also get a skull block. Both are Bone
                // stuff and not Flesh.
                if (h >= 1)
                    Part(seg, "Cartilage spine", _cart, new Vector3(0f, cy + hh * 0.05f, mz - oz), Quaternion.identity,
                        new Vector3(0.13f, 0.13f, len * 0.9f), SwingBreakable.Stuff.Bone, parts, h);
                if (skull)
                    Part(seg, "Cartilage skull", _cart, new Vector3(0f, cy + hh * 0.12f, mz - oz), Quaternion.identity,
                        new Vector3(hw * 0.46f, hh * 0.4f, len * 0.9f), SwingBreakable.Stuff.Bone, parts, h);
            }

            // Nose cap.
            var nose = ListsFor(_head, 1.4f);
            int nc = nose.v.Count;
            // The tip vertex sits at head-local z 1.9. It is fanned to a duplicate of loft ring 0
            // (again 21 columns with a repeated seam), and Tri winds the fan toward +z.
            nose.v.Add(new Vector3(0f, -0.05f, 1.9f));
            nose.c.Add(SwingShark.SlateColour);
            nose.n.Add(Vector3.forward);
            for (int u = 0; u <= K; u++)
            {
                float a = u / (float)K * Mathf.PI * 2f;
                nose.v.Add(new Vector3(Mathf.Cos(a) * loft[0, 1], loft[0, 3] + Mathf.Sin(a) * loft[0, 2], loft[0, 0] - 1.4f));
                nose.c.Add(Shade(a, loft[0, 0]));
                nose.n.Add(Vector3.forward);
            }
            for (int q = 0; q < K; q++) Tri(nose.v, nose.t, nc, nc + 1 + q, nc + 2 + q, Vector3.forward);

            // Tail cap.
            var tailCap = ListsFor(_tail, -2.4f);
            int tc = tailCap.v.Count;
            // Tail-local -0.6 is spine z -3. The fan is given in the opposite order from the nose,
            // but Tri's outward check decides the final winding either way.
            tailCap.v.Add(new Vector3(0f, 0f, -3f + 2.4f));
            tailCap.c.Add(SwingShark.SlateColour);
            tailCap.n.Add(Vector3.back);
            for (int u = 0; u <= K; u++)
            {
                float a = u / (float)K * Mathf.PI * 2f;
                tailCap.v.Add(new Vector3(Mathf.Cos(a) * loft[Gaps, 1], loft[Gaps, 3] + Mathf.Sin(a) * loft[Gaps, 2], loft[Gaps, 0] + 2.4f));
                tailCap.c.Add(Shade(a, loft[Gaps, 0]));
                tailCap.n.Add(Vector3.back);
            }
            for (int q = 0; q < K; q++) Tri(tailCap.v, tailCap.t, tc, tc + 2 + q, tc + 1 + q, Vector3.back);

            // One skin mesh per segment, each with its own wound list.
            foreach (var kv in lists)
            {
                var seg = kv.Key;
                var L = kv.Value;
                var go = new GameObject("Skin", typeof(MeshFilter), typeof(MeshRenderer));
                go.transform.SetParent(seg, false);
                var mesh = new Mesh { name = "SharkCarcassSkin" };
                mesh.SetVertices(L.v);
                mesh.SetColors(L.c);
                mesh.SetNormals(L.n);
                mesh.SetTriangles(L.t, 0);
                mesh.RecalculateBounds();
                go.GetComponent<MeshFilter>().sharedMesh = mesh;
                var r = go.GetComponent<MeshRenderer>();
                r.sharedMaterial = _skinMat != null ? _skinMat : skin;
                var mc = go.AddComponent<MeshCollider>();
                mc.sharedMesh = mesh;
                mc.convex = true;
                // body averages half-width, half-height and centre height over the gaps in this
                // segment. The 0.05 floor keeps those values above zero. w is a kind code: 1 for
                // the head, 2 for the middle and 0 for rear or tail.
                float bw = 0f, bh = 0f, by = 0f;
                int count = 0;
                for (int g = 0; g < Gaps; g++)
                {
                    if (SegOf(g, out _) != seg) continue;
                    bw += loft[g, 1];
                    bh += loft[g, 2];
                    by += loft[g, 3];
                    count++;
                }
                if (count > 0) { bw /= count; bh /= count; by /= count; }
                float kind = seg == _head ? 1f : seg == transform ? 2f : 0f;
                var sk = new SkinSeg
                {
                    seg = seg, r = r, col = mc, oz = L.oz,
                    body = new Vector4(Mathf.Max(bw, 0.05f), Mathf.Max(bh, 0.05f), by, kind),
                };
                _skins.Add(sk);
                _skinByCol[mc] = sk;
                // Pushed once at build, with no wounds, so the shader starts from a zero count and
                // an all-zero wound array.
                Push(sk);
            }

            // Fins, eyes and gill slits.
            var slate = SwingShark.SlateColour;
            var belly = SwingShark.BellyColour;
            // Fin points are given in spine coordinates. Fin subtracts the segment origin passed
            // as oz, so each must match the segment it goes under.
            Fin(transform, 0f, new Vector3(0f, 0.72f, 0.95f), new Vector3(0f, 0.74f, -0.25f), new Vector3(0f, 1.75f, -0.4f), slate, skin);
            foreach (float sx in new[] { -1f, 1f })
                Fin(transform, 0f, new Vector3(sx * 0.62f, -0.32f, 1.4f), new Vector3(sx * 0.66f, -0.36f, 0.7f),
                    new Vector3(sx * 1.85f, -0.8f, 0.15f), Color.Lerp(slate, belly, 0.25f), skin);
            Fin(_tail, -2.4f, new Vector3(0f, 0.1f, -2.85f), new Vector3(0f, -0.05f, -2.65f), new Vector3(0f, 1.4f, -3.85f), slate, skin);
            Fin(_tail, -2.4f, new Vector3(0f, -0.05f, -2.85f), new Vector3(0f, 0.05f, -2.7f), new Vector3(0f, -0.95f, -3.55f), slate, skin);
            Fin(_rear, -0.5f, new Vector3(0f, -0.62f, -1.2f), new Vector3(0f, -0.52f, -1.7f), new Vector3(0f, -0.95f, -1.85f), belly, skin);
            foreach (float sx in new[] { -1f, 1f })
            {
                // Stick picks its own segment from z, so the eye and the five slits per side
                // (spaced 0.12 back from 1.62) do not need an origin passed in.
                Stick(new Vector3(sx * 0.47f, 0.1f, 2.35f), new Vector3(0.06f, 0.09f, 0.09f), SwingShark.InkColour);
                for (int s = 0; s < 5; s++)
                    Stick(new Vector3(sx * 0.79f, -0.02f, 1.62f - s * 0.12f), new Vector3(0.03f, 0.46f, 0.025f), SwingShark.InkColour);
            }

            // The mouth on the underside of the head, with its row of teeth.
            var mv = new List<Vector3>(); var mcol = new List<Color>(); var mt = new List<int>();
            var headO = new Vector3(0f, 0f, 1.4f);
            int m0 = mv.Count;
            // A 13×9 grid of points on the underside, from z 1.8 to 2.93, each row as wide as
            // MouthHalf. It is lifted 0.012 off the hide by Under so it does not z-fight the skin.
            for (int row = 0; row <= 12; row++)
            {
                float z = Mathf.Lerp(1.8f, 2.93f, row / 12f);
                float half = MouthHalf(z);
                for (int s = 0; s <= 8; s++)
                {
                    mv.Add(Under((s / 8f * 2f - 1f) * half, z, 0.012f, out _) - headO);
                    mcol.Add(SwingShark.MouthColour);
                }
            }
            for (int row = 0; row < 12; row++)
                for (int s = 0; s < 8; s++)
                {
                    // Grid index = row*9 + column. c and d are the same columns one row on.
                    int a = m0 + row * 9 + s, b = a + 1, c = a + 9, d = c + 1;
                    Tri(mv, mt, a, b, d, Vector3.down);
                    Tri(mv, mt, a, d, c, Vector3.down);
                }
            // For 15 teeth, u runs from -1 to 1 in steps of 1/7. x and z trace the same curve that
            // MouthHalf inverts, so the teeth follow the mouth's front edge. Each tooth is a
            // two-sided triangle 0.09 wide, standing 0.13 along the outward normal.
            for (int s = 0; s <= 14; s++)
            {
                float u = s / 7f - 1f;
                float x = u * 0.5f * (1f - 0.25f * u * u);
                float z = Mathf.Min(2.93f, 2.95f - 0.85f * u * u);
                var p = Under(x, z, 0.014f, out var outward) - headO;
                TwoSided(mv, mcol, mt, p + new Vector3(-0.045f, 0f, 0f), p + new Vector3(0.045f, 0f, 0f), p + outward * 0.13f, SwingShark.ToothColour);
            }
            Deco(_head, "Mouth", mv, mcol, mt, skin);

            // The lower jaw, hinged under the head.
            _jaw = new GameObject("Jaw").transform;
            _jaw.SetParent(_head, false);
            // The hinge is at head-local (0, -0.32, 0.3), that is, spine z 1.7. Build opens it at
            // least 18°, and Update then takes over its angle.
            _jaw.localPosition = new Vector3(0f, -0.32f, 1.7f - 1.4f);
            _jaw.localRotation = Quaternion.Euler(Mathf.Max(jawDeg, 18f), 0f, 0f);
            var jv = new List<Vector3>(); var jc = new List<Color>(); var jt = new List<int>();
            Vector3[] rim = { new Vector3(-0.55f, 0f, 0f), new Vector3(0.55f, 0f, 0f), new Vector3(0.5f, -0.2f, 0f), new Vector3(-0.5f, -0.2f, 0f) };
            Vector3[] tip = { new Vector3(-0.12f, 0f, 1.35f), new Vector3(0.12f, 0f, 1.35f), new Vector3(0.1f, -0.12f, 1.3f), new Vector3(-0.1f, -0.12f, 1.3f) };
            // Four quads join the rim (1.1 wide at the hinge) to the tip (0.24 wide at z 1.35).
            // Face 0 is the top in mouth colour, face 2 the belly-coloured underside, and the
            // sides are a mix of the two.
            for (int f = 0; f < 4; f++)
            {
                int f2 = (f + 1) % 4;
                var col = f == 0 ? SwingShark.MouthColour : f == 2 ? belly : Color.Lerp(slate, belly, 0.5f);
                int b0 = jv.Count;
                jv.Add(rim[f]); jv.Add(rim[f2]); jv.Add(tip[f2]); jv.Add(tip[f]);
                jc.Add(col); jc.Add(col); jc.Add(col); jc.Add(col);
                // Subtracting (0,-0.1,0) raises the hint by 0.1, so the top face's hint points up,
                // and so on.
                var outward = (rim[f] + rim[f2]) * 0.5f - new Vector3(0f, -0.1f, 0f);
                outward.z = 0f;
                Tri(jv, jt, b0, b0 + 1, b0 + 2, outward);
                Tri(jv, jt, b0, b0 + 2, b0 + 3, outward);
            }
            // The lower teeth: 13 points on a parabola across the jaw's top face, each a two-sided
            // spike 0.12 high.
            for (int s = 0; s <= 12; s++)
            {
                float u = s / 6f - 1f;
                var p = new Vector3(u * 0.45f * (1f - 0.3f * u * u), 0.01f, 1.2f - 1f * u * u);
                TwoSided(jv, jc, jt, p + new Vector3(-0.04f, 0f, 0f), p + new Vector3(0.04f, 0f, 0f), p + new Vector3(0f, 0.12f, 0.01f), SwingShark.ToothColour);
            }
            // The jaw is a panel without a mesh collider. A box collider of at least 0.08 a side
            // is added and registered in _byCol instead, so a hit opens it like a fin.
            var lower = MakePanel(_jaw, "LowerJaw", jv, jc, null, jt, skin, false);
            lower.fin = true;
            var box = lower.r.gameObject.AddComponent<BoxCollider>();
            var bounds = lower.mf.sharedMesh.bounds;
            box.center = bounds.center;
            box.size = Vector3.Max(bounds.size, Vector3.one * 0.08f);
            lower.col = box;
            _byCol[box] = lower;

            // Kinematic, so the colliders move with the carcass without physics moving it.
            _rb = gameObject.AddComponent<Rigidbody>();
            _rb.isKinematic = true;
            _rb.useGravity = false;

            // Mark may return null, in which case nothing redirects hits and parts are not handed
            // over. SkinHit still dereferences _piece once a wound opens.
            _piece = SwingBreakable.Mark(transform, _meat, SwingBreakable.Stuff.Flesh, 1.2f);
            if (_piece != null)
            {
                _piece.glue = 2.5f;
                // Redirect is what routes every hit on the carcass's own colliders through this
                // class.
                _piece.anatomy = true;
                _piece.Redirect = Redirect;
                _piece.SetParts(parts);
            }
            Debug.Log($"[SWING] shark · beached: its skin in {_skins.Count} sections (wound shader {(_skinMat != null ? "on" : "MISSING")}) over {parts.Count} pieces of muscle, liver, gill and cartilage");
        }

        /// <summary>
        /// One per body segment. oz is the segment origin on the spine, used to turn local hit
        /// points back into spine z, and wounds holds at most 24, the size of the shader buffer.
        /// </summary>
        sealed class SkinSeg
        {
            public Transform seg;
            public MeshRenderer r;
            public MeshCollider col;
            public float oz;
            public Vector4 body;
            public readonly List<Wound> wounds = new List<Wound>(24);
        }

        struct Wound
        {
            /// <summary>
            /// at is the local point the hit landed on and is used to match later hits. centre is
            /// pushed 0.45 r inward along the hit direction and is what the shader receives.
            /// </summary>
            public Vector3 at;
            public Vector3 centre;
            public float r;
            public int hits;
            public bool open;
        }

        public SwingSharkCarcass() { }

        // ── the hide ──

        // The loft — {z, half-width, half-height, centre height} per ring, nose aft — at spine-local z.
        static void LoftAt(float z, out float w, out float h, out float yc)
        {
            // Rings run nose to tail with z falling, so the walk moves on while z lies behind the
            // next ring. It stops at n-2 so that i+1 stays a valid row.
            var loft = SwingShark.Loft;
            int n = loft.GetLength(0);
            int i = 0;
            while (i < n - 2 && z < loft[i + 1, 0]) i++;
            // t is clamped, so a z ahead of ring 0 or behind the last ring takes that end ring's
            // size instead of extrapolating.
            float t = Mathf.Clamp01(Mathf.InverseLerp(loft[i, 0], loft[i + 1, 0], z));
            w = Mathf.Lerp(loft[i, 1], loft[i + 1, 1], t);
            h = Mathf.Lerp(loft[i, 2], loft[i + 1, 2], t);
            yc = Mathf.Lerp(loft[i, 3], loft[i + 1, 3], t);
        }

        sealed class Panel
        {
            public MeshRenderer r;
            public MeshFilter mf;
            public Collider col;
            public bool open, fin;
            public Transform slab;
            public int gap = -1;
            public readonly List<Transform> stuck = new List<Transform>(4);
        }

        // A point on the underside of the hide at spine-local x, z, raised off it by `proud` along the
        // outward normal. x is clamped inside the outline first.
        static Vector3 Under(float x, float z, float proud, out Vector3 outward)
        {
            LoftAt(z, out float w, out float h, out float yc);
            // Clamping to 0.97 of the half-width keeps the point off the flank's vertical edge,
            // where the square root reaches zero and the normal turns sideways.
            x = Mathf.Clamp(x, -w * 0.97f, w * 0.97f);
            float u = x / w;
            // The lower half of the ellipse. For example u = 0.6 gives y = yc − 0.8h.
            float y = yc - h * Mathf.Sqrt(Mathf.Max(0f, 1f - u * u));
            // The outward normal is the gradient of the ellipse equation, the same form used for
            // the hide's normals.
            outward = new Vector3(x / (w * w), (y - yc) / (h * h), 0f).normalized;
            return new Vector3(x, y, z) + outward * proud;
        }

        // Half-width of the mouth at spine-local z.
        static float MouthHalf(float z)
        {
            // From 1.8 to 2.1 the mouth widens linearly from 0.3 to 0.375. Beyond 2.1 it follows x
            // = u·0.5·(1 − 0.25u²) with u = sqrt((2.95 − z)/0.85), which is also 0.375 at z = 2.1
            // (u = 1), so the two pieces meet.
            if (z < 2.1f) return Mathf.Lerp(0.3f, 0.375f, Mathf.InverseLerp(1.8f, 2.1f, z));
            float u = Mathf.Sqrt(Mathf.Clamp01((2.95f - z) / 0.85f));
            return u * 0.5f * (1f - 0.25f * u * u);
        }

        // The skin's colour: slate back over a pale belly, with a wavy line between them.
        static Color Shade(float a, float z)
        {
            // The belly line wanders with z between -0.3 and -0.1 of sin(a). At z = 0, where
            // saddle = -0.2, sin(a) below -0.32 is all belly and above -0.08 is all slate.
            float saddle = -0.2f + 0.1f * Mathf.Sin(z * 2.3f);
            return Color.Lerp(SwingShark.BellyColour, SwingShark.SlateColour, Smooth((Mathf.Sin(a) - saddle + 0.12f) / 0.24f));
        }

        // Triangle into `t`, wound so its normal faces `outward` — CW seen from outside. A skin
        // triangle the wrong way round draws from the inside of the hull and is invisible from every
        // angle, which is not a bug you find by looking.
        static void Tri(List<Vector3> v, List<int> t, int a, int b, int d, Vector3 outward)
        {
            // The sign of the face normal against the hint decides whether b and d are swapped, so
            // callers can list corners in either order.
            if (Vector3.Dot(Vector3.Cross(v[b] - v[a], v[d] - v[a]), outward) < 0f) { var q = b; b = d; d = q; }
            t.Add(a); t.Add(b); t.Add(d);
        }

        // A two-sided triangle for the thin parts — fins and teeth: one face each way.
        static void TwoSided(List<Vector3> v, List<Color> c, List<int> t, Vector3 a, Vector3 b, Vector3 d, Color col)
        {
            var n = Vector3.Cross(b - a, d - a);
            // Each face gets its own three vertices, so the two faces can carry opposite normals
            // once RecalculateNormals runs.
            int u0 = v.Count; v.Add(a); v.Add(b); v.Add(d); c.Add(col); c.Add(col); c.Add(col);
            Tri(v, t, u0, u0 + 1, u0 + 2, n);
            int u1 = v.Count; v.Add(a); v.Add(b); v.Add(d); c.Add(col); c.Add(col); c.Add(col);
            Tri(v, t, u1, u1 + 1, u1 + 2, -n);
        }

        // A six-sided block centred at c0 with half-extents s/2, every triangle CW seen from outside.
        static void Box(List<Vector3> v, List<Color> c, List<int> t, Vector3 c0, Vector3 s, Color col)
        {
            var h = s * 0.5f;
            foreach (var p in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
            {
                // For each face direction p, a tangent u (right for top and bottom faces, up for
                // the others) and w = p×u span the square. Scaling by h sizes each axis to the
                // box's half extents.
                var u = Mathf.Abs(p.y) > 0.5f ? Vector3.right : Vector3.up;
                var w = Vector3.Cross(p, u);
                var o = c0 + Vector3.Scale(p, h);
                var uu = Vector3.Scale(u, h); var ww = Vector3.Scale(w, h);
                int b = v.Count;
                v.Add(o - uu - ww); v.Add(o + uu - ww); v.Add(o + uu + ww); v.Add(o - uu + ww);
                c.Add(col); c.Add(col); c.Add(col); c.Add(col);
                Tri(v, t, b, b + 1, b + 2, p);
                Tri(v, t, b, b + 2, b + 3, p);
            }
        }

        // A mesh piece under a segment, optionally with a convex collider, kept as a panel that a hit
        // can open.
        Panel MakePanel(Transform seg, string name,
            List<Vector3> v, List<Color> c, List<Vector3> n, List<int> t, Material mat, bool collide)
        {
            var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
            go.transform.SetParent(seg, false);
            var mesh = new Mesh { name = "SharkCarcass" + name };
            mesh.SetVertices(v);
            mesh.SetColors(c);
            mesh.SetTriangles(t, 0);
            // Given normals are used only if there is one per vertex. Otherwise they are
            // recalculated.
            if (n != null && n.Count == v.Count) mesh.SetNormals(n);
            else mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            var mf = go.GetComponent<MeshFilter>();
            mf.sharedMesh = mesh;
            var r = go.GetComponent<MeshRenderer>();
            r.sharedMaterial = mat;
            var panel = new Panel { r = r, mf = mf };
            // Every shown caller passes collide = false and adds its own BoxCollider afterwards,
            // registering it in _byCol itself.
            if (collide)
            {
                var mc = go.AddComponent<MeshCollider>();
                mc.sharedMesh = mesh;
                mc.convex = true;
                panel.col = mc;
                _byCol[mc] = panel;
            }
            _panels.Add(panel);
            return panel;
        }

        // ── fins and limbs ──

        // A fin is a two-sided triangle of its own with a box collider, so a hit on it opens it.
        void Fin(Transform seg, float oz, Vector3 a, Vector3 b, Vector3 d, Color col, Material skin)
        {
            var v = new List<Vector3>(); var c = new List<Color>(); var t = new List<int>();
            // Points arrive in spine coordinates and are shifted by the segment origin oz into
            // segment-local space.
            var O = new Vector3(0f, 0f, oz);
            TwoSided(v, c, t, a - O, b - O, d - O, col);
            var panel = MakePanel(seg, "Fin", v, c, null, t, skin, false);
            panel.fin = true;
            // The box covers the fin's bounds, with each side at least 0.06 so that a flat fin
            // still gets a collider with thickness.
            var bc = panel.r.gameObject.AddComponent<BoxCollider>();
            var bb = panel.mf.sharedMesh.bounds;
            bc.center = bb.center;
            bc.size = Vector3.Max(bb.size, Vector3.one * 0.06f);
            panel.col = bc;
            _byCol[bc] = panel;
        }

        // A small solid mark — eyes, gill slits — parented to whichever segment it lies on.
        void Stick(Vector3 at, Vector3 size, Color col)
        {
            // The mark is placed relative to whichever segment spans its z, so it moves with that
            // segment's flex and leaves with it if the joint is torn.
            var seg = SegAtZ(at.z, out float oz);
            var v = new List<Vector3>(); var c = new List<Color>(); var t = new List<int>();
            Box(v, c, t, new Vector3(at.x, at.y, at.z - oz), size, col);
            var go = new GameObject("Mark", typeof(MeshFilter), typeof(MeshRenderer));
            go.transform.SetParent(seg, false);
            var mesh = new Mesh { name = "SharkMark" };
            mesh.SetVertices(v); mesh.SetColors(c); mesh.SetTriangles(t, 0);
            mesh.RecalculateNormals();
            go.GetComponent<MeshFilter>().sharedMesh = mesh;
            go.GetComponent<MeshRenderer>().sharedMaterial = SwingShark.SkinMaterial;
        }

        // A mesh with no collider, only to be seen.
        static void Deco(Transform seg, string name,
            List<Vector3> v, List<Color> c, List<int> t, Material mat)
        {
            var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
            go.transform.SetParent(seg, false);
            var mesh = new Mesh { name = "SharkCarcass" + name };
            mesh.SetVertices(v);
            mesh.SetColors(c);
            mesh.SetTriangles(t, 0);
            mesh.RecalculateNormals();
            go.GetComponent<MeshFilter>().sharedMesh = mesh;
            go.GetComponent<MeshRenderer>().sharedMaterial = mat;
        }

        // A hidden block of anatomy under the hide at one gap: it is shown, with its collider, once
        // that gap opens.
        Transform Part(Transform seg, string name, Material mat, Vector3 local, Quaternion rot,
            Vector3 size, SwingBreakable.Stuff stuff, List<Transform> parts, int gap)
        {
            // A unit cube scaled by localScale. The BoxCollider keeps size 1 so that it matches
            // the scaled cube exactly.
            var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider));
            go.transform.SetParent(seg, false);
            go.transform.localPosition = local;
            go.transform.localRotation = rot;
            go.transform.localScale = size;
            go.GetComponent<MeshFilter>().sharedMesh = SwingPrimitives.Cube;
            go.GetComponent<MeshRenderer>().sharedMaterial = mat;
            go.GetComponent<BoxCollider>().size = Vector3.one;
            go.AddComponent<SwingBreakableStuff>().stuff = stuff;
            var r = go.GetComponent<MeshRenderer>();
            // Renderer and collider both start disabled, so the block can neither be seen nor hit
            // until Reveal turns on its gap.
            r.enabled = false;
            go.GetComponent<BoxCollider>().enabled = false;
            parts.Add(go.transform);
            _inside[gap].Add(go.transform);
            return go.transform;
        }

        // ==================================================================== the hide

        static readonly Color SkinFlake = new Color(0.36f, 0.4f, 0.44f);
        // One buffer, refilled in place for every push.
        static readonly Vector4[] _wbuf = new Vector4[24];

        // Where a hit on one of this carcass's colliders really lands: a wound in the skin, or an
        // opened panel.
        Collider Redirect(Collider hit, Vector3 at, Vector3 dir, float force)
        {
            // Skin colliders are checked first. Colliders found in neither map return null.
            if (hit == null) return null;
            if (_skinByCol.TryGetValue(hit, out var sk)) return SkinHit(sk, at, dir, force);
            if (!_byCol.TryGetValue(hit, out var p)) return null;
            // With gore off, a hit only pushes the body: velocity += dir · clamp(force, 0.3, 3) ·
            // 0.6, so force 1 adds 0.6 along dir.
            if (!SwingBreakable.GoreOn)
            {
                _vel += dir * Mathf.Clamp(force, 0.3f, 3f) * 0.6f;
                return null;
            }
            // A panel opens only once. Later hits on it return null, and its collider is disabled
            // by Open anyway.
            if (!p.open) Open(p, at, dir, force);
            return null;
        }

        // A hit on the skin: it widens a wound it lands in or makes a new one, opens it once it has
        // been hit twice or hard, hurts a nearby joint, and hands back the piece of anatomy under an
        // open wound.
        Collider SkinHit(SkinSeg sk, Vector3 at, Vector3 dir, float force)
        {
            if (!SwingBreakable.GoreOn)
            {
                _vel += dir * Mathf.Clamp(force, 0.3f, 3f) * 0.6f;
                return null;
            }
            // Wounds are kept in segment-local space, so they stay attached to the hide while the
            // segment flexes or flies off after a sever.
            var local = sk.seg.InverseTransformPoint(at);
            var ldir = sk.seg.InverseTransformDirection(dir).normalized;
            int near = -1;
            float best = float.MaxValue;
            for (int i = 0; i < sk.wounds.Count; i++)
            {
                float d = (sk.wounds[i].at - local).magnitude;
                // A hit joins the closest wound it lands within 0.95 of that wound's radius.
                // Otherwise it starts a new one.
                if (d < sk.wounds[i].r * 0.95f && d < best) { best = d; near = i; }
            }
            bool hard = force >= 2.5f;
            bool open;
            if (near >= 0)
            {
                var w = sk.wounds[near];
                w.hits++;
                // A repeat hit grows the wound by 18%, up to 0.24. For example 0.057 becomes 0.067
                // and then 0.079. The second hit, or any hit with force ≥ 2.5, opens it.
                w.r = Mathf.Min(w.r * 1.18f, 0.24f);
                if (!w.open && (w.hits >= 2 || hard)) w.open = true;
                sk.wounds[near] = w;
                open = w.open;
            }
            else
            {
                // A new wound's radius is 0.035 + 0.022·force, clamped to 0.04–0.12. Force 1 gives
                // 0.057, and force 4 gives 0.123, clamped to 0.12. A hard hit opens it at once.
                float r = Mathf.Clamp(0.035f + 0.022f * force, 0.04f, 0.12f);
                var w = new Wound { at = local, centre = local + ldir * r * 0.45f, r = r, hits = 1, open = hard };
                if (sk.wounds.Count >= 24)
                {
                    // When full, the first unopened wound makes room. If every wound is open, the
                    // oldest one at index 0 goes instead.
                    int k = sk.wounds.FindIndex(x => !x.open);
                    sk.wounds.RemoveAt(k >= 0 ? k : 0);
                }
                sk.wounds.Add(w);
                open = w.open;
            }
            Push(sk);

            // local.z + oz is the hit's z on the spine, which both the gap lookup and the joint
            // distances below use.
            int gap = GapAt(local.z + sk.oz);
            if (open) Reveal(gap);
            for (int s = 0; s < 3; s++)
            {
                // Only the first intact joint within 0.45 of the hit is hurt. A hard open wound
                // adds 2, an open one adds 1, and a closed one adds 0.34. Joints 0 and 1 tear at 3
                // and the tail at 2, so two hard hits tear the gills, one tears the tail, and
                // closed hits need 9 or 6.
                if (_loose[s] != null || Mathf.Abs(local.z + sk.oz - JointZ[s]) > 0.45f) continue;
                _jointHurt[s] += open ? (hard ? 2f : 1f) : 0.34f;
                if (_jointHurt[s] >= (s == 2 ? 2f : 3f)) Sever(s, at, dir, force);
                break;
            }

            SwingBreakable.Gore(at, -dir, Mathf.Clamp(force, 0.5f, 2f), open ? 7 : 4);
            SwingBreakable.Flakes(at, -dir, open ? 3 : 2, SkinFlake, 0.025f);
            if (!open) return null;

            // reach is 0.14 + 0.05·clamp(force, 0.5, 4), so force 1 gives 0.19. Blocks pass if
            // _piece reports a chunk within reach + 0.2 of the hit, or reports the block as uncut.
            float reach = 0.14f + 0.05f * Mathf.Clamp(force, 0.5f, 4f);
            Transform pick = null;
            float pickD = float.MaxValue;
            foreach (var u in _inside[gap])
            {
                if (u == null) continue;
                if (!_piece.HasChunkNear(u, at, reach + 0.2f) && !_piece.Uncut(u)) continue;
                var off = u.position - at;
                // d is the block's distance from the hit ray, not from the hit point. Cartilage
                // gets 0.25 added, so muscle or organs are chosen unless the cartilage lies
                // clearly nearer the ray.
                float d = (off - dir * Vector3.Dot(off, dir)).magnitude + (u.name.StartsWith("Cartilage") ? 0.25f : 0f);
                if (d < pickD) { pickD = d; pick = u; }
            }
            return pick != null ? pick.GetComponent<Collider>() : null;
        }

        // Which gap between loft rings a spine-local z falls in.
        int GapAt(float z)
        {
            var loft = SwingShark.Loft;
            // Rings run with falling z, so gap i spans loft[i] down to loft[i+1]. A z ahead of the
            // nose maps to gap 0, and anything else outside maps to the last gap.
            for (int i = 0; i < Gaps; i++) if (z <= loft[i, 0] && z >= loft[i + 1, 0]) return i;
            return z > loft[0, 0] ? 0 : Gaps - 1;
        }

        // Hands a segment's wounds to the skin shader.
        void Push(SkinSeg sk)
        {
            if (sk.r == null || _skinMat == null) return;
            SwingReplay.NoteBlock(sk.r, true);
            if (_mpb == null) _mpb = new MaterialPropertyBlock();
            sk.r.GetPropertyBlock(_mpb);
            for (int i = 0; i < _wbuf.Length; i++)
            {
                // Unused slots are zeroed. Each used slot packs the inward centre and the radius,
                // made negative when the wound is open, which is the only signal of open versus
                // closed the shader gets.
                if (i >= sk.wounds.Count) { _wbuf[i] = Vector4.zero; continue; }
                var w = sk.wounds[i];
                _wbuf[i] = new Vector4(w.centre.x, w.centre.y, w.centre.z, w.open ? -w.r : w.r);
            }
            _mpb.SetVectorArray("_Wounds", _wbuf);
            _mpb.SetFloat("_WoundCount", sk.wounds.Count);
            _mpb.SetVector("_Body", sk.body);
            sk.r.SetPropertyBlock(_mpb);
            SwingReplay.NoteBlock(sk.r, false);
        }

        void Open(Panel p, Vector3 at, Vector3 dir, float force)
        {
            // Marking the panel open first means a hit arriving during the rest of this call
            // cannot open it twice.
            p.open = true;
            if (p.col != null) p.col.enabled = false;
            // The panel itself is hidden and a loose physics copy flies off in its place, so the
            // hole shows right away while the body keeps its layout.
            if (p.r != null) { Fling(p, dir, force); p.r.enabled = false; }
            foreach (var s in p.stuck) if (s != null) s.gameObject.SetActive(false);
            if (p.gap >= 0) Reveal(p.gap);
            SwingBreakable.Gore(at, -dir, Mathf.Clamp(force, 0.5f, 2f), p.fin ? 1 : 2);
            SwingSfx.Sea("gore_splat", at, 0.6f, 14f);
        }

        // Show what lies under a gap once it has been opened.
        void Reveal(int gap)
        {
            // Runs once per gap. After that, every block in it keeps its renderer and collider on.
            if (_shown[gap]) return;
            _shown[gap] = true;
            foreach (var t in _inside[gap])
                if (t != null)
                {
                    var r = t.GetComponent<Renderer>(); if (r != null) r.enabled = true;
                    var c = t.GetComponent<Collider>(); if (c != null) c.enabled = true;
                }
        }

        void Fling(Panel p, Vector3 dir, float force)
        {
            var t = p.r.transform;
            var go = new GameObject("SharkSkin", typeof(MeshFilter), typeof(MeshRenderer));
            go.transform.SetPositionAndRotation(t.position, t.rotation);
            // lossyScale and world pose copy how the panel looks right now. The copy shares the
            // panel's mesh and material instead of duplicating them.
            go.transform.localScale = t.lossyScale;
            var mesh = p.mf.sharedMesh;
            go.GetComponent<MeshFilter>().sharedMesh = mesh;
            go.GetComponent<MeshRenderer>().sharedMaterial = p.r.sharedMaterial;
            var bc = go.AddComponent<BoxCollider>();
            var bb = mesh.bounds;
            bc.center = bb.center;
            bc.size = Vector3.Max(bb.size, Vector3.one * 0.05f);
            var bigRb = go.AddComponent<Rigidbody>();
            bigRb.mass = p.fin ? 3f : 5f;
            // outward runs from the carcass root to the panel's centre, with y raised to at least
            // 0.3 so the piece always leaves upward.
            var outward = t.TransformPoint(bb.center) - transform.position;
            outward.y = Mathf.Max(0.3f, outward.y);
            // Half the body's velocity, plus a blend of hit direction and outward at 2–4.5 ×
            // clamp(force, 0.6, 2), plus 1.5 upward. Force 1 gives 2–4.5 along the blended
            // direction.
            bigRb.linearVelocity = _vel * 0.5f
                + ((dir * 0.5f + outward.normalized * 0.8f).normalized) * Rr(2f, 4.5f) * Mathf.Clamp(force, 0.6f, 2f)
                + Vector3.up * 1.5f;
            bigRb.angularVelocity = Random.onUnitSphere * Rr(3f, 9f);
            bigRb.interpolation = RigidbodyInterpolation.Interpolate;
            // The flung piece removes itself after 40 seconds, whether or not the carcass still
            // exists.
            Destroy(go, 40f);
        }

        // ==================================================================== swim

        bool _landed, _slapArmed;

        void Update()
        {
            float dt = Time.deltaTime;
            if (dt <= 0f) return;
            _age += dt;
            // Liveliness falls from 1 at spawn to 0 at 26 seconds. It scales the rocking, hops and
            // jaw movement, so all of them die away together.
            float landed = Mathf.Clamp01(1f - _age / 26f);

            Vector3 at = transform.position;

            // ── gravity and the floor ──
            //
            // The floor is the nearest solid thing under it; with nothing found yet, where it started.
            if (Ground(at, out float gy)) _groundY = gy;
            else if (_groundY < -900f) _groundY = at.y - _rest;
            _vel.y -= 9.81f * dt;
            at += _vel * dt;
            float floorY = _rest;
            float groundH = _groundY + floorY;
            if (at.y < groundH)
            {
                // Landing faster than 2 downward plays the slam once. _landed is set afterwards,
                // so later bounces stay quiet.
                at.y = groundH;
                if (!_landed && _vel.y < -2f)
                {
                    SwingSfx.Sea("boat_slam", at, 1f, 30f);
                    SwingSfx.Sea("shark_flop", at, 1f, 24f);
                    if (SwingBreakable.GoreOn) SwingCarGore.GroundSplat(at, _vel, 2.2f, 0.9f);
                }
                // Bounce keeps 18% of the fall speed, and anything under 0.4 is zeroed. A landing
                // at -3 bounces at 0.54, while one at -2 would give 0.36 and stops dead.
                if (_vel.y < 0f) _vel.y = -_vel.y * 0.18f;
                if (_vel.y < 0.4f) _vel.y = 0f;
                // The ground cannot add or take momentum, so sliding along it is damped — without
                // this the body keeps every push it was ever given.
                float fric = Mathf.Exp(-dt * 5f);
                _vel.x *= fric;
                _vel.z *= fric;
                _landed = true;
            }

            // ── orientation ──
            //
            // It lies on its side and stays like that, rocking a little while it is still lively.
            float roll = Mathf.Sin(_age * 3.1f) * 6f * landed;
            var target = _lie * Quaternion.Euler(0f, 0f, roll);
            // The slerp factor 1 − exp(-k·dt) settles at the same speed at any frame rate. It is
            // faster once landed (7) than while still falling (2.5).
            var rot = Quaternion.Slerp(transform.rotation, target, 1f - Mathf.Exp(-dt * (_landed ? 7f : 2.5f)));
            // The kinematic body follows, so its colliders move with it.
            if (_rb != null) { _rb.MovePosition(at); _rb.MoveRotation(rot); }
            transform.SetPositionAndRotation(at, rot);

            // ── the breaches ──
            //
            // Now and then, fewer as it tires, it hops and bends; when a bend springs back the tail slaps.
            _burstIn -= dt;
            // A hop starts only while grounded, between hops, with its timer spent and liveliness
            // above 0.02, which means none after about 25.5 seconds. The wait until the next one
            // is divided by liveliness, down to 0.3, so hops thin out as it tires.
            if (_landed && _burstFor <= 0f && _burstIn <= 0f && landed > 0.02f)
            {
                _burstFor = Rr(0.6f, 1.5f) * (0.5f + 0.5f * landed);
                _burstAmp = Rr(0.6f, 1f) * landed;
                _burstIn = Rr(0.7f, 2.4f) / Mathf.Max(0.3f, landed);
                _vel += Vector3.up * Rr(1.2f, 2.6f) * landed;
                var d = Random.insideUnitCircle * 1.3f * landed; _vel += new Vector3(d.x, 0f, d.y);
            }
            float bend = 0f;
            if (_burstFor > 0f)
            {
                _burstFor -= dt;
                _flopPh += dt * 10f;
                // Only the positive half of the sine counts, so the body flexes one way and
                // springs back, at about 1.6 flexes a second.
                bend = Mathf.Max(0f, Mathf.Sin(_flopPh)) * _burstAmp;
            }
            // The flex moves toward its target at 8 per second, so a full bend of 1 takes 0.125 s
            // to reach or release.
            _bend = Mathf.MoveTowards(_bend, bend, dt * 8f);

            // The slap fires once per bend: it arms when the flex passes 0.35 and fires as it
            // falls back under 0.06.
            if (_bend > 0.35f) _slapArmed = true;
            if (_slapArmed && _bend < 0.06f)
            {
                _slapArmed = false;
                var tail = _tail.position;
                SwingSfx.Sea("shark_flop", tail, Mathf.Clamp01(0.4f + _burstAmp * 0.6f), 20f);
                if (SwingBreakable.GoreOn) SwingCarGore.Spatter(_head.position + transform.forward * 1.6f, Vector3.up * 2f, 12f, 1.5f);
            }
            // Head, rear and tail each bend their own amount, so the motion reads as one fish and not
            // a plank with a hinge in the middle.
            float side = Vector3.Dot(transform.right, Vector3.up) >= 0f ? 1f : -1f;
            if (_loose[0] == null) _head.localRotation = Quaternion.Euler(0f, side * 24f * _bend, 0f);
            if (_loose[1] == null) _rear.localRotation = Quaternion.Euler(0f, -side * 18f * _bend, 0f);
            if (_loose[2] == null) _tail.localRotation = Quaternion.Euler(0f, -side * 32f * _bend, 0f);

            StepLoose(dt);

            // The jaw rests at 18°, opens a further 14° with the bend and flutters up to 6°, with
            // both extras fading as liveliness does.
            if (_jaw != null)
                _jaw.localRotation = Quaternion.Euler(18f + 14f * _bend * landed
                    + Mathf.Max(0f, Mathf.Sin(_age * 7f)) * 6f * landed, 0f, 0f);

            // ── despawn ──
            //
            // After five minutes, or once it has been far from the camera for ten seconds.
            var cam = Camera.main;
            // Compared in squared distance, so 350 units from the main camera. With no main camera
            // the timer resets and only the 300 s age limit applies.
            if (cam != null && (cam.transform.position - at).sqrMagnitude > 350f * 350f) _gone += dt;
            else _gone = 0f;
            if (_age > 300f || _gone > 10f) Destroy(gameObject);
        }

        // The nearest solid thing below p that is neither part of this carcass nor a moving physics body.
        bool Ground(Vector3 p, out float y)
        {
            y = 0f;
            // Every layer but Ignore Raycast, triggers ignored.
            var hits = Physics.RaycastAll(p + Vector3.up * 2.5f, Vector3.down, 9f, ~(1 << 2), QueryTriggerInteraction.Ignore);
            float best = float.MaxValue;
            bool found = false;
            for (int i = 0; i < hits.Length; i++)
            {
                var col = hits[i].collider;
                // Its own colliders are skipped, or the carcass would stand on itself. So are
                // bodies moved by physics, such as flung skin pieces, so that debris does not act
                // as a floor.
                if (col.transform.IsChildOf(transform)) continue;
                if (col.attachedRigidbody != null && !col.attachedRigidbody.isKinematic) continue;
                if (hits[i].distance < best)
                {
                    best = hits[i].distance;
                    y = hits[i].point.y;
                    found = true;
                }
            }
            return found;
        }

        // ==================================================================== spine

        sealed class Loose
        {
            /// <summary>
            /// A torn-off segment moved by hand in world space. rest is its height above the shared
            /// floor, and down records its first landing so the thud plays once.
            /// </summary>
            public Transform seg;
            public Vector3 pos;
            public Vector3 vel;
            public Vector3 spin;
            public Quaternion rot;
            public float rest;
            public bool down;
        }

        // Tear the body apart at joint j: both sides get a cut face, and the piece that comes off
        // falls on its own.
        void Sever(int j, Vector3 at, Vector3 dir, float force)
        {
            // Returns early if the joint is already torn, since a second Sever would stack extra
            // cut faces.
            if (_loose[j] != null) return;
            Transform part = j == 0 ? _head : j == 1 ? _rear : _tail;
            if (part == null) return;
            // The tail's parent is the rear, and its joint lies at rear-local -1.9. The head and
            // rear sit on the root, where the joint is at their own origins, 1.4 and -0.5.
            Transform parent = j == 2 ? _rear : transform;
            float parentZ = j == 0 ? 1.4f : j == 1 ? -0.5f : -1.9f;

            // The head faces forward along +z and the others face back, so dx points from the body
            // toward the torn piece. Each cut face points into the gap: the piece's face toward
            // the body and the body's face toward the piece.
            float dx = j == 0 ? 1f : -1f;
            Cut(part, 0f, j, -dx);
            Cut(parent, parentZ, j, dx);

            // Reparenting with world pose kept means the tail no longer follows the rear's flex.
            // StepLoose sets its world pose from then on.
            if (j == 2) _tail.SetParent(transform, true);
            var dirRear = transform.forward * dx;
            var loose = new Loose
            {
                seg = part,
                pos = part.position,
                rot = part.rotation,
                vel = _vel + dirRear * Rr(1.2f, 2.2f) + Vector3.up * Rr(1.8f, 2.8f) + dir * Mathf.Clamp(force, 0.5f, 3f) * 0.5f,
                spin = ((Vector3.up * Rr(-1f, 1f) + Random.onUnitSphere * 0.5f)).normalized * Rr(1.5f, 4f),
                rest = j == 1 ? 0.55f : j == 0 ? 0.72f : 0.2f,
            };
            _loose[j] = loose;

            var p = part.position;
            SwingBreakable.Gore(p, dirRear, 2f, 12);
            SwingBreakable.Gore(p, -dirRear, 2f, 12);
            SwingCarGore.GroundSplat(p, loose.vel, 1.8f, 0.8f);
            SwingSfx.Sea("gore_splat", p, 1f, 22f);
            Debug.Log($"[SWING] shark · torn in two {JointName[j]}");
        }

        // A torn-off piece falls onto the same ground as the body and settles there.
        void StepLoose(float dt)
        {
            for (int i = 0; i < 3; i++)
            {
                var L = _loose[i];
                if (L == null || L.seg == null) continue;
                L.vel.y -= 9.81f * dt;
                L.pos += L.vel * dt;
                // Pieces use the body's floor height and do not raycast their own, so a piece that
                // slides off onto different ground still settles at the body's floor level.
                float groundH = _groundY + L.rest;
                if (L.pos.y < groundH)
                {
                    L.pos.y = groundH;
                    if (!L.down && L.vel.y < -1.5f)
                    {
                        SwingSfx.Sea("shark_flop", L.pos, 0.7f, 20f);
                        if (SwingBreakable.GoreOn) SwingCarGore.GroundSplat(L.pos, L.vel, 1.2f, 0.6f);
                    }
                    // Same bounce rule as the body, but keeping 20%: a landing at -2 bounces at
                    // 0.4, the least that survives the zeroing below.
                    if (L.vel.y < 0f) L.vel.y = -L.vel.y * 0.2f;
                    if (L.vel.y < 0.4f) L.vel.y = 0f;
                    float fric = Mathf.Exp(-dt * 4f);
                    L.vel.x *= fric; L.vel.z *= fric;
                    L.spin *= Mathf.Exp(-dt * 6f);
                    L.down = true;
                    // And it comes to rest lying on its side, whatever tumble it left with.
                    var h = L.rot * Vector3.forward; h.y = 0f;
                    // A piece tumbling nose-down has no usable heading, so it takes the body's
                    // forward. Then, as in Spawn, it turns onto whichever flank it already leans
                    // toward.
                    if (h.sqrMagnitude < 0.01f) h = transform.forward;
                    h.Normalize();
                    var sd = Vector3.Cross(Vector3.up, h);
                    float sg = Vector3.Dot(L.rot * Vector3.up, sd) >= 0f ? 1f : -1f;
                    L.rot = Quaternion.Slerp(L.rot, Quaternion.LookRotation(h, sd * sg), 1f - Mathf.Exp(-dt * 5f));
                }
                float om = L.spin.magnitude;
                // spin is an axis scaled by radians per second, applied as an angle-axis step each
                // frame. It keeps turning in the air and dies away on the ground at exp(-6·dt).
                if (om > 0.01f) L.rot = Quaternion.AngleAxis(om * Mathf.Rad2Deg * dt, L.spin / om) * L.rot;
                L.seg.SetPositionAndRotation(L.pos, L.rot);
            }
        }

        // One side's cut face: a slightly domed disc over the joint's cross-section, facing `facing`
        // along the spine, coloured as meat with red muscle at the flanks, gut or liver below, the
        // cartilage core in the middle and the skin at the rim.
        void Cut(Transform seg, float localZ, int j, float facing)
        {
            var loft = SwingShark.Loft;
            // The face takes the joint ring's cross-section. Its rings are sized in segment space
            // around localZ, so it sits on the segment's joint end.
            int ring = JointRing[j];
            float w = loft[ring, 1];
            float h = loft[ring, 2];
            float yc = loft[ring, 3];
            float z = loft[ring, 0];
            // Colours are converted to linear space, while Shade's skin colours at the rim are not
            // converted.
            Color meat = new Color(0.9f, 0.76f, 0.72f).linear;
            Color meatDark = new Color(0.74f, 0.5f, 0.48f).linear;
            Color red = new Color(0.42f, 0.06f, 0.08f).linear;
            Color blood = new Color(0.2f, 0.02f, 0.035f).linear;
            Color cart = new Color(0.82f, 0.86f, 0.84f).linear;
            Color rim = new Color(0.93f, 0.88f, 0.8f).linear;
            Color liver = new Color(0.6f, 0.49f, 0.31f).linear;
            var v = new List<Vector3>(289);
            var c = new List<Color>(289);
            var t = new List<int>(1728);
            // The seed differs per joint and per side, so the two faces of one tear and faces at
            // different joints get different noise.
            float seed = j * 7.3f + (facing > 0f ? 0f : 3.1f);

            // The centre vertex, lifted 0.09 along facing, is the top of the dome. Rings 1–12
            // follow at 24 vertices each, 289 in all, with the outer ring flush at the
            // cross-section.
            v.Add(new Vector3(0f, yc, localZ + facing * 0.09f));
            c.Add(cart);
            for (int ri = 1; ri <= 12; ri++)
            {
                float u = ri / 12f;
                for (int s = 0; s < 24; s++)
                {
                    float a = s / 24f * Mathf.PI * 2f;
                    float noise = Mathf.PerlinNoise(Mathf.Cos(a) * 1.7f + seed, Mathf.Sin(a) * 1.7f + u * 3f);
                    // The dome falls as 1 − u² with a noisy height of 0.05–0.12, so the surface
                    // bulges unevenly and sinks to 0 at the rim.
                    float dome = (1f - u * u) * (0.05f + 0.07f * noise);
                    v.Add(new Vector3(Mathf.Cos(a) * w * u, yc + Mathf.Sin(a) * h * u, localZ + facing * dome));
                    Color col;
                    if (ri == 12)
                    {
                        col = Shade(a, z);
                    }
                    else
                    {
                        col = Color.Lerp(meat, meatDark, (0.5f + 0.5f * Mathf.Sin(u * 14f + Mathf.Sin(a * 4f) * 1.2f)) * 0.6f);
                        // Red muscle shows where |cos a| is above about 0.84–0.94, on the flanks,
                        // and u is past about 0.55–0.67, toward the outside.
                        float flank = Smooth((Mathf.Abs(Mathf.Cos(a)) - 0.84f) / 0.1f) * Smooth((u - 0.55f) / 0.12f);
                        col = Color.Lerp(col, red, flank);
                        // Only the two front joints show the belly region: dark blood at the
                        // gills, liver behind the dorsal fin.
                        if (j < 2)
                        {
                            float gut = Smooth((-Mathf.Sin(a) - 0.3f) / 0.3f) * Smooth((u - 0.2f) / 0.1f) * (1f - Smooth((u - 0.72f) / 0.1f));
                            col = Color.Lerp(col, j == 1 ? liver : blood, gut * 0.9f);
                        }
                        // The core takes over last: cartilage inside u 0.12 and a ring of blood
                        // out to 0.2. Ring 11 is then paled toward the rim colour, just inside the
                        // skin ring.
                        if (u < 0.2f) col = u < 0.12f ? cart : blood;
                        if (ri == 11) col = Color.Lerp(col, rim, 0.7f);
                        col = Color.Lerp(col, red, 0.1f + 0.3f * noise * (1f - u));
                    }
                    c.Add(col);
                }
            }

            var outward = Vector3.forward * facing;
            for (int s = 0; s < 24; s++)
                Tri(v, t, 0, 1 + s, 1 + (s + 1) % 24, outward);
            for (int ri = 1; ri < 12; ri++)
                for (int s = 0; s < 24; s++)
                {
                    int a0 = 1 + (ri - 1) * 24 + s;
                    int a1 = 1 + (ri - 1) * 24 + (s + 1) % 24;
                    int b0 = a0 + 24;
                    int b1 = a1 + 24;
                    Tri(v, t, a0, b0, b1, outward);
                    Tri(v, t, a0, b1, a1, outward);
                }
            Deco(seg, "Cut", v, c, t, SwingShark.SkinMaterial);
        }
    }
}
