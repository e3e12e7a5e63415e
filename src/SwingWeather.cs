using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The weather: it turns by itself (mode 0) or holds the one a mode names, wets the streets,
    /// and sounds under his feet and the cars' tyres. The day's time runs here too (0 to 100).
    /// </summary>
    public sealed class SwingWeather : MonoBehaviour
    {
        /// <summary>The modes: 0 lets the weather turn by itself; mode k holds weather k - 1.</summary>
        public static readonly string[] Names = { "changing", "clear", "overcast", "rain", "storm" };
        /// <summary>How many modes there are.</summary>
        public static int ModeCount => Names.Length;
        /// <summary>The mode. Default from SwingSettingsDialed "weather.weather".</summary>
        public static int Mode = 0;
        /// <summary>The weather now: 0 clear, 1 overcast, 2 rain, 3 storm.</summary>
        public static int State { get; private set; }
        /// <summary>The weather now, by its name.</summary>
        public static string Now => Names[State + 1];
        /// <summary>The day's length, minutes. Default from SwingSettingsDialed "weather.day length".</summary>
        public static float DayMinutes = 52f;
        /// <summary>The time of day, 0 to 100. Default from SwingSettingsDialed "weather.time of day".</summary>
        public static float Time = 66f;
        /// <summary>True while the streets shine wet. Default from SwingSettingsDialed "display.wet streets".</summary>
        public static bool WetSheen = false;

        /// <summary>How wet the streets are, 0 (dry) to 1: rain wets them in about 40 s, they dry in about 3 minutes.</summary>
        public static float Wetness { get; private set; }

        /// <summary>How long a weather lasts, seconds, before it may turn by itself.</summary>
        const float TurnMin = 150f, TurnMax = 420f;
        /// <summary>How little wet the ground must be before a step or a tyre splashes.</summary>
        const float SplashWet = 0.15f;

        static bool _held;
        static float _holdUntil, _nextTurn;

        /// <summary>Turns the weather to state.</summary>
        public static void Set(int state)
        {
            State = Mathf.Clamp(state, 0, Names.Length - 2);
            _nextTurn = UnityEngine.Time.time + Random.Range(TurnMin, TurnMax);
        }

        /// <summary>Holds the weather at state for seconds (0: until let go).</summary>
        public static void Hold(int state, float seconds)
        {
            Set(state);
            _held = true;
            _holdUntil = seconds > 0f ? UnityEngine.Time.time + seconds : float.PositiveInfinity;
        }

        /// <summary>Lets a held weather go: the mode rules it again.</summary>
        public static void LetGo() { _held = false; }

        void Awake()
        {
            // The mode the settings hold picks the weather the city starts in.
            if (Mode > 0) State = Mathf.Clamp(Mode - 1, 0, Names.Length - 2);
            _nextTurn = UnityEngine.Time.time + Random.Range(TurnMin, TurnMax);
        }

        void Update()
        {
            float now = UnityEngine.Time.time;
            if (_held && now >= _holdUntil) _held = false;
            if (!_held)
            {
                if (Mode > 0) State = Mathf.Clamp(Mode - 1, 0, Names.Length - 2);
                else if (now >= _nextTurn) Turn();
            }
            float want = State >= 2 ? 1f : 0f;
            Wetness = Mathf.MoveTowards(Wetness, want, UnityEngine.Time.deltaTime / (want > Wetness ? 40f : 180f));
            SwingCentralPark.SetWet(Wetness);
        }

        /// <summary>The weather turns one step (clear, overcast, rain, storm), leaning to the fair side.</summary>
        static void Turn()
        {
            int s = State;
            int step = s == 0 ? 1 : s == 3 ? -1 : Random.value < 0.6f ? -1 : 1;
            Set(s + step);
            Debug.Log("[SWING] weather · turns " + Now);
        }

        /// <summary>The splash of a landing at at, coming down at speed.</summary>
        public static void Land(Vector3 at, float speed)
        {
            if (Wetness < SplashWet) return;
            SwingSfx.Sea("splash_land", at, Wetness * Mathf.Lerp(0.5f, 1f, Mathf.InverseLerp(3.5f, 20f, speed)), 12f);
        }

        /// <summary>The splash of a step at at, going at speed run (m/s).</summary>
        public static void Step(Vector3 at, float run)
        {
            if (Wetness < SplashWet) return;
            SwingSfx.Sea("splash_step", at, Wetness * Mathf.Lerp(0.4f, 0.9f, Mathf.InverseLerp(2f, 14f, run)), 8f);
        }

        /// <summary>The swish of tyres on a wet road at at, loud by loud.</summary>
        public static void Swish(Vector3 at, float loud)
        {
            if (Wetness < SplashWet) return;
            SwingSfx.Sea("tyre_swish", at, Wetness * loud, 16f);
        }
    }
}
