// Stand-in for the Unity engine (headless): UnityEngine.Rendering. Command buffers take their
// commands and draw nothing, since no one sees the picture.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
    public enum LightProbeUsage { Off = 0, BlendProbes = 1, UseProxyVolume = 2, CustomProvided = 4 }
    public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1, BlendProbesAndSkybox = 2, Simple = 3 }
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
    public enum CullMode { Off = 0, Front = 1, Back = 2 }
    public enum CameraEvent
    {
        BeforeDepthTexture, AfterDepthTexture, BeforeDepthNormalsTexture, AfterDepthNormalsTexture,
        BeforeGBuffer, AfterGBuffer, BeforeLighting, AfterLighting, BeforeFinalPass, AfterFinalPass,
        BeforeForwardOpaque, AfterForwardOpaque, BeforeImageEffectsOpaque, AfterImageEffectsOpaque,
        BeforeSkybox, AfterSkybox, BeforeForwardAlpha, AfterForwardAlpha, BeforeImageEffects,
        AfterImageEffects, AfterEverything, BeforeReflections, AfterReflections, BeforeHaloAndLensFlares,
        AfterHaloAndLensFlares,
    }
    public enum BuiltinRenderTextureType { None = 0, CurrentActive = 1, CameraTarget = 2, Depth = 3, DepthNormals = 4 }

    /// <summary>Names a render target: a temporary one by property id, or a built-in one.</summary>
    public struct RenderTargetIdentifier
    {
        readonly int _id;
        readonly BuiltinRenderTextureType _type;
        public RenderTargetIdentifier(int nameID) { _id = nameID; _type = BuiltinRenderTextureType.None; }
        public RenderTargetIdentifier(BuiltinRenderTextureType type) { _id = 0; _type = type; }
        public static implicit operator RenderTargetIdentifier(int nameID) => new RenderTargetIdentifier(nameID);
        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier(type);
    }

    /// <summary>
    /// Unity's CommandBuffer keeps a list of its commands, which runs when the buffer is executed
    /// or attached to a camera. This one stores no commands, so GetTemporaryRT, DrawRenderer, Blit
    /// and Clear have no effect.
    /// </summary>
    public class CommandBuffer
    {
        public string name { get; set; } = "";

        public void Clear() { }
        public void Release() { }
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format) { }
        public void ReleaseTemporaryRT(int nameID) { }
        public void SetRenderTarget(RenderTargetIdentifier rt) { }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex, int shaderPass) { }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat, int pass) { }
    }
}
