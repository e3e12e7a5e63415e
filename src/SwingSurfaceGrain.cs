/*
 * Generates procedural surface textures for paving and gravel roofing, and converts materials to
 * the "Swing/Surface" shader that samples them. Paving and Roofing each build a height field and a
 * colour buffer once, then reuse the cached result. The height field becomes a wrapping tangent
 * normal map, and Convert clones the source material and attaches both maps plus one shared grime
 * texture. Convert registers the clone's grain and grime strength properties, so later changes to
 * NormalStrength or GrimeStrength rescale each live registered material from its authored value.
 * All generation uses fixed-seed random sources, so the textures come out the same on every run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// Procedural surface detail for paving and gravel roofing: a tileable bump map and colour map per
    /// surface, plus a shared tileable grime texture. The bump and grime strengths are global and are
    /// re-applied to every registered material when they change.
    public static class SwingSurfaceGrain
    {
        /// <summary>
        /// The value is clamped to 0..2 before Apply pushes it to every entry. For example, setting
        /// 1.5 gives a material authored at 0.7 a strength of 1.05.
        /// </summary>
        public static float NormalStrength { get => _normals; set { _normals = Mathf.Clamp(value, 0f, 2f); Apply(); } }
        public static float GrimeStrength { get => _grime; set { _grime = Mathf.Clamp(value, 0f, 2f); Apply(); } }

        /// <summary>
        /// Both multipliers start at 1, so materials show their authored strengths until a strength
        /// is changed.
        /// </summary>
        private static float _normals = 1f, _grime = 1f;
        /// <summary>
        /// Materials destroyed elsewhere compare equal to null under Unity's equality and are
        /// pruned on each Register and Apply.
        /// </summary>
        private static readonly List<Entry> _entries = new List<Entry>(64);

        /// <summary>
        /// Returns without recording if the material is null or lacks the property. Any earlier
        /// entry for the same material and property is replaced, so registering again never
        /// duplicates, and the scaled value is written at once.
        /// </summary>
        public static void Register(Material m, string prop, float authored, bool grime = false)
        {
            if (m == null || !m.HasProperty(prop)) return;
            _entries.RemoveAll(e => e.m == null || (e.m == m && e.prop == prop));
            _entries.Add(new Entry { m = m, prop = prop, authored = authored, grime = grime });
            m.SetFloat(prop, authored * (grime ? _grime : _normals));
        }

        /// <summary>
        /// Prunes destroyed materials first so SetFloat is never called on them, then writes
        /// authored × the current multiplier for each entry.
        /// </summary>
        private static void Apply()
        {
            _entries.RemoveAll(e => e.m == null);
            foreach (var e in _entries) e.m.SetFloat(e.prop, e.authored * (e.grime ? _grime : _normals));
        }

        public static Material Paving(Material src)
        {
            // The maps are cached, so every paving material shares one normal texture and one
            // colour texture. Grain tiles 3 times at 0.7 strength, and grime tiles 9 times at 0.3.
            PavingMaps(out var n, out var a);
            return Convert(src, "paving", n, a, null, 3f, 0.7f, 9f, 0.3f);
        }

        public static Material Roofing(Material src)
        {
            GravelMaps(out var n, out var a);
            // Unlike paving, roofing overrides the clone's main colour with a pale tint.
            return Convert(src, "roofing", n, a, new Color(0.92f, 0.91f, 0.88f), 1.2f, 0.8f, 12f, 0.35f);
        }

        static Material Convert(Material src, string what, Texture2D grain, Texture2D albedo, Color? tint,
                                float grainTile, float grainStrength, float grimeTile, float grimeStrength)
        {
            if (src == null) return null;
            var s = Shader.Find("Swing/Surface");
            // If the shader is missing or unsupported, or the source already uses it, src comes
            // back unchanged and unregistered, so converting an already-converted material does
            // not clone it again.
            if (s == null || !s.isSupported || src.shader == s) return src;
            // Cloning leaves the source material untouched; a source named "Tar" yields "Tar
            // (roofing)".
            var m = new Material(src) { name = src.name + " (" + what + ")" };
            m.shader = s;
            m.SetTexture("_Grain", grain);
            m.SetTexture("_Albedo", albedo);
            if (tint.HasValue) m.color = tint.Value;
            m.SetFloat("_GrainTile", grainTile);
            m.SetTexture("_Grime", Grime());
            m.SetFloat("_GrimeTile", grimeTile);
            // Registering also writes the strengths scaled by the current global multipliers.
            Register(m, "_GrainStrength", grainStrength);
            Register(m, "_GrimeStrength", grimeStrength, grime: true);
            return m;
        }

        static void PavingMaps(out Texture2D normal, out Texture2D albedo)
        {
            // Both cache fields are assigned together below, so a non-null normal map implies a
            // non-null albedo.
            if (_paving != null) { normal = _paving; albedo = _pavingAlbedo; return; }
            const int n = 256;
            var h = new float[n * n];                                       // ground level, units of relief
            var lum = new float[n * n];
            var rng = new System.Random(1501);
            var lean = new float[4]; var leanV = new float[4]; var shade = new float[4];
            // The 256² map is a 2×2 grid of 128-pixel slabs, each with its own tilt slopes in ±0.6
            // and a shade in 0.9..1.06.
            for (int z = 0; z < 4; z++) { lean[z] = ((float)rng.NextDouble() - 0.5f) * 1.2f; leanV[z] = ((float)rng.NextDouble() - 0.5f) * 1.2f; shade[z] = 0.9f + (float)rng.NextDouble() * 0.16f; }
            for (int y = 0; y < n; y++)
            for (int x = 0; x < n; x++)
            {
                // Slab index from the quadrant: x=200, y=50 gives 1 + 2·0 = 1.
                int z = (x / 128) + 2 * (y / 128);
                int i = y * n + x;
                float fx = (x % 128 + 0.5f) / 128f, fy = (y % 128 + 0.5f) / 128f;
                // edge is the pixel distance to the nearest slab border, and groove fades from 1
                // at the border to 0 at 2.5 px. At x=0, edge is 0.5 and groove is 0.8, so height
                // drops by 1.4·0.64 ≈ 0.9 and luminance moves 64% toward 0.55.
                float edge = Mathf.Min(Mathf.Min(fx, 1 - fx), Mathf.Min(fy, 1 - fy)) * 128f;
                float groove = Mathf.Clamp01(1f - edge / 2.5f);
                // Noise is drawn per pixel in raster order, so changing the loop order or adding
                // draws changes every later value, including the pits.
                float noise = (float)rng.NextDouble() - 0.5f;
                h[i] = (lean[z] * (fx - 0.5f) + leanV[z] * (fy - 0.5f)) * 0.6f - groove * groove * 1.4f + noise * 0.05f;
                lum[i] = Mathf.Lerp(shade[z] + noise * 0.07f, 0.55f, groove * groove);
            }
            // Adds 260 pits of radius 1.2–2.8 px and centre depth 0.35, wrapping at the edges.
            Pits(h, n, rng, 260, 1.2f, 2.8f, 0.35f);
            _paving = normal = NormalMap("PavingGrain", h, n, 2f);
            var px = new Color32[n * n];
            // Clamped because shade plus noise can exceed 1, for example 1.06 + 0.035.
            for (int i = 0; i < px.Length; i++) { byte v = (byte)(Mathf.Clamp01(lum[i]) * 255f); px[i] = new Color32(v, v, v, 255); }
            _pavingAlbedo = albedo = Colour("PavingColour", px, n);
        }

        static void GravelMaps(out Texture2D normal, out Texture2D albedo)
        {
            if (_gravel != null) { normal = _gravel; albedo = _gravelAlbedo; return; }
            const int n = 256;
            var h = new float[n * n];                                       // starts flat
            var lum = new Color[n * n];
            var c = new Color(0.26f, 0.26f, 0.27f);
            for (int i = 0; i < lum.Length; i++) lum[i] = c;                // the base underneath
            var rng = new System.Random(3303);
            // Each stone is a hemispherical cap. A pixel is overwritten only where the new cap is
            // higher, so the taller stone shows and its colour follows.
            for (int k = 0; k < 900; k++)                                   // stones, painted over one another
            {
                float cx = (float)rng.NextDouble() * n, cy = (float)rng.NextDouble() * n;
                float r = 5f + (float)rng.NextDouble() * 7f;
                float high = 0.6f + (float)rng.NextDouble() * 0.5f;
                float grey = 0.52f + (float)rng.NextDouble() * 0.36f;       // light gravel, faintly warm
                float tint = (float)rng.NextDouble();
                var col = new Color(grey * (1f + 0.06f * tint), grey * (1f + 0.02f * tint), grey * (1f - 0.05f * tint));
                int rr = Mathf.CeilToInt(r);
                for (int dy = -rr; dy <= rr; dy++)
                for (int dx = -rr; dx <= rr; dx++)
                {
                    float d = Mathf.Sqrt(dx * dx + dy * dy) / r;
                    if (d >= 1f) continue;
                    // Adding n before the modulo keeps wrapped indices non-negative; offsets reach
                    // at most ±12, well under n.
                    int i = (((int)cy + dy + n) % n) * n + ((int)cx + dx + n) % n;
                    float top = high * Mathf.Sqrt(1f - d * d);
                    if (top <= h[i]) continue;
                    h[i] = top;
                    // Shading follows the cap profile: 1.0 at the centre down to 0.82 at the rim.
                    lum[i] = col * (0.82f + 0.18f * Mathf.Sqrt(1f - d * d));
                }
            }
            var px = new Color32[n * n];
            // The same random source continues here, so each pixel gets one jitter v shared by its
            // height (±0.02) and its brightness (±4%).
            for (int i = 0; i < lum.Length; i++)
            {
                float v = (float)rng.NextDouble() - 0.5f;
                h[i] += v * 0.04f;
                Color l = lum[i] * (1f + v * 0.08f);
                px[i] = new Color32((byte)(Mathf.Clamp01(l.r) * 255f), (byte)(Mathf.Clamp01(l.g) * 255f), (byte)(Mathf.Clamp01(l.b) * 255f), 255);
            }
            _gravel = normal = NormalMap("RoofGravel", h, n, 1.6f);
            _gravelAlbedo = albedo = Colour("RoofGravelColour", px, n);
        }

        static Texture2D Colour(string name, Color32[] px, int n)
        {
            // The colour map is sRGB (linear false), while the normal and grime maps are created
            // linear.
            var t = new Texture2D(n, n, TextureFormat.RGBA32, mipChain: true, linear: false) { name = name };
            t.wrapMode = TextureWrapMode.Repeat;
            t.filterMode = FilterMode.Trilinear;
            t.anisoLevel = 8;
            t.SetPixels32(px);
            t.Apply(updateMipmaps: true);
            return t;
        }

        static Texture2D _paving, _pavingAlbedo, _gravel, _gravelAlbedo, _grimeTex;

        // Soiling: tileable value noise at two scales, contrast-stretched, with cleaner patches carved out
        // by an offset sample of the coarse lattice and a little per-pixel noise on top.
        static Texture2D Grime()
        {
            if (_grimeTex != null) return _grimeTex;
            const int n = 256;
            var px = new Color32[n * n];
            var rng = new System.Random(707);
            var a = new float[16 * 16];
            var b = new float[32 * 32];
            for (int i = 0; i < a.Length; i++) a[i] = (float)rng.NextDouble();
            for (int i = 0; i < b.Length; i++) b[i] = (float)rng.NextDouble();
            // Wraps lattice indices with a double modulo so negative coordinates wrap, and blends
            // with smoothstep weights. Because the lattice size equals the frequency used, the
            // noise repeats exactly once across the texture.
            float Lattice(float[] z, int n, float x, float y)
            {
                float SmpL(int a, int b) { return z[((b % n + n) % n) * n + ((a % n + n) % n)]; }
                int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
                float sx = x - x0, sy = y - y0;
                sx = sx * sx * (3f - 2f * sx); sy = sy * sy * (3f - 2f * sy);
                return Mathf.Lerp(Mathf.Lerp(SmpL(x0, y0), SmpL(x0 + 1, y0), sx),
                                  Mathf.Lerp(SmpL(x0, y0 + 1), SmpL(x0 + 1, y0 + 1), sx), sy);
            }
            for (int v = 0; v < n; v++)
            for (int u = 0; u < n; u++)
            {
                float fx = u / (float)n, fy = v / (float)n;
                float s = Lattice(a, 16, fx * 16f, fy * 16f) * 0.65f + Lattice(b, 32, fx * 32f, fy * 32f) * 0.35f;
                // Pushes values away from 0.5: 0.3 becomes 0.18 and 0.7 becomes 0.82, with
                // clamping later.
                s = 0.5f + (s - 0.5f) * 1.6f;                                // stretch contrast: pools genuinely pool
                // Crust: surfaces are not uniformly soiled. A smoother band of the same family goes cleaner.
                s -= Mathf.SmoothStep(0.72f, 0.95f, Lattice(a, 16, fx * 16f + 7.3f, fy * 16f + 2.1f)) * 0.3f;
                // Adds per-pixel jitter of ±0.02 before quantising to a byte.
                s += ((float)rng.NextDouble() - 0.5f) * 0.04f;
                byte lum = (byte)(Mathf.Clamp01(s) * 255f);
                px[v * n + u] = new Color32(lum, lum, lum, 255);
            }
            var t = new Texture2D(n, n, TextureFormat.RGBA32, mipChain: true, linear: true) { name = "SurfaceGrime" };
            t.wrapMode = TextureWrapMode.Repeat;
            t.filterMode = FilterMode.Trilinear;
            t.anisoLevel = 4;
            _grimeTex = t;
            t.SetPixels32(px);
            t.Apply(updateMipmaps: true);
            return t;
        }

        // Shallow round depressions: worn spots and voids between the stones.
        static void Pits(float[] h, int n, System.Random rng, int count, float rMin, float rMax, float depth)
        {
            // Pits subtract from the height, so overlapping pits deepen cumulatively. The profile
            // is parabolic, with full depth at the centre and 0 at radius r.
            for (int k = 0; k < count; k++)
            {
                float cx = (float)rng.NextDouble() * n, cy = (float)rng.NextDouble() * n;
                float r = rMin + (float)rng.NextDouble() * (rMax - rMin);
                int rr = Mathf.CeilToInt(r);
                for (int dy = -rr; dy <= rr; dy++)
                for (int dx = -rr; dx <= rr; dx++)
                {
                    float d = Mathf.Sqrt(dx * dx + dy * dy) / r;
                    if (d >= 1f) continue;
                    int i = (((int)cy + dy + n) % n) * n + ((int)cx + dx + n) % n;
                    h[i] -= depth * (1f - d * d);
                }
            }
        }

        // Height to tangent normal by central differences, wrapping: the detail repeats across a surface
        // and must match at the edges.
        static Texture2D NormalMap(string name, float[] h, int n, float k)
        {
            var px = new Color32[n * n];
            for (int y = 0; y < n; y++)
            for (int x = 0; x < n; x++)
            {
                // Neighbours wrap in both axes, so slopes at the texture edges match the opposite
                // side.
                float dx = h[y * n + (x + 1) % n] - h[y * n + (x + n - 1) % n];
                float dy = h[((y + 1) % n) * n + x] - h[((y + n - 1) % n) * n + x];
                // k scales the slope: larger k tilts normals further. A flat spot gives (0,0,1),
                // encoded as (127,127,255).
                var t = new Vector3(-dx * k, -dy * k, 1f).normalized;
                px[y * n + x] = new Color32((byte)(t.x * 127.5f + 127.5f), (byte)(t.y * 127.5f + 127.5f), (byte)(t.z * 127.5f + 127.5f), 255);
            }
            var tex = new Texture2D(n, n, TextureFormat.RGBA32, mipChain: true, linear: true) { name = name };
            tex.wrapMode = TextureWrapMode.Repeat;
            tex.filterMode = FilterMode.Trilinear;
            tex.anisoLevel = 8;
            tex.SetPixels32(px);
            tex.Apply(updateMipmaps: true);
            return tex;
        }

        /// <summary>
        /// One registry entry per material and property: the authored strength, plus which global
        /// multiplier scales it.
        /// </summary>
        private struct Entry { public Material m; public string prop; public float authored; public bool grime; }
    }
}
