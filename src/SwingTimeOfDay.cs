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

        /// <summary>The time now, 0 to 100. The clock itself is SwingWeather.Time, which the
        /// settings move; this mirrors it each frame.</summary>
        public float timeOfDay = 66f;
        /// <summary>How much the park dims at night, and how much of its colour it loses.</summary>
        public float parkNightDim = 0.5f, parkNightDesaturate = 0.5f;

        /// <summary>The sun, a directional light turned by the hour.</summary>
        public Light Sun { get; private set; }
        /// <summary>The sky's colour now.</summary>
        public static Color Sky { get; private set; }

        float _parkNight = -1f;

        /// <summary>The time now, 0 to 100.</summary>
        public float GetTOD() => timeOfDay;

        /// <summary>Sets the time, 0 to 100.</summary>
        public void SetTOD(float t)
        {
            timeOfDay = Mathf.Repeat(t, 100f);
            SwingWeather.Time = timeOfDay;
            Apply();
        }

        void Awake()
        {
            var sun = new GameObject("Sun");
            sun.transform.SetParent(transform, false);
            Sun = sun.AddComponent<Light>();
            Sun.type = LightType.Directional;
            Sun.shadows = LightShadows.Soft;
            timeOfDay = Mathf.Repeat(SwingWeather.Time, 100f);
            Apply();
        }

        /// <summary>The clock runs on: a whole day (0 to 100) in SwingWeather.DayMinutes; none stops it.</summary>
        void Update()
        {
            float t = SwingWeather.Time;
            if (SwingWeather.DayMinutes > 0.01f) t += Time.deltaTime * 100f / (SwingWeather.DayMinutes * 60f);
            timeOfDay = Mathf.Repeat(t, 100f);
            SwingWeather.Time = timeOfDay;
            Apply();
        }

        /// <summary>The hour (0 to 24) at time t (0 to 100): 0..18 is midnight to 06:00, 18..42 the
        /// morning, 42..62 the afternoon, 62..100 the evening to midnight, as the title screen reads it.</summary>
        public static float HourAt(float t)
        {
            t = Mathf.Repeat(t, 100f);
            if (t < 18f) return t / 18f * 6f;
            if (t < 42f) return 6f + (t - 18f) / 24f * 6f;
            if (t < 62f) return 12f + (t - 42f) / 20f * 6f;
            return 18f + (t - 62f) / 38f * 6f;
        }

        /// <summary>How much daylight there is at an hour, 0 (night) to 1 (day): it rises from 05:30
        /// to 07:30 and falls from 18:00 to 20:00.</summary>
        public static float DaylightAt(float hour)
            => Mathf.Min(Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(5.5f, 7.5f, hour)),
                         Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(20f, 18f, hour)));

        static readonly Color Night = new Color(0.03f, 0.04f, 0.09f), Dawn = new Color(0.93f, 0.55f, 0.36f),
            Day = new Color(0.52f, 0.7f, 0.92f), Dusk = new Color(0.86f, 0.4f, 0.3f);

        /// <summary>The sky's colour at t, a fraction of the day (0 to 1).</summary>
        public static Color SkyAt(float t)
        {
            float hour = HourAt(t * 100f);
            float day = DaylightAt(hour);
            // The low sun warms the sky round 06:30 and 19:00.
            float glow = Mathf.Max(1f - Mathf.Abs(hour - 6.5f) / 1.5f, 1f - Mathf.Abs(hour - 19f) / 1.5f, 0f);
            Color c = Color.Lerp(Night, Day, day);
            return Color.Lerp(c, hour < 12f ? Dawn : Dusk, glow * 0.7f);
        }

        /// <summary>Puts the sun, the sky, the ambient light, the fog and the lamps to the time now.</summary>
        void Apply()
        {
            float hour = HourAt(timeOfDay);
            float day = DaylightAt(hour);
            bool wasNight = LampNight >= 0.5f;
            LampNight = 1f - day;
            if (wasNight != LampNight >= 0.5f)
                Debug.Log($"[SWING] time of day · {(int)hour:00}:{(int)(hour % 1f * 60f):00} · the street lamps {(wasNight ? "go out" : "come on")}");
            int wx = SwingWeather.State;
            // Cloud takes light and colour: overcast a quarter, rain a half, storm two thirds.
            float cloud = wx == 1 ? 0.25f : wx == 2 ? 0.5f : wx >= 3 ? 0.67f : 0f;
            Color grey = new Color(0.45f, 0.47f, 0.5f) * Mathf.Lerp(0.15f, 1f, day);
            Sky = Color.Lerp(SkyAt(timeOfDay / 100f), grey, cloud);
            // The sun goes round once a day: up at 06:00, highest at noon, down at 18:00.
            float elev = (hour - 6f) / 12f * 180f;
            if (Sun)
            {
                Sun.transform.rotation = Quaternion.Euler(elev, 150f, 0f);
                Sun.intensity = LightLevel * day * (1f - cloud * 0.8f);
                Sun.color = Color.Lerp(Dawn, Color.white, Mathf.Clamp01(Mathf.Sin(Mathf.Clamp(elev, 0f, 180f) * Mathf.Deg2Rad) * 2f));
            }
            RenderSettings.ambientLight = Sky * (0.35f + 0.65f * day) * AmbientFill * LightLevel;
            RenderSettings.fog = true;
            RenderSettings.fogColor = Sky;
            // The skyline fades out over about 2.4 km at reach 1 (less in cloud and rain).
            RenderSettings.fogDensity = 1f / (2400f * Mathf.Max(0.05f, SkylineReach)) * (1f + cloud * 3f);
            // The park's greens dim only when the night has moved a little.
            if (Mathf.Abs(LampNight - _parkNight) > 0.01f)
            {
                _parkNight = LampNight;
                SwingCentralPark.SetNight(LampNight, parkNightDim, parkNightDesaturate);
            }
        }
    }
}
