/*
 * Applies a depth-of-field and grading pass to its camera. OnEnable requests depth and builds a
 * hidden material from the Hidden/Swing/CutsceneLens shader, each frame copies the public settings
 * into it and blits through pass 0, and OnDisable destroys the material. Without the shader,
 * frames pass through unchanged.
 */
namespace Swing.UnityPort
{
    using UnityEngine;

    [RequireComponent(typeof(Camera))]
    public sealed class SwingCutsceneLens : MonoBehaviour
    {
        public float focus = 4f, aperture = 9f, maxBlur = 13f;
        public float vignette, grain, grade, cold;
        Material _mat;
        void OnEnable()
        {
            GetComponent<Camera>().depthTextureMode |= DepthTextureMode.Depth;
            var sh = Shader.Find("Hidden/Swing/CutsceneLens");
            if (sh == null) { Debug.LogWarning("[SWING] cutscene lens · no Hidden/Swing/CutsceneLens shader: no depth of field"); return; }
            _mat = new Material(sh) { hideFlags = HideFlags.HideAndDontSave };
        }
        void OnDisable()
        {
            if (_mat) DestroyImmediate(_mat);
            _mat = null;
        }
        void OnRenderImage(RenderTexture src, RenderTexture dst)
        {
            if (_mat == null) { Graphics.Blit(src, dst); return; }
            // Blur sizes scale with frame height against 1080 rows, so a 2160-row frame gets k =
            // 2.
            float k = src.height / 1080f;
            _mat.SetFloat("_Focus", Mathf.Max(0.1f, focus));
            _mat.SetFloat("_Aperture", Mathf.Max(0f, aperture) * k);
            // The blur cap follows the aperture, so aperture 9 gives 18, which is then clamped to
            // maxBlur 13.
            _mat.SetFloat("_MaxBlur", Mathf.Clamp(aperture * 2f, 1f, maxBlur) * k);
            _mat.SetFloat("_Vignette", vignette);
            _mat.SetFloat("_Grain", grain);
            _mat.SetFloat("_Seed", Time.frameCount % 61);
            _mat.SetFloat("_Cold", Mathf.Clamp01(cold));
            _mat.SetFloat("_Grade", Mathf.Clamp01(grade));
            Graphics.Blit(src, dst, _mat, 0);
        }
    }
}
