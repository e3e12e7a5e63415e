using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The screen brightness setting, pushed to the shaders.</summary>
    public static class SwingBrightness
    {
        /// <summary>Brightness, 1 = as made.</summary>
        public static float Level = 1f;

        static float _sent = -1f;

        /// <summary>Each frame: sends the level to the shaders when it changed.</summary>
        public static void Sync()
        {
            if (Mathf.Approximately(_sent, Level)) return;
            _sent = Level;
            Shader.SetGlobalFloat("_SwingBrightness", Level);
        }
    }
}
