// Stand-in for the Unity engine (headless): Application, Screen, Display, Cursor, QualitySettings, ScalableBufferManager,
// SystemInfo, Debug.
using System;
using System.IO;
using UnityEngine.Headless;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public enum CursorLockMode { None, Locked, Confined }

    public static class Application
    {
        static string _data;
        /// <summary>The user's data folder; SWING_DATA in the environment points it elsewhere (tests use a temp folder).</summary>
        public static string persistentDataPath
        {
            get
            {
                if (_data != null) return _data;
                var env = Environment.GetEnvironmentVariable("SWING_DATA");
                _data = !string.IsNullOrEmpty(env) ? env
                    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Swing");
                Directory.CreateDirectory(_data);
                return _data;
            }
            internal set { _data = value; if (value != null) Directory.CreateDirectory(value); }
        }
        public static string dataPath => AppContext.BaseDirectory;
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        /// <summary>
        /// Fixed values in this stub, whatever the machine it runs on, unlike Unity, which reports
        /// the actual player.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit() => Host.QuitRequested = true;
    }

    public struct Resolution
    {
        public int width, height;
        public override string ToString() => width + " x " + height;
    }

    public static class Screen
    {
        /// <summary>The player's screen size, 1280x720 unless the player is told otherwise.</summary>
        public static int width { get; internal set; } = 1280;
        public static int height { get; internal set; } = 720;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        /// <summary>
        /// A fixed list in this stub; Unity lists the modes the monitor supports.
        /// </summary>
        public static Resolution[] resolutions => new[] { new Resolution { width = 1280, height = 720 }, new Resolution { width = 1920, height = 1080 } };
        public static void SetResolution(int width, int height, FullScreenMode mode) { Screen.width = width; Screen.height = height; fullScreenMode = mode; }
        public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
    }

    public class Display
    {
        public static Display main { get; } = new Display();
        public int systemWidth => 1920;
        public int systemHeight => 1080;
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class QualitySettings
    {
        static int _level = 2;
        public static string[] names { get; } = { "Low", "Medium", "High" };
        public static int vSyncCount { get; set; } = 1;
        public static ColorSpace activeColorSpace => ColorSpace.Linear;
        public static int GetQualityLevel() => _level;
        /// <summary>Each level's own shadow distance, which switching to the level puts back.</summary>
        static readonly float[] LevelShadowDistance = { 20f, 40f, 150f };
        public static float shadowDistance { get; set; } = 150f;
        public static void SetQualityLevel(int index)
        {
            _level = Mathf.Clamp(index, 0, names.Length - 1);
            shadowDistance = LevelShadowDistance[_level];
        }
        /// <summary>
        /// applyExpensiveChanges is ignored, and only the shadow distance follows the level, while
        /// Unity applies all of the level's settings.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => SetQualityLevel(index);
    }

    /// <summary>Dynamic resolution: the scale the render buffers are drawn at.</summary>
    public static class ScalableBufferManager
    {
        public static float widthScaleFactor { get; private set; } = 1f;
        public static float heightScaleFactor { get; private set; } = 1f;
        public static void ResizeBuffers(float widthScale, float heightScale)
        {
            widthScaleFactor = Mathf.Clamp01(widthScale);
            heightScaleFactor = Mathf.Clamp01(heightScale);
        }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Always true in this stub; Unity's answer depends on the graphics device.
        /// </summary>
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
        public static void LogException(Exception exception, Object context) => LogException(exception);
    }
}
