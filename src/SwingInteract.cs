/*
 * Each frame picks one registered interactable as the static Focus by checking every entry within
 * reach of the player's chest against a camera ray through the aim point, shows its prompt, and
 * calls Interact when the interact input is pressed. Update runs first and sets Focus; LateUpdate
 * then reads it and outlines Focus's renderers through a command buffer attached to the main
 * camera. The registry is static and shared by all callers, and destroyed entries are pruned
 * during the scan. Boot creates one persistent instance after scene load when none exists, and
 * RenderersUnder gives interactables a cached list of child renderers to outline.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Swing.UnityPort
{
    /// <summary>
    /// THE one interaction system.
    /// </summary>
    [DefaultExecutionOrder(-90)]
    public sealed class SwingInteract : MonoBehaviour
    {
        /// <summary>The aim cone half-angle.</summary>
        const float AimDegrees = 4.5f;

        /// <summary>The player's chest: the origin the aim ray falls from, the origin occluders are checked toward.</summary>
        const float ChestHeight = 1.3f;

        /// <summary>
        /// Found lazily in Update and searched again at most every half second while missing;
        /// _lookedAt starts at -10 so the first frame searches at once.
        /// </summary>
        SwingPlayerMotor _motor;
        SwingInput _input;
        SwingWebSystem _webs;
        float _lookedAt = -10f;

        /// <summary>The registry, in registration order.</summary>
        static readonly List<ISwingInteractable> _all = new List<ISwingInteractable>();
        /// <summary>
        /// Null entries and duplicates are ignored, so registering twice is harmless.
        /// </summary>
        public static void Register(ISwingInteractable i) { if (i != null && !_all.Contains(i)) _all.Add(i); }
        public static void Unregister(ISwingInteractable i) => _all.Remove(i);

        public static ISwingInteractable Focus { get; private set; }

        /// <summary>Whether something nearer than the rings wants the Y button.</summary>
        public static bool NearerThingHasY(SwingPlayerMotor m)
        {
            if (m == null) return false;
            var p = m.transform.position;
            // Forward is flat on the XZ plane built from yaw, e.g. a yaw of 90 degrees gives (1,
            // 0, 0).
            float fy = m.FacingYaw * Mathf.Deg2Rad;
            var fwd = new Vector3(Mathf.Sin(fy), 0f, Mathf.Cos(fy));
            // A seat only counts when the player is grounded and not seated, climbing, vaulting,
            // wall hopping, web wall running or flying, and only within 1.7 of the player.
            return SwingLiftButton.AnyInReach(p) || SwingScreen.AnyInAim(p, fwd)
                || SwingLightSwitch.AnyInReach(p, fwd) || SwingLamp.AnyInReach(p)
                || (!m.Seated && m.Grounded && !m.Climbing && !m.Vaulting && !m.WallHopping && !m.WebWallRunning && !m.Flying && SwingSeat.TryFind(p, fwd, 1.7f, out _));
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Boot()
        {
            // Keeps a second instance from being made when the scene already holds one.
            if (FindFirstObjectByType<SwingInteract>() != null) return;
            var go = new GameObject("SwingInteract");
            DontDestroyOnLoad(go);
            go.AddComponent<SwingInteract>();
        }

        /// <summary>True while play is suspended.</summary>
        bool Quiet()
        {
            if (SwingHomeScreen.HudSuppressed || SwingHomeScreen.Active || SwingCharacterEditor.Active) return true;
            if (SwingStoryGuide.Talking || SwingPauseMenu.Showing || SwingSettingsMenu.IsOpen || SwingAbilityWheel.Open) return true;
            if (SwingDriver.Active || SwingDriver.Transitioning || SwingPlayerDamage.Dead || SwingOwnsY.Rings) return true;
            if (_input != null && (_input.MenuOpen || _input.SettingsOpen || _input.CharacterStudioActive)) return true;
            return false;
        }

        void Update()
        {
            if (!_motor && Time.unscaledTime - _lookedAt > 0.5f)
            {
                _lookedAt = Time.unscaledTime;
                _motor = FindFirstObjectByType<SwingPlayerMotor>();
                if (_motor) { _input = _motor.GetComponent<SwingInput>(); _webs = _motor.GetComponent<SwingWebSystem>(); }
                // Falls back to any web system in the scene so AimY can still follow its aim
                // height.
                if (!_webs) _webs = FindFirstObjectByType<SwingWebSystem>();
            }
            var last = Focus;
            // Focus is cleared before the early return, so a quiet frame leaves nothing focused;
            // the previous Focus is kept in last for the stickiness bias.
            Focus = null;
            var cam = Camera.main;
            if (_motor == null || cam == null || _all.Count == 0 || Quiet()) return;

            var aim = cam.ViewportPointToRay(new Vector3(0.5f, AimY, 0f));
            var chest = _motor.transform.position + Vector3.up * ChestHeight;
            ISwingInteractable best = null;
            float bestScore = float.MaxValue;
            // Walks backwards so RemoveAt does not skip the next entry.
            for (int i = _all.Count - 1; i >= 0; i--)
            {
                var it = _all[i];
                // A destroyed Unity object is not a C# null but compares equal to null through the
                // Object overload, so both checks are needed.
                if (it == null || (it is Object uo && uo == null)) { _all.RemoveAt(i); continue; }
                if (!it.CanInteract) continue;
                var dam = it as SwingDamButton;
                bool loose = dam != null && dam.loose;
                var b = it.InteractBounds;
                if (b.size.sqrMagnitude < 1e-8f) continue;
                float reach = it.InteractReach;
                // Reach is measured from the chest to the nearest point of the bounds, compared
                // squared to avoid a square root.
                if ((b.ClosestPoint(chest) - chest).sqrMagnitude > reach * reach) continue;

                // The hit tolerance grows with distance: at 10 m the box is expanded by 0.04 +
                // 0.12 = 0.16.
                float dist = Vector3.Distance(aim.origin, b.center), radtol = 0.04f + 0.012f * dist;
                var inflated = b;
                inflated.Expand(radtol);
                float enter;
                Vector3 origin;
                float score;
                if (inflated.IntersectRay(aim, out enter))
                {
                    // A direct hit scores its entry distance; the point is clamped so it never
                    // lies behind the ray origin.
                    score = enter; origin = aim.GetPoint(Mathf.Max(enter, 0f));
                }
                else
                {
                    // On a miss, the box centre is projected onto the ray, clamped to the origin,
                    // and the angle to the nearest point of the bounds is measured; loose dam
                    // buttons skip the cone cutoff.
                    float along = Mathf.Max(0f, Vector3.Dot(b.center - aim.origin, aim.direction));
                    var onRay = aim.origin + aim.direction * along;
                    origin = b.ClosestPoint(onRay);
                    float off = Vector3.Angle(aim.direction, origin - aim.origin);
                    if (off > AimDegrees && !loose) continue;
                    // Near misses score 50 plus their angle, so a hit at 3 m (score 3) beats a
                    // miss 2 degrees off (score 52).
                    score = 50f + off;
                }
                // Favouring the previous focus slightly stops the prompt flickering between two
                // close candidates.
                if (ReferenceEquals(last, it)) score -= 0.25f;
                // Skipping candidates that cannot win avoids their occlusion raycast.
                if (score >= bestScore) continue;
                // Loose buttons are checked for cover from the chest rather than from the camera.
                if (Blocked(loose ? chest : aim.origin, origin, it.InteractRoot)) continue;
                best = it; bestScore = score;
            }
            Focus = best;
            if (Focus == null) return;
            Say(Focus);

            if (_input != null && _input.InteractPressed)
            {
                var chosen = Focus;
                _input.ConsumeInteract();
                chosen.Interact();
                Debug.Log($"[SWING] interact · {chosen.InteractVerb} ({(chosen as Component)?.name})");
            }
        }

        static void Say(ISwingInteractable it)
        {
            // A non-empty custom line wins; otherwise the prompt is built from the verb.
            string line = (it as ISwingInteractLine)?.InteractLine;
            if (!string.IsNullOrEmpty(line)) SwingHud.PromptLine(line, SwingHud.Pri.Interact);
            else SwingHud.Prompt(SwingAsk.Interact(it.InteractVerb), SwingHud.Pri.Interact);
        }

        /// <summary>Where the aim ray falls in screen space, taken from the web system when there is one.</summary>
        float AimY => _webs ? _webs.aimViewportY : 0.66f;

        static readonly RaycastHit[] _hits = new RaycastHit[16];
        bool Blocked(Vector3 from, Vector3 to, Transform root)
        {
            var d = to - from;
            float len = d.magnitude;
            // Points closer than 0.05 count as unblocked.
            if (len < 0.05f) return false;
            int mask = _motor ? (int)_motor.environmentMask : Physics.DefaultRaycastLayers;
            // The ray stops 0.06 short of the target point, and triggers are ignored; hits beyond
            // the 16-slot buffer are dropped.
            int n = Physics.RaycastNonAlloc(from, d / len, _hits, len - 0.06f, mask, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < n; i++)
            {
                var c = _hits[i].collider;
                if (c == null) continue;
                // Colliders of the target itself and of the player never count as blockers.
                if (root != null && c.transform.IsChildOf(root)) continue;
                if (_motor && c.transform.IsChildOf(_motor.transform)) continue;
                return true;
            }
            return false;
        }

        static readonly Color Line = new Color(1f, 0.93f, 0.7f, 0.95f);
        static readonly int MaskId = Shader.PropertyToID("_SwingInteractMask");
        static readonly int ColourId = Shader.PropertyToID("_Color");
        static readonly int WidthId = Shader.PropertyToID("_Width");
        const CameraEvent When = CameraEvent.AfterForwardAlpha;
        Material _mat;
        /// <summary>
        /// Ensures the shader lookup happens once; if it fails, no outline is drawn for the life of
        /// this object.
        /// </summary>
        bool _matTried;
        CommandBuffer _cb;
        Camera _cbCam;
        readonly List<Renderer> _rs = new List<Renderer>();

        void LateUpdate()
        {
            var cam = Camera.main;
            // The buffer is removed when the main camera changes or nothing is focused, then
            // re-added to the current camera on a later frame.
            if (_cbCam != null && (_cbCam != cam || Focus == null)) Detach();
            if (Focus == null || cam == null) return;

            if (!_matTried)
            {
                _matTried = true;
                var shader = Shader.Find("Hidden/SwingOutline");
                if (shader != null && shader.isSupported) _mat = new Material(shader) { hideFlags = HideFlags.HideAndDontSave };
                else Debug.LogWarning("[SWING] interact · Hidden/SwingOutline missing or unsupported: no outline");
            }
            if (_mat == null) return;
            if (_cb == null) _cb = new CommandBuffer { name = "SwingInteract outline" };
            if (_cbCam == null) { cam.AddCommandBuffer(When, _cb); _cbCam = cam; }

            _rs.Clear();
            Focus.InteractRenderers(_rs);

            _cb.Clear();
            // A single-channel mask is used where supported, since only coverage is written.
            var fmt = SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.R8) ? RenderTextureFormat.R8 : RenderTextureFormat.ARGB32;
            // Width and height of -1 mean the camera's pixel size.
            _cb.GetTemporaryRT(MaskId, -1, -1, 0, FilterMode.Bilinear, fmt);
            _cb.SetRenderTarget(MaskId);
            _cb.ClearRenderTarget(false, true, Color.clear);
            foreach (var r in _rs)
            {
                if (r == null || !r.enabled || !r.gameObject.activeInHierarchy) continue;
                // Draws pass 0 once per submesh, and at least once for a renderer with no
                // materials.
                int subs = Mathf.Max(1, r.sharedMaterials.Length);
                for (int s = 0; s < subs; s++) _cb.DrawRenderer(r, _mat, s, 0);
            }
            _mat.SetColor(ColourId, Line);
            // Outline width follows screen height: 1080 gives 2.6, 2160 gives 5.2, and 480 gives
            // 1.16, clamped up to 1.5.
            _mat.SetFloat(WidthId, Mathf.Clamp(2.6f * Screen.height / 1080f, 1.5f, 6f));
            // Pass 1 composites the mask onto the camera image as the outline.
            _cb.Blit(MaskId, BuiltinRenderTextureType.CameraTarget, _mat, 1);
            _cb.ReleaseTemporaryRT(MaskId);
        }

        void Detach()
        {
            if (_cbCam != null && _cb != null) _cbCam.RemoveCommandBuffer(When, _cb);
            _cbCam = null;
        }

        /// <summary>
        /// Removes the outline and clears the shared Focus while disabled.
        /// </summary>
        void OnDisable() { Detach(); Focus = null; }

        void OnDestroy()
        {
            Detach();
            // Only destruction releases the buffer and material; Detach alone keeps them for
            // reuse.
            _cb?.Release();
            if (_mat) Destroy(_mat);
        }

        /// <summary>
        /// Keyed by transform; the float is when the list was last rebuilt, despite its name.
        /// </summary>
        static readonly Dictionary<Transform, (float until, List<Renderer> list)> _under
            = new Dictionary<Transform, (float, List<Renderer>)>();
        static readonly List<Renderer> _scratch = new List<Renderer>(32);

        public static void RenderersUnder(Transform t, List<Renderer> into)
        {
            if (t == null) return;
            // Rebuilds when there is no entry or it is over a second old, reusing the old list
            // object.
            if (!_under.TryGetValue(t, out var e) || Time.unscaledTime - e.until > 1f)
            {
                var list = e.list ?? new List<Renderer>(8);
                list.Clear();
                // Inactive children are excluded, as are particle renderers below.
                t.GetComponentsInChildren(false, _scratch);
                foreach (var r in _scratch)
                    if (r != null && !(r is ParticleSystemRenderer)) list.Add(r);
                _under[t] = e = (Time.unscaledTime, list);
                // The whole cache is dropped past 64 entries; this call still fills into from e,
                // which holds the fresh list.
                if (_under.Count > 64) _under.Clear();
            }
            // Skips renderers destroyed since the list was cached.
            foreach (var r in e.list) if (r != null) into.Add(r);
        }
    }
}
