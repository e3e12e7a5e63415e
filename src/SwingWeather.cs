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

        /// <summary>Turns the weather to state.</summary>
        public static void Set(int state) => throw new System.NotImplementedException("gap");

        /// <summary>Holds the weather at state for seconds (0: until let go).</summary>
        public static void Hold(int state, float seconds) => throw new System.NotImplementedException("gap");

        /// <summary>The splash of a landing at at, coming down at speed.</summary>
        public static void Land(Vector3 at, float speed) => throw new System.NotImplementedException("gap");

        /// <summary>The splash of a step at at, going at speed run (m/s).</summary>
        public static void Step(Vector3 at, float run) => throw new System.NotImplementedException("gap");

        /// <summary>The swish of tyres on a wet road at at, loud by loud.</summary>
        public static void Swish(Vector3 at, float loud) => throw new System.NotImplementedException("gap");
    }
}
