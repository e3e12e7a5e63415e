using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The time of day: the sun, the sky's colour, how dark it is for the lamps, and the light's
    /// level over the city. The time runs 0 to 100 over a day.
    /// </summary>
    public sealed class SwingTimeOfDay : MonoBehaviour
    {
        /// <summary>How much it is night for the lamps, 0 (day) to 1 (night).</summary>
        public static float LampNight { get; private set; }
        /// <summary>The light's level, 1 for as authored.</summary>
        public static float LightLevel = 1f;
        /// <summary>Ambient fill, 1 for as the source has it.</summary>
        public static float AmbientFill = 1f;
        /// <summary>How far the skyline reaches, 1 for as the source has it. Default from
        /// SwingSettingsDialed "world.skyline reach · 1.0 = source exact".</summary>
        public static float SkylineReach = 4f;

        /// <summary>The time now, 0 to 100.</summary>
        public float timeOfDay = 66f;
        /// <summary>How much the park dims at night, and how much of its colour it loses.</summary>
        public float parkNightDim = 0.5f, parkNightDesaturate = 0.5f;

        /// <summary>The time now, 0 to 100.</summary>
        public float GetTOD() => timeOfDay;

        /// <summary>Sets the time, 0 to 100.</summary>
        public void SetTOD(float t) { timeOfDay = Mathf.Repeat(t, 100f); }

        /// <summary>The sky's colour at t, a fraction of the day (0 to 1).</summary>
        public static Color SkyAt(float t) => throw new System.NotImplementedException("gap");
    }
}
