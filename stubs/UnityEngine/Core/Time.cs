// Stand-in for the Unity engine (headless): Time, the clocks that the player loop advances.
namespace UnityEngine
{
    public static class Time
    {
        static float _delta, _unscaledDelta, _time, _unscaledTime, _fixedTime;
        static bool _inFixed;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float deltaTime => _inFixed ? fixedDeltaTime : _delta;
        public static float unscaledDeltaTime => _unscaledDelta;
        public static float time => _inFixed ? _fixedTime : _time;
        public static float fixedTime => _fixedTime;
        public static float unscaledTime => _unscaledTime;
        /// <summary>
        /// Unlike Unity, which reads the real clock, this moves only when BeginFrame adds a frame's
        /// real seconds.
        /// </summary>
        public static float realtimeSinceStartup => _unscaledTime;
        public static float timeSinceLevelLoad => _time;
        public static int frameCount { get; private set; }

        internal static void Reset()
        {
            _delta = _unscaledDelta = _time = _unscaledTime = _fixedTime = 0f;
            frameCount = 0; timeScale = 1f; fixedDeltaTime = 0.02f; _inFixed = false;
        }

        internal static void BeginFrame(float realSeconds)
        {
            frameCount++;
            _unscaledDelta = realSeconds;
            _unscaledTime += realSeconds;
            _delta = Mathf.Min(realSeconds, maximumDeltaTime) * timeScale;
            _time += _delta;
        }

        internal static void BeginFixed() { _inFixed = true; _fixedTime += fixedDeltaTime; }
        internal static void EndFixed() => _inFixed = false;
    }
}
