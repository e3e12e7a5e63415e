/*
 * Lets the player run across water while super speed is on, by holding a hidden box collider under
 * the feet. A self-spawned persistent object finds the player motor and rigidbody. Each
 * FixedUpdate then either sinks the collider after a run, starts a run, ends one, or moves the
 * collider with the player and records a wake sample. LateUpdate reads the same Running state and
 * speed to drive two spray particle systems and a looping sound. Other code can read the static
 * Holding, Running and Sinking flags.
 */
using Swing;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// An order of -50 runs these callbacks before components left at the default order of 0, so
    /// those components see this step's flags.
    /// </summary>
    [DefaultExecutionOrder(-50)]
    public sealed class SwingWaterRun : MonoBehaviour
    {
        /// <summary>
        /// Holding stays true from the start of a run until the sink ends or the player steps
        /// ashore, so it stays set through the sink after Running has cleared.
        /// </summary>
        public static bool Holding { get; private set; }
        public static bool Running { get; private set; }
        public static bool Sinking => _sinkingNow;

        private const float U = 6.76f;
        private static readonly Vector4[] _wake = new Vector4[WakeN];
        /// <summary>
        /// A run starts at 12 of horizontal speed but ends only once speed falls under 8, so a
        /// speed hovering near one value does not toggle the run every step.
        /// </summary>
        private const float RunOn = 12f;
        private const float SinkBelow = 8f;
        private const float SinkTime = 0.8f;
        private const float SinkDepth = 1.8f;
        private static bool _sinkingNow;
        /// <summary>
        /// A negative value means no sink is in progress; from zero upward it counts seconds into
        /// the sink.
        /// </summary>
        private float _sinkT = -1f;

        private SwingPlayerMotor _motor;
        private Rigidbody _rb;
        private Transform _floor;
        private ParticleSystem _spray;
        private ParticleSystem _tail;
        /// <summary>
        /// The floor sits just under this height. It is taken from the surface when a run starts,
        /// refreshed every running step, and held fixed while sinking.
        /// </summary>
        private float _waterY;

        private AudioSource _loop;
        private AudioSource _once;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Boot()
        {
            // Runs once after the first scene loads. An existing instance stops a second one, and
            // DontDestroyOnLoad keeps this one across scene changes.
            if (UnityEngine.Object.FindFirstObjectByType<SwingWaterRun>() != null) return;
            var go = new GameObject("~SwingWaterRun");
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.AddComponent<SwingWaterRun>();
        }

        void Start()
        {
            // The floor is 7 by 7 wide and 0.4 thick and starts inactive, so it blocks the player
            // only while a run or sink enables it.
            var floor = new GameObject("WaterRunFloor", typeof(BoxCollider));
            floor.transform.SetParent(transform, false);
            floor.GetComponent<BoxCollider>().size = new Vector3(7f, 0.4f, 7f);
            floor.SetActive(false);
            _floor = floor.transform;

            _spray = Spray("WaterRunSpray", 900, 0.25f, 0.90f, 0.55f);
            _tail  = Spray("WaterRunTail",  500, 0.35f, 1.30f, 1.10f);

            // If a clip is missing, its source is never created, and later code skips the null
            // source.
            var loopClip = Resources.Load<AudioClip>("Music/water_run_loop");
            var startClip = Resources.Load<AudioClip>("Music/water_run_start");
            if (loopClip != null)
            {
                _loop = gameObject.AddComponent<AudioSource>();
                _loop.clip = loopClip;
                _loop.loop = true;
                _loop.playOnAwake = false;
                _loop.spatialBlend = 0f;
                _loop.volume = 0f;
            }
            if (startClip != null)
            {
                _once = gameObject.AddComponent<AudioSource>();
                _once.clip = startClip;
                _once.playOnAwake = false;
                _once.spatialBlend = 0f;
                _once.volume = 0.8f;
            }
        }

        /// <summary>
        /// Player positions are multiplied by U before the pond and land tests, and the pond water
        /// height is divided by U to come back. The pond test comes first; anywhere else, any point
        /// that is not land counts as water at a fixed surface height.
        /// </summary>
        static bool OverWater(Vector3 p, out float surface)
        {
            float wx = p.x * U, wz = p.z * U;
            if (SwingCentralPark.IsInPond(wx, wz))
            {
                surface = SwingCentralPark.PondWaterY / U;
                return true;
            }
            surface = -2.0710058f;
            return !SwingOcean.IsLand(wx, wz);
        }

        void FixedUpdate()
        {
            if (_floor == null) return;
            // The motor is searched for again each step until one exists; without a rigidbody both
            // flags are cleared.
            if (_motor == null)
            {
                _motor = UnityEngine.Object.FindFirstObjectByType<SwingPlayerMotor>();
                if (_motor) _rb = _motor.GetComponent<Rigidbody>();
            }
            if (_rb == null) { Running = Holding = false; return; }

            Vector3 p = _rb.position;
            Vector3 vel = _rb.linearVelocity;
            float speed = new Vector2(vel.x, vel.z).magnitude;
            bool over = OverWater(p, out float surf);
            bool superSpeed = SwingAbilityWheel.SuperSpeedActive;
            _sinkingNow = _sinkT >= 0f;

            // During a sink the floor follows the player horizontally and drops SinkDepth times k
            // squared below _waterY - 0.2. At 0.4 s, k is 0.5 and the extra drop is 1.8 × 0.25 =
            // 0.45. The sink ends after SinkTime or once the player leaves water, and the return
            // keeps a new run from starting mid-sink.
            if (_sinkT >= 0f)
            {
                _sinkT += Time.fixedDeltaTime;
                float k = Mathf.Clamp01(_sinkT / SinkTime);
                _floor.position = new Vector3(p.x, _waterY - 0.2f - SinkDepth * k * k, p.z);
                if (_sinkT >= SinkTime || !over)
                {
                    _sinkT = -1f;
                    _floor.gameObject.SetActive(false);
                    Holding = false;
                }
                return;
            }

            // The player counts as on the water from 1.2 below to 3 above the surface.
            bool onWater = over && p.y < surf + 3.0f && p.y > surf - 1.2f;

            if (!Running)
            {
                // A run starts only with super speed on, on the water, at RunOn or faster, and
                // while SwingDive.Committed is false.
                if (superSpeed && onWater && speed >= RunOn && !SwingDive.Committed)
                {
                    Running = true;
                    Holding = true;
                    _waterY = surf;
                    _floor.gameObject.SetActive(true);
                    if (_once != null) _once.Play();
                }
            }
            else if (!superSpeed || speed < SinkBelow)
            {
                // Ending a run leaves Holding true and the floor active, so the sink branch above
                // lowers the player over the following steps.
                Running = false;
                _sinkT = 0f;
                SwingSfx.BulletImpact(p, SwingSfx.Surface.Water, 1f);
            }

            if (Running)
            {
                // Looks 0.2 s ahead along horizontal velocity; at 20 per second that is 4 units.
                // If that point is land and a downward ray from 8 above the surface finds ground
                // above the water but less than 4.5 above the player, the player is set 0.08 onto
                // it. Any fall speed is removed and the run ends without a sink.
                Vector3 ahead = p + new Vector3(vel.x, 0f, vel.z) * 0.2f;
                if (!OverWater(ahead, out _)
                    && Physics.Raycast(new Vector3(ahead.x, surf + 8f, ahead.z), Vector3.down,
                        out RaycastHit hit, 12f, ~0, QueryTriggerInteraction.Ignore)
                    && hit.point.y - p.y < 4.5f && hit.point.y > surf)
                {
                    _rb.position = new Vector3(p.x, hit.point.y + 0.08f, p.z);
                    if (vel.y < 0f) _rb.linearVelocity = new Vector3(vel.x, 0f, vel.z);
                    Running = Holding = false;
                    _floor.gameObject.SetActive(false);
                    return;
                }

                bool pond = SwingCentralPark.IsInPond(p.x * U, p.z * U);
                // In a pond the surface is flat; elsewhere the ocean height at the unscaled
                // position is added.
                _waterY = surf + (pond ? 0f : SwingOcean.HeightAt(p.x, p.z));
                // The box is 0.4 thick, so a centre 0.2 below _waterY puts its top face exactly at
                // the water height.
                _floor.position = new Vector3(p.x, _waterY - 0.2f, p.z);
                StepWake(p);
            }
        }

        void LateUpdate()
        {
            if (_spray == null) return;
            // Spray and sound are on only while running and while the motor reports grounded.
            bool on = Running && _rb != null && _motor != null && _motor.Grounded;
            float speed = _rb != null ? new Vector2(_rb.linearVelocity.x, _rb.linearVelocity.z).magnitude : 0f;
            Vector3 at = _rb != null ? new Vector3(_rb.position.x, _waterY + 0.05f, _rb.position.z) : Vector3.zero;
            // This is a unit vector against horizontal travel, with a fixed fallback below 0.1
            // speed instead of dividing by a near-zero length.
            Vector3 back = _rb != null && speed > 0.1f
                ? -new Vector3(_rb.linearVelocity.x, 0f, _rb.linearVelocity.z) / speed
                : Vector3.back;

            Step(_spray, on, at,          back, speed, 14f, 0.35f);
            // Subtracting back moves the tail emitter 0.3 forward along the direction of travel.
            Step(_tail,  on, at - back * 0.3f, back, speed, 6f,  0.90f);

            if (_loop != null)
            {
                // Speeds from 8 to 45 map k from 0 to 1. At 26.5, k is 0.5, giving a target volume
                // of 0.7 and a pitch of 1.075. Unscaled time keeps the fade running when timeScale
                // is zero, and the source starts or stops around a volume of 0.001.
                float k = Mathf.InverseLerp(8f, 45f, speed);
                float want = on ? Mathf.Lerp(0.45f, 0.95f, k) : 0f;
                _loop.volume = Mathf.MoveTowards(_loop.volume, want, Time.unscaledDeltaTime * (on ? 3.0f : 1.6f));
                _loop.pitch = Mathf.Lerp(0.9f, 1.25f, k);
                if (_loop.volume > 0.001f && !_loop.isPlaying) _loop.Play();
                else if (_loop.volume <= 0.001f && _loop.isPlaying) _loop.Stop();
            }
        }

        private const int WakeN = 48;
        private int _wakeHead, _wakeCount;
        private float _wakeAt;
        private void StepWake(Vector3 p)
        {
            // Takes at most one sample per 0.07 s. Each sample holds x, z, time since level load
            // and 1, written at _wakeHead in a ring of 48 that overwrites the oldest entry. The
            // whole array and the filled count are uploaded each time.
            if (Time.time - _wakeAt < 0.07f) return;
            _wakeAt = Time.time;
            _wake[_wakeHead] = new Vector4(p.x, p.z, Time.timeSinceLevelLoad, 1f);
            _wakeHead = (_wakeHead + 1) % WakeN;
            _wakeCount = Mathf.Min(WakeN, _wakeCount + 1);
            Shader.SetGlobalVectorArray("_Wake", _wake);
            Shader.SetGlobalFloat("_WakeCount", _wakeCount);
        }

        /// <summary>
        /// Emission is speed times perMetre per second, so at speed 20 the spray emits 280 and the
        /// tail 120. When off, only the rate is zeroed, so world-space particles already emitted
        /// finish their lifetimes. The cone points backward, tilted up by up, and start speed
        /// ranges from 18% to 42% of run speed.
        /// </summary>
        static void Step(ParticleSystem ps, bool on, Vector3 at, Vector3 back, float speed, float perMetre, float up)
        {
            var em = ps.emission;
            em.rateOverTime = on ? speed * perMetre : 0f;
            if (!on) return;
            ps.transform.position = at;
            ps.transform.rotation = Quaternion.LookRotation((back + Vector3.up * up).normalized, Vector3.up);
            var m = ps.main;
            m.startSpeed = new ParticleSystem.MinMaxCurve(speed * 0.18f, speed * 0.42f);
        }

        ParticleSystem Spray(string name, int max, float size0, float size1, float life)
        {
            var go = new GameObject(name);
            go.transform.SetParent(transform, false);
            var ps = go.AddComponent<ParticleSystem>();
            // The system is stopped and cleared right after creation, so nothing emits during
            // setup; Play at the end starts it, and Step then drives its emission.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            var m = ps.main;
            m.loop = true;
            m.playOnAwake = false;
            m.maxParticles = max;
            m.startLifetime = new ParticleSystem.MinMaxCurve(life * 0.6f, life);
            m.startSize = new ParticleSystem.MinMaxCurve(size0, size1);
            m.startColor = new Color(0.92f, 0.96f, 1f, 0.75f);
            m.gravityModifier = 1.2f;
            m.simulationSpace = ParticleSystemSimulationSpace.World;

            var sh = ps.shape;
            sh.shapeType = ParticleSystemShapeType.Cone;
            sh.angle = 28f;
            sh.radius = 0.25f;

            var col = ps.colorOverLifetime;
            col.enabled = true;
            var g = new Gradient();
            g.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(new Color(0.85f, 0.92f, 1f), 1f) },
                new[] { new GradientAlphaKey(0.8f, 0f), new GradientAlphaKey(0.5f, 0.4f), new GradientAlphaKey(0f, 1f) });
            col.color = g;

            var so = ps.sizeOverLifetime;
            so.enabled = true;
            so.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 1.6f));

            var r = go.GetComponent<ParticleSystemRenderer>();
            // Each call makes its own material, but both materials share the one cached Soft
            // texture.
            var mat = new Material(Shader.Find("Sprites/Default")) { mainTexture = Soft() };
            r.sharedMaterial = mat;

            ps.Play();
            return ps;
        }

        static Texture2D _soft;
        /// <summary>
        /// Builds the 32 by 32 texture once and caches it. Alpha is (1 - d) squared, where d is the
        /// distance from the centre divided by 16. A corner pixel has d above 1 and alpha 0; a
        /// pixel next to the centre gets about 232.
        /// </summary>
        static Texture2D Soft()
        {
            if (_soft != null) return _soft;
            _soft = new Texture2D(32, 32, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
            var px = new Color32[32 * 32];
            for (int y = 0; y < 32; y++)
                for (int x = 0; x < 32; x++)
                {
                    float d = new Vector2(x - 15.5f, y - 15.5f).magnitude / 16f;
                    float a = Mathf.Clamp01(1f - d);
                    a *= a;
                    px[y * 32 + x] = new Color32(255, 255, 255, (byte)(a * 255));
                }
            _soft.SetPixels32(px);
            _soft.Apply();
            return _soft;
        }
    }
}
