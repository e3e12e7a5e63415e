// Stand-in for the Unity engine (headless): Camera, with real projection math and no drawing.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    [Flags]
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }

    public class Camera : Behaviour
    {
        static readonly List<Camera> _all = new List<Camera>();
        Dictionary<CameraEvent, List<CommandBuffer>> _buffers = new Dictionary<CameraEvent, List<CommandBuffer>>();

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        /// <summary>Normalised part of the screen the camera draws into.</summary>
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public float depth { get; set; }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public bool useOcclusionCulling { get; set; } = true;
        public DepthTextureMode depthTextureMode { get; set; }
        public RenderTexture targetTexture { get; set; }

        /// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in _all)
                    if (c != null && c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy && c.CompareTag("MainCamera"))
                        return c;
                return null;
            }
        }

        internal override void EngineAdded()
        {
            _buffers = new Dictionary<CameraEvent, List<CommandBuffer>>();
            if (!_all.Contains(this)) _all.Add(this);
        }
        internal override void EngineRemoved() => _all.Remove(this);

        /// <summary>
        /// Hands each enabled camera's frame through OnRenderImage on its enabled scripts, in
        /// component order, each script's output the next one's input, all render textures of the
        /// camera's pixel size; the engine calls it once a frame. Nothing is drawn into them.
        /// </summary>
        internal static void EngineRender()
        {
            foreach (var cam in _all.ToArray())
            {
                if (!cam.isActiveAndEnabled) continue;
                int w = (int)cam.PixelW, h = (int)cam.PixelH;
                var src = new RenderTexture(w, h, 24, RenderTextureFormat.Default);
                foreach (var (script, method) in Headless.Host.Receivers(cam.gameObject, "OnRenderImage", 2))
                {
                    var dst = new RenderTexture(w, h, 24, RenderTextureFormat.Default);
                    Headless.Host.Guard(() => method.Invoke(script, new object[] { src, dst }));
                    src = dst;
                }
            }
        }

        // The pixel size of what the camera draws: its rect of the target texture or the screen.
        float TargetW => targetTexture != null ? targetTexture.width : Screen.width;
        float TargetH => targetTexture != null ? targetTexture.height : Screen.height;
        float PixelW => Math.Max(1f, rect.width * TargetW);
        float PixelH => Math.Max(1f, rect.height * TargetH);
        float Aspect => PixelW / PixelH;
        float TanHalf => (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);

        public Matrix4x4 projectionMatrix
        {
            get
            {
                float f = 1f / TanHalf, n = nearClipPlane, far = farClipPlane;
                var m = new Matrix4x4();
                m.m00 = f / Aspect;
                m.m11 = f;
                m.m22 = -(far + n) / (far - n);
                m.m23 = -2f * far * n / (far - n);
                m.m32 = -1f;
                return m;
            }
        }

        /// <summary>Camera space to world: the camera looks down its -Z, so the forward column is negated.</summary>
        public Matrix4x4 cameraToWorldMatrix
        {
            get
            {
                var t = transform;
                Vector3 r = t.rotation * Vector3.right, u = t.rotation * Vector3.up, b = t.rotation * Vector3.back, p = t.position;
                var m = new Matrix4x4();
                m.m00 = r.x; m.m10 = r.y; m.m20 = r.z;
                m.m01 = u.x; m.m11 = u.y; m.m21 = u.z;
                m.m02 = b.x; m.m12 = b.y; m.m22 = b.z;
                m.m03 = p.x; m.m13 = p.y; m.m23 = p.z;
                m.m33 = 1f;
                return m;
            }
        }

        Vector3 ToLocal(Vector3 world) => Quaternion.Inverse(transform.rotation) * (world - transform.position);

        /// <summary>x, y in 0..1 across the camera's rect; z is the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 l = ToLocal(position);
            float h = l.z * TanHalf, w = h * Aspect;
            return new Vector3(0.5f + 0.5f * l.x / w, 0.5f + 0.5f * l.y / h, l.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(rect.x * TargetW + v.x * PixelW, rect.y * TargetH + v.y * PixelH, v.z);
        }

        /// <summary>A ray from the near plane through the viewport point.</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            float tan = TanHalf;
            var local = new Vector3((position.x * 2f - 1f) * tan * Aspect, (position.y * 2f - 1f) * tan, 1f);
            Vector3 dir = transform.rotation * local;
            return new Ray(transform.position + dir * nearClipPlane, dir.normalized);
        }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            if (!_buffers.TryGetValue(evt, out var list)) _buffers[evt] = list = new List<CommandBuffer>();
            list.Add(buffer);
        }

        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            if (_buffers.TryGetValue(evt, out var list)) list.Remove(buffer);
        }
    }
}
