// Stand-in for the Unity engine (headless): Graphics, GL, RenderSettings, ColorSpace,
// ImageEffectOpaque and ScreenCapture. Draws go nowhere; settings are kept.
using System;
using System.IO;

namespace UnityEngine
{
    public enum ColorSpace { Uninitialized = -1, Gamma = 0, Linear = 1 }

    /// <summary>Marks an OnRenderImage that runs before transparent geometry.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ImageEffectOpaque : Attribute { }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity { get; set; } = 0.01f;
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static Material skybox { get; set; }
    }

    public static class ScreenCapture
    {
        /// <summary>Nothing is rendered headless, so the file is a black image of the screen's size.</summary>
        public static void CaptureScreenshot(string filename)
        {
            try
            {
                string dir = Path.GetDirectoryName(Path.GetFullPath(filename));
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.WriteAllBytes(filename, Png.Blank(Math.Max(1, Screen.width), Math.Max(1, Screen.height)));
            }
            catch (Exception e) { Debug.LogWarning("ScreenCapture: " + e.Message); }
        }
    }
}
