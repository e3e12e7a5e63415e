using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The camera's post effects: bloom, tone mapping and its exposure, and motion blur.
    /// </summary>
    public sealed class SwingPostFX : MonoBehaviour
    {
        /// <summary>True while motion blur is on. Default from SwingSettingsDialed "game.motion blur".</summary>
        public static bool MotionBlur = false;
        /// <summary>How strong motion blur is, 1 for full. Default from SwingSettingsDialed
        /// "game.motion blur amount" (195 percent).</summary>
        public static float MotionBlurAmount = 1.95f;

        /// <summary>True while exposure follows the scene's brightness.</summary>
        public bool autoExposure = true;
        /// <summary>True while bloom is on. Default from SwingSettingsDialed "neon.bloom".</summary>
        public bool bloom = true;
        /// <summary>Bloom strength. Default from SwingSettingsDialed "neon.bloom ×".</summary>
        public float bloomIntensity = 0.15f;
        /// <summary>The brightness bloom starts at. Default from SwingSettingsDialed "neon.bloom threshold".</summary>
        public float bloomThreshold = 1.25f;
        /// <summary>How many passes bloom spreads over. Default from SwingSettingsDialed "neon.bloom spread · passes".</summary>
        public int bloomPasses = 2;
        /// <summary>Tone map exposure. Default from SwingSettingsDialed "neon.tonemap exposure (1.35 = source)".</summary>
        public float exposure = 1.35f;

        Material _mat;

        void OnEnable()
        {
            var sh = Shader.Find("Swing/Grade");
            if (sh) _mat = new Material(sh) { hideFlags = HideFlags.HideAndDontSave };
        }

        void OnDisable()
        {
            if (_mat) DestroyImmediate(_mat);
            _mat = null;
        }

        /// <summary>Grades the finished frame with the settings as they stand this frame; without
        /// the shader the frame goes through untouched.</summary>
        void OnRenderImage(RenderTexture src, RenderTexture dst)
        {
            if (_mat == null) { Graphics.Blit(src, dst); return; }
            _mat.SetFloat("_Bloom", bloom ? bloomIntensity : 0f);
            _mat.SetFloat("_BloomThreshold", bloomThreshold);
            _mat.SetFloat("_BloomPasses", Mathf.Clamp(bloomPasses, 1, 4));
            _mat.SetFloat("_Exposure", exposure);
            _mat.SetFloat("_AutoExposure", autoExposure ? 1f : 0f);
            _mat.SetFloat("_MotionBlur", MotionBlur ? MotionBlurAmount : 0f);
            Graphics.Blit(src, dst, _mat, 0);
        }
    }
}
