/*
 * Plays the game's sound effects from one persistent object. Clips loaded from Resources/SFX are
 * grouped by name into takes. Every one-shot goes through Play, which picks a take, sets its level
 * from a decibel table plus a per-group trim, and borrows a source from a fixed pool. Long sounds
 * are named loops: SetLoop sets their wanted level each frame and FadeLoops eases them there at
 * the end of Update. Update follows the player motor to work out indoor, height and park state,
 * then drives footsteps, wind, flight whooshes, skids, the car engine, ambience beds and timed
 * city noises. The shared state also includes a duck amount that loud events raise and Update lets
 * fall, and a delayed-sound list run each frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;

namespace Swing.UnityPort
{
    /// <summary>
    /// Spawn creates one instance and keeps it across scenes. The static entry points reach it
    /// through _instance, and its fields hold the per-frame tracking state.
    /// </summary>
    public sealed class SwingSfx : MonoBehaviour
    {
        /// <summary>
        /// Positions are multiplied by U before they go to the apartment, park and roof-box
        /// lookups. Car speeds and the park surface height are divided by U when they come back.
        /// </summary>
        const float U = 6.76f;
        /// <summary>
        /// When off, Play and SetLoop start nothing new, and Update fades every existing loop to
        /// silence.
        /// </summary>
        public static bool Enabled = true;
        /// <summary>
        /// Master multiplier applied after the per-name level to one-shots, loops and the car gain.
        /// One-shot and loop volumes are then clamped to 0..1.
        /// </summary>
        public static float Volume = 1f;
        /// <summary>
        /// Scales the ambience beds and the timed city one-shots (horn, siren, bus, helicopter,
        /// dog, subway) in Update.
        /// </summary>
        public static float AmbienceVolume = 1f;
        /// <summary>
        /// Per-name level in decibels before the group trim. Level turns it into a linear gain, and
        /// any name missing from this table is treated as -12 dB. Example: rifle_core at -2 dB with
        /// a zero trim gives 10^(-2/20) ≈ 0.79.
        /// </summary>
        static readonly Dictionary<string, float> Mix = new Dictionary<string, float>
        {
            { "sniper_core", 0 }, { "shotgun_core", 0 }, { "rifle_core", -2 }, { "pistol_core", -1 },
            { "pistol_mech", -12 }, { "rifle_mech", -18 }, { "shotgun_pump", -8 }, { "sniper_bolt", -8 },
            { "tail_city_small", -8 }, { "tail_city_big", -6 }, { "tail_indoor", -8 }, { "tail_room_big", -4 },
            { "rifle_tail", -6 },
            { "casing_brass", -24 }, { "casing_shell", -22 },
            { "reload_pistol", -12 }, { "reload_rifle", -12 }, { "reload_shotgun", -12 }, { "reload_sniper", -12 },
            { "impact_concrete", -8 }, { "impact_metal", -8 }, { "impact_glass", -6 }, { "impact_body", -10 },
            { "ricochet", -10 },
            { "impact_brick", -8 }, { "impact_asphalt", -8 }, { "impact_dirt", -9 },
            { "impact_water", -8 }, { "impact_wood", -8 },
            { "impact_sheetmetal", -7 }, { "impact_steel", -6 }, { "impact_car", -6 },
            { "impact_glass_small", -8 }, { "impact_plastic", -9 }, { "impact_foliage", -11 },
            { "impact_drywall", -9 }, { "impact_fabric", -12 }, { "impact_tile", -8 },
            { "impact_ceramic", -8 }, { "impact_cardboard", -10 },
            { "ricochet_metal", -10 },
            { "bullet_whiz", -4 },
            { "gun_distant", -6 },
            { "hitmarker", -8 },
            { "hitmarker_kill", -5 },
            { "pistol_body", -6 },
            { "shotgun_body", -3 },
            { "sniper_body", -3 },
            { "grunt_male", -6 },
            { "death_male", -5 },
            { "player_hurt", -6 },
            { "body_fall", -8 },
            { "grunt_female", -6 },
            { "death_female", -5 },
            { "scream_female", -5 },
            { "scream_male", -5 },
            { "bump_female", -11 },
            { "bump_male", -11 },
            { "crowd_panic", -9 },
            { "glass_crack", -7 },
            { "punch_hit", -4 }, { "punch_heavy", -2 }, { "kick_hit", -3 },
            { "punch_swish", -14 }, { "kick_swish", -13 },
            { "electric_slam", 0 },
            { "zap_hit", -8 },
            { "electric_hum", -11 },
            { "electric_start", -8 },
            { "land_heavy", -3 }, { "death", -4 },
            { "hit_body", -6 }, { "splash", -6 },
            { "land_light", -11 }, { "land_roll", -9 },
            { "vault", -11 }, { "mantle", -11 }, { "catch_bar", -10 }, { "catch_rope", -11 },
            { "web_thwip", -6 }, { "web_strand", -12 }, { "web_catch", -9 },
            { "scuff", -14 }, { "whoosh", -13 }, { "swing_whoosh", -8 }, { "whoosh_by", -6 },
            { "flight_wind", -6 },
            { "skid_start", -6 }, { "skid_loop", -8 }, { "drift_loop", -8 },
            { "turn_pivot", -10 }, { "speed_burst", -8 },
            { "footstep", -14 }, { "footstep_indoor", -15 }, { "footstep_gravel", -14 },
            { "boot_step", -13 }, { "gear_rattle", -19 }, { "cloth_turn", -19 },
            { "shop_bell", -15 }, { "glass_door_open", -13 }, { "glass_door_close", -13 },
            { "van_pull_up", -10 }, { "van_doors", -11 }, { "ammo_box", -14 },
            { "cash_stack", -16 }, { "truck_rollup", -12 }, { "mission_failed", -8 },
            { "wind_rush", -4 }, { "wind_roar", -2 },
            { "zip_line", -8 }, { "wade", -10 },
            { "city_street", -11 },
            { "city_rooftop", -11 }, { "park_birds", -11 },
            { "construction", -15 },
            { "room_tone", -18 }, { "window_wind", -20 },
            { "horn", -6 }, { "siren", -6 }, { "subway", -10 }, { "car_horn_held", -7 },
            { "street_chatter", -14 }, { "car_pass", -4 }, { "bus_pass", -6 }, { "helicopter", -8 }, { "pigeons", -5 }, { "dog_bark", -12 },
            { "car", -4 }, { "car_skid", -5 }, { "car_start", -8 },
            { "car_crash", -2 }, { "car_crunch", -4 }, { "car_scrape", -7 }, { "car_steam", -13 },
            { "pigeon_coo", -15 }, { "pigeon_flutter", -11 },
            { "window_open", -9 }, { "window_close", -9 }, { "window_shatter", -4 }, { "window_collapse", -5 },
            { "glass_tinkle", -16 },
            { "gate", -12 }, { "checkpoint", -10 }, { "finish", -8 },
            { "hull_lap", -14 }, { "hull_wash", -10 }, { "bow_spray", -8 }, { "wave_crash", -9 },
            { "sail_luff", -8 }, { "sail_fill", -9 }, { "rigging", -16 }, { "winch", -12 },
            { "boat_diesel", -8 }, { "outboard", -8 }, { "tug_engine", -8 },
            { "ship_engine_far", -12 },
            { "jet_engine", -5 }, { "jet_afterburner", -4 }, { "jet_catapult", -3 },
            { "jet_trap", -4 }, { "jet_explosion", -2 },
            { "space_engine", -7 }, { "space_boost", -5 }, { "rcs_puff", -10 }, { "boat_slam", -3 },
            { "eject", -3 }, { "chute_open", -4 }, { "chute_flutter", -9 },
            { "shark_breach", -2 }, { "shark_chomp", -3 }, { "shark_rip", -3 }, { "shark_thrash", -4 },
            { "shark_fin_loop", -8 }, { "shark_stalk", -9 },
            { "car_ped_hit", -2 }, { "tire_crush", -3 }, { "gore_splat", -5 }, { "bone_snap", -5 },
            { "tire_squelch", -8 }, { "shark_flop", -4 }, { "crime_alert", -4 },
            { "underwater_loop", -6 }, { "hull_strain", -8 }, { "submerge", -3 }, { "resurface", -3 },
            { "car_explode", -1 }, { "car_fire_catch", -4 }, { "car_fire", -6 },
            { "fire_loop", -7 }, { "fire_catch", -6 }, { "fire_hiss", -6 }, { "flamethrower", -5 },
            { "fire_punch", -6 }, { "fire_slam", -3 },
            { "jet_cannon", 0 }, { "missile_launch", -3 }, { "laser_shot", -4 },
            { "ship_horn", -2 }, { "tug_horn", -5 }, { "foghorn", -6 }, { "buoy_bell", -16 }, { "seagulls", -14 },
            { "hull_ram", -2 }, { "hull_scrape", -6 }, { "hull_groan", -7 }, { "flooding", -9 }, { "sink_bubbles", -6 },
            { "footstep_deck", -14 }, { "footstep_steel", -14 },
            { "gull_call", -9 }, { "gulls_scatter", -5 },
            { "subway_arrive", -4 }, { "subway_depart", -5 }, { "subway_doors_close", -8 }, { "subway_doors_open", -10 }, { "subway_platform", -14 }, { "subway_ride", -8 }, { "subway_screech", -6 },
            { "space_ship_hum", -12 }, { "space_console", -14 }, { "space_void", -16 }, { "space_radio", -12 }, { "space_thrust", -8 },
            { "atmo_burn", -3 }, { "atmo_crackle", -7 }, { "cloud_burst", -5 },
            { "power_down", -6 }, { "power_restore", -7 },
            { "lightning_strike", -3 },
            { "exposed_hit", -4 }, { "case_slam", -5 }, { "case_rip", -7 }, { "latch_pop", -11 }, { "jewel_whoosh", -8 }, { "core_spinup", -7 }, { "core_hum", -13 }, { "arc_crack", -7 }, { "vent_fire", -6 }, { "steel_whoosh", -9 },
            { "heli_rotor", -7 }, { "heli_down", -5 },
            { "pa_crackle", -9 }, { "pa_back", -11 },
            { "case_roll", -14 }, { "case_bump", -10 }, { "case_grab", -14 }, { "case_load", -9 }, { "strap_ratchet", -13 },
            { "keys_toss", -14 },
            { "sea_room", -9 }, { "reef_crackle", -12 }, { "sea_thunder_under", -5 }, { "sea_giant_pass", -6 },
            { "fish_rush", -10 },
        };
        /// <summary>
        /// Group trims in decibels, added to a sound's Mix value; TrimOf picks the group by name.
        /// At 0 they leave the table as it is, and +6 roughly doubles a group's amplitude.
        /// </summary>
        public static float TrimCity, TrimFeet, TrimMoves, TrimWind, TrimWeapons, TrimOutThere, TrimCourse;
        /// <summary>
        /// Linear multiplier on every Level result, applied after the decibel sum.
        /// </summary>
        public static float Effects = 1f;
        /// <summary>
        /// Set once by Spawn. Most static entry points check it before touching instance state.
        /// </summary>
        static SwingSfx _instance;
        /// <summary>
        /// Real-voice count that MoreVoices asks the audio system for at startup.
        /// </summary>
        const int RealVoices = 64;
        static readonly Dictionary<string, List<AudioClip>> _clips = new Dictionary<string, List<AudioClip>>(); // title + variants
        /// <summary>
        /// Index of the take last returned for each name, so Pick can avoid playing the same take
        /// twice in a row.
        /// </summary>
        static readonly Dictionary<string, int> _lastTake = new Dictionary<string, int>();
        /// <summary>
        /// Low-pass cutoffs in hertz. Open passes almost the whole audible range. Muffled is where
        /// outdoor sounds end up when the player is fully indoors with every opening shut.
        /// </summary>
        const float Open = 22000f, Muffled = 900f;
        /// <summary>
        /// Names heard as coming from outside. While the player is indoors, their volume drops
        /// toward 30% and their cutoff toward Muffled, scaled by Muffle.
        /// </summary>
        static readonly HashSet<string> Outdoor = new HashSet<string>
        { "city_street", "city_rooftop", "park_birds", "construction", "horn", "siren", "subway",
          "wind_rush", "wind_roar", "street_chatter", "car_pass", "bus_pass", "helicopter", "pigeons", "pigeon_coo", "pigeon_flutter", "dog_bark", "gun_distant", "car_horn_held",
          "seagulls", "buoy_bell", "foghorn", "ship_horn", "tug_horn", "ship_engine_far",
          "wave_crash", "power_down", "power_restore", "gull_call", "gulls_scatter" };
        /// <summary>
        /// Priority values published for other code; the startup log in MoreVoices quotes the same
        /// three numbers.
        /// </summary>
        public const int PriorityVoice = 0, PriorityScore = 16, PriorityStory = 32;
        /// <summary>
        /// One-shots share this many sources. When all are busy, FreeSource takes over one that is
        /// still playing.
        /// </summary>
        const int PoolSize = 32;
        /// <summary>
        /// Each pooled source has its own low-pass filter at the same index, so Play can set the
        /// cutoff for the slot FreeSource returned.
        /// </summary>
        readonly AudioSource[] _pool = new AudioSource[PoolSize];
        readonly AudioLowPassFilter[] _poolFilter = new AudioLowPassFilter[PoolSize];
        /// <summary>
        /// Where FreeSource starts its next search. It moves past each slot handed out, so sources
        /// are reused in rotation.
        /// </summary>
        int _poolNext;
        /// <summary>
        /// Cached by the Motor property; null until a motor is found.
        /// </summary>
        SwingPlayerMotor _motor;
        /// <summary>
        /// Fetched from the motor's object in Update; its Holding flag drives the electric start
        /// sound and hum.
        /// </summary>
        SwingElectricArc _arc;
        /// <summary>
        /// The listener used for distances, the reverb zone's position and the ear log. EnsureEar
        /// finds or creates it, and EarChanged replaces it.
        /// </summary>
        AudioListener _ear;
        /// <summary>
        /// Reverb zone that Update keeps on the ear. Its 5000 m inner radius keeps the listener in
        /// the full-effect area, so the preset set by Room applies in full.
        /// </summary>
        AudioReverbZone _room;
        /// <summary>
        /// Named loops created by SetLoop. Entries are kept for the life of the object; FadeLoops
        /// silences them instead of removing them.
        /// </summary>
        readonly Dictionary<string, Loop> _loops = new Dictionary<string, Loop>();
        /// <summary>
        /// Distance covered since the last footstep. It is reset on landing and whenever the player
        /// is off their feet.
        /// </summary>
        float _stride;
        /// <summary>
        /// Steps taken plus the fraction of the current stride, for code that follows the gait.
        /// Example: 12 steps with 0.6 of a 1.2 stride gives 12.5; with no instance it reads 0.
        /// </summary>
        public static float StepPhase { get { return _instance ? _instance._steps + _instance._stride / _instance._strideLen : 0f; } }
        float _strideLen = 1f;
        /// <summary>
        /// Unscaled times at which the next horn, siren and subway sound may fire; Awake and the
        /// air check in Update set them.
        /// </summary>
        float _hornAt, _sirenAt, _subwayAt;
        /// <summary>
        /// More unscaled deadlines: the ear search, the bus, helicopter and dog one-shots, the
        /// traffic scan, and the gap between car-pass sounds.
        /// </summary>
        float _earCheckAt, _busAt, _heliAt, _dogAt, _trafficAt, _passAt;
        /// <summary>
        /// Last frame's low-air state, so Update can reschedule the city noises once when air
        /// returns.
        /// </summary>
        bool _airWasLow;
        int _steps;
        bool _lastInside, _lastPark;
        float _lastHeight;
        /// <summary>
        /// Deadlines for the side-wall whoosh scan, each side's whoosh, the sharp-turn whoosh and
        /// the web swoop.
        /// </summary>
        float _byCheckAt, _byLeftAt, _byRightAt, _turnAt, _swoopAt;
        /// <summary>
        /// Heading in degrees, its smoothed rate of change in degrees per second, and last frame's
        /// speed, all kept by Whooshes.
        /// </summary>
        float _lastHeading, _turnRate, _lastSpeed;
        /// <summary>
        /// Previous wall-scan results and web state. Whooshes fire when a flag changes from false
        /// to true, not while it stays true.
        /// </summary>
        bool _nearLeft, _nearRight, _wasOnWeb, _speedRising;
        /// <summary>
        /// _indoor and _opening ease between 0 and 1 in Update. _duck is the strongest recent duck
        /// request and decays to 0 over 0.6 s.
        /// </summary>
        float _indoor, _duck, _opening;
        /// <summary>
        /// Edge detectors for entering the brook and starting the arc hold. _saidEar makes SayEar
        /// log once, and _high is the hysteresis flag for the rooftop reverb.
        /// </summary>
        bool _wasInBrook, _saidEar, _high, _wasHolding;
        /// <summary>
        /// Counts the first three Play calls, which are logged with their level and distance.
        /// </summary>
        static int _saidPlays;
        /// <summary>
        /// Spread in degrees given to every positional source.
        /// </summary>
        public const float EarSpread = 110f;
        /// <summary>
        /// Time of the last enemy or peer shot, shared so gun tails don't stack, and time of the
        /// last bullet whiz.
        /// </summary>
        float _enemyShotAt, _whizAt;
        readonly Dictionary<SwingTraffic.Car, float> _passed = new Dictionary<SwingTraffic.Car, float>(); // when each car last passed
        float _hitTickAt = -10f, _killTickAt = -10f; // the combat readout's own small sounds, one at a time
        /// <summary>
        /// A sound queued by PlayLater. `when` is in scaled game time, so queued sounds wait while
        /// the game is paused or slowed.
        /// </summary>
        struct Later { public string name; public Vector3 at; public float when, scale; public Kind kind; public float near, reverb; }
        /// <summary>
        /// Queued sounds; RunLater removes them as they fall due.
        /// </summary>
        readonly List<Later> _later = new List<Later>(24);
        // the rifle's ring ends a beat after the last shot, not a beat after each one
        float _rifleLastShot = -10f;
        /// <summary>
        /// Scaled time of the last casing ping from CaseLands, used to keep pings at least 0.06 s
        /// apart.
        /// </summary>
        float _caseRang = -10f;
        /// <summary>
        /// Unscaled time of the last casing request from Shot; it is only read when a minimum
        /// spacing is passed.
        /// </summary>
        float _casingAt = -10f;
        /// <summary>
        /// Where the most recent rifle shot came from, so the single trailing ring plays at that
        /// spot.
        /// </summary>
        Vector3 _rifleAt;
        /// <summary>
        /// Set by each rifle shot and cleared when RunLater plays the ring. Example: shots at 0,
        /// 0.1 and 0.2 s give one ring just after 0.34 s.
        /// </summary>
        bool _rifleRinging;
        /// <summary>
        /// Collider, material and surface combinations already logged by SayImpact, capped at 300.
        /// </summary>
        static readonly HashSet<string> _heard = new HashSet<string>();
        /// <summary>
        /// Climb amount and the frame it was last set. Update ignores it once it is more than two
        /// frames old, so a climber has to report it every frame.
        /// </summary>
        static float _climb;
        static int _climbFrame = -10;
        /// <summary>
        /// Rope-ride amount, read the same way and multiplied by climb to raise the zip-line loop's
        /// pitch.
        /// </summary>
        static float _climbRide;
        static int _climbRideFrame = -10;
        /// <summary>
        /// Multiplier on climb while fresh. When it is stale, Update uses 1 instead, so a climb
        /// without this report keeps its full level.
        /// </summary>
        static float _climbWhirr = 1f;
        static int _climbWhirrFrame = -10;
        /// <summary>
        /// Minimum seconds between line-strain sounds from ordinary heaves; a tug ignores it.
        /// </summary>
        const float StrainEvery = 0.42f;
        /// <summary>
        /// Unscaled time of the last line-strain sound.
        /// </summary>
        float _strainAt = -10f;
        /// <summary>
        /// Unscaled times used for spacing: zap, any grunt, the player's hurt voice, scream, the
        /// start of the current scream-count window, crowd panic and bump.
        /// </summary>
        float _zapAt, _anyGruntAt, _hurtAt, _screamAt, _screamWindow, _panicAt, _bumpAt;
        /// <summary>
        /// Screams counted inside the current 2.5 s window.
        /// </summary>
        int _screams;
        /// <summary>
        /// Per-person time of the last grunt, or a future time set after a death to keep that
        /// person quiet. Hits with no person share the instance as their key.
        /// </summary>
        readonly Dictionary<object, float> _gruntAt = new Dictionary<object, float>();
        float _strikeAt = -10f, _strikeSoundAt = -10f;
        /// <summary>
        /// Scaled time each shout kind last played, used by VoiceReady.
        /// </summary>
        static readonly Dictionary<string, float> _voiceAt = new Dictionary<string, float>();
        /// <summary>
        /// Counters that limit how many log lines strikes and plain body hits produce.
        /// </summary>
        static int _strikesSaid, _plainHitsSaid;
        /// <summary>
        /// Start of the current 0.25 s glass-tinkle window and how many tinkles it has let through.
        /// </summary>
        float _tinkleWindow;
        int _tinkles;
        bool _wasSkidding;
        /// <summary>
        /// Deadlines for the pivot and burst sounds, and last frame's boost blend for spotting when
        /// it crosses 0.5.
        /// </summary>
        float _pivotAt, _burstAt, _lastBoost;
        /// <summary>
        /// Engine speeds in revolutions per minute, used as the floor and ceiling of the simulated
        /// rev range.
        /// </summary>
        const float Idle = 780f, Redline = 6800f;
        /// <summary>
        /// Top of each of the five gears on a scale where 165 is the car's top speed; Drive
        /// rescales the real speed onto it.
        /// </summary>
        static readonly float[] GearTop = { 26f, 48f, 74f, 104f, 165f };
        /// <summary>
        /// Engine synth, made on first use by Car().
        /// </summary>
        SwingCarSynth _car;
        /// <summary>
        /// True while the last Drive call saw the player driving, so the stop-and-reset work runs
        /// once on leaving the car.
        /// </summary>
        bool _drove;
        /// <summary>
        /// Last squeal amount, and the unscaled time at which an upshift's rev drop ends.
        /// </summary>
        float _squeal, _shiftUntil;
        int _gear;
        /// <summary>
        /// Smoothed simulated engine speed, starting at idle.
        /// </summary>
        float _revs = Idle;

        /// <summary>
        /// Maps a sound name to its group trim by prefix, suffix or exact name. The tests run in
        /// order, so the first match wins, and anything unmatched takes TrimMoves. Example:
        /// impact_car hits the weapons test before any car_ rule, car_pass takes TrimOutThere, and
        /// plain car has no underscore and falls through to TrimMoves.
        /// </summary>
        static float TrimOf(string name)
        {
            if (name.StartsWith("pistol_") || name.StartsWith("rifle_") || name.StartsWith("shotgun_")
             || name.StartsWith("sniper_") || name.StartsWith("tail_") || name.StartsWith("casing_")
             || name.StartsWith("reload_") || name.StartsWith("impact_") || name.EndsWith("_body")
             || name == "ricochet" || name == "bullet_whiz" || name == "gun_distant"
             || name.StartsWith("hitmarker") || name == "zap_hit" || name.StartsWith("electric_"))
                return TrimWeapons;
            // footstep_indoor, footstep_gravel, footstep_deck and footstep_steel also land here.
            if (name.StartsWith("footstep")) return TrimFeet;
            if (name.StartsWith("wind_") || name == "swing_whoosh" || name == "whoosh_by"
             || name == "flight_wind" || name == "speed_burst")
                return TrimWind;
            if (name.StartsWith("city_") || name == "park_birds" || name == "construction"
             || name == "room_tone" || name == "window_wind" || name == "street_chatter")
                return TrimCity;
            if (name == "horn" || name == "siren" || name.StartsWith("subway")
             || name.StartsWith("car_") || name == "bus_pass" || name == "helicopter"
             || name.StartsWith("pigeon") || name == "dog_bark")
                return TrimOutThere;
            // These sea, boat and power names return TrimOutThere, the same trim as the traffic
            // and street names above.
            if (name.StartsWith("hull_") || name.StartsWith("sail_") || name.StartsWith("ship_")
             || name.StartsWith("tug_") || name.StartsWith("power_") || name == "boat_diesel"
             || name == "outboard" || name == "bow_spray" || name == "wave_crash" || name == "rigging"
             || name == "winch" || name == "foghorn" || name == "buoy_bell" || name == "seagulls"
              || name == "flooding" || name == "sink_bubbles" || name.StartsWith("gull") || name.StartsWith("sea_")
              || name == "reef_crackle" || name == "fish_rush")
                return TrimOutThere;
            if (name == "gate" || name == "checkpoint" || name == "finish")
                return TrimCourse;
            return TrimMoves;
        }

        /// <summary>
        /// Turns a name into a linear gain. It adds the name's Mix decibels (or -12 when absent) to
        /// its group trim, converts through 10^(dB/20), then multiplies by Effects. Example:
        /// footstep at -14 dB with TrimFeet at 2 gives 10^(-12/20) ≈ 0.25.
        /// </summary>
        static float Level(string name)
        {
            float db;
            return Mathf.Pow(10f, ((Mix.TryGetValue(name, out db) ? db : -12f) + TrimOf(name)) / 20f) * Effects;
        }

        /// <summary>
        /// Runs before the first scene loads and raises the real-voice count to RealVoices if it is
        /// lower. It also lifts virtual voices to 512 when fewer than 256 are set.
        /// AudioSettings.Reset restarts audio with the new configuration, and its result decides
        /// whether the log reports the new count or the old one. Any exception is logged and
        /// startup goes on.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void MoreVoices()
        {
            try
            {
                AudioConfiguration cfg = AudioSettings.GetConfiguration();
                int had = cfg.numRealVoices;
                // A configuration that already has enough voices is left untouched, so no reset
                // happens.
                if (had >= RealVoices) return;
                cfg.numRealVoices = RealVoices;
                if (cfg.numVirtualVoices < 256) cfg.numVirtualVoices = 512;
                bool took = AudioSettings.Reset(cfg);
                Debug.Log("[SWING] sound · real voices " + had + " -> " + (took ? RealVoices.ToString() : had + " (the sound system would not be set again)")
                    + "; a spoken line is priority 0, the score 16, a scene's own sounds 32");
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>
        /// How strongly outdoor sounds are dulled, from 0 to 1. Fully indoors with everything shut
        /// gives 1, and a fully open opening still leaves 0.2. Example: _indoor 1 and _opening 0.5
        /// give 0.6.
        /// </summary>
        float Muffle { get { return _indoor * (1f - 0.8f * _opening); } }

        /// <summary>
        /// Creates the single persistent object after the first scene loads. Later calls find
        /// _instance set and return.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Spawn()
        {
            if (_instance) return;
            var go = new GameObject("~SwingSfx");
            // The object survives scene changes, so pools, loops and timers carry over.
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<SwingSfx>();
        }

        /// <summary>Scans Resources/SFX: each `<name>[_n]`, its takes in order.</summary>
        static void LoadClips()
        {
            // Rebuilds the name-to-takes map from every clip under Resources/SFX, folding a
            // trailing _number into the base name. Example: footstep_3 is filed under footstep,
            // while land_heavy keeps its name because heavy is not a number.
            _clips.Clear();
            foreach (var c in Resources.LoadAll<AudioClip>("SFX"))
            {
                string key = c.name;
                int i = key.LastIndexOf('_');
                // i > 0 keeps a name that begins with its only underscore from becoming an empty
                // key.
                if (i > 0 && int.TryParse(key.Substring(i + 1), out _)) key = key.Substring(0, i);
                if (!_clips.TryGetValue(key, out List<AudioClip> list)) _clips[key] = list = new List<AudioClip>();
                list.Add(c);
            }
        }

        /// <summary>
        /// Loads the clips, builds the one-shot pool and the reverb zone, and gives each timed city
        /// noise a random first delay from now.
        /// </summary>
        void Awake()
        {
            LoadClips();
            for (int i = 0; i < PoolSize; i++)
            {
                _pool[i] = NewSource("one-shot " + i);
                _poolFilter[i] = _pool[i].GetComponent<AudioLowPassFilter>();
            }
            var rz = new GameObject("room");
            rz.transform.SetParent(transform, false);
            _room = rz.AddComponent<AudioReverbZone>();
            // The zone sits on the ear once Update has moved it there, and this inner radius keeps
            // the listener inside its full-effect area.
            _room.minDistance = 5000f; _room.maxDistance = 5001f;
            _room.reverbPreset = AudioReverbPreset.City;
            float now = Time.unscaledTime;
            _hornAt = now + UnityEngine.Random.Range(3f, 8f);
            _sirenAt = now + UnityEngine.Random.Range(25f, 60f);
            _subwayAt = now + UnityEngine.Random.Range(40f, 90f);
            _busAt = now + UnityEngine.Random.Range(20f, 50f);
            _heliAt = now + UnityEngine.Random.Range(60f, 150f);
            _dogAt = now + UnityEngine.Random.Range(20f, 60f);
            // The count is of distinct names, not of takes.
            Debug.Log("[SWING] sfx · " + _clips.Count + " sounds loaded from Resources/SFX"
                + (_clips.Count == 0 ? " — none yet: python3 TOOLS/SoundFX/generate.py" : ""));
        }

        /// <summary>
        /// Landing sounds come from the motor's static Landed event. Unsubscribing in OnDisable
        /// stops a disabled object from reacting.
        /// </summary>
        void OnEnable() { SwingPlayerMotor.Landed += OnLanded; }
        void OnDisable() { SwingPlayerMotor.Landed -= OnLanded; }

        /// <summary>
        /// Makes a child source with doppler off, logarithmic rolloff and its own low-pass filter
        /// left open. Play's pool, SetLoop and Car all build on it and set the rest.
        /// </summary>
        AudioSource NewSource(string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(transform, false);
            var s = go.AddComponent<AudioSource>();
            s.playOnAwake = false; s.dopplerLevel = 0f;
            s.rolloffMode = AudioRolloffMode.Logarithmic;
            go.AddComponent<AudioLowPassFilter>().cutoffFrequency = Open;
            return s;
        }

        /// <summary>
        /// Returns one take for a name, or null if none is loaded. With an empty map it retries the
        /// load first, so a call made before Awake still finds clips.
        /// </summary>
        static AudioClip Pick(string name)
        {
            if (_clips.Count == 0)
            {
                LoadClips();
            }
            if (!_clips.TryGetValue(name, out List<AudioClip> list) || list.Count == 0)
            {
                // Each missing name is logged once per run.
                if (_missingSaid.Add(name)) Debug.Log("[SWING] sfx · no sound '" + name + "' yet (TOOLS/SoundFX/sfx.json, generate.py).");
                return null;
            }
            // no immediate repeat
            int i = UnityEngine.Random.Range(0, list.Count);
            // With more than one take, a roll that equals the previous take moves on to the next
            // one. Example: with three takes and last take 1, a roll of 1 gives 2; with last take
            // 2, a roll of 2 wraps to 0.
            if (list.Count > 1 && _lastTake.TryGetValue(name, out int prev) && i == prev) i = (i + 1) % list.Count;
            _lastTake[name] = i;
            return list[i];
        }

        /// <summary>
        /// True when the map has an entry for that exact name.
        /// </summary>
        static bool Has(string name) => _clips.ContainsKey(name);
        static readonly HashSet<string> _missingSaid = new HashSet<string>();

        /// <summary>
        /// The common path for every one-shot. It picks a take, borrows a pool source, and sets
        /// volume, pitch, spatial mix, distances, reverb, priority and cutoff from the arguments
        /// and the current indoor state. Kind decides placement: Ui is in the head and plays
        /// through pause, Body is half positional, and World is fully positional. near sets the
        /// full-volume radius and wander the random pitch range.
        /// </summary>
        static void Play(string name, Vector3 at, float scale, Kind kind, float near = 10f, float wander = 0.06f, float reverb = 0.12f, float cutoff = Open)
        {
            // While the character editor is open, only Ui sounds play.
            if (!Enabled || !_instance || scale <= 0f || (SwingCharacterEditor.Active && kind != Kind.Ui)) return;
            AudioClip clip = Pick(name);
            if (clip == null) return;
            bool outdoor = Outdoor.Contains(name);
            int slot;
            AudioSource s = _instance.FreeSource(out slot);
            float muffle = _instance.Muffle;
            // Logs the first three plays of the run, with the distance from the ear for placed
            // sounds.
            if (_saidPlays < 3)
            {
                _saidPlays++;
                var e = _instance._ear;
                Debug.Log("[SWING] sfx · playing '" + clip.name + "' at volume " + (Level(name) * scale * Volume).ToString("0.00")
                    + (kind != Kind.Ui && e ? ", " + Vector3.Distance(e.transform.position, at).ToString("0.0") + " m from the ear" : " in the head"));
            }
            s.transform.position = at; s.clip = clip; s.loop = false;
            // Outdoor names lose up to 70% of their level at full Muffle. The product is clamped
            // to 0..1, so scales above 1 stop helping once the level reaches full.
            s.volume = Mathf.Clamp01(Level(name) * scale * Volume * (outdoor ? Mathf.Lerp(1f, 0.3f, muffle) : 1f));
            // World and Body sounds drop in pitch with SwingSlowMix.Depth, reaching half pitch at
            // depth 1. Ui sounds keep only the random wander.
            s.pitch = (1f + UnityEngine.Random.Range(-wander, wander)) * (kind == Kind.Ui ? 1f : Mathf.Lerp(1f, 0.5f, SwingSlowMix.Depth));
            s.spatialBlend = kind == Kind.Ui ? 0f : (kind == Kind.Body ? 0.5f : 1f);
            s.spread = kind == Kind.Ui ? 0f : SwingSfx.EarSpread;
            // Sounds fade over at least 200 m: near 10 gives 200, near 60 gives 1200.
            s.minDistance = near; s.maxDistance = Mathf.Max(near * 20f, 200f);
            s.reverbZoneMix = kind == Kind.Ui ? 0f : reverb;
            s.ignoreListenerPause = kind == Kind.Ui;
            // A Ui sound skips the listener's effects only while SwingCabinMuffle.On is set.
            s.bypassListenerEffects = kind == Kind.Ui && SwingCabinMuffle.On;
            // In Unity's voice limiting a lower number wins, so Ui at 32 outranks the 96 used by
            // other one-shots.
            s.priority = kind == Kind.Ui ? 32 : (name.StartsWith("footstep") ? 180 : 96); // steps are the quiet end of a busy frame's voices
            // The cutoff is the lower of the caller's value and the indoor muffle for outdoor
            // names. Example: full Muffle puts an outdoor sound at 900 Hz, and Muffle 0.2 gives
            // 17,780 Hz.
            _instance._poolFilter[slot].cutoffFrequency = Mathf.Min(cutoff, outdoor ? Mathf.Lerp(Open, Muffled, muffle) : Open);
            s.Play();
        }

        /// <summary>A sound for the HUD: in the head, heard even while the game is paused.</summary>
        public static void Ui(string name) => Play(name, Vector3.zero, 1f, Kind.Ui, near: 1f, wander: 0f, reverb: 0f);

        /// <summary>
        /// World one-shot with a wider default near radius than Scene.
        /// </summary>
        public static void Sea(string name, Vector3 at, float scale = 1f, float near = 14f) =>
            Play(name, at, scale, Kind.World, near, wander: 0.05f, reverb: 0.1f);

        /// <summary>
        /// Starts or adjusts a named loop with a fade rate of 3 per second, no extra cutoff and no
        /// ducking.
        /// </summary>
        public static void SeaLoop(string name, float scale, Vector3? at = null, float near = 14f, float pitch = 1f)
        { if (Enabled && _instance) _instance.SetLoop(name, scale, at, near, pitch, 3f, Open, false); }

        /// <summary>
        /// Hands a random take to other code without playing it, or null if none is loaded.
        /// </summary>
        public static AudioClip Clip(string name) => Pick(name);

        /// <summary>
        /// Same as SeaLoop but with a caller-set fade rate. A placed hull_strain loop is silenced
        /// while SwingDam.SeaUnder01 is above 0.
        /// </summary>
        public static void LoopAt(string name, float scale, Vector3? at = null, float near = 14f, float pitch = 1f, float fade = 3f)
        {
            if (at.HasValue && scale > 0f && SwingDam.SeaUnder01 > 0f && name == "hull_strain") scale = 0f;
            if (Enabled && _instance) _instance.SetLoop(name, scale, at, near, pitch, fade, Open, false);
        }

        /// <summary>
        /// In-the-head Ui one-shot with its own pitch wander, so like Ui it plays through pause.
        /// </summary>
        public static void Cockpit(string name, float scale = 1f, float wander = 0.05f) =>
            Play(name, Vector3.zero, scale, Kind.Ui, near: 1f, wander: wander, reverb: 0f);

        /// <summary>
        /// Loop with an extra low-pass ceiling that SetLoop stores and FadeLoops applies every
        /// frame.
        /// </summary>
        public static void LoopAtFiltered(string name, float scale, Vector3 at, float near, float pitch, float cutoff)
        { if (Enabled && _instance) _instance.SetLoop(name, scale, at, near, pitch, 3f, cutoff); }

        /// <summary>
        /// Placed one-shot with a heavy reverb send of 0.35.
        /// </summary>
        public static void Subway(string name, Vector3 at, float near)
            => Play(name, at, 1f, Kind.World, near, wander: 0.03f, reverb: 0.35f);

        // The same level a recorded Play uses, for the per-width volume sliders
        public static float LevelOf(string name) => Level(name) * Volume;

        /// <summary>
        /// Both power cues reach full volume within 30 m and send 0.25 to the reverb.
        /// </summary>
        public static void PowerDown(Vector3 at) => Play("power_down", at, 1f, Kind.World, 30f, 0.04f, 0.25f);
        public static void PowerRestore(Vector3 at) => Play("power_restore", at, 1f, Kind.World, 30f, 0.04f, 0.25f);

        /// <summary>
        /// Plays the hit or kill marker, each with its own minimum gap on unscaled time (0.06 s for
        /// hits, 0.08 s for kills), so a burst of hits at one moment gives one tick.
        /// </summary>
        public static void HitConfirm(bool kill)
        {
            if (!_instance) return;
            float now = Time.unscaledTime;
            if (kill)
            {
                if (now - _instance._killTickAt < 0.08f) return;
                _instance._killTickAt = now;
                Ui("hitmarker_kill");
                return;
            }
            if (now - _instance._hitTickAt < 0.06f) return;
            _instance._hitTickAt = now;
            Ui("hitmarker");
        }

        /// <summary>
        /// Raises the duck level to amount if that is higher; requests never add up. Update brings
        /// it back toward 0 at 1 per 0.6 s, and FadeLoops lowers ducking loops by up to 60%.
        /// Example: Duck(0.6) takes ducking loops to 64% and recovers in 0.36 s.
        /// </summary>
        static void Duck(float amount)
        {
            if (_instance) _instance._duck = Mathf.Max(_instance._duck, amount);
        }

        /// <summary>
        /// Searches every slot from _poolNext for one that is not playing and returns it. If every
        /// slot is busy, it takes _poolNext anyway and cuts off that sound. slot gives the index of
        /// the matching filter.
        /// </summary>
        AudioSource FreeSource(out int slot)
        {
            for (int i = 0; i < PoolSize; i++)
            {
                slot = (_poolNext + i) % PoolSize;
                if (!_pool[slot].isPlaying)
                {
                    _poolNext = (slot + 1) % PoolSize;
                    return _pool[slot];
                }
            }
            slot = _poolNext;
            _poolNext = (_poolNext + 1) % PoolSize;
            return _pool[slot];
        }

        /// <summary>
        /// Records what a named loop should sound like this frame; FadeLoops makes the actual
        /// volume change. The first call creates the source, but only when scale is above 0.001 and
        /// a take exists, so a loop held at zero costs nothing until it is first wanted. Later
        /// calls refresh the target level, fade rate, cutoff, ducking, pitch and, when at is given,
        /// position and range; without at the loop becomes non-positional.
        /// </summary>
        void SetLoop(string name, float scale, Vector3? at = null, float near = 10f, float pitch = 1f, float fade = 3f, float cutoff = Open, bool ducks = false)
        {
            Loop loop;
            if (!_loops.TryGetValue(name, out loop))
            {
                if (scale <= 0.001f) return;
                AudioClip clip = Pick(name);
                if (clip == null) return;
                AudioSource src = NewSource("loop " + name);
                src.clip = clip;
                src.loop = true;
                src.volume = 0f;
                src.reverbZoneMix = 0f;
                src.priority = 64;
                // Starting at a random point in the first 90% of the clip keeps loops from all
                // beginning at the same sample.
                src.time = UnityEngine.Random.Range(0f, clip.length * 0.9f);
                loop = new Loop { src = src, filter = src.GetComponent<AudioLowPassFilter>(), outdoor = Outdoor.Contains(name) };
                _loops[name] = loop;
            }
            // want goes through the same Level and Volume as a one-shot, clamped to 0..1. The
            // outdoor muffle is applied later, in FadeLoops.
            loop.want = Mathf.Clamp01(Level(name) * scale * Volume);
            loop.rate = fade;
            loop.cutoff = cutoff;
            loop.ducks = ducks;
            loop.src.spatialBlend = at.HasValue ? 1f : 0f;
            loop.src.spread = at.HasValue ? EarSpread : 0f;
            if (at.HasValue)
            {
                loop.src.transform.position = at.Value;
                loop.src.minDistance = near;
                // Placed loops fade out over 12 times their near radius, a shorter reach than
                // one-shots get.
                loop.src.maxDistance = near * 12f;
            }
            loop.src.pitch = pitch;
        }

        /// <summary>
        /// Eases each loop's level toward its target at rate per second, then applies ducking,
        /// outdoor muffle and cutoff to the source. Example: rate 3 takes a level from 0 to 0.6 in
        /// 0.2 s; rate 0.5 takes 1.2 s. A source starts once its level rises above 0.001 and stops
        /// only when both level and target are at or below 0.001.
        /// </summary>
        void FadeLoops(float dt)
        {
            // Only loops flagged ducks use this factor; it bottoms out at 0.4 when _duck is 1.
            float duck = 1f - 0.6f * _duck;
            foreach (Loop loop in _loops.Values)
            {
                AudioSource src = loop.src;
                loop.level = Mathf.MoveTowards(loop.level, loop.want, loop.rate * dt);
                float muffle = loop.outdoor ? Muffle : 0f;
                src.volume = loop.level * (loop.ducks ? duck : 1f) * Mathf.Lerp(1f, 0.3f, muffle);
                loop.filter.cutoffFrequency = Mathf.Min(loop.cutoff, Mathf.Lerp(Open, Muffled, muffle));
                if (loop.level > 0.001f)
                {
                    if (!src.isPlaying) src.Play();
                }
                else if (src.isPlaying && loop.want <= 0.001f) src.Stop();
            }
        }

        /// <summary>
        /// One named loop: its source and filter, target and current level, fade rate, cutoff
        /// ceiling, and whether it is outdoor or ducks.
        /// </summary>
        sealed class Loop
        {
            public AudioSource src;
            public AudioLowPassFilter filter;
            public float want, level, rate;
            public bool outdoor, ducks;
            public float cutoff = Open;
        }
        /// <summary>
        /// Body is half positional, World is fully positional, and Ui is in the head and still
        /// heard while the listener is paused.
        /// </summary>
        enum Kind { Body, World, Ui }
        /// <summary>
        /// Surfaces a bullet can hit. Metal is another name for SheetMetal, so both give the same
        /// impact and ricochet.
        /// </summary>
        public enum Surface { Concrete, Brick, Asphalt, Dirt, Water, Wood, SheetMetal, Steel, Car, Glass, GlassSmall, Plastic, Foliage,
                   Drywall, Fabric, Tile, Ceramic, Cardboard, Body, Upholstery, Metal = SheetMetal }

        /// <summary>
        /// Picks the impact sound name for a surface and, through the out parameters, the ricochet
        /// sound and its chance per hit. Concrete and any value without its own case take
        /// impact_concrete with a 3% ricochet; steel has the highest chance at 20%.
        /// </summary>
        static string ImpactOf(Surface s, out string ricochet, out float ricochetChance)
        {
            ricochet = "ricochet"; ricochetChance = 0f;
            switch (s)
            {
                case Surface.Brick: ricochetChance = 0.02f; return "impact_brick";
                case Surface.Asphalt: ricochetChance = 0.03f; return "impact_asphalt";
                case Surface.Dirt: return "impact_dirt";
                case Surface.Water: return "impact_water";
                case Surface.Wood: return "impact_wood";
                case Surface.SheetMetal: ricochet = "ricochet_metal"; ricochetChance = 0.08f; return "impact_sheetmetal";
                case Surface.Steel: ricochet = "ricochet_metal"; ricochetChance = 0.2f; return "impact_steel";
                case Surface.Car: ricochet = "ricochet_metal"; ricochetChance = 0.05f; return "impact_car";
                case Surface.Glass: return "impact_glass";
                case Surface.GlassSmall: return "impact_glass_small";
                case Surface.Plastic: return "impact_plastic";
                case Surface.Foliage: return "impact_foliage";
                case Surface.Drywall: return "impact_drywall";
                case Surface.Fabric: return "impact_fabric";
                case Surface.Tile: return "impact_tile";
                case Surface.Ceramic: return "impact_ceramic";
                case Surface.Cardboard: return "impact_cardboard";
                case Surface.Upholstery: return "impact_fabric";
                case Surface.Body: return "impact_body";
                default: ricochetChance = 0.03f; return "impact_concrete";
            }
        }

        /// <summary>
        /// Queues a one-shot at scale 1 for delay seconds of scaled game time. Without an instance
        /// the request is dropped.
        /// </summary>
        static void PlayLater(string name, Vector3 at, float delay, Kind kind, float near = 10f, float reverb = 0.05f)
        {
            if (_instance)
                _instance._later.Add(new Later { name = name, at = at, when = Time.time + delay, scale = 1f, kind = kind, near = near, reverb = reverb });
        }

        /// <summary>
        /// Plays every queued sound whose time has come, walking the list backwards so removing an
        /// entry does not skip the next one. Then, once 0.14 s of unscaled time has passed since
        /// the last rifle shot, it plays one ring for the burst, using the indoor tail when _indoor
        /// is past half.
        /// </summary>
        void RunLater(float now)
        {
            for (int i = _later.Count - 1; i >= 0; i--)
            {
                if (Time.time >= _later[i].when)
                {
                    Later l = _later[i];
                    _later.RemoveAt(i);
                    Play(l.name, l.at, l.scale, l.kind, l.near, 0.06f, l.reverb);
                }
            }
            if (_rifleRinging && now - _rifleLastShot > 0.14f)
            {
                _rifleRinging = false;
                Play(_indoor > 0.5f ? "tail_indoor" : "rifle_tail", _rifleAt, 1f, Kind.Body, 14f, 0.03f, 0f);
            }
        }

        /// <summary>
        /// Places a casing sound about 1.3 below the shot and 0.4 to 0.9 to the camera's right,
        /// jittered by up to 0.2 in any direction. With no main camera it uses world right.
        /// </summary>
        static Vector3 Brass(Vector3 at)
        {
            Camera cam = Camera.main;
            Vector3 right = cam ? cam.transform.right : Vector3.right;
            return at + Vector3.down * 1.3f + right * UnityEngine.Random.Range(0.4f, 0.9f) + UnityEngine.Random.insideUnitSphere * 0.2f;
        }

        /// <summary>
        /// Ping for a casing that has come to rest. It is ignored when loud is 0.05 or less, or
        /// within 0.06 s of the last ping. A short downward ray from just above the point finds the
        /// surface, and dirt, water, foliage and fabric give no sound; if the ray hits nothing, the
        /// ping still plays.
        /// </summary>
        public static void CaseLands(Vector3 at, bool shell, float loud)
        {
            if (!_instance || loud <= 0.05f) return;
            if (Time.time - _instance._caseRang < 0.06f) return;
            if (Physics.Raycast(at + Vector3.up * 0.15f, Vector3.down,
                out RaycastHit _h, 0.4f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
            {
                var s = SwingSurfaces.Of(_h);
                if (s == Surface.Dirt || s == Surface.Water || s == Surface.Foliage || s == Surface.Fabric) return; // soft ground doesn't ping
            }
            _instance._caseRang = Time.time;
            Play(shell ? "casing_shell" : "casing_brass", at, loud, Kind.World, 4f, 0.06f, 0.12f);
        }

        /// <summary>
        /// Schedules the casing ping for a player shot unless SwingGunFX.ThrowsCases is set. every
        /// limits how often it can happen (the rifle passes 0.3 s). The player must be grounded, a
        /// ray from 0.5 above the shot point must reach ground within 3.5, and soft surfaces stay
        /// silent.
        /// </summary>
        static void Casing(string name, Vector3 at, float delay, float every = 0f)
        {
            if (SwingGunFX.ThrowsCases) return;
            float now = Time.unscaledTime;
            if (every > 0f && now - _instance._casingAt < every) return;
            // The spacing clock is stamped before the ground checks, so a shot in the air still
            // starts a new rifle gap.
            _instance._casingAt = now;
            SwingPlayerMotor motor = _instance.Motor;
            if (motor == null || !motor.Grounded) return;
            RaycastHit hit;
            if (!Physics.Raycast(at + Vector3.up * 0.5f, Vector3.down, out hit, 3.5f, motor.environmentMask, QueryTriggerInteraction.Ignore)) return;
            Surface s = SwingSurfaces.Of(hit);
            if (s == Surface.Dirt || s == Surface.Water || s == Surface.Foliage || s == Surface.Fabric) return;
            PlayLater(name, Brass(at), delay, Kind.World, 4f, 0.05f);
        }

        /// <summary>
        /// The big-room tail when that sound is loaded, otherwise the ordinary indoor tail.
        /// </summary>
        static string BigRoom => Has("tail_room_big") ? "tail_room_big" : "tail_indoor";

        /// <summary>
        /// Builds a player shot from layers: a core crack, a body for some guns, a tail chosen by
        /// inside or outside, a delayed mechanical sound, a casing, and a duck that deepens with
        /// the weapon. Being in the cab per SwingDriveBy.InCab also counts as inside.
        /// SwingMusic.Fight is called before the instance check, so it runs even with no sound
        /// object.
        /// </summary>
        public static void Shot(SwingGunner.Weapon weapon, Vector3 at)
        {
            SwingMusic.Fight(0.35f, at);
            if (!_instance) return;
            bool inside = _instance._indoor > 0.5f || SwingDriveBy.InCab;
            switch (weapon)
            {
                case SwingGunner.Weapon.Rifle:
                    Play("rifle_core", at, 1f, Kind.Body, near: 14f, wander: 0.04f, reverb: 0f);
                    PlayLater("rifle_mech", at, 0.02f, Kind.Body);
                    Play(inside ? "tail_indoor" : "tail_city_small", at, 0.5f, Kind.Body, near: 14f, wander: 0.03f, reverb: 0f);
                    Casing("casing_brass", at, UnityEngine.Random.Range(0.35f, 0.6f), 0.3f);
                    // The rifle's ring is left to RunLater, which waits for a gap in the firing.
                    _instance._rifleLastShot = Time.unscaledTime;
                    _instance._rifleRinging = true;
                    _instance._rifleAt = at;
                    Duck(0.35f);
                    break;
                case SwingGunner.Weapon.Shotgun:
                    Play("shotgun_core", at, 1f, Kind.Body, near: 16f, wander: 0.03f, reverb: 0f);
                    // Example: shotgun_body at -3 dB is about 0.71, and about 0.96 indoors with
                    // zero trims and Volume 1.
                    Play("shotgun_body", at, inside ? 1.35f : 1f, Kind.Body, near: 16f, wander: 0.03f, reverb: 0f);
                    Play(inside ? SwingSfx.BigRoom : "tail_city_big", at, 1f, Kind.Body, near: 16f, wander: 0.03f, reverb: 0f);
                    PlayLater("shotgun_pump", at, 0.35f, Kind.Body);
                    Casing("casing_shell", at, UnityEngine.Random.Range(0.7f, 0.9f), 0f);
                    Duck(0.6f);
                    break;
                case SwingGunner.Weapon.Sniper:
                    Play("sniper_core", at, 1f, Kind.Body, near: 18f, wander: 0.02f, reverb: 0f);
                    Play("sniper_body", at, inside ? 1.35f : 1f, Kind.Body, near: 18f, wander: 0.02f, reverb: 0f);
                    Play(inside ? SwingSfx.BigRoom : "tail_city_big", at, 1f, Kind.Body, near: 18f, wander: 0.02f, reverb: 0f);
                    PlayLater("sniper_bolt", at, 0.55f, Kind.Body);
                    Casing("casing_brass", at, UnityEngine.Random.Range(1f, 1.2f), 0f);
                    Duck(0.7f);
                    break;
                default:
                    Play("pistol_core", at, 1f, Kind.Body, near: 12f, wander: 0.04f, reverb: 0f);
                    Play("pistol_body", at, 1f, Kind.Body, near: 12f, wander: 0.04f, reverb: 0f);
                    PlayLater("pistol_mech", at, 0.015f, Kind.Body);
                    Play(inside ? "tail_indoor" : "tail_city_small", at, 0.85f, Kind.Body, near: 12f, wander: 0.03f, reverb: 0f);
                    Casing("casing_brass", at, UnityEngine.Random.Range(0.35f, 0.55f), 0f);
                    Duck(0.3f);
                    break;
            }
        }

        /// <summary>
        /// Picks a reload sound by weapon; any weapon not listed uses the pistol reload.
        /// </summary>
        public static void Reload(SwingGunner.Weapon weapon, Vector3 at)
        {
            string name;
            switch (weapon)
            {
                case SwingGunner.Weapon.Sniper: name = "reload_sniper"; break;
                case SwingGunner.Weapon.Shotgun: name = "reload_shotgun"; break;
                case SwingGunner.Weapon.Rifle: name = "reload_rifle"; break;
                default: name = "reload_pistol"; break;
            }
            Play(name, at, 1f, Kind.Body, 10f, 0.02f, 0.05f);
        }

        /// <summary>
        /// Plays the impact for a surface, falling back to impact_concrete when that surface's
        /// sound is not loaded. It then rolls the surface's ricochet chance, and no ricochet plays
        /// inside an apartment tower.
        /// </summary>
        public static void BulletImpact(Vector3 at, Surface surface, float scale = 1f)
        {
            string ricochet;
            float ricochetChance;
            string name = ImpactOf(surface, out ricochet, out ricochetChance);
            if (!Has(name)) name = "impact_concrete";
            Play(name, at, scale, Kind.World, 8f, 0.08f, surface == Surface.Body ? 0.05f : 0.15f);
            if (ricochetChance > 0f && UnityEngine.Random.value < ricochetChance && !SwingApartment.IsInsideTower(at.x * U, at.y * U, at.z * U))
                Play(ricochet, at, scale, Kind.World, 10f, 0.1f, 0.1f);
        }

        /// <summary>
        /// Reads the surface from the hit, logs new collider and material pairs once, then plays
        /// the impact as above.
        /// </summary>
        public static void BulletImpact(RaycastHit hit, float scale = 1f)
        {
            Surface s = SwingSurfaces.Of(hit);
            SayImpact(hit, s);
            BulletImpact(hit.point, s, scale);
        }

        /// <summary>
        /// Logs the collider, its renderer's material and the surface it mapped to, once per
        /// combination. A hit whose normal has y past 0.7 either way is noted as from above or
        /// below.
        /// </summary>
        static void SayImpact(RaycastHit hit, Surface surface)
        {
            if (hit.collider == null || _heard.Count >= 300) return;
            Renderer r = hit.collider.GetComponent<Renderer>();
            string what = hit.collider.name + " · " + (r != null && r.sharedMaterial != null ? r.sharedMaterial.name : "no material");
            if (_heard.Add(what + surface))
                Debug.Log("[SWING] shot hit " + what + " → " + surface
                    + (hit.normal.y > 0.7f ? " (from above)" : hit.normal.y < -0.7f ? " (from below)" : ""));
        }

        /// <summary>
        /// Another player's shot, heard from where it happened. The cutoff falls from 22,000 Hz at
        /// 20 m to 2,500 Hz at 150 m, and beyond 70 m only gun_distant plays. Example: at 85 m the
        /// cutoff is halfway, about 12,250 Hz. Nothing plays without an ear to measure from.
        /// </summary>
        public static void PeerShot(SwingGunner.Weapon weapon, Vector3 at)
        {
            SwingMusic.Fight(0.3f, at);
            if (!_instance || _instance._ear == null) return;
            float dist = Vector3.Distance(_instance._ear.transform.position, at);
            float cutoff = Mathf.Lerp(Open, 2500f, Mathf.InverseLerp(20f, 150f, dist));
            if (dist > 70f)
            {
                Play("gun_distant", at, 1f, Kind.World, 60f, 0.05f, 0f, cutoff);
                return;
            }
            bool heavy = weapon == SwingGunner.Weapon.Shotgun || weapon == SwingGunner.Weapon.Sniper;
            string core;
            switch (weapon)
            {
                case SwingGunner.Weapon.Sniper: core = "sniper_core"; break;
                case SwingGunner.Weapon.Shotgun: core = "shotgun_core"; break;
                case SwingGunner.Weapon.Rifle: core = "rifle_core"; break;
                default: core = "pistol_core"; break;
            }
            Play(core, at, 1f, Kind.World, heavy ? 18f : 12f, 0.04f, 0f, cutoff);
            if (heavy)
                Play(weapon == SwingGunner.Weapon.Shotgun ? "shotgun_body" : "sniper_body", at, 1f, Kind.World, 18f, 0.03f, 0f, cutoff);
            float now = Time.unscaledTime;
            // The tail plays only when the previous peer or enemy shot was more than 0.06 s
            // earlier. The timestamp is refreshed on every shot, so closely spaced shots add no
            // tails until there is a gap.
            if (now - _instance._enemyShotAt > 0.06f)
                Play(_instance._indoor > 0.5f ? "tail_indoor" : heavy ? "tail_city_big" : "tail_city_small", at, 0.6f, Kind.World, 30f, 0.04f, 0f, cutoff);
            _instance._enemyShotAt = now;
        }

        /// <summary>
        /// Same distance filtering and far cutoff as PeerShot, with only a rifle or pistol core and
        /// no body layer.
        /// </summary>
        public static void EnemyShot(Vector3 at, bool rifle)
        {
            SwingMusic.Fight(0.3f, at);
            if (!_instance || _instance._ear == null) return;
            float now = Time.unscaledTime;
            float dist = Vector3.Distance(_instance._ear.transform.position, at);
            float cutoff = Mathf.Lerp(Open, 2500f, Mathf.InverseLerp(20f, 150f, dist));
            if (dist > 70f)
            {
                Play("gun_distant", at, 1f, Kind.World, 60f, 0.05f, 0f, cutoff);
                return;
            }
            Play(rifle ? "rifle_core" : "pistol_core", at, 1f, Kind.World, 12f, 0.05f, 0f, cutoff);
            if (now - _instance._enemyShotAt > 0.06f)
                Play(_instance._indoor > 0.5f ? "tail_indoor" : rifle ? "tail_city_big" : "tail_city_small", at, 0.6f, Kind.World, 30f, 0.04f, 0f, cutoff);
            _instance._enemyShotAt = now;
        }

        /// <summary>
        /// Bullet passing the ear, at most one per 0.08 s; near 3 keeps it loud only close by.
        /// </summary>
        public static void Whiz(Vector3 at)
        {
            SwingMusic.Fight(0.3f, at);
            if (!_instance || Time.unscaledTime - _instance._whizAt < 0.08f) return;
            _instance._whizAt = Time.unscaledTime;
            Play("bullet_whiz", at, 1f, Kind.World, 3f, 0.08f, 0f);
        }

        /// <summary>
        /// Enemy bullet impacts only sound within 25 m of the ear (625 is 25 squared). They play as
        /// car metal or concrete at 0.8 scale.
        /// </summary>
        public static void EnemyImpact(Vector3 at, bool metal)
        {
            if (!_instance || _instance._ear == null || (_instance._ear.transform.position - at).sqrMagnitude > 625f) return;
            BulletImpact(at, metal ? Surface.Car : Surface.Concrete, 0.8f);
        }

        /// <summary>
        /// The strand follows the thwip after 0.04 s of game time.
        /// </summary>
        public static void WebShot(Vector3 at)
        {
            Play("web_thwip", at, 1f, Kind.Body, 10f, 0.08f, 0.05f);
            PlayLater("web_strand", at, 0.04f, Kind.Body);
        }

        public static void WebCatch(Vector3 at) => Play("web_catch", at, 1f, Kind.Body, 10f, 0.08f, 0.05f);

        /// <summary>
        /// Stores this frame's climb amount, clamped to 0..1, with the frame number. Update drives
        /// the zip-line loop from it while the value is at most two frames old.
        /// </summary>
        public static void Climb(float k01)
        {
            _climb = Mathf.Clamp01(k01);
            _climbFrame = Time.frameCount;
        }

        public static void ClimbRide(float k01)
        {
            _climbRide = Mathf.Clamp01(k01);
            _climbRideFrame = Time.frameCount;
        }

        /// <summary>
        /// Also frame-stamped; Update multiplies climb by it while it is fresh.
        /// </summary>
        public static void ClimbWhirr(float k01)
        {
            _climbWhirr = Mathf.Clamp01(k01);
            _climbWhirrFrame = Time.frameCount;
        }

        /// <summary>
        /// Plays a rope catch on every heave, scaled by k and louder for a tug. line_taut follows
        /// at most once per StrainEvery for plain heaves, while a tug always plays it and restarts
        /// the spacing.
        /// </summary>
        public static void ClimbHeave(Vector3 at, float k, bool tug)
        {
            if (!_instance) return;
            k = Mathf.Clamp01(k);
            Play("catch_rope", at, (tug ? 0.75f : 0.5f) * k, Kind.Body, 8f, 0.1f, 0.05f);
            float now = Time.unscaledTime;
            if (now - _instance._strainAt < StrainEvery && !tug) return;
            _instance._strainAt = now;
            Play("line_taut", at + Vector3.up * 0.8f, (tug ? 0.7f : 0.45f) * k, Kind.Body, 8f, 0.12f, 0.08f);
        }

        /// <summary>
        /// Resets the strain clock, so a heave right after topping out adds no strain sound for
        /// 0.42 s.
        /// </summary>
        public static void ClimbTopOut(Vector3 at)
        {
            if (!_instance) return;
            _instance._strainAt = Time.unscaledTime;
            Play("line_taut", at + Vector3.up * 0.8f, 1f, Kind.Body, 10f, 0.06f, 0.1f);
            Play("swing_whoosh", at, 0.9f, Kind.Body, 10f, 0.06f, 0.08f);
            Play("grunt_male", at + Vector3.up * 0.3f, 0.45f, Kind.Body, 6f, 0.08f, 0.05f);
        }

        /// <summary>
        /// speed_energize has no Mix entry, so Level treats it as -12 dB.
        /// </summary>
        public static void Energize(Vector3 at) => Play("speed_energize", at, 1f, Kind.Body, 10f, 0.05f, 0.05f);

        /// <summary>
        /// Music is told of every hit, but the sound is only for hits and at most one per 0.3 s.
        /// </summary>
        public static void Zap(Vector3 at, bool hit)
        {
            if (hit) SwingMusic.Fight(0.2f, at);
            if (!hit || !_instance || Time.unscaledTime - _instance._zapAt < 0.3f) return;
            _instance._zapAt = Time.unscaledTime;
            Play("zap_hit", at, 1f, Kind.World, 10f, 0.06f, 0.15f);
        }

        /// <summary>
        /// The deepest duck requested anywhere in this code, at 0.9.
        /// </summary>
        public static void Slam(Vector3 at)
        {
            SwingMusic.Fight(0.4f, at);
            Play("electric_slam", at, 1f, Kind.World, 25f, 0.02f, 0.3f);
            Duck(0.9f);
        }

        /// <summary>
        /// The body hit sound plays every time; the player's voice is limited to once per 0.5 s.
        /// </summary>
        public static void Hurt(Vector3 at)
        {
            SwingMusic.Fight(0.45f, at);
            Play("hit_body", at, 1f, Kind.Body);
            if (_instance && Time.unscaledTime - _instance._hurtAt > 0.5f)
            {
                _instance._hurtAt = Time.unscaledTime;
                Play("player_hurt", at, 1f, Kind.Body, 8f, 0.04f, 0.05f);
            }
            Duck(0.3f);
        }

        /// <summary>
        /// Sounds for a person being hit. A fatal head hit gets only a delayed body fall and no
        /// voice. A melee hit adds a plain thud unless Strike sounded in the last 0.1 s. A survivor
        /// who falls gets a body fall, and a death gets a death cry plus a fall. Other hits may
        /// grunt, at most one per 0.16 s overall and one per 1.2 s per person, and only 35% of
        /// ranged hits try.
        /// </summary>
        public static void PersonHit(object who, Vector3 chest, bool fatal, bool melee, bool falls = false, bool female = false, bool head = false)
        {
            SwingMusic.Fight(melee ? 0.3f : 0.2f, chest);
            if (!_instance) return;
            float now = Time.unscaledTime;
            if (fatal && head)
            {
                PlayLater("body_fall", chest + Vector3.down * 1.2f, UnityEngine.Random.Range(0.45f, 0.8f), Kind.World, 8f, 0.05f);
                // Stamping 5 s into the future blocks this person's grunts for about 6.2 s, since
                // any gap under 1.2 s is refused.
                _instance._gruntAt[who ?? _instance] = now + 5f;
                return;
            }
            if (melee && now - _instance._strikeAt > 0.1f)
            {
                if (_plainHitsSaid < 4)
                {
                    _plainHitsSaid++;
                    Debug.Log("[SWING] body hit with no fist or foot on it (a web, a car, a fall, a throw): hit_body");
                }
                Play("hit_body", chest, 1f, Kind.World, 8f, 0.06f, 0.05f);
            }
            if (falls && !fatal)
                PlayLater("body_fall", chest + Vector3.down * 1.2f, UnityEngine.Random.Range(0.4f, 0.7f), Kind.World, 8f, 0.05f);
            if (fatal)
            {
                Play(female ? "death_female" : "death_male", chest, 1f, Kind.World, 10f, 0.05f, 0.05f);
                PlayLater("body_fall", chest + Vector3.down * 1.2f, UnityEngine.Random.Range(0.45f, 0.8f), Kind.World, 8f, 0.05f);
                _instance._gruntAt[who ?? _instance] = now + 5f;
                return;
            }
            if (now - _instance._anyGruntAt < 0.16f) return;
            float last;
            if (who != null && _instance._gruntAt.TryGetValue(who, out last) && now - last < 1.2f) return;
            if (!melee && UnityEngine.Random.value > 0.35f) return;
            // The map is cleared entirely past 128 people, which also drops the death stamps.
            if (_instance._gruntAt.Count > 128) _instance._gruntAt.Clear();
            _instance._gruntAt[who ?? _instance] = now;
            _instance._anyGruntAt = now;
            Play(female ? "grunt_female" : "grunt_male", chest, 1f, Kind.World, 10f, 0.08f, 0.05f);
        }

        /// <summary>
        /// At most one scream per 0.25 s, and none beyond 46 m from the ear when there is one. Half
        /// the time it is the generic civ_scream at 1.2 scale. Screams are counted in a 2.5 s
        /// window started by the first one, and the third inside it sets off crowd_panic, at most
        /// once per 9 s. Example: screams at 0, 1 and 2 s cause panic; at 0, 1 and 3 s the window
        /// restarts at 3 s.
        /// </summary>
        public static void Scream(Vector3 at, bool female)
        {
            if (!_instance) return;
            float now = Time.unscaledTime;
            if (now - _instance._screamAt < 0.25f) return;
            if (_instance._ear && Vector3.Distance(_instance._ear.transform.position, at) > 46f) return;
            _instance._screamAt = now;
            if (UnityEngine.Random.value < 0.5f)
                Play("civ_scream", at, 1.2f, Kind.World, 16f, 0.07f, 0.1f);
            else
                Play(female ? "scream_female" : "scream_male", at, 1f, Kind.World, 14f, 0.07f, 0.08f);
            if (now - _instance._screamWindow > 2.5f)
            {
                _instance._screamWindow = now;
                _instance._screams = 0;
            }
            if (++_instance._screams >= 3 && now - _instance._panicAt > 9f)
            {
                _instance._panicAt = now;
                _instance._screams = 0;
                Play("crowd_panic", at, 0.85f, Kind.World, 45f, 0.1f, 0.14f);
            }
        }

        /// <summary>
        /// One bump voice per 0.5 s across all people.
        /// </summary>
        public static void Bumped(Vector3 at, bool female)
        {
            if (!_instance) return;
            float now = Time.unscaledTime;
            if (now - _instance._bumpAt < 0.5f) return;
            _instance._bumpAt = now;
            Play(female ? "bump_female" : "bump_male", at, 1f, Kind.World, 8f, 0.05f, 0.05f);
        }

        public static void GlassCrack(Vector3 at, float scale = 1f) => Play("glass_crack", at, scale, Kind.World, 10f, 0.06f, 0.1f);

        public static void Died(Vector3 at)
        {
            Play("death", at, 1f, Kind.Body);
            Duck(0.7f);
        }

        /// <summary>
        /// Returns true and records the time when this kind has not played within gap seconds of
        /// scaled game time. A refused call leaves the old time in place.
        /// </summary>
        static bool VoiceReady(string kind, float gap)
        {
            float now = Time.time;
            float last;
            if (_voiceAt.TryGetValue(kind, out last) && now - last < gap) return false;
            _voiceAt[kind] = now;
            return true;
        }

        /// <summary>
        /// Each shout has its own minimum gap. These names have no Mix entry and start from -12 dB,
        /// which the 1.2 to 1.6 scales lift; 1.6 gives about 0.40 before trims.
        /// </summary>
        public static void CopShout(Vector3 at) { if (VoiceReady("cop", 2.6f)) Play("cop_shout", at, 1.6f, Kind.World, 14f, 0.04f, 0.15f); }
        public static void CrookShout(Vector3 at) { if (VoiceReady("crook", 2.2f)) Play("crook_shout", at, 1.6f, Kind.World, 14f, 0.05f, 0.15f); }
        public static void CivShout(Vector3 at) { if (VoiceReady("civ", 1.8f)) Play("civ_shout", at, 1.4f, Kind.World, 12f, 0.06f, 0.12f); }
        public static void CivScream(Vector3 at) { if (VoiceReady("scream", 1.4f)) Play("civ_scream", at, 1.5f, Kind.World, 16f, 0.06f, 0.15f); }
        public static void CivGasp(Vector3 at) { if (VoiceReady("gasp", 1.2f)) Play("civ_gasp", at, 1.2f, Kind.World, 8f, 0.05f, 0.1f); }

        /// <summary>
        /// Air swish for a punch or kick.
        /// </summary>
        public static void Swing(bool kick, Vector3 at) => Play(kick ? "kick_swish" : "punch_swish", at, 1f, Kind.Body, 8f, 0.08f, 0.03f);

        /// <summary>
        /// A landed fist or foot. It always stamps _strikeAt so PersonHit skips its plain thud, but
        /// the impact sound itself plays at most once per 0.05 s. Heavy punches use punch_heavy
        /// when it is loaded. The first six calls are logged with their level and distance.
        /// </summary>
        public static void Strike(bool kick, bool heavy, Vector3 at)
        {
            SwingMusic.Fight(heavy ? 0.3f : 0.2f, at);
            if (!_instance) return;
            float now = Time.unscaledTime;
            _instance._strikeAt = now;
            if (now - _instance._strikeSoundAt < 0.05f) return;
            _instance._strikeSoundAt = now;
            string name = kick ? "kick_hit" : heavy && Has("punch_heavy") ? "punch_heavy" : "punch_hit";
            if (_strikesSaid < 6)
            {
                _strikesSaid++;
                var e = _instance._ear;
                Debug.Log("[SWING] strike · " + name + (Has(name) ? "" : " (NO FILE)") + " at volume " + (Level(name) * Volume).ToString("0.00")
                    + (e ? ", " + Vector3.Distance(e.transform.position, at).ToString("0.0") + " m from the ear" : ", no ear"));
            }
            Play(name, at, 1f, Kind.Body, 10f, 0.06f, 0.04f);
            Duck(kick || heavy ? 0.3f : 0.15f);
        }

        public static void PigeonsTakeOff(Vector3 at) => Play("pigeons", at, 1f, Kind.World, 14f, 0.08f, 0.05f);
        public static void GullsTakeOff(Vector3 at) => Play("gulls_scatter", at, 1f, Kind.World, 18f, 0.08f, 0.05f);
        public static void GullCall(Vector3 at) => Play("gull_call", at, 1f, Kind.World, 16f, 0.1f, 0.08f);
        public static void PigeonCoo(Vector3 at) => Play("pigeon_coo", at, 1f, Kind.World, 4f, 0.1f, 0.05f);
        public static void PigeonFlutter(Vector3 at) => Play("pigeon_flutter", at, 1f, Kind.World, 6f, 0.1f, 0.05f);
        public static void WindowOpen(Vector3 at) => Play("window_open", at, 1f, Kind.World, 5f, 0.05f, 0.1f);
        public static void LightSwitch(Vector3 at) => Play("light_switch", at, 0.8f, Kind.World, 4f, 0.04f, 0.08f);
        public static void LampClick(Vector3 at) => Play("lamp_click", at, 0.8f, Kind.World, 4f, 0.04f, 0.08f);
        public static void DoorOpen(Vector3 at) => Play("door_open", at, 1f, Kind.World, 6f, 0.05f, 0.1f);

        /// <summary>
        /// General placed one-shot for scene props, with a small reverb send and an optional
        /// cutoff.
        /// </summary>
        public static void Scene(string name, Vector3 at, float scale = 1f, float near = 6f, float cutoff = Open) =>
            Play(name, at, scale, Kind.World, near, 0.04f, 0.1f, cutoff);

        /// <summary>
        /// Swaps the listener. The zeroed check time lets EnsureEar search straight away if null is
        /// passed.
        /// </summary>
        public static void EarChanged(AudioListener ear = null)
        {
            if (_instance)
            {
                _instance._ear = ear;
                _instance._earCheckAt = 0f;
            }
        }

        public static void DoorClose(Vector3 at) => Play("door_close", at, 1f, Kind.World, 6f, 0.05f, 0.1f);
        public static void LiftButton(Vector3 at) => Play("lift_button", at, 0.8f, Kind.World, 4f, 0.04f, 0.08f);
        public static void WindowClose(Vector3 at) => Play("window_close", at, 1f, Kind.World, 5f, 0.05f, 0.1f);

        /// <summary>
        /// Plays in the head only while music is on, not hushed, and not in a network room.
        /// </summary>
        public static void KillSting()
        {
            if (SwingMusic.On && !SwingMusic.Hush && !SwingNet.InRoom)
                Play("kill_sting", Vector3.zero, 0.9f, Kind.Ui, 10f, 0f, 0f);
        }

        public static void WindowShatter(Vector3 at)
        {
            Play("window_shatter", at, 1f, Kind.World, 12f, 0.05f, 0.2f);
            Duck(0.15f);
        }

        /// <summary>
        /// Starts a looping source parented to the given transform and returns it to the caller.
        /// Its volume is fixed when it is made, including any indoor muffle at that moment. It is
        /// not kept in _loops, so FadeLoops and Enabled do not change it later. Returns null when
        /// sound is off, there is no instance, the parent is null, or no take is loaded.
        /// </summary>
        public static AudioSource AttachLoop(string name, Transform parent, float near)
        {
            if (!Enabled || !_instance || parent == null) return null;
            AudioClip clip = Pick(name);
            if (clip == null) return null;
            var go = new GameObject("loop " + name);
            go.transform.SetParent(parent, false);
            var s = go.AddComponent<AudioSource>();
            s.clip = clip;
            s.loop = true;
            s.playOnAwake = false;
            s.spatialBlend = 1f;
            s.minDistance = near;
            s.maxDistance = Mathf.Max(near * 20f, 200f);
            s.spread = EarSpread;
            s.rolloffMode = AudioRolloffMode.Logarithmic;
            s.volume = Mathf.Clamp01(Level(name) * Volume * (Outdoor.Contains(name) ? Mathf.Lerp(1f, 0.3f, _instance.Muffle) : 1f));
            s.reverbZoneMix = 0.15f;
            s.time = UnityEngine.Random.Range(0f, clip.length * 0.9f);
            s.Play();
            return s;
        }

        /// <summary>
        /// Up to two tinkles per 0.25 s window, none beyond 30 m of the ear, each at a random scale
        /// from 0.45 to 0.8. Nothing plays if the sound is not loaded.
        /// </summary>
        public static void GlassTinkle(Vector3 at)
        {
            if (!_instance || !Has("glass_tinkle")) return;
            float now = Time.unscaledTime;
            if (now - _instance._tinkleWindow > 0.25f)
            {
                _instance._tinkleWindow = now;
                _instance._tinkles = 0;
            }
            if (++_instance._tinkles > 2) return;
            var e = _instance._ear;
            if (e != null && (e.transform.position - at).sqrMagnitude > 900f) return;
            Play("glass_tinkle", at, UnityEngine.Random.Range(0.45f, 0.8f), Kind.World, 3f, 0.12f, 0.1f);
        }

        /// <summary>
        /// Uses the collapse sound with a lighter duck when it is loaded, otherwise a plain
        /// shatter.
        /// </summary>
        public static void WindowCollapse(Vector3 at)
        {
            if (Has("window_collapse"))
            {
                Play("window_collapse", at, 1f, Kind.World, 12f, 0.05f, 0.2f);
                Duck(0.1f);
                return;
            }
            WindowShatter(at);
        }

        public static void StrikeMetal(Vector3 at) => Play("impact_car", at, 0.9f, Kind.World, 10f, 0.05f, 0.05f);

        /// <summary>
        /// Maps a parkour move's name to a body sound. Names not listed play nothing, so a renamed
        /// move goes silent.
        /// </summary>
        public static void Move(string move, Vector3 at)
        {
            switch (move)
            {
                case "hurdle":
                case "speed vault":
                case "kong":
                case "kong flip":
                    Play("vault", at, 1f, Kind.Body);
                    break;
                case "mantle":
                    Play("mantle", at, 1f, Kind.Body);
                    break;
                case "wall run-up":
                case "wall run":
                    Play("scuff", at, 1f, Kind.Body);
                    break;
                case "wall jump":
                case "tic-tac":
                    Play("scuff", at, 1f, Kind.Body);
                    Play("whoosh", at, 1f, Kind.Body);
                    break;
                case "hop":
                case "leap":
                case "round the corner":
                case "hook swing":
                    Play("whoosh", at, 1f, Kind.Body);
                    break;
                case "bar swing":
                case "zip line":
                    Play("catch_bar", at, 1f, Kind.Body);
                    break;
                case "rope swing":
                    Play("catch_rope", at, 1f, Kind.Body);
                    break;
            }
        }

        /// <summary>
        /// Only the player motor counts, and only landings faster than 3.5 downward. Hard landings
        /// from 14 up that are not soft play land_heavy and duck. Soft landings from 8 up play a
        /// roll. Everything else plays land_light, scaled from 0.55 to 1 between 3.5 and 14.
        /// Example: a hard landing at 22 gives k 0.5, scale 0.9 and a 0.6 duck.
        /// </summary>
        void OnLanded(SwingPlayerMotor motor, float speedDown, bool soft)
        {
            if (motor != Motor || speedDown < 3.5f) return;
            Vector3 at = motor.transform.position;
            if (speedDown >= 14f && !soft) { float k = Mathf.InverseLerp(14f, 30f, speedDown); Play("land_heavy", at, Mathf.Lerp(0.8f, 1f, k), Kind.Body, near: 12f, wander: 0.05f, reverb: 0.15f); Duck(Mathf.Lerp(0.4f, 0.8f, k)); }
            else if (soft && speedDown >= 8f) Play("land_roll", at, 1f, Kind.Body, near: 10f, wander: 0.06f, reverb: 0.12f);
            else Play("land_light", at, Mathf.Lerp(0.55f, 1f, Mathf.InverseLerp(3.5f, 14f, speedDown)), Kind.Body, near: 10f, wander: 0.06f, reverb: 0.12f);
            SwingWeather.Land(at, speedDown);
            // Starting a fresh stride means the first footstep comes a full stride after
            // touchdown.
            _stride = 0f;
        }

        /// <summary>
        /// Finds the player motor and caches it, preferring the one on SwingPlayerDamage.Instance
        /// and otherwise the first in the scene. It searches again on each read while the cache is
        /// null.
        /// </summary>
        SwingPlayerMotor Motor
        {
            get
            {
                if (_motor == null) _motor = SwingPlayerDamage.Instance != null ? SwingPlayerDamage.Instance.GetComponent<SwingPlayerMotor>() : FindAnyObjectByType<SwingPlayerMotor>();
                return _motor;
            }
        }

        /// <summary>
        /// With a live listener, makes sure it carries SwingMasterLimiter and SwingCabinMuffle,
        /// adding each one if missing. Otherwise, at most every 2 s, it looks for any listener and,
        /// failing that, adds one to the main camera.
        /// </summary>
        void EnsureEar(float now)
        {
            if (_ear != null && _ear.isActiveAndEnabled)
            {
                if (_ear.GetComponent<SwingMasterLimiter>() == null) _ear.gameObject.AddComponent<SwingMasterLimiter>();
                if (_ear.GetComponent<SwingCabinMuffle>() == null) _ear.gameObject.AddComponent<SwingCabinMuffle>();
                return;
            }
            if (now < _earCheckAt) return;
            _earCheckAt = now + 2f;
            _ear = FindAnyObjectByType<AudioListener>();
            if (_ear != null) return;
            var cam = Camera.main;
            if (cam != null) { _ear = cam.gameObject.AddComponent<AudioListener>(); Debug.Log("[SWING] sfx · the camera had no AudioListener: added one."); }
        }

        /// <summary>
        /// Logs the listener, its distance to the player, listener volume and pause, the output
        /// format and all group trims, once per run after an ear exists.
        /// </summary>
        void SayEar(SwingPlayerMotor motor)
        {
            if (_saidEar || _ear == null) return;
            _saidEar = true;
            AudioConfiguration cfg = AudioSettings.GetConfiguration();
            string backend = "";
            Debug.Log("[SWING] sfx · ear: '" + _ear.name + "' " + (_ear.isActiveAndEnabled ? "on" : "OFF")
                + ", " + Vector3.Distance(_ear.transform.position, motor.transform.position).ToString("0.0") + " m from him · AudioListener.volume " + AudioListener.volume.ToString("0.00")
                + (AudioListener.pause ? " · PAUSED" : "") + " · output " + cfg.sampleRate + " Hz " + cfg.speakerMode + backend
                + " · trims dB: city " + TrimCity + ", feet " + TrimFeet + ", moves " + TrimMoves + ", wind " + TrimWind
                + ", guns & powers " + TrimWeapons + ", horns & sirens " + TrimOutThere + ", course " + TrimCourse);
        }

        /// <summary>
        /// Every 0.2 s, plays a pass sound for the first moving road car within 14 m on the ground
        /// plane. If there is none, it tries the first rail car within 18 m. Each car plays at most
        /// every 8 s, and any two passes are at least 0.7 s apart. Parked cars and cars under 4
        /// after dividing by U are skipped. A qualifying car found before the 0.7 s gap has ended
        /// stops the scan for this tick. Example: a car at 12 after division plays at scale 0.85.
        /// </summary>
        void Traffic(Vector3 p, float now)
        {
            if (now < _trafficAt) return;
            _trafficAt = now + 0.2f;
            SwingTraffic traffic = SwingTraffic.Instance;
            if (traffic == null) return;
            IReadOnlyList<SwingTraffic.Car> cars = traffic.Cars;
            for (int i = 0; i < cars.Count; i++)
            {
                SwingTraffic.Car car = cars[i];
                if (car == null || car.root == null || car.parked || car.speed / U < 4f) continue;
                Vector3 at = car.root.position;
                float dx = at.x - p.x, dz = at.z - p.z;
                if (dx * dx + dz * dz > 196f) continue;
                float last;
                if (_passed.TryGetValue(car, out last) && now - last < 8f) continue;
                if (now < _passAt) return;
                _passed[car] = now;
                _passAt = now + 0.7f;
                Play("car_pass", at, Mathf.Lerp(0.7f, 1f, Mathf.InverseLerp(4f, 20f, car.speed / U)), Kind.World, 6f, 0.05f, 0.15f);
                SwingWeather.Swish(at, Mathf.Lerp(0.6f, 1f, Mathf.InverseLerp(4f, 20f, car.speed / U)));
                return;
            }
            IReadOnlyList<SwingTraffic.Car> rails = traffic.Rails;
            for (int i = 0; i < rails.Count; i++)
            {
                SwingTraffic.Car car = rails[i];
                if (car == null || car.root == null || car.speed / U < 4f) continue;
                Vector3 at = car.root.position;
                float dx = at.x - p.x, dz = at.z - p.z;
                if (dx * dx + dz * dz > 324f) continue;
                float last;
                if (_passed.TryGetValue(car, out last) && now - last < 8f) continue;
                if (now < _passAt) return;
                _passed[car] = now;
                _passAt = now + 0.7f;
                Play("car_pass", at, Mathf.Lerp(0.8f, 1.1f, Mathf.InverseLerp(4f, 20f, car.speed / U)), Kind.World, 7f, 0.05f, 0.15f);
                SwingWeather.Swish(at, Mathf.Lerp(0.6f, 1f, Mathf.InverseLerp(4f, 20f, car.speed / U)));
                return;
            }
            // The pass history is cleared only on a scan that plays nothing while holding more
            // than 64 cars.
            if (_passed.Count > 64) _passed.Clear();
        }

        /// <summary>
        /// Air sounds from movement: a flight wind loop while flying, a whoosh on sharp turns, a
        /// whoosh as a wall appears close on either side, and swing whooshes on the web. Heading
        /// and turn rate update every frame even when the rest is skipped, so the rate is ready
        /// when the player takes off.
        /// </summary>
        void Whooshes(SwingPlayerMotor motor, Vector3 p, Vector3 v, float speed, float dt, float now)
        {
            bool airborne = !motor.Grounded && !motor.Climbing;
            float fast = Mathf.InverseLerp(15f, 45f, speed);
            // Wind grows from speed 5 to 40 with a slow Perlin flutter between 0.8 and 1, and is
            // cut by _indoor and SwingSpace.AirScale.
            SetLoop("flight_wind", motor.Flying ? Mathf.InverseLerp(5f, 40f, speed) * (0.8f + 0.2f * Mathf.PerlinNoise(now * 0.9f, 3.3f)) * (1f - _indoor) * SwingSpace.AirScale : 0f,
                null, 10f, 0.9f + 0.25f * fast, 2f);
            Vector3 flat = new Vector3(v.x, 0f, v.z);
            float heading = flat.sqrMagnitude > 1f ? Mathf.Atan2(flat.x, flat.z) * Mathf.Rad2Deg : _lastHeading;
            // Turn rate is the heading change per second, smoothed exponentially at 12 per second,
            // so a single frame's jump does not set off a whoosh.
            _turnRate = Mathf.Lerp(_turnRate, Mathf.Abs(Mathf.DeltaAngle(_lastHeading, heading)) / Mathf.Max(dt, 0.0001f), 1f - Mathf.Exp(-dt * 12f));
            _lastHeading = heading;
            // On the ground, below speed 15 or indoors, the wall flags are cleared, so the first
            // wall seen on the next fast pass whooshes.
            if (!airborne || speed < 15f || _indoor > 0.5f)
            {
                _nearLeft = _nearRight = false;
                _speedRising = false;
                _lastSpeed = speed;
                _wasOnWeb = motor.webs && motor.webs.HasAttachedWeb;
                return;
            }
            if (_turnRate > 70f && now >= _turnAt)
            {
                _turnAt = now + 0.8f;
                Play("whoosh_by", p, Mathf.Lerp(0.5f, 0.9f, fast), Kind.Body, 8f, 0.08f, 0f);
            }
            // Side walls are checked every 0.08 s with 6 m rays from 1.2 up and 1.5 ahead of the
            // player. Each side whooshes only when it changes from clear to blocked, at most every
            // 0.3 s.
            if (now >= _byCheckAt)
            {
                _byCheckAt = now + 0.08f;
                Vector3 dir = v / Mathf.Max(speed, 0.01f);
                Vector3 side = Vector3.Cross(Vector3.up, dir);
                if (side.sqrMagnitude < 0.01f) side = Vector3.right;
                side.Normalize();
                Vector3 from = p + Vector3.up * 1.2f + dir * 1.5f;
                int mask = motor.environmentMask;
                RaycastHit leftHit, rightHit;
                bool left = Physics.Raycast(from, -side, out leftHit, 6f, mask, QueryTriggerInteraction.Ignore);
                bool right = Physics.Raycast(from, side, out rightHit, 6f, mask, QueryTriggerInteraction.Ignore);
                float wander = 0.1f * fast;
                if (left && !_nearLeft && now >= _byLeftAt)
                {
                    _byLeftAt = now + 0.3f;
                    Play("whoosh_by", leftHit.point, Mathf.Lerp(0.55f, 1f, fast), Kind.World, 5f, 0.06f + wander, 0f);
                }
                if (right && !_nearRight && now >= _byRightAt)
                {
                    _byRightAt = now + 0.3f;
                    Play("whoosh_by", rightHit.point, Mathf.Lerp(0.55f, 1f, fast), Kind.World, 5f, 0.06f + wander, 0f);
                }
                _nearLeft = left;
                _nearRight = right;
            }
            bool onWeb = motor.webs && motor.webs.HasAttachedWeb;
            // On the web, a whoosh plays when speed stops rising and starts to fall, the fastest
            // point of the arc. Letting go of the web plays one too, and both share a 0.9 s gap.
            if (onWeb)
            {
                if (speed > _lastSpeed + 0.05f) _speedRising = true;
                else if (_speedRising && speed < _lastSpeed - 0.05f)
                {
                    _speedRising = false;
                    if (now >= _swoopAt)
                    {
                        _swoopAt = now + 0.9f;
                        Play("swing_whoosh", p, Mathf.Lerp(0.6f, 1f, fast), Kind.Body, 10f, 0.05f, 0f);
                    }
                }
            }
            else if (_wasOnWeb && now >= _swoopAt)
            {
                _swoopAt = now + 0.9f;
                Play("swing_whoosh", p, Mathf.Lerp(0.5f, 0.85f, fast), Kind.Body, 10f, 0.05f, 0f);
            }
            _wasOnWeb = onWeb;
            _lastSpeed = speed;
        }

        /// <summary>
        /// Ground speed sounds. A skid start plays when drift begins while grounded above run 6.
        /// Skid and drift loops follow the motor's blends with a fast fade of 10. A pivot plays on
        /// sharp turns above run 12 without drifting. A burst plays when the boost blend crosses
        /// 0.5 upward, at most once a second.
        /// </summary>
        void Speed(SwingPlayerMotor motor, Vector3 p, float run, float now)
        {
            bool skidding = motor.DriftEngaged && motor.Grounded;
            float fast = Mathf.InverseLerp(6f, 40f, run);
            if (skidding && !_wasSkidding && run > 6f)
                Play("skid_start", p, Mathf.Lerp(0.6f, 1f, fast), Kind.Body, 10f, 0.05f, 0.05f);
            _wasSkidding = skidding;
            float moving = Mathf.InverseLerp(0.8f, 10f, run);
            SetLoop("skid_loop", skidding ? motor.FlashStopBlend * moving : 0f, p, 8f, 0.9f + 0.25f * fast, 10f);
            SetLoop("drift_loop", skidding ? motor.DriftBlend * moving : 0f, p, 8f, 0.9f + 0.3f * fast, 10f);
            if (!skidding && motor.Grounded && run > 12f && _turnRate > 90f && now >= _pivotAt)
            {
                _pivotAt = now + 0.45f;
                Play("turn_pivot", p, Mathf.Lerp(0.6f, 1f, fast), Kind.Body, 8f, 0.08f, 0.05f);
            }
            float boost = motor.BoostBlend;
            if (boost > 0.5f && _lastBoost <= 0.5f && now >= _burstAt)
            {
                _burstAt = now + 1f;
                Play("speed_burst", p, 1f, Kind.Body, 10f, 0.05f, 0f);
            }
            _lastBoost = boost;
        }

        /// <summary>
        /// Makes the engine source on the first call. It is non-positional and loops a one-second
        /// silent stereo clip at the output rate (at least 8,000). SwingCarSynth is added to the
        /// same object, and the source is exempt from SwingCabinMuffle.
        /// </summary>
        SwingCarSynth Car()
        {
            if (_car != null) return _car;
            AudioSource src = NewSource("car");
            src.spatialBlend = 0f;
            src.reverbZoneMix = 0f;
            src.priority = 32;
            src.loop = true;
            src.volume = 1f;
            int rate = Mathf.Max(8000, AudioSettings.outputSampleRate);
            AudioClip bed = AudioClip.Create("car bed", rate, 2, rate, false);
            bed.SetData(new float[rate * 2], 0);
            src.clip = bed;
            _car = src.gameObject.AddComponent<SwingCarSynth>();
            SwingCabinMuffle.Exempt(src);
            src.Play();
            return _car;
        }

        /// <summary>
        /// Passes a thump to the synth once it exists and the strength is above 0.02.
        /// </summary>
        public static void CarThump(float strength)
        {
            if (_instance != null && _instance._car != null && strength > 0.02f) _instance._car.Thump(strength);
        }

        /// <summary>
        /// Finds the first gear whose top is above mph, or the last gear, and how far through that
        /// gear the speed is, from 0 to 1. A gear's range starts at 72% of the top of the gear
        /// below, so an upshift lands partway up. Example: 60 gives gear 2 (tops 48 and 74), a
        /// range of 34.56 to 74, and through of about 0.65; at exactly 48, through is about 0.34.
        /// </summary>
        static int GearFor(float mph, out float through)
        {
            for (int i = 0; i < GearTop.Length; i++)
            {
                if (mph < GearTop[i] || i == GearTop.Length - 1)
                {
                    float from = i == 0 ? 0f : GearTop[i - 1] * 0.72f;
                    through = Mathf.Clamp01(Mathf.InverseLerp(from, GearTop[i], mph));
                    return i;
                }
            }
            through = 1f;
            return GearTop.Length - 1;
        }

        /// <summary>
        /// Simulates engine revs and drive sounds while the player drives a car. On the first frame
        /// after driving ends, it resets gear and revs, stops the sample player, silences the
        /// synth, and fades the scrape and steam loops.
        /// </summary>
        void Drive(float dt, float now)
        {
            bool driving = SwingDriver.Active && SwingDriver.Instance != null && SwingDriver.Instance.Car != null;
            if (!driving)
            {
                if (!_drove) return;
                _drove = false;
                _squeal = 0f;
                _revs = Idle;
                _gear = 0;
                SwingCarSamples.Stop();
                if (_car != null) _car.Set(new SwingCarSoundState { rpm = Idle, health = 1f, gain = 0f });
                SetLoop("car_scrape", 0f);
                SetLoop("car_steam", 0f);
                return;
            }
            _drove = true;
            float mph = SwingDriver.Mph;
            float throttle = SwingDriver.Throttle;
            float brake = SwingDriver.BrakePedal;
            float through;
            // Speed is stretched so the car's top speed, clamped to 60..250, maps onto 165 in
            // GearTop. Example: with TopMph 110, 40 mph reads as 60.
            int gear = GearFor(mph * (165f / Mathf.Clamp(SwingDriver.TopMph, 60f, 250f)), out through);
            // Only an upshift calls Shift and starts the 0.16 s drop; a downshift just changes the
            // gear.
            if (gear != _gear)
            {
                if (gear > _gear)
                {
                    _shiftUntil = now + 0.16f;
                    Car().Shift();
                }
                _gear = gear;
            }
            bool shifting = now < _shiftUntil;
            float load = shifting ? 0f : throttle;
            // Near standstill, revs follow the throttle from idle to 4,300. When moving, they
            // follow progress through the gear from 1,680 to 6,800. Example: through 0.65 targets
            // about 5,010.
            float target = mph < 2.5f ? Mathf.Lerp(Idle, 4300f, throttle) : Mathf.Lerp(1680f, Redline, through);
            // During a shift the target is held just below the current revs, by 1,400 per 0.16 s
            // of frame time, so revs keep falling while the shift lasts.
            if (shifting) target = Mathf.Min(target, _revs - 1400f * dt / 0.16f);
            // Revs follow the target faster with throttle above 0.1 (rate 7.5) than without (3.4).
            // The exponential form keeps the result independent of frame rate.
            float response = load > 0.1f ? 7.5f : 3.4f;
            _revs = Mathf.Lerp(_revs, Mathf.Max(Idle, target), 1f - Mathf.Exp(-dt * response));
            // Reverse raises the pitch by 12%, and engine damage adds a wobble of up to ±5% at 11
            // radians per second.
            float reverse = SwingDriver.Gear == "R" ? 1.12f : 1f;
            float health = SwingCarDamage.Engine(SwingDriver.Instance.Car);
            float hurt = 1f - health;
            float wobble = 1f + hurt * 0.05f * Mathf.Sin(now * 11f);
            SwingTraffic.Car car = SwingDriver.Instance.Car;
            SetLoop("car_scrape", SwingDriver.Scraping ? Mathf.InverseLerp(4f, 40f, mph) : 0f, null, 10f, 0.85f + 0.35f * Mathf.InverseLerp(0f, 90f, mph), 9f);
            float engine = SwingCarDamage.Engine(car);
            // Steam starts below 75% engine health and is nearly full at 30%.
            SetLoop("car_steam", Mathf.Clamp01((0.75f - engine) * 2.2f));
            float slide = Mathf.Clamp01(Mathf.Max(SwingDriver.DriftHeat * 1.35f, Mathf.InverseLerp(14f, 62f, SwingDriver.Slip)));
            float braking = brake > 0.7f ? 0.75f * Mathf.InverseLerp(18f, 55f, mph) : 0f;
            // Squeal is the stronger of sliding and hard braking, faded in between 4 and 20 mph.
            float squeal = Mathf.Max(slide, braking) * Mathf.InverseLerp(4f, 20f, mph);
            // Engine damage lowers the overall gain by up to 40%.
            float gain = Level("car") * Volume * Mathf.Lerp(1f, 0.6f, hurt);
            // When the sample player reports it is playing, the synth's gain is set to 0, so only
            // one engine voice is heard. The interior flag follows driver camera mode 0.
            bool sampled = SwingCarSamples.Step(_revs * reverse * wobble, load, mph, squeal, gain, SwingDriverCamera.Mode == 0);
            Car().Set(new SwingCarSoundState
            {
                rpm = _revs * reverse * wobble,
                load = load,
                mph = mph,
                squeal = squeal,
                slip = Mathf.InverseLerp(10f, 70f, SwingDriver.Slip),
                handbrake = SwingDriver.HandBrake,
                health = health,
                reverse = SwingDriver.Gear == "R",
                interior = SwingDriverCamera.Mode == 0 ? 1f : 0f,
                gain = sampled ? 0f : gain
            });
            _squeal = squeal;
        }

        public static void CarStart(Vector3 at) => Play("car_start", at, 1f, Kind.World, 10f, 0.05f, 0.08f);
        public static void DebrisMetal(Vector3 at, float hard) => Play("debris_metal", at, Mathf.Lerp(0.4f, 1f, hard), Kind.World, 12f, 0.08f, 0.1f);
        public static void PanelSmash(Vector3 at, float hard) => Play("panel_smash", at, Mathf.Lerp(0.5f, 1f, hard), Kind.World, 16f, 0.07f, 0.14f);
        public static void WheelBounce(Vector3 at, float hard) => Play("wheel_bounce", at, Mathf.Lerp(0.35f, 1f, hard), Kind.World, 12f, 0.08f, 0.08f);
        public static void CarCrunch(Vector3 at, float hard) => Play("car_crunch", at, Mathf.Lerp(0.7f, 1f, hard), Kind.World, 12f, 0.07f, 0.1f);

        /// <summary>
        /// Crashes harder than 0.4 also duck the ambience slightly.
        /// </summary>
        public static void CarCrash(Vector3 at, float hard)
        {
            Play("car_crash", at, Mathf.Lerp(0.55f, 1f, hard), Kind.World, 14f, 0.06f, 0.12f);
            if (hard > 0.4f) Duck(0.12f);
        }

        /// <summary>
        /// Assigns the preset only when it changes.
        /// </summary>
        void Room(AudioReverbPreset preset)
        {
            if (_room != null && _room.reverbPreset != preset) _room.reverbPreset = preset;
        }

        /// <summary>
        /// Per-frame order: ear upkeep, duck decay and the delayed queue run even without a player.
        /// Then indoor, opening, height and park state are worked out and used by footsteps, wind,
        /// whooshes, skids, driving, climbing, ambience and the timed city noises. FadeLoops runs
        /// last, so every target set this frame takes effect together.
        /// </summary>
        void Update()
        {
            // When disabled, every loop is told to go silent and is faded with a one-second step,
            // so fast loops stop this frame and slow ones within a few frames.
            if (!Enabled)
            {
                foreach (Loop loop in _loops.Values) loop.want = 0f;
                FadeLoops(1f);
                return;
            }
            float dt = Time.unscaledDeltaTime;
            float now = Time.unscaledTime;
            EnsureEar(now);
            if (_ear != null) _room.transform.position = _ear.transform.position;
            _duck = Mathf.MoveTowards(_duck, 0f, dt / 0.6f);
            RunLater(now);
            SwingPlayerMotor motor = Motor;
            if (motor == null)
            {
                FadeLoops(dt);
                return;
            }
            if (_arc == null) _arc = motor.GetComponent<SwingElectricArc>();
            SayEar(motor);
            Vector3 p = motor.transform.position;
            Vector3 v = motor.Velocity;
            float speed = v.magnitude;
            float run = new Vector2(v.x, v.z).magnitude;
            // During a cutscene the gun range tests use the ear's position instead of the
            // player's.
            Vector3 earAt = _ear != null && SwingCutscene.Playing ? _ear.transform.position : p;
            bool inside = SwingApartment.IsInsideTower(p.x * U, p.y * U, p.z * U)
                || SwingGunRange.Holds(earAt) || SwingJewelryStore.Holds(p) || SwingDam.Holds(p);
            // Indoor eases over 0.4 s and the opening over 0.35 s, so crossing a doorway blends
            // instead of cutting.
            _indoor = Mathf.MoveTowards(_indoor, inside ? 1f : 0f, dt / 0.4f);
            _opening = Mathf.MoveTowards(_opening, inside ? Mathf.Max(SwingApartmentGlass.OpeningNear(p, 9f), SwingGunRange.FrontOpenNear(earAt)) : 0f, dt / 0.35f);
            // Height is measured from the park's surface top, divided by U, or from 0.12 when the
            // park reports none.
            float ground = SwingCentralPark.SurfaceTop > 0f ? SwingCentralPark.SurfaceTop / U : 0.12f;
            float height = p.y - ground;
            bool park = !inside && SwingCentralPark.IsParkWorld(p.x * U, p.z * U);
            // The rooftop state turns on above 45 and off below 35, so hovering near one height
            // does not flip the reverb preset every frame.
            if (height > 45f) _high = true;
            else if (height < 35f) _high = false;
            Room(inside ? AudioReverbPreset.Livingroom : park ? AudioReverbPreset.Forest : _high ? AudioReverbPreset.Plain : AudioReverbPreset.City);

            // Footsteps need the motor grounded and in none of the vaulting, climbing, bar,
            // flight, seated or drift states.
            bool onFoot = motor.Grounded && !motor.Vaulting && !motor.Climbing && !motor.BarHanging && !motor.Flying && !motor.Seated && !motor.DriftEngaged;
            float stepLoud = SwingAbilityWheel.SuperSpeedActive ? Mathf.Lerp(1f, 2.2f, Mathf.InverseLerp(12f, 40f, run)) : 1f;
            if (onFoot && run > 1.2f)
            {
                // Stride distance uses scaled delta time, so steps slow with the game clock even
                // though the rest of Update runs on unscaled time.
                _stride += run * Time.deltaTime;
                // Stride length grows with speed, held within 0.7 to 2.4. Example: run 5 gives
                // 1.15 between steps; run 20 would give 2.95 and is held at 2.4.
                float len = Mathf.Clamp(0.55f + 0.12f * run, 0.7f, 2.4f);
                _strideLen = len;
                if (_stride >= len)
                {
                    _stride -= len;
                    _steps++;
                    // Gravel applies only to outdoor roof boxes and only when that sound is
                    // loaded. A loaded boat-deck sound takes precedence over all the others.
                    bool gravel = !inside && Has("footstep_gravel") && SwingCityBoxes.RoofBoxAt(p.x * U, p.z * U, p.y * U, out SwingCityBoxes.Box _);
                    string deck = inside ? null : SwingBoats.DeckStepUnder(p);
                    if (deck != null && !Has(deck)) deck = null;
                    // Steps in the brook are silent; the wade loop covers them.
                    if (!SwingAlleyCourse.InBrook(p))
                    {
                        Play(deck ?? (inside && Has("footstep_indoor") ? "footstep_indoor" : gravel ? "footstep_gravel" : "footstep"), p,
                            Mathf.Lerp(0.7f, 1f, Mathf.InverseLerp(2f, 14f, run)) * stepLoud, Kind.Body, 8f, 0.1f, 0.08f);
                        if (!inside && deck == null) SwingWeather.Step(p, run);
                    }
                }
            }
            else if (!onFoot) _stride = 0f;

            // Air falls with SwingSpace.AirScale and with being under the dam's sea. Below 0.5,
            // the timed city noises are held at least 3 s away. When air comes back, they get
            // fresh random delays, as at startup.
            float air = SwingSpace.AirScale * (1f - SwingDam.SeaUnder01);
            bool airLow = air < 0.5f;
            if (airLow)
            {
                _hornAt = Mathf.Max(_hornAt, now + 3f);
                _busAt = Mathf.Max(_busAt, now + 3f);
                _sirenAt = Mathf.Max(_sirenAt, now + 3f);
                _subwayAt = Mathf.Max(_subwayAt, now + 3f);
                _heliAt = Mathf.Max(_heliAt, now + 3f);
            }
            else if (_airWasLow)
            {
                _hornAt = now + UnityEngine.Random.Range(3f, 8f);
                _sirenAt = now + UnityEngine.Random.Range(25f, 60f);
                _subwayAt = now + UnityEngine.Random.Range(40f, 90f);
                _busAt = now + UnityEngine.Random.Range(20f, 50f);
                _heliAt = now + UnityEngine.Random.Range(60f, 150f);
            }
            _airWasLow = airLow;

            // Wind is heard only outside and in air, at 30% while grounded. Rush covers speeds 8
            // to 38 and roar 28 to 60, and each opens its low-pass from 2,500 or 4,000 Hz as it
            // grows.
            float outside = (1f - _indoor) * air;
            float lift = motor.Grounded ? 0.3f : 1f;
            float rush = Mathf.InverseLerp(8f, 38f, speed) * lift * outside;
            float roar = Mathf.InverseLerp(28f, 60f, speed) * lift * outside;
            float gust = 0.8f + 0.2f * Mathf.PerlinNoise(now * 0.7f, 0.3f);
            SetLoop("wind_rush", rush * gust, null, 10f, 0.85f + 0.35f * rush, 2.5f, Mathf.Lerp(2500f, Open, rush));
            SetLoop("wind_roar", roar * (0.75f + 0.25f * Mathf.PerlinNoise(now * 1.1f, 7.1f)), null, 10f, 0.9f + 0.2f * roar, 2f, Mathf.Lerp(4000f, Open, roar));
            Whooshes(motor, p, v, speed, dt, now);
            Speed(motor, p, run, now);
            Drive(dt, now);

            bool zip = motor.HeldZip != null;
            // Climb and ride reports older than two frames count as 0.
            float climb = Time.frameCount - _climbFrame <= 2 ? _climb : 0f;
            float ride = Time.frameCount - _climbRideFrame <= 2 ? _climbRide * climb : 0f;
            climb *= Time.frameCount - _climbWhirrFrame <= 2 ? _climbWhirr : 1f;
            // The zip-line loop plays fully while holding a zip and at 80% of climb otherwise. Its
            // pitch rises with speed or climb.
            SetLoop("zip_line", zip ? 1f : climb * 0.8f, p, 8f,
                zip ? 0.9f + Mathf.Clamp01(speed / 20f) * 0.3f : 0.95f + 0.3f * climb + 0.12f * ride, zip ? 6f : 8f);

            bool holding = _arc != null && _arc.Holding;
            // electric_start marks the first frame of holding; the hum loop follows Holding.
            if (holding && !_wasHolding) Play("electric_start", p, 1f, Kind.Body, 10f, 0.05f, 0.05f);
            _wasHolding = holding;
            SetLoop("electric_hum", holding ? 1f : 0f, p, 8f, 1f, 8f);

            bool brook = SwingAlleyCourse.InBrook(p);
            if (brook && !_wasInBrook) Play("splash", p, 1f, Kind.Body);
            _wasInBrook = brook;
            SetLoop("wade", brook && run > 0.5f ? 1f : 0f, p, 8f, 1f, 4f);

            // room_tone fills in indoors. window_wind also needs the windows shut and grows with
            // height from 5 to 60.
            SetLoop("room_tone", AmbienceVolume * _indoor, null, 10f, 1f, 1.5f);
            SetLoop("window_wind", AmbienceVolume * _indoor * (1f - _opening) * Mathf.InverseLerp(5f, 60f, height), null, 10f, 1f, 1.5f);
            // low fades the street bed out between heights 12 and 60, and up fades the rooftop bed
            // in between 20 and 80. The park cuts the street bed to 35% and is the only place
            // birds play. These beds duck on loud events. Example: at height 30 the street sits at
            // about 0.63 and the rooftop at about 0.17.
            float low = 1f - Mathf.InverseLerp(12f, 60f, height);
            float up = Mathf.InverseLerp(20f, 80f, height);
            SetLoop("city_street", AmbienceVolume * air * low * (park ? 0.35f : 1f), null, 10f, 1f, 0.5f, Open, true);
            SetLoop("city_rooftop", AmbienceVolume * air * up, null, 10f, 1f, 0.5f, Open, true);
            SetLoop("park_birds", AmbienceVolume * air * (park ? low : 0f), null, 10f, 1f, 0.5f, Open, true);
            // Chatter fades out between heights 4 and 20.
            float street = 1f - Mathf.InverseLerp(4f, 20f, height);
            SetLoop("street_chatter", AmbienceVolume * air * street * (park ? 0.4f : 1f), null, 10f, 1f, 0.5f, Open, true);
            _lastInside = inside;
            _lastPark = park;
            _lastHeight = height;
            // Car passes are checked only outdoors below height 14.
            if (!inside && height < 14f) Traffic(p, now);
            Vector3? site = SwingAlleyCourse.ConstructionSite;
            // The construction loop is placed at the site when there is one and fades out
            // otherwise.
            SetLoop("construction", site.HasValue ? AmbienceVolume : 0f, site, 20f, 1f, 1f, Open, true);

            // Each timed noise is placed at a random bearing and distance around the player on the
            // ground plane. The timer is rescheduled even when a condition skips the sound, so a
            // skipped horn waits for its next turn.
            if (now >= _hornAt)
            {
                _hornAt = now + UnityEngine.Random.Range(5f, 14f);
                if (!park && height < 30f)
                {
                    float angle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
                    float dist = UnityEngine.Random.Range(25f, 70f);
                    Play("horn", new Vector3(p.x + Mathf.Cos(angle) * dist, ground + 1f, p.z + Mathf.Sin(angle) * dist), AmbienceVolume, Kind.World, 12f, 0.08f, 0.25f);
                }
            }
            // The siren plays at any height or place, 90 to 160 away.
            if (now >= _sirenAt)
            {
                _sirenAt = now + UnityEngine.Random.Range(45f, 110f);
                float angle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
                float dist = UnityEngine.Random.Range(90f, 160f);
                Play("siren", new Vector3(p.x + Mathf.Cos(angle) * dist, ground + 2f, p.z + Mathf.Sin(angle) * dist), AmbienceVolume, Kind.World, 40f, 0.03f, 0.25f);
            }
            if (now >= _busAt)
            {
                _busAt = now + UnityEngine.Random.Range(30f, 80f);
                if (!park && height < 25f)
                {
                    float angle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
                    float dist = UnityEngine.Random.Range(40f, 80f);
                    Play("bus_pass", new Vector3(p.x + Mathf.Cos(angle) * dist, ground + 1.5f, p.z + Mathf.Sin(angle) * dist), AmbienceVolume, Kind.World, 15f, 0.04f, 0.2f);
                }
            }
            // The helicopter sits 80 above the ground and 180 to 300 away.
            if (now >= _heliAt)
            {
                _heliAt = now + UnityEngine.Random.Range(120f, 260f);
                float angle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
                float dist = UnityEngine.Random.Range(180f, 300f);
                Play("helicopter", new Vector3(p.x + Mathf.Cos(angle) * dist, ground + 80f, p.z + Mathf.Sin(angle) * dist), AmbienceVolume, Kind.World, 80f, 0.03f, 0.1f);
            }
            // The dog timer only advances in the park, so a bark that fell due elsewhere plays on
            // the first frame in the park.
            if (park && now >= _dogAt)
            {
                _dogAt = now + UnityEngine.Random.Range(40f, 100f);
                float angle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
                float dist = UnityEngine.Random.Range(30f, 80f);
                Play("dog_bark", new Vector3(p.x + Mathf.Cos(angle) * dist, ground + 0.6f, p.z + Mathf.Sin(angle) * dist), AmbienceVolume, Kind.World, 12f, 0.06f, 0.2f);
            }
            if (now >= _subwayAt)
            {
                _subwayAt = now + UnityEngine.Random.Range(60f, 140f);
                // The subway rumbles 6 below the player, and only near street level, outside and
                // away from the park.
                if (height < 8f && !park && !inside)
                    Play("subway", p + Vector3.down * 6f, AmbienceVolume, Kind.World, 15f, 0.03f, 0f);
            }
            FadeLoops(dt);
        }
    }
}
