/*
 * Draws scene fog as a post pass over opaque geometry, using the render settings' fog colour and
 * density. It mirrors those values into global shader properties for transparent shaders. Each
 * frame it can hand the source image to SwingWetStreets first. With no material or zero density it
 * copies the frame through and switches transparent fog off. Otherwise it blits through pass 4
 * with the camera's projection terms and camera-to-world matrix. Disabling clears the transparent
 * flag and destroys the material.
 */
namespace Swing.UnityPort
{
    using UnityEngine;

    [RequireComponent(typeof(Camera))]
    [ExecuteAlways]
    public sealed class SwingDeferredFog : MonoBehaviour
    {
        private static readonly int TransparentFogEnabled = Shader.PropertyToID("_SwingTransparentFogEnabled");
        private static readonly int TransparentFogColor = Shader.PropertyToID("_SwingFogColor");
        private static readonly int TransparentFogDensity = Shader.PropertyToID("_SwingFogDensity");
        private const int FogPass = 4;
        Material _mat;
        Camera _cam;
        public bool wet = true;

        public static void SyncTransparentFog()
        {
            // Transparent fog is on only when SwingRenderPath reports fog as a post pass and
            // density is positive. Otherwise only the flag is cleared, and the colour and density
            // globals keep their last values.
            bool enabled = SwingRenderPath.FogIsPostPass && RenderSettings.fogDensity > 0f;
            Shader.SetGlobalFloat(TransparentFogEnabled, enabled ? 1f : 0f);
            if (!enabled)
            {
                return;
            }
            var color = RenderSettings.fogColor;
            // In a linear colour space the colour is converted to linear before it reaches
            // shaders, both here and in OnRenderImage.
            if (QualitySettings.activeColorSpace == ColorSpace.Linear)
            {
                color = color.linear;
            }
            Shader.SetGlobalVector(TransparentFogColor, color);
            Shader.SetGlobalFloat(TransparentFogDensity, RenderSettings.fogDensity);
        }

        void OnEnable()
        {
            SyncTransparentFog();
            var sh = Shader.Find("Swing/PostFX");
            if (sh) _mat = new Material(sh) { hideFlags = HideFlags.HideAndDontSave };
            else Debug.LogError("SWING: Shader.Find(\"Swing/PostFX\") returned null — DEFERRED FOG IS DISABLED. Every building will render unfogged and the far clip becomes a hard edge. The shader must be in Always Included Shaders.");
            GetComponent<Camera>().depthTextureMode |= DepthTextureMode.Depth;
        }
        void OnDisable()
        {
            Shader.SetGlobalFloat(TransparentFogEnabled, 0f);
            if (_mat) DestroyImmediate(_mat);
            _mat = null;
        }
        /// <summary>
        /// Fog is applied after opaques and before transparents, which read the global flag and
        /// values set here instead.
        /// </summary>
        [ImageEffectOpaque]
        void OnRenderImage(RenderTexture src, RenderTexture dst)
        {
            if (!_cam) _cam = GetComponent<Camera>();
            // The wet-streets capture runs even when the fog itself is skipped below.
            if (wet) SwingWetStreets.Capture(_cam, src);
            if (_mat == null || RenderSettings.fogDensity <= 0f)
            {
                Shader.SetGlobalFloat(TransparentFogEnabled, 0f);
                Graphics.Blit(src, dst);
                return;
            }
            var c = RenderSettings.fogColor;
            if (QualitySettings.activeColorSpace == ColorSpace.Linear) c = c.linear;
            SyncTransparentFog();
            _mat.SetVector("_SwingFogColor", c);
            _mat.SetFloat("_SwingFogDensity", RenderSettings.fogDensity);
            var proj = _cam.projectionMatrix;
            _mat.SetMatrix("_FogCamToWorld", _cam.cameraToWorldMatrix);
            // Packs the reciprocal x and y projection scales with the off-centre terms. For
            // example, a 60° vertical field of view gives m11 ≈ 1.732, so 1/m11 ≈ 0.577.
            _mat.SetVector("_FogProj", new Vector4(1f / proj.m00, 1f / proj.m11, proj.m02, proj.m12));
            Graphics.Blit(src, dst, _mat, FogPass);
        }
    }
}
