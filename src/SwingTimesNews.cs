/*
 * Runs an occasional news broadcast on several big screens in one square: it picks screens from
 * the signage, overlays a video picture on them, and plays a spatialised, delay-synced soundtrack
 * from a speaker at each screen plus two far-wall echoes. Update drives a state machine: Idle
 * polls the player's distance and a random timer, Begin sets up video, material and voices, and
 * Run steps through Preparing, Hush and Live until Over or Release returns it to Idle. A static
 * Relay entry point can instead show any given texture on the same screens with no sound. Screens,
 * mesh buffers and voice slots share one index order, so screen i owns vertices i*8 to i*8+7 and
 * voice i, and the echo voices come straight after the screens.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Video;

namespace Swing.UnityPort
{
    /// <summary>
    /// One instance is meant to be live at a time: OnEnable makes it the static _it, which Relay
    /// talks to.
    /// </summary>
    public sealed class SwingTimesNews : MonoBehaviour
    {
        /// <summary>
        /// Idle waits and polls; Preparing waits for the video to load; Hush is a short silent
        /// pause before play; Live is the running broadcast, handled by Run; Relay shows an outside
        /// texture and bypasses Run.
        /// </summary>
        private enum State
        {
            Idle,
            Preparing,
            Hush,
            Live,
            Relay
        }

        /// <summary>
        /// One chosen board, copied out of SwingSignage when screens are picked and kept until the
        /// next Pick.
        /// </summary>
        private struct Screen
        {
            /// <summary>
            /// Board index passed back to SwingSignage.BoardWhole to test whether the board still
            /// stands.
            /// </summary>
            public int board;
            /// <summary>
            /// Facing bucket from the dominant horizontal axis of the normal: 0 is +x, 1 is -x, 2
            /// is +z, 3 is -z; indexes _perSide.
            /// </summary>
            public int side;
            public Vector3 centre;
            public Vector3 right;
            public Vector3 normal;
            public float w;
            public float h;
            /// <summary>
            /// Width of the largest 16:9 picture that fits the board, min(w, h*16/9); the picture
            /// height is this times 9/16.
            /// </summary>
            public float picture;
            /// <summary>
            /// Ranking used to sort candidates, highest first.
            /// </summary>
            public float score;
            /// <summary>
            /// Metres of open air in front of the face, at most 80.
            /// </summary>
            public float clear;
        }

        private const float U = 6.76f;
        private const int MaxScreens = 6;
        private const int Bounces = 2;
        /// <summary>
        /// Each screen gets one voice slot and the echoes take the next two, so eight AudioSources
        /// in all.
        /// </summary>
        private const int MaxVoices = MaxScreens + Bounces;

        private const string HolderName = "Times Square News";
        /// <summary>
        /// The player must be within this flat distance of the square's centre for a broadcast to
        /// be scheduled; FarMetres is the looser limit that cancels one already under way.
        /// </summary>
        private const float NearMetres = 240f;
        private const float FarMetres = 420f;
        private const float FirstMin = 25f;
        private const float FirstMax = 50f;
        private const float GapMin = 180f;
        private const float GapMax = 420f;
        /// <summary>
        /// Silent gap after the crackle and before the video and sound start.
        /// </summary>
        private const float HushSeconds = 0.70f;
        private const float FadeSeconds = 0.35f;
        private const float PictureGain = 0.80f;
        private const float RelayGain = 0.50f;
        private const float SoundSpeed = 343f;
        /// <summary>
        /// Voice loudness is flat out to FullMetres, falls off as a power of distance beyond it, is
        /// smoothly faded between FadeFrom and SilentMetres, and is zero past SilentMetres; see
        /// Gain.
        /// </summary>
        private const float FullMetres = 28f;
        private const float FadeFrom = 200f;
        private const float SilentMetres = 380f;
        /// <summary>
        /// Cap on the combined loudness of all voices, taken as the square root of the sum of
        /// squared gains.
        /// </summary>
        private const float SumCeiling = 1.4f;
        private const float BounceGain = 0.42f;
        /// <summary>
        /// Largest pitch change, up or down, used to pull a voice back into sync.
        /// </summary>
        private const float MaxBend = 0.06f;
        /// <summary>
        /// A voice or the video that drifts more than this many seconds from where it should be is
        /// jumped rather than bent back.
        /// </summary>
        private const float HardSlip = 0.6f;

        /// <summary>
        /// Programmes taken in turn outside story mode; _reel is the rotating start index.
        /// </summary>
        private static readonly string[] Reel = { "news_storm", "news_dawn_hero", "news_dawn_villain" };

        /// <summary>
        /// Only the first _count entries are meaningful.
        /// </summary>
        private readonly Screen[] _screens = new Screen[MaxScreens];
        /// <summary>
        /// Whether screen i is drawn now; BuildMesh sets it and DropBroken only clears it.
        /// </summary>
        private readonly bool[] _showing = new bool[MaxScreens];
        /// <summary>
        /// Count of screens chosen so far for each facing bucket during Pick.
        /// </summary>
        private readonly int[] _perSide = new int[4];
        private int _count;
        private Vector3 _centre;
        /// <summary>
        /// SwingSignage.Built value that the current pick was made against; a mismatch makes Pick
        /// run again, and during Live it ends the broadcast.
        /// </summary>
        private int _picked = -1;

        private State _state;
        private Transform _player;
        private float _idleAt;
        /// <summary>
        /// Scaled game time at or after which Idle may start a broadcast; Over, Release paths and
        /// failures push it forward.
        /// </summary>
        private float _nextAt;
        private float _stateAt;
        private float _checkAt;
        /// <summary>
        /// Set on the first idle check inside NearMetres so the first broadcast waits at least
        /// FirstMin after arrival, and cleared on leaving.
        /// </summary>
        private bool _wasNear;
        /// <summary>
        /// Once set, IdleLook returns at once; nothing here clears it, so broadcasts stop for the
        /// rest of this component's life.
        /// </summary>
        private bool _dead;
        private bool _saidNone;
        private int _reel;
        private int _fails;

        /// <summary>
        /// Fixed buffers of eight vertices per possible screen (four backing corners, four picture
        /// corners), so the triangle layout never changes and hidden screens are collapsed to a
        /// point instead.
        /// </summary>
        private readonly Vector3[] _verts = new Vector3[4 * MaxScreens * 2];
        private readonly Vector2[] _uvs = new Vector2[4 * MaxScreens * 2];
        private readonly Color32[] _cols = new Color32[4 * MaxScreens * 2];
        private GameObject _holder;
        private MeshRenderer _renderer;
        private Mesh _mesh;
        private Material _mat;
        private RenderTexture _rt;
        private VideoPlayer _video;
        private AudioClip _clip;
        private string _programme;
        private string _error;
        private float _t;
        private float _length;
        /// <summary>
        /// Picture fade level from 0 to 1, eased toward its target at 1/FadeSeconds per second.
        /// </summary>
        private float _pic;
        /// <summary>
        /// Last brightness written to the material; a new one is written only when it changes by
        /// more than 0.002, which saves a material update every frame.
        /// </summary>
        private float _kSet;
        private float _lookAlpha = 1f;
        /// <summary>
        /// Master fade used only while closing; reaching 0 ends the broadcast.
        /// </summary>
        private float _fade;
        /// <summary>
        /// Current voice duck, eased toward _duckWant at 2 per second, so a full swing from 1 to 0
        /// takes half a second.
        /// </summary>
        private float _duck = 1f;
        private float _duckWant = 1f;
        private float _level = 1f;
        private bool _held;
        /// <summary>
        /// Set once the clock passes the programme length; the picture then fades out while delayed
        /// voices may still be sounding.
        /// </summary>
        private bool _ending;
        /// <summary>
        /// Set when the broadcast must stop early; voices fade over 0.4 s and no new voice starts.
        /// </summary>
        private bool _closing;
        private bool _pictureOff;

        private readonly AudioSource[] _voice = new AudioSource[MaxVoices];
        private readonly Vector3[] _voiceAt = new Vector3[MaxVoices];
        /// <summary>
        /// Extra path length added to a voice's distance: 0 for screen speakers, and for echoes
        /// their distance to the screens' mean, so echoes sound later and quieter.
        /// </summary>
        private readonly float[] _voiceExtra = new float[MaxVoices];
        private readonly float[] _voiceGain = new float[MaxVoices];
        /// <summary>
        /// Per-frame gain of each voice before the shared level and normalisation are applied.
        /// </summary>
        private readonly float[] _voiceG = new float[MaxVoices];
        private readonly bool[] _voiceOn = new bool[MaxVoices];
        private int _voices;

        /// <summary>
        /// Current live instance; OnDisable clears it only if it still points to that instance, so
        /// a newer one is not unhooked.
        /// </summary>
        private static SwingTimesNews _it;
        /// <summary>
        /// Static scratch list reused by every Pick to collect candidate boards without
        /// reallocating.
        /// </summary>
        private static readonly List<Screen> _cands = new List<Screen>(256);

        private static bool Web => Application.platform == RuntimePlatform.WebGLPlayer;
        /// <summary>
        /// On WebGL the file check is skipped and every programme counts as present, so a missing
        /// video shows up later as a VideoPlayer error.
        /// </summary>
        private static bool Has(string programme) => Web || System.IO.File.Exists(Application.streamingAssetsPath + "/TV/" + programme + ".mp4");

        /// <summary>
        /// Passing a texture turns the relay on and returns whether it took; passing null turns off
        /// a running relay and returns true; false means there is no live instance or no usable
        /// screens.
        /// </summary>
        public static bool Relay(Texture picture)
        {
            if (_it == null)
            {
                return false;
            }

            // A null picture while a broadcast is running leaves it alone; only the Relay state is
            // released.
            if (picture == null)
            {
                if (_it._state == State.Relay)
                {
                    _it.Release();
                    // After a relay ends the next broadcast waits 25 to 50 s of game time.
                    _it._nextAt = Time.time + UnityEngine.Random.Range(FirstMin, FirstMax);
                    Debug.Log("[SWING] times square · the relay is off");
                }

                return true;
            }

            return _it.RelayOn(picture);
        }

        /// <summary>
        /// Shares screen picking, holder and mesh with broadcasts, but draws the given texture
        /// directly instead of a video RenderTexture and plays no sound.
        /// </summary>
        private bool RelayOn(Texture picture)
        {
            // Screens are re-picked if the signage has been rebuilt since the last pick.
            if (_picked != SwingSignage.Built)
            {
                Pick();
            }

            if (_count < 2)
            {
                return false;
            }

            // Any broadcast or earlier relay is torn down first, so only one material and one
            // owner of the renderer exist.
            if (_state != State.Idle)
            {
                Release();
            }

            EnsureHolder();
            // Fewer than two boards still standing means the relay is refused.
            if (BuildMesh() < 2)
            {
                return false;
            }

            Shader sign = Shader.Find("Swing/Sign");
            Material look = SwingSignage.ScreenLook;
            if (look == null && sign == null)
            {
                return false;
            }

            // Each relay or broadcast gets its own copy of the screen material, destroyed again in
            // Release.
            _mat = look != null ? new Material(look) : new Material(sign);
            _mat.name = "Times Relay";
            _mat.mainTexture = picture;
            _mat.mainTextureOffset = Vector2.zero;
            _mat.mainTextureScale = Vector2.one;
            _mat.renderQueue = 3001;
            if (_mat.HasProperty("_CullMode"))
            {
                _mat.SetFloat("_CullMode", (float)CullMode.Back);
            }

            // Starts black; RelayStep raises the grey level toward the relay brightness.
            _mat.color = new Color(0f, 0f, 0f, 1f);
            _lookAlpha = look != null ? look.color.a : 1f;
            _kSet = 0f;
            _pic = 0f;
            _checkAt = 0f;
            _renderer.sharedMaterial = _mat;
            _renderer.enabled = true;
            _state = State.Relay;
            int n = 0;
            for (int i = 0; i < _count; i++)
            {
                if (_showing[i])
                {
                    n++;
                }
            }

            Debug.Log("[SWING] times square · relay on " + n + " screens");
            return true;
        }

        /// <summary>
        /// Per-frame relay work on unscaled time, so the fade runs even when the game is paused.
        /// </summary>
        private void RelayStep()
        {
            float dt = Time.unscaledDeltaTime;
            float now = Time.unscaledTime;
            // Four times a second, boards that have broken are collapsed and the shared screen
            // look's alpha is re-read.
            if (now >= _checkAt)
            {
                _checkAt = now + 0.25f;
                DropBroken();
                Material look = SwingSignage.ScreenLook;
                if (look != null)
                {
                    _lookAlpha = look.color.a;
                }
            }

            // Example: at 60 fps with dt about 0.0167, _pic rises about 0.048 a frame and reaches
            // 1 in 0.35 s; with a look alpha of 1 the final grey is 0.5.
            _pic = Mathf.MoveTowards(_pic, 1f, dt / FadeSeconds);
            float k = _pic * _lookAlpha * RelayGain;
            if (Mathf.Abs(k - _kSet) > 0.002f)
            {
                _kSet = k;
                _mat.color = new Color(k, k, k, 1f);
            }
        }

        /// <summary>
        /// A holder left behind by an earlier instance is found by name and destroyed, as its mesh
        /// and voices are not tracked here.
        /// </summary>
        private void OnEnable()
        {
            _it = this;
            // Example: the centre before any pick is (0, 0, -950) divided by U; Pick later moves
            // it to the mean of the chosen screens.
            GameObject stale = GameObject.Find(HolderName);
            if (stale != null)
            {
                Destroy(stale);
            }

            _centre = new Vector3(0f, 0f, -950f) / U;
        }

        /// <summary>
        /// Release first so the video, material and RenderTexture are freed before the holder,
        /// which also carries the AudioSources, is destroyed.
        /// </summary>
        private void OnDisable()
        {
            if (_it == this)
            {
                _it = null;
            }

            Release();
            if (_holder != null)
            {
                Destroy(_holder);
            }

            if (_mesh != null)
            {
                Destroy(_mesh);
            }

            _holder = null;
            _mesh = null;
            _renderer = null;
        }

        /// <summary>
        /// Idle work is throttled to one check every 0.5 s of unscaled time; Relay and the
        /// broadcast states run every frame.
        /// </summary>
        private void Update()
        {
            if (_state == State.Idle)
            {
                if (Time.unscaledTime < _idleAt)
                {
                    return;
                }

                _idleAt = Time.unscaledTime + 0.5f;
                IdleLook();
                return;
            }

            if (_state == State.Relay)
            {
                RelayStep();
                return;
            }

            Run();
        }

        /// <summary>
        /// Horizontal distance, ignoring height, used for every near or far test against the
        /// square's centre.
        /// </summary>
        private static float Flat(Vector3 d)
        {
            return Mathf.Sqrt(d.x * d.x + d.z * d.z);
        }

        /// <summary>
        /// True only when none of the listed modes or scenes is active; broadcasts are not started,
        /// and running ones are cut short, while any of them is.
        /// </summary>
        private static bool Allowed()
        {
            return !SwingCutscene.Playing && !SwingArmyQuiet.IsOff && !SwingArmy.Active && !SwingHomeScreen.Active && !SwingStoryOpening.Up && !SwingDirector.On && !SwingCharacterEditor.Active && !SwingStoreFire.Running && !SwingStoryDam.Running && !SwingRangeMission.Running && !SwingTutorial.Running && !SwingSpace.InSpace && !SwingSpace.SpaceMap;
        }

        /// <summary>
        /// Decides whether to start a broadcast now: it finds the player, checks distance, re-picks
        /// screens if the signage changed, arms the first-arrival delay and then defers to the
        /// _nextAt timer and Allowed.
        /// </summary>
        private void IdleLook()
        {
            if (_dead)
            {
                return;
            }

            // The player is searched for once and cached; with no player present the next search
            // waits 1.5 s.
            if (_player == null)
            {
                SwingPlayerMotor motor = UnityEngine.Object.FindAnyObjectByType<SwingPlayerMotor>();
                if (motor == null)
                {
                    _idleAt = Time.unscaledTime + 1.5f;
                    return;
                }

                _player = motor.transform;
            }

            Vector3 p = _player.position;
            if (Flat(p - _centre) > NearMetres)
            {
                _wasNear = false;
                return;
            }

            if (_picked != SwingSignage.Built)
            {
                Pick();
            }

            if (_count < 2)
            {
                return;
            }

            float now = Time.time;
            // On arrival, a timer already due within FirstMin is pushed out to 25 to 50 s, while a
            // later one set by Over is kept.
            if (!_wasNear)
            {
                _wasNear = true;
                if (_nextAt < now + FirstMin)
                {
                    _nextAt = now + UnityEngine.Random.Range(FirstMin, FirstMax);
                }
            }

            // Nothing starts while the game is paused or nearly so.
            if (now < _nextAt || Time.timeScale < 0.01f)
            {
                return;
            }

            // A blocked start is retried after 15 to 30 s rather than the long gap.
            if (!Allowed())
            {
                _nextAt = now + UnityEngine.Random.Range(15f, 30f);
                return;
            }

            Begin(p);
        }

        /// <summary>
        /// Chooses up to MaxScreens boards and rebuilds _screens, _count and _centre from the
        /// current signage; afterwards _count is 0 or at least 2.
        /// </summary>
        private void Pick()
        {
            _picked = SwingSignage.Built;
            _count = 0;
            _cands.Clear();

            Vector3 C = new Vector3(0f, 0f, -950f) / U;
            _centre = C;
            int saw = 0;

            // The first pass wants pictures at least 7 wide; if it finds fewer than three
            // candidates, a second pass starts over with a floor of 3.5.
            for (int pass = 0; pass < 2 && _cands.Count < 3; pass++)
            {
                float floor = pass == 0 ? 7f : 3.5f;
                _cands.Clear();
                saw = 0;
                for (int bi = 0, bn = SwingSignage.BoardCount; bi < bn; bi++)
                {
                    if (!SwingSignage.TimesScreen(bi, out Vector3 bc, out Vector3 right, out Vector3 n, out float w, out float h))
                    {
                        continue;
                    }

                    saw++;
                    // Example: a board 20 wide and 9 high gives min(20, 16) = 16, so the picture
                    // is 16 by 9; a board 10 wide and 9 high gives 10 by 5.625.
                    float pw = Mathf.Min(w, h * 16f / 9f);
                    if (pw < floor)
                    {
                        continue;
                    }

                    if (!SwingSignage.BoardWhole(bi))
                    {
                        continue;
                    }

                    // Distance of open air in front of the board, capped at 80; the ray starts
                    // 0.6 off the face so it doesn't hit the board itself.
                    float clear = Physics.Raycast(bc + n * 0.6f, n, out RaycastHit hit, 80f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore) ? hit.distance : 80f;
                    Vector3 toC = C - bc;
                    toC.y = 0f;
                    // Cosine between the board normal and the flat direction to the centre, from
                    // -1 facing away to 1 facing in; a board within 1 of the centre counts as 0.
                    float inward = toC.sqrMagnitude > 1f ? Vector3.Dot(n, toC.normalized) : 0f;
                    // High boards score down to 0.35x above 90 up, blocked ones to 0.25x below 8
                    // clear, and boards facing away from the centre to 0.55x.
                    float score = pw
                        * Mathf.Lerp(1f, 0.35f, Mathf.InverseLerp(35f, 90f, bc.y))
                        * Mathf.Lerp(0.25f, 1f, Mathf.InverseLerp(8f, 45f, clear))
                        * Mathf.Lerp(0.55f, 1f, inward * 0.5f + 0.5f);
                    // Example of the side rule: normal (0.2, 0, -0.9) has |z| larger and negative
                    // z, so side 3, -z.
                    _cands.Add(new Screen
                    {
                        board = bi,
                        centre = bc,
                        right = right,
                        normal = n,
                        w = w,
                        h = h,
                        picture = pw,
                        score = score,
                        clear = clear,
                        side = Mathf.Abs(n.x) > Mathf.Abs(n.z) ? (n.x > 0f ? 0 : 1) : (n.z > 0f ? 2 : 3)
                    });
                }
            }

            // Sorted by descending score, so each later pass takes the best remaining board first.
            _cands.Sort((a, b) => b.score.CompareTo(a.score));

            for (int k = 0; k < 4; k++)
            {
                _perSide[k] = 0;
            }

            // Pass 0 takes at most one board per side with 30 between centres, pass 1 allows two
            // per side, and pass 2 keeps two per side but lets centres come within 14. A board
            // already taken is at distance 0 from itself, so the spacing test also stops it being
            // taken twice.
            for (int pass = 0; pass < 3; pass++)
            {
                int cap = pass == 0 ? 1 : 2;
                float spread = pass < 2 ? 30f : 14f;
                for (int ci = 0; ci < _cands.Count && _count < MaxScreens; ci++)
                {
                    Screen cd = _cands[ci];
                    if (_perSide[cd.side] >= cap)
                    {
                        continue;
                    }

                    bool near = false;
                    for (int k = 0; k < _count && !near; k++)
                    {
                        near = (_screens[k].centre - cd.centre).sqrMagnitude < spread * spread;
                    }

                    if (near)
                    {
                        continue;
                    }

                    _screens[_count++] = cd;
                    _perSide[cd.side]++;
                }
            }

            // With fewer than two screens the pick is dropped entirely, and callers treat _count <
            // 2 as no screens.
            if (_count < 2)
            {
                Debug.Log("[SWING] times square · NEWS 6 has no screens to go on in this city (" + saw + " screens, " + _cands.Count + " big enough): the square stays as it is");
                _count = 0;
                return;
            }

            Vector3 sum = Vector3.zero;
            StringBuilder log = new StringBuilder(256);
            for (int k = 0; k < _count; k++)
            {
                Screen s = _screens[k];
                sum += s.centre;
                log.Append(k == 0 ? "" : ", ").Append(s.picture.ToString("0")).Append(" m picture ").Append(s.centre.y.ToString("0")).Append(" m up facing ").Append(s.side == 0 ? "+x" : s.side == 1 ? "-x" : s.side == 2 ? "+z" : "-z").Append(" (").Append(s.clear.ToString("0")).Append(" m clear)");
            }

            // The centre used for all distance checks becomes the flat mean of the chosen screens.
            _centre = sum / _count;
            _centre.y = 0f;
            Debug.Log("[SWING] times square · NEWS 6's screens: " + _count + " of " + saw + " (the widest 16:9 pictures, low, with open air in front, facing in, from every side, none close together): " + log);
        }

        /// <summary>
        /// Returns the video name to play, or null when nothing is available.
        /// </summary>
        private string Programme()
        {
            // In story mode the SwingScreen programme is used if its file exists, else news_storm
            // if that exists.
            if (SwingSaveGame.InStory)
            {
                string story = SwingScreen.Programme;
                if (!Has(story))
                {
                    return Has("news_storm") ? "news_storm" : null;
                }

                return story;
            }

            // Example: with _reel 0 and news_storm missing but news_dawn_hero present, this
            // returns news_dawn_hero and sets _reel to 2, so the next call tries news_dawn_villain
            // first.
            for (int k = 0; k < Reel.Length; k++)
            {
                string p = Reel[(_reel + k) % Reel.Length];
                if (Has(p))
                {
                    _reel = (_reel + k + 1) % Reel.Length;
                    return p;
                }
            }

            return null;
        }

        /// <summary>
        /// Sets up one broadcast and enters Preparing; the picture and sound only start once Run
        /// sees the video prepared and the hush over.
        /// </summary>
        private void Begin(Vector3 p)
        {
            _programme = Programme();
            Shader sign = Shader.Find("Swing/Sign");
            Material look = SwingSignage.ScreenLook;
            if (_programme == null || (look == null && sign == null))
            {
                if (!_saidNone)
                {
                    _saidNone = true;
                    Debug.Log("[SWING] times square · NEWS 6 has no broadcast in this build: the screens stay as they are");
                }

                // No programme or no usable shader stops broadcasts for good rather than retrying.
                _dead = true;
                return;
            }

            EnsureHolder();
            // EnsureHolder must run first so the mesh exists and voice slots are placed; with
            // fewer than two boards standing the attempt is retried in 60 to 120 s.
            if (BuildMesh() < 2)
            {
                _nextAt = Time.time + UnityEngine.Random.Range(60f, 120f);
                return;
            }

            // EnsureHolder set every screen voice gain to 1; voices of screens BuildMesh just hid
            // are muted here, so this must follow BuildMesh.
            for (int i = 0; i < _count; i++)
            {
                if (!_showing[i])
                {
                    _voiceGain[i] = 0f;
                }
            }

            // A 960 by 540 target matches the 16:9 picture quads; mipmaps with trilinear and
            // anisotropic filtering are set on it.
            _rt = new RenderTexture(960, 540, 0, RenderTextureFormat.ARGB32)
            {
                name = "TimesNews",
                useMipMap = true,
                autoGenerateMips = true
            };
            _rt.filterMode = FilterMode.Trilinear;
            _rt.wrapMode = TextureWrapMode.Clamp;
            _rt.anisoLevel = 4;
            _rt.Create();

            // Cleared to black so the screens show black rather than leftover memory before the
            // first video frame; the previous active target is restored afterwards.
            RenderTexture prev = RenderTexture.active;
            RenderTexture.active = _rt;
            GL.Clear(false, true, Color.black);
            RenderTexture.active = prev;

            _mat = look != null ? new Material(look) : new Material(sign);
            _mat.name = "Times News";
            _mat.mainTexture = _rt;
            _mat.mainTextureOffset = Vector2.zero;
            _mat.mainTextureScale = Vector2.one;
            _mat.renderQueue = 3001;
            if (_mat.HasProperty("_CullMode"))
            {
                _mat.SetFloat("_CullMode", (float)CullMode.Back);
            }

            _mat.color = new Color(0f, 0f, 0f, 1f);
            _kSet = 0f;
            _lookAlpha = look != null ? look.color.a : 1f;
            _renderer.sharedMaterial = _mat;
            // Kept hidden until the video is prepared.
            _renderer.enabled = false;

            _video = _holder.AddComponent<VideoPlayer>();
            _video.playOnAwake = false;
            _video.isLooping = false;
            _video.skipOnDrop = true;
            _video.source = VideoSource.Url;
            _video.url = Application.streamingAssetsPath + "/TV/" + _programme + ".mp4";
            _video.renderMode = VideoRenderMode.RenderTexture;
            _video.targetTexture = _rt;
            _video.aspectRatio = VideoAspectRatio.FitInside;
            // The video plays silent; sound comes from the separate clip on the spatial voices so
            // each can be delayed by distance.
            _video.audioOutputMode = VideoAudioOutputMode.None;
            _error = null;
            _video.errorReceived += OnError;
            _video.Prepare();

            // A missing clip is allowed: the broadcast runs with the picture only.
            _clip = Resources.Load<AudioClip>("VO/" + _programme + "_broadcast");
            for (int i = 0; i < _voices; i++)
            {
                _voice[i].clip = _clip;
                _voiceOn[i] = false;
                _voiceG[i] = 0f;
            }

            _t = 0f;
            _pic = 0f;
            _fade = 1f;
            _held = false;
            _ending = false;
            _closing = false;
            _pictureOff = false;
            _duck = 1f;
            _duckWant = 1f;
            _state = State.Preparing;
            _stateAt = Time.unscaledTime;
        }

        /// <summary>
        /// Only records the message; Run reads _error on its next step, then logs and stops for
        /// good.
        /// </summary>
        private void OnError(VideoPlayer vp, string message)
        {
            _error = string.IsNullOrEmpty(message) ? "no picture" : message;
        }

        /// <summary>
        /// Creates the holder, mesh and all voice AudioSources the first time, then on every call
        /// re-places the voices for the current _count screens and the two echoes.
        /// </summary>
        private void EnsureHolder()
        {
            if (_holder == null)
            {
                _holder = new GameObject(HolderName, typeof(MeshFilter), typeof(MeshRenderer));
                _mesh = new Mesh { name = "Times News" };
                _mesh.MarkDynamic();
                _holder.GetComponent<MeshFilter>().sharedMesh = _mesh;
                _renderer = _holder.GetComponent<MeshRenderer>();
                _renderer.shadowCastingMode = ShadowCastingMode.Off;
                _renderer.receiveShadows = false;
                _renderer.lightProbeUsage = LightProbeUsage.Off;
                _renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
                _renderer.enabled = false;

                // Every slot is created up to MaxVoices so later picks with more screens reuse
                // them; only the first _voices slots are used.
                for (int i = 0; i < MaxVoices; i++)
                {
                    GameObject g = new GameObject(i < MaxScreens ? "speaker " + i : "off the far wall " + (i - MaxScreens));
                    g.transform.SetParent(_holder.transform, false);
                    AudioSource a = g.AddComponent<AudioSource>();
                    a.playOnAwake = false;
                    a.loop = false;
                    a.spatialBlend = 1f;
                    a.dopplerLevel = 0f;
                    a.spread = 110f;
                    a.rolloffMode = AudioRolloffMode.Linear;
                    // With min and max distance far beyond any play distance and linear rolloff,
                    // the engine's own distance falloff has next to no effect; spatialBlend still
                    // gives direction, and loudness comes from Gain in Run.
                    a.minDistance = 20000f;
                    a.maxDistance = 20001f;
                    a.reverbZoneMix = i < MaxScreens ? 1f : 1.1f;
                    a.priority = 64;
                    a.volume = 0f;
                    _voice[i] = a;
                }
            }

            // Screen speakers sit one unit in front of each board's face.
            Vector3 mid = Vector3.zero;
            for (int j = 0; j < _count; j++)
            {
                _voiceAt[j] = _screens[j].centre + _screens[j].normal;
                _voiceExtra[j] = 0f;
                _voiceGain[j] = 1f;
                mid += _screens[j].centre;
            }

            mid /= Mathf.Max(1, _count);
            Vector3 over = new Vector3(0f, 0f, -950f) / U;
            // Example: the echoes sit 570/U to either side in x of the square's original centre
            // and 22 up; their extra distance is measured from there to the screens' mean, and
            // they play at 0.42 gain.
            for (int w = 0; w < Bounces; w++)
            {
                int v = _count + w;
                _voiceAt[v] = over + Vector3.right * ((w == 0 ? 1f : -1f) * 570f / U) + Vector3.up * 22f;
                _voiceExtra[v] = Vector3.Distance(_voiceAt[v], mid);
                _voiceGain[v] = BounceGain;
            }

            _voices = _count + Bounces;
            for (int i = 0; i < _voices; i++)
            {
                _voice[i].transform.position = _voiceAt[i];
            }
        }

        /// <summary>
        /// Rewrites all MaxScreens*8 vertices, UVs and colours and a fixed triangle list, and
        /// returns how many screens are drawn; also sets _showing for each slot.
        /// </summary>
        private int BuildMesh()
        {
            const float inset = 0.03f;
            const float lift = 0.05f;
            int n = 0;
            for (int i = 0; i < MaxScreens; i++)
            {
                int vi = i * 8;
                bool on = i < _count && SwingSignage.BoardWhole(_screens[i].board);
                _showing[i] = on;
                // A hidden slot has all eight vertices on one point, so its triangles have no area
                // and draw nothing.
                if (!on)
                {
                    for (int k = 0; k < 8; k++)
                    {
                        _verts[vi + k] = i < _count ? _screens[i].centre : Vector3.zero;
                        _uvs[vi + k] = Vector2.zero;
                        _cols[vi + k] = new Color32(0, 0, 0, 255);
                    }

                    continue;
                }

                n++;
                Screen s = _screens[i];
                // Backing quad covers the whole board, 0.03 in front of the face, in black with
                // UVs pinned to the texture centre.
                Vector3 ax = s.right * (s.w * 0.5f);
                Vector3 ay = Vector3.up * (s.h * 0.5f);
                Vector3 c0 = s.centre + s.normal * inset;
                _verts[vi + 0] = c0 - ax - ay;
                _verts[vi + 1] = c0 + ax - ay;
                _verts[vi + 2] = c0 + ax + ay;
                _verts[vi + 3] = c0 - ax + ay;

                // Picture quad is the 16:9 area centred on the board, 0.05 in front, so it sits
                // just ahead of the backing quad; its white vertex colour lets the texture
                // through.
                float pw = s.picture;
                float ph = pw * 9f / 16f;
                ax = s.right * (pw * 0.5f);
                ay = Vector3.up * (ph * 0.5f);
                Vector3 c1 = s.centre + s.normal * lift;
                _verts[vi + 4] = c1 - ax - ay;
                _verts[vi + 5] = c1 + ax - ay;
                _verts[vi + 6] = c1 + ax + ay;
                _verts[vi + 7] = c1 - ax + ay;

                for (int k = 0; k < 4; k++)
                {
                    _uvs[vi + k] = new Vector2(0.5f, 0.5f);
                    _cols[vi + k] = new Color32(0, 0, 0, 255);
                    _cols[vi + 4 + k] = new Color32(255, 255, 255, 255);
                }

                // U runs from 1 at the left (-right) edge to 0 at the right edge, and v from 0 at
                // the bottom to 1 at the top.
                _uvs[vi + 4] = new Vector2(1f, 0f);
                _uvs[vi + 5] = new Vector2(0f, 0f);
                _uvs[vi + 6] = new Vector2(0f, 1f);
                _uvs[vi + 7] = new Vector2(1f, 1f);
            }

            _mesh.Clear();
            _mesh.vertices = _verts;
            _mesh.uv = _uvs;
            _mesh.colors32 = _cols;
            // Each of the twelve quads uses two triangles, (0,1,2) and (0,2,3), over its own four
            // vertices.
            int[] tris = new int[MaxScreens * 2 * 6];
            for (int i = 0; i < MaxScreens * 2; i++)
            {
                int vi = i * 4;
                int ti = i * 6;
                tris[ti + 0] = vi + 0;
                tris[ti + 1] = vi + 1;
                tris[ti + 2] = vi + 2;
                tris[ti + 3] = vi + 0;
                tris[ti + 4] = vi + 2;
                tris[ti + 5] = vi + 3;
            }

            _mesh.triangles = tris;
            _mesh.RecalculateBounds();
            return n;
        }

        /// <summary>
        /// Collapses and mutes any shown screen whose board is no longer whole, and returns how
        /// many are still shown; the mesh is re-uploaded only when something changed.
        /// </summary>
        private int DropBroken()
        {
            int n = 0;
            bool changed = false;
            for (int i = 0; i < _count; i++)
            {
                if (!_showing[i])
                {
                    continue;
                }

                if (SwingSignage.BoardWhole(_screens[i].board))
                {
                    n++;
                    continue;
                }

                _showing[i] = false;
                changed = true;
                // All eight vertices of that screen move to its centre, so both its quads vanish.
                for (int k = 0; k < 8; k++)
                {
                    _verts[i * 8 + k] = _screens[i].centre;
                }

                _voiceGain[i] = 0f;
            }

            if (changed)
            {
                _mesh.vertices = _verts;
            }

            return n;
        }

        /// <summary>
        /// Steps the broadcast once per frame on unscaled time, from the checks in Preparing,
        /// through starting play after the hush, to syncing the picture and every voice to the
        /// clock _t while Live.
        /// </summary>
        private void Run()
        {
            float now = Time.unscaledTime;
            float dt = Time.unscaledDeltaTime;
            // Without a player the centre stands in for the listener position, so far tests pass.
            Vector3 p = _player != null ? _player.position : _centre;

            // A video error ends broadcasts permanently.
            if (_error != null)
            {
                Debug.Log("[SWING] times square · NEWS 6 can't play here (" + _error + "): the screens stay as they are");
                _dead = true;
                Release();
                return;
            }

            if (_state == State.Preparing)
            {
                // Leaving the area or entering a blocking mode while loading abandons the attempt
                // and retries in 20 to 40 s.
                if (!Allowed() || Flat(p - _centre) > FarMetres)
                {
                    Release();
                    _nextAt = Time.time + UnityEngine.Random.Range(20f, 40f);
                    return;
                }

                // Up to three crackles play at shown speakers within 380, the first shown screens
                // in index order, marking the start of the hush.
                if (_video.isPrepared)
                {
                    _renderer.enabled = true;
                    int crackled = 0;
                    for (int k = 0; k < _count && crackled < 3; k++)
                    {
                        if (!_showing[k])
                        {
                            continue;
                        }

                        if ((p - _voiceAt[k]).sqrMagnitude < 380f * 380f)
                        {
                            SwingSfx.Scene("pa_crackle", _voiceAt[k], 1f, 40f, 22000f);
                            crackled++;
                        }
                    }

                    _state = State.Hush;
                    _stateAt = now;
                    return;
                }

                // A video not prepared in 12 s counts as a failure; the second failure stops
                // broadcasts for good.
                if (now - _stateAt > 12f)
                {
                    Debug.Log("[SWING] times square · NEWS 6's picture wasn't ready in time: the screens stay as they are");
                    if (++_fails >= 2)
                    {
                        _dead = true;
                    }

                    Release();
                    _nextAt = Time.time + UnityEngine.Random.Range(GapMin, GapMax);
                }

                return;
            }

            // In Hush nothing plays; a blocking mode cancels, and the game being paused stretches
            // the hush.
            if (_state == State.Hush)
            {
                if (!Allowed())
                {
                    Release();
                    _nextAt = Time.time + UnityEngine.Random.Range(20f, 40f);
                    return;
                }

                // After 0.70 s of unscaled time, and only when not paused, the broadcast goes
                // live.
                if (now - _stateAt < HushSeconds || Time.timeScale < 0.01f)
                {
                    return;
                }

                // Length comes from the audio clip if there is one, else the video if it reports
                // over a second, else 60 s.
                _length = _clip != null ? _clip.length : (_video.length > 1.0 ? (float)_video.length : 60f);
                _video.Play();
                _t = 0f;
                _state = State.Live;
                _checkAt = 0f;
                int live = 0;
                float near = float.MaxValue;
                for (int k = 0; k < _count; k++)
                {
                    if (!_showing[k])
                    {
                        continue;
                    }

                    live++;
                    float d = Vector3.Distance(p, _screens[k].centre);
                    if (d < near)
                    {
                        near = d;
                    }
                }

                Debug.Log("[SWING] times square · NEWS 6 on " + live + " screens: " + _programme + " (he is " + near.ToString("0") + " m off)" + (_clip == null ? " — no sound of its own (VO/" + _programme + "_broadcast): silent" : ""));
                return;
            }

            // Pause and resume act only when the held state flips, so Pause and UnPause are not
            // repeated every frame; the video is not resumed once the picture has been switched
            // off.
            bool held = Time.timeScale < 0.01f || AudioListener.pause;
            if (held != _held)
            {
                _held = held;
                if (held)
                {
                    _video.Pause();
                    for (int i = 0; i < _voices; i++)
                    {
                        if (_voiceOn[i])
                        {
                            _voice[i].Pause();
                        }
                    }
                }
                else
                {
                    if (!_pictureOff)
                    {
                        _video.Play();
                    }

                    for (int i = 0; i < _voices; i++)
                    {
                        if (_voiceOn[i])
                        {
                            _voice[i].UnPause();
                        }
                    }
                }
            }

            // While held, the clock and fades stop; only a blocking mode can end the broadcast.
            if (_held)
            {
                if (!Allowed())
                {
                    Over();
                }

                return;
            }

            _t += dt;
            // Four times a second: leaving the area or a signage rebuild ends at once, a blocking
            // mode or no standing screens starts the close, and duck, sound level and look alpha
            // are refreshed.
            if (now >= _checkAt)
            {
                _checkAt = now + 0.25f;
                if (Flat(p - _centre) > FarMetres || _picked != SwingSignage.Built)
                {
                    Over();
                    return;
                }

                if (!_closing)
                {
                    if (!Allowed() || DropBroken() == 0)
                    {
                        _closing = true;
                    }
                }

                SwingScreen here = SwingScreen.Nearest(p, 20f);
                // Example: standing within 20 of a SwingScreen that is broadcasting ducks to 0;
                // inside a tower it ducks to 0.30; otherwise full. Tower checks take the position
                // multiplied by U.
                _duckWant = here != null && here.Broadcasting ? 0f : SwingApartment.IsInsideTower(p.x * U, p.y * U, p.z * U) ? 0.30f : 1f;
                // Trim is in decibels: for example a trim of -6 gives 10^(-6/20), about 0.50,
                // times the effects volume.
                _level = SwingSfx.Enabled ? SwingSfx.Volume * Mathf.Pow(10f, SwingSfx.TrimOutThere / 20f) : 0f;
                Material look = SwingSignage.ScreenLook;
                if (look != null)
                {
                    _lookAlpha = look.color.a;
                }
            }

            // The close fades all voices to zero over 0.4 s, then ends.
            if (_closing)
            {
                _fade = Mathf.MoveTowards(_fade, 0f, dt / 0.4f);
                if (_fade <= 0f)
                {
                    Over();
                    return;
                }
            }

            _duck = Mathf.MoveTowards(_duck, _duckWant, dt * 2f);
            if (!_ending && _t >= _length)
            {
                _ending = true;
            }

            // The picture fades in over 0.35 s once live and out again when the programme ends or
            // the close starts.
            _pic = Mathf.MoveTowards(_pic, (_ending || _closing) ? 0f : 1f, dt / FadeSeconds);
            float k0 = _pic * _lookAlpha * PictureGain;
            // Brightness is limited to 0.8 of the look's alpha.
            if (Mathf.Abs(k0 - _kSet) > 0.002f)
            {
                _kSet = k0;
                _mat.color = new Color(k0, k0, k0, 1f);
            }

            if (!_pictureOff)
            {
                // Once the ending fade is complete the picture is hidden and the video stopped,
                // while sound may continue for distant voices.
                if (_ending && _pic <= 0f)
                {
                    _pictureOff = true;
                    _renderer.enabled = false;
                    _video.Stop();
                }
                else if (_video.isPlaying)
                {
                    // Video drift beyond 0.6 s is jumped, except in the last second; smaller drift
                    // is corrected by speed. Example: a lag of 0.05 s gives speed 1.045, and one
                    // of 0.1 s gives 1.09 clamped to 1.06.
                    float off = _t - (float)_video.time;
                    if (Mathf.Abs(off) > HardSlip && _t < _length - 1f)
                    {
                        _video.time = _t;
                    }
                    else
                    {
                        _video.playbackSpeed = Mathf.Clamp(1f + off * 0.9f, 0.94f, 1.06f);
                    }
                }
            }

            // Each voice plays the clip at _t minus its travel time at 343 m/s, so sound from
            // farther screens lags behind the picture.
            float sum2 = 0f;
            float near2 = 0f;
            for (int i = 0; i < _voices; i++)
            {
                // Example: a speaker 100 away with no extra distance gives d/343, about 0.29 s
                // behind the clock.
                float d = Vector3.Distance(p, _voiceAt[i]) + _voiceExtra[i];
                float want = _t - d / SoundSpeed;
                // near2 ends as the longest delay among voices closer than SilentMetres, and sets
                // how long the end waits for the last audible voice.
                if (d < SilentMetres)
                {
                    near2 = Mathf.Max(near2, d / SoundSpeed);
                }

                float g = Gain(d) * _voiceGain[i];
                _voiceG[i] = g;
                sum2 += g * g;
                AudioSource v = _voice[i];
                if (_clip == null)
                {
                    continue;
                }

                if (!_voiceOn[i])
                {
                    // A voice starts only once its delayed time is inside the clip and not in its
                    // last 0.2 s, and never during a close.
                    if (want >= 0f && want <= _length - 0.2f && !_closing)
                    {
                        v.time = want;
                        v.pitch = 1f;
                        v.volume = 0f;
                        v.Play();
                        _voiceOn[i] = true;
                    }
                }
                else if (v.isPlaying)
                {
                    // Drift above 0.6 s is jumped, or the voice is stopped if it would land at the
                    // clip's end; below that, pitch bends by 0.8 times the drift, clamped to ±0.06
                    // with no bend under 0.012. Example: 0.05 s behind gives pitch 1.04.
                    float off = want - v.time;
                    if (Mathf.Abs(off) > HardSlip)
                    {
                        if (want >= _length - 0.05f)
                        {
                            v.Stop();
                        }
                        else
                        {
                            v.time = Mathf.Max(0f, want);
                        }

                        v.pitch = 1f;
                    }
                    else
                    {
                        v.pitch = Mathf.Abs(off) < 0.012f ? 1f : 1f + Mathf.Clamp(off * 0.8f, -MaxBend, MaxBend);
                    }
                }
            }

            // Example: six voices at gain 1 give sum2 = 6 > 1.96, so every voice is scaled by 1.4
            // / sqrt(6), about 0.57.
            float norm = sum2 > SumCeiling * SumCeiling ? SumCeiling / Mathf.Sqrt(sum2) : 1f;
            float lvl = norm * _level * _fade * _duck;
            for (int i = 0; i < _voices; i++)
            {
                _voice[i].volume = Mathf.Clamp01(_voiceG[i] * lvl);
            }

            // Example: with the farthest audible voice 343 away (1 s delay) the broadcast ends 1.4
            // s after the programme length; the extra wait is capped at 2 s plus 0.4.
            if (_t >= _length + Mathf.Min(near2, 2f) + 0.4f)
            {
                Over();
            }
        }

        /// <summary>
        /// Loudness for a path length d. Examples: d = 28 gives 1; d = 100 gives (28/100)^0.85,
        /// about 0.34; d = 290 gives about 0.137 times a smoothstep of 0.5, about 0.068; d of 380
        /// or more gives 0.
        /// </summary>
        private static float Gain(float d)
        {
            if (d >= SilentMetres)
            {
                return 0f;
            }

            float atten = d <= FullMetres ? 1f : Mathf.Pow(FullMetres / d, 0.85f);
            float k = Mathf.InverseLerp(SilentMetres, FadeFrom, d);
            // Smoothstep k*k*(3-2k) so the edge fade starts and ends without a kink.
            k = k * k * (3f - 2f * k);
            return atten * k;
        }

        /// <summary>
        /// Normal end of a broadcast; the next one waits 180 to 420 s of game time.
        /// </summary>
        private void Over()
        {
            Debug.Log("[SWING] times square · NEWS 6 over");
            Release();
            _nextAt = Time.time + UnityEngine.Random.Range(GapMin, GapMax);
        }

        /// <summary>
        /// Frees everything made per broadcast or relay (video, material copy, RenderTexture, voice
        /// clips) and returns to Idle, but keeps the holder, mesh and AudioSources for reuse.
        /// </summary>
        private void Release()
        {
            if (_video != null)
            {
                _video.errorReceived -= OnError;
                _video.Stop();
                _video.targetTexture = null;
                Destroy(_video);
                _video = null;
            }

            if (_renderer != null)
            {
                _renderer.enabled = false;
                _renderer.sharedMaterial = null;
            }

            if (_mat != null)
            {
                Destroy(_mat);
                _mat = null;
            }

            if (_rt != null)
            {
                _rt.Release();
                Destroy(_rt);
                _rt = null;
            }

            for (int i = 0; i < MaxVoices; i++)
            {
                if (_voice[i] != null)
                {
                    _voice[i].Stop();
                    _voice[i].clip = null;
                    _voice[i].volume = 0f;
                    _voice[i].pitch = 1f;
                    _voiceOn[i] = false;
                }
            }

            _clip = null;
            _error = null;
            _held = false;
            _ending = false;
            _closing = false;
            _pictureOff = false;
            _state = State.Idle;
            // Marked near so IdleLook does not override the _nextAt the caller sets, and the
            // first-arrival delay only applies after the player has left and come back.
            _wasNear = true;
        }
    }
}
