// Stand-in for the Unity engine (headless): ParticleSystem and ParticleSystemRenderer. Particles are
// really emitted, moved, aged and removed each frame; nothing draws them.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, which only draws particles, this stub also runs the simulation itself, but
    /// more simply. Of the module settings, all but texture sheet animation and startRotation3D
    /// change either the simulation or the values read back from particles; those two are only
    /// stored for reading back.
    /// </summary>
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Circle = 10, Rectangle = 18 }
    public enum ParticleSystemAnimationMode { Grid = 0, Sprites = 1 }
    public enum ParticleSystemAnimationType { WholeSheet = 0, SingleRow = 1 }
    public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1, HorizontalBillboard = 2, VerticalBillboard = 3, Mesh = 4, None = 5 }
    public enum ParticleSystemRenderSpace { View = 0, World = 1, Local = 2, Facing = 3, Velocity = 4 }
    public enum ParticleSystemSortMode { None = 0, Distance = 1, OldestInFront = 2, YoungestInFront = 3, Depth = 4 }
    public enum ParticleSystemVertexStream
    {
        Position, Normal, Tangent, Color, UV, UV2, UV3, UV4, AnimBlend, AnimFrame, Center, VertexID,
        SizeX, SizeXY, SizeXYZ, Rotation, Rotation3D, RotationSpeed, RotationSpeed3D, Velocity, Speed,
        AgePercent, InvStartLifetime, StableRandomX, StableRandomXY, StableRandomXYZ, StableRandomXYZW,
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        static readonly List<ParticleSystem> _live = new List<ParticleSystem>();
        /// <summary>
        /// Shared by all systems and seeded with a constant, unlike Unity's default of a fresh
        /// random seed per system, so emission draws repeat from run to run given the same calls.
        /// </summary>
        static readonly System.Random _rng = new System.Random(1);
        /// <summary>
        /// Unity lets main.duration be set, with 5 as its default; here every cycle is 5 seconds,
        /// so non-looping systems stop emitting after 5 seconds and rate curves repeat every 5.
        /// </summary>
        const float Duration = 5f;

        List<Particle> _particles = new List<Particle>();
        bool _playing, _paused;
        float _time, _owed;

        // Module settings, at Unity's defaults for a new system.
        internal bool m_loop = true, m_playOnAwake = true, m_startRotation3D, m_startSize3D;
        internal int m_maxParticles = 1000;
        internal ParticleSystemSimulationSpace m_space = ParticleSystemSimulationSpace.Local;
        internal Transform m_customSpace;
        internal MinMaxCurve m_startLifetime = 5f, m_startSpeed = 5f, m_startSize = 1f, m_gravity = 0f;
        internal MinMaxGradient m_startColor = Color.white;
        internal bool m_emission = true;
        internal MinMaxCurve m_rate = 10f;
        internal bool m_shape = true;
        internal ParticleSystemShapeType m_shapeType = ParticleSystemShapeType.Cone;
        internal float m_angle = 25f, m_radius = 1f;
        internal bool m_sheet;
        internal ParticleSystemAnimationMode m_sheetMode = ParticleSystemAnimationMode.Grid;
        internal int m_tilesX = 1, m_tilesY = 1, m_cycles = 1;
        internal ParticleSystemAnimationType m_sheetType = ParticleSystemAnimationType.WholeSheet;
        internal MinMaxCurve m_frames = new MinMaxCurve(1f, AnimationCurve.Linear(0f, 0f, 1f, 1f));
        internal bool m_colorOverLife;
        internal MinMaxGradient m_lifeColor = Color.white;
        internal bool m_sizeOverLife;
        internal MinMaxCurve m_lifeSize = 1f;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public TextureSheetAnimationModule textureSheetAnimation => new TextureSheetAnimationModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);

        public int particleCount => _particles.Count;
        public bool isPlaying => _playing && !_paused;

        internal override void EngineAdded()
        {
            _particles = new List<Particle>(_particles);
            _live.Add(this);
            if (m_playOnAwake && gameObject.activeInHierarchy) { _playing = true; _time = 0f; }
        }

        internal override void EngineRemoved() => _live.Remove(this);

        internal override void EngineActiveChanged()
        {
            if (gameObject.activeInHierarchy && m_playOnAwake && !_playing) { _playing = true; _paused = false; _time = 0f; _owed = 0f; }
        }

        List<ParticleSystem> Family()
        {
            var all = new List<ParticleSystem>();
            GetComponentsInChildren(true, all);
            return all;
        }

        public void Play()
        {
            foreach (var ps in Family())
            {
                if (!ps._playing) { ps._time = 0f; ps._owed = 0f; }
                ps._playing = true; ps._paused = false;
            }
        }

        public void Pause() { foreach (var ps in Family()) ps._paused = true; }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var ps in withChildren ? Family() : new List<ParticleSystem> { this })
            {
                ps._playing = false; ps._paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps._particles.Clear();
            }
        }

        public void Clear() { foreach (var ps in Family()) ps._particles.Clear(); }

        /// <summary>Emits count particles at once, as the system's shape and start settings give them.</summary>
        public void Emit(int count) { for (int i = 0; i < count; i++) EmitOne(); }

        /// <summary>Copies up to size live particles into the array and returns how many were copied.</summary>
        public int GetParticles(Particle[] particles, int size)
        {
            int n = Math.Min(Math.Min(size, particles.Length), _particles.Count);
            _particles.CopyTo(0, particles, 0, n);
            return n;
        }

        /// <summary>Replaces the live particles with the first size of the array.</summary>
        public void SetParticles(Particle[] particles, int size)
        {
            int n = Math.Min(Math.Min(size, particles.Length), m_maxParticles);
            _particles.Clear();
            for (int i = 0; i < n; i++) if (particles[i].remainingLifetime > 0f) _particles.Add(particles[i]);
        }

        /// <summary>One frame for every system: emission, motion under gravity, ageing and death.</summary>
        internal static void EngineTick(float dt)
        {
            if (dt <= 0f) return;
            foreach (var ps in _live.ToArray())
                if (ps != null && ps.gameObject != null && ps.gameObject.activeInHierarchy && !ps._paused) ps.Step(dt);
        }

        Transform SpaceTransform => m_space == ParticleSystemSimulationSpace.Local ? transform
            : m_space == ParticleSystemSimulationSpace.Custom ? (m_customSpace != null ? m_customSpace : transform) : null;

        void Step(float dt)
        {
            // Unity scales the physics gravity setting by the modifier; here gravity is fixed at
            // 9.81 downward whatever that setting is.
            Vector3 g = new Vector3(0f, -9.81f, 0f);
            var space = SpaceTransform;
            if (space != null) g = Quaternion.Inverse(space.rotation) * g;
            for (int i = _particles.Count - 1; i >= 0; i--)
            {
                var p = _particles[i];
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0f) { _particles.RemoveAt(i); continue; }
                p.velocity += g * (m_gravity.Sample(1f - p.remainingLifetime / Math.Max(1e-5f, p.startLifetime), p.randomSeed) * dt);
                p.position += p.velocity * dt;
                _particles[i] = p;
            }
            if (!_playing) return;
            _time += dt;
            if (!m_loop && _time > Duration) { _playing = false; return; }
            if (!m_emission) return;
            _owed += Math.Max(0f, m_rate.Sample(_time / Duration % 1f, (uint)_rng.Next())) * dt;
            while (_owed >= 1f) { _owed -= 1f; EmitOne(); }
        }

        void EmitOne()
        {
            if (_particles.Count >= m_maxParticles) return;
            uint seed = (uint)_rng.Next() ^ (uint)_rng.Next() << 16;
            float t = _time / Duration % 1f;
            // Where and which way, in the system's own axes (+Z forward).
            Vector3 at = Vector3.zero, dir = Vector3.forward;
            if (m_shape)
            {
                if (m_shapeType == ParticleSystemShapeType.Sphere || m_shapeType == ParticleSystemShapeType.Hemisphere)
                {
                    dir = RandomDirection();
                    if (m_shapeType == ParticleSystemShapeType.Hemisphere && dir.z < 0f) dir.z = -dir.z;
                    at = dir * (m_radius * (float)_rng.NextDouble());
                }
                else
                {
                    // Cone (and the flat shapes): a point on the base disc, leaning out with the angle.
                    double a = _rng.NextDouble() * 2 * Math.PI, r = Math.Sqrt(_rng.NextDouble());
                    float x = (float)(r * Math.Cos(a)), y = (float)(r * Math.Sin(a));
                    at = new Vector3(x, y, 0f) * m_radius;
                    // Box, Circle and Rectangle also land here with no lean, so each emits from
                    // the disc straight along +Z; Unity's Box instead emits from within a box
                    // volume.
                    float tan = m_shapeType == ParticleSystemShapeType.Cone ? (float)Math.Tan(m_angle * Math.PI / 180.0) : 0f;
                    dir = new Vector3(x * tan, y * tan, 1f).normalized;
                }
            }
            var tr = transform;
            if (SpaceTransform == null) { at = tr.TransformPoint(at); dir = tr.rotation * dir; }
            else if (SpaceTransform != tr) { at = SpaceTransform.InverseTransformPoint(tr.TransformPoint(at)); dir = Quaternion.Inverse(SpaceTransform.rotation) * (tr.rotation * dir); }
            float life = Math.Max(1e-4f, m_startLifetime.Sample(t, seed));
            float size = m_startSize.Sample(t, seed * 7u);
            _particles.Add(new Particle
            {
                position = at,
                velocity = dir * m_startSpeed.Sample(t, seed * 13u),
                startLifetime = life,
                remainingLifetime = life,
                startSize3D = new Vector3(size, size, size),
                startColor = m_startColor.Sample(t, seed),
                randomSeed = seed,
            });
        }

        Vector3 RandomDirection()
        {
            double z = _rng.NextDouble() * 2 - 1, a = _rng.NextDouble() * 2 * Math.PI, s = Math.Sqrt(1 - z * z);
            return new Vector3((float)(s * Math.Cos(a)), (float)(s * Math.Sin(a)), (float)z);
        }

        static float Unit(uint seed)
        {
            seed ^= seed >> 16; seed *= 0x7feb352dU; seed ^= seed >> 15; seed *= 0x846ca68bU; seed ^= seed >> 16;
            return (seed & 0xFFFFFF) / (float)0x1000000;
        }

        // ---- particles ----

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Vector3 totalVelocity => velocity;
            public Vector3 rotation3D { get; set; }
            public Vector3 startSize3D { get; set; }
            public Color32 startColor { get; set; }
            public float startLifetime { get; set; }
            public float remainingLifetime { get; set; }
            public uint randomSeed { get; set; }

            float Age => startLifetime > 0f ? Mathf.Clamp01(1f - remainingLifetime / startLifetime) : 0f;

            /// <summary>The start colour tinted by the system's colour over lifetime.</summary>
            public Color32 GetCurrentColor(ParticleSystem system)
            {
                if (system == null || !system.m_colorOverLife) return startColor;
                Color c = startColor, k = system.m_lifeColor.Sample(Age, randomSeed);
                return new Color(c.r * k.r, c.g * k.g, c.b * k.b, c.a * k.a);
            }

            /// <summary>The start size, scaled by the system's size over lifetime.</summary>
            public Vector3 GetCurrentSize3D(ParticleSystem system)
            {
                Vector3 s = system != null && !system.m_startSize3D ? Vector3.one * startSize3D.x : startSize3D;
                return system != null && system.m_sizeOverLife ? s * system.m_lifeSize.Sample(Age, randomSeed) : s;
            }
        }

        // ---- values that can vary ----

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            /// <summary>
            /// In Unity, constant and constantMax are one value; here they are separate, and only
            /// the constructor sets both, so setting either one later leaves the other as it was.
            /// </summary>
            public float constant { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float curveMultiplier { get; set; }
            public AnimationCurve curve { get; set; }

            public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; this.constant = constant; constantMax = constant; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }
            /// <summary>
            /// Unlike Unity, TwoCurves has no second curve here: Sample treats it as Curve, using
            /// this one curve, where Unity picks at random between a min and a max curve.
            /// </summary>
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; this.curve = curve; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);

            /// <summary>The value at t (0..1 through the particle's life or the system's cycle); seed picks between min and max.</summary>
            internal float Sample(float t, uint seed) => mode switch
            {
                ParticleSystemCurveMode.TwoConstants => constantMin + (constantMax - constantMin) * Unit(seed),
                ParticleSystemCurveMode.Curve or ParticleSystemCurveMode.TwoCurves => curveMultiplier * (curve != null ? curve.Evaluate(t) : 1f),
                _ => constant,
            };
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode { get; set; }
            public Color color { get; set; }
            public Gradient gradient { get; set; }

            public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; this.color = color; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; this.gradient = gradient; color = Color.white; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);

            /// <summary>
            /// Only Gradient mode samples a gradient; TwoColors, TwoGradients and RandomColor all
            /// give the single color, where Unity would pick between two colours or gradients at
            /// random.
            /// </summary>
            internal Color Sample(float t, uint seed) => mode == ParticleSystemGradientMode.Gradient && gradient != null ? gradient.Evaluate(t) : color;
        }

        // ---- modules: views onto the system's settings ----

        public struct MainModule
        {
            readonly ParticleSystem _ps;
            internal MainModule(ParticleSystem ps) { _ps = ps; }
            public bool loop { get => _ps.m_loop; set => _ps.m_loop = value; }
            public bool playOnAwake { get => _ps.m_playOnAwake; set => _ps.m_playOnAwake = value; }
            public int maxParticles { get => _ps.m_maxParticles; set => _ps.m_maxParticles = Math.Max(0, value); }
            public ParticleSystemSimulationSpace simulationSpace { get => _ps.m_space; set => _ps.m_space = value; }
            public Transform customSimulationSpace { get => _ps.m_customSpace; set => _ps.m_customSpace = value; }
            public bool startRotation3D { get => _ps.m_startRotation3D; set => _ps.m_startRotation3D = value; }
            public bool startSize3D { get => _ps.m_startSize3D; set => _ps.m_startSize3D = value; }
            public MinMaxCurve startLifetime { get => _ps.m_startLifetime; set => _ps.m_startLifetime = value; }
            public MinMaxCurve startSpeed { get => _ps.m_startSpeed; set => _ps.m_startSpeed = value; }
            public MinMaxCurve startSize { get => _ps.m_startSize; set => _ps.m_startSize = value; }
            public MinMaxCurve gravityModifier { get => _ps.m_gravity; set => _ps.m_gravity = value; }
            public MinMaxGradient startColor { get => _ps.m_startColor; set => _ps.m_startColor = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem _ps;
            internal EmissionModule(ParticleSystem ps) { _ps = ps; }
            public bool enabled { get => _ps.m_emission; set => _ps.m_emission = value; }
            public MinMaxCurve rateOverTime { get => _ps.m_rate; set => _ps.m_rate = value; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem _ps;
            internal ShapeModule(ParticleSystem ps) { _ps = ps; }
            public bool enabled { get => _ps.m_shape; set => _ps.m_shape = value; }
            public ParticleSystemShapeType shapeType { get => _ps.m_shapeType; set => _ps.m_shapeType = value; }
            public float angle { get => _ps.m_angle; set => _ps.m_angle = value; }
            public float radius { get => _ps.m_radius; set => _ps.m_radius = value; }
        }

        public struct TextureSheetAnimationModule
        {
            readonly ParticleSystem _ps;
            internal TextureSheetAnimationModule(ParticleSystem ps) { _ps = ps; }
            public bool enabled { get => _ps.m_sheet; set => _ps.m_sheet = value; }
            public ParticleSystemAnimationMode mode { get => _ps.m_sheetMode; set => _ps.m_sheetMode = value; }
            public int numTilesX { get => _ps.m_tilesX; set => _ps.m_tilesX = value; }
            public int numTilesY { get => _ps.m_tilesY; set => _ps.m_tilesY = value; }
            public ParticleSystemAnimationType animation { get => _ps.m_sheetType; set => _ps.m_sheetType = value; }
            public MinMaxCurve frameOverTime { get => _ps.m_frames; set => _ps.m_frames = value; }
            public int cycleCount { get => _ps.m_cycles; set => _ps.m_cycles = value; }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem _ps;
            internal ColorOverLifetimeModule(ParticleSystem ps) { _ps = ps; }
            public bool enabled { get => _ps.m_colorOverLife; set => _ps.m_colorOverLife = value; }
            public MinMaxGradient color { get => _ps.m_lifeColor; set => _ps.m_lifeColor = value; }
        }

        public struct SizeOverLifetimeModule
        {
            readonly ParticleSystem _ps;
            internal SizeOverLifetimeModule(ParticleSystem ps) { _ps = ps; }
            public bool enabled { get => _ps.m_sizeOverLife; set => _ps.m_sizeOverLife = value; }
            public MinMaxCurve size { get => _ps.m_lifeSize; set => _ps.m_lifeSize = value; }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        List<ParticleSystemVertexStream> _streams = new List<ParticleSystemVertexStream>
        {
            ParticleSystemVertexStream.Position, ParticleSystemVertexStream.Normal,
            ParticleSystemVertexStream.Color, ParticleSystemVertexStream.UV,
        };

        public ParticleSystemRenderMode renderMode { get; set; } = ParticleSystemRenderMode.Billboard;
        public Mesh mesh { get; set; }
        public Material trailMaterial { get; set; }
        public float velocityScale { get; set; }
        public float lengthScale { get; set; } = 2f;
        public float cameraVelocityScale { get; set; }
        public float normalDirection { get; set; } = 1f;
        public float sortingFudge { get; set; }
        public float minParticleSize { get; set; }
        public float maxParticleSize { get; set; } = 0.5f;
        public ParticleSystemRenderSpace alignment { get; set; } = ParticleSystemRenderSpace.View;
        public ParticleSystemSortMode sortMode { get; set; } = ParticleSystemSortMode.None;
        public Vector3 pivot { get; set; }

        internal override void EngineAdded() { base.EngineAdded(); _streams = new List<ParticleSystemVertexStream>(_streams); }

        public void GetActiveVertexStreams(List<ParticleSystemVertexStream> streams) { streams.Clear(); streams.AddRange(_streams); }
        public void SetActiveVertexStreams(List<ParticleSystemVertexStream> streams) => _streams = new List<ParticleSystemVertexStream>(streams);
    }
}
