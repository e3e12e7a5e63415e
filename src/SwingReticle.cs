/*
 * Draws a screen-space aiming reticle with Unity's immediate-mode GUI, and builds its antialiased
 * textures procedurally at startup. Update finds the web, lock-on and gunner systems, casts the
 * aim ray to decide whether a grapple target is "live", and picks what the crosshair hovers. OnGUI
 * then draws one of three layers: the red ring, or the gold lock-on version that follows the
 * target's NDC position. It adds gun spread ticks tinted by the hover result, and a fading hit or
 * kill marker fed by the static Hit call. Textures come from supersampled coverage masks,
 * separable box blurs for glow and shadow, and source-over compositing.
 */
using UnityEngine;

namespace Swing.UnityPort
{
    public sealed class SwingReticle : MonoBehaviour
    {
        /// <summary>
        /// Static switches shared by every instance: Shown hides the whole reticle and SizeK scales
        /// its drawn size.
        /// </summary>
        public static bool Shown = true;
        public static float SizeK = 1f;
        static readonly Color Red = new Color(1f, 0.1764706f, 0.2431373f);
        static readonly Color Gold = new Color(1f, 0.8235294f, 0.2431373f);
        /// <summary>
        /// Height of the unlocked reticle as a fraction of the screen, measured from the top
        /// because GUI coordinates grow downward.
        /// </summary>
        public float topFraction = 0.34f;
        public float size = 32f;
        public float baseOpacity = 0.9f;
        public float liveScale = 1.3f;
        public float attachedOpacity = 0.85f;
        public float lockedScale = 1.5f;
        /// <summary>
        /// Texture resolution and design sizes: the reticle art is a 32 px element placed on a 48
        /// px (or 64 px locked) canvas, which leaves margin for the blurred glow; VIEWBOX is the
        /// 26-unit design space mapped onto the 32 px element.
        /// </summary>
        const int TEX = 192; const float ELEM_PX = 32f; const float CANVAS_PX = 48f; const float CANVAS_LOCKED_PX = 64f; const float VIEWBOX = 26f;
        Texture2D _tex, _texLocked, _texMark; SwingWebSystem _webs; SwingLockOn _lock; SwingGunner _gunner;
        bool ScopedCenter => _gunner && _gunner.Scoped;
        /// <summary>
        /// _live means the aim ray found something grabbable; _lockedNDC is null unless the lock-on
        /// is held and has a target.
        /// </summary>
        bool _live; float _scale = 1f; Vector2? _lockedNDC; static bool _markKill;
        const float HitLife = 0.25f, KillLife = 0.5f;
        static bool _markHead;
        static float _markAt = -10f;
        public static bool HitMarkers = true;
        static readonly Color KillRed = new Color(1f, 0.16f, 0.12f);
        const float MARK_CANVAS_PX = 48f;
        float _spreadPx;
        /// <summary>
        /// Repeated hits within KillLife keep an earlier head or kill flag, so a body hit can't
        /// downgrade a fresh marker: a head hit at t=1.0 then a body hit at t=1.3 leaves _markHead
        /// true, and the timer restarts at 1.3.
        /// </summary>
        public static void Hit(bool kill, bool head = false)
        { float t = Time.unscaledTime; _markHead = head || (_markHead && t - _markAt < KillLife); _markKill = kill || (_markKill && t - _markAt < KillLife); _markAt = t; }
        /// <summary>
        /// Builds textures only when missing, so disabling and re-enabling the component reuses
        /// them.
        /// </summary>
        void OnEnable()
        {
            if (!_tex) _tex = Build(CANVAS_PX, Red, 1.5f, 0.9f, 3f, 0.55f);
            if (!_texLocked) _texLocked = Build(CANVAS_LOCKED_PX, Gold, 2f, 0.95f, 4.5f, 0.9f);
            if (!_texMark) _texMark = BuildMark();
        }
        /// <summary>
        /// The textures use HideAndDontSave, so they must be destroyed explicitly here.
        /// </summary>
        void OnDestroy() { if (_tex) Destroy(_tex); if (_texLocked) Destroy(_texLocked); if (_texMark) Destroy(_texMark); }
        /// <summary>
        /// Reused buffer for hover hints, filled each frame rather than allocated.
        /// </summary>
        readonly SwingAsk[] _hoverAsks = new SwingAsk[4];

        void Update()
        {
            // Lookups are cached and retried only while the reference is missing.
            if (!_webs) _webs = FindAnyObjectByType<SwingWebSystem>();
            if (!_lock) _lock = FindAnyObjectByType<SwingLockOn>();
            if (!_gunner) _gunner = FindAnyObjectByType<SwingGunner>();
            _lockedNDC = (_lock && _lock.Held && _lock.HasTarget) ? (Vector2?)_lock.ScreenNDC() : null;
            _live = false;
            if (_webs && _webs.aimCamera)
            {
                // Aim ray through the horizontal centre, at the scope centre when scoped or at the
                // web system's aim height otherwise.
                Ray r = _webs.aimCamera.ViewportPointToRay(new Vector3(0.5f, ScopedCenter ? 0.5f : _webs.aimViewportY, 0f));
                // Checks 1.6 times the grapple range, so the reticle counts a vehicle or surface
                // as live somewhat before it is within the stated range.
                float len = _webs.grappleRange * 1.6f;
                bool car = SwingVehicleGrab.Pick(r, len, out _, out _, false);
                bool pav = Physics.Raycast(r, out _, len, _webs.grappleMask, QueryTriggerInteraction.Ignore);
                _live = car || pav;
            }
            _over = OverTarget();
            // While locked, the scale snaps to lockedScale and the smoothing below is skipped.
            if (_lockedNDC.HasValue) { _scale = lockedScale; return; }
            // Frame-rate independent easing: at 60 fps the factor is 0.2, moving a fifth of the
            // remaining way to the goal each frame.
            _scale = Mathf.Lerp(_scale, _live ? liveScale : 1f, Mathf.Min(1f, Time.unscaledDeltaTime * 12f));
        }

        // What the crosshair is sitting on: 0 for nothing, 2 for a rival passerby, 1 for any
        // other opponent or passerby. Recomputed each Update.
        int _over;
        SwingOpponentDirector _dir;

        /// <summary>
        /// Returns the hover code stored in _over, checking opponents first and then bystanders;
        /// the first match wins.
        /// </summary>
        int OverTarget()
        {
            // No gun in hand, either through the ability wheel or drive-by, means no hover tint is
            // needed.
            if (_gunner == null || (!SwingAbilityWheel.GunnerEnabled && !SwingDriveBy.Up)) return 0;
            var cam = _webs && _webs.aimCamera ? _webs.aimCamera : Camera.main;
            if (cam == null) return 0;
            var c = new Vector2(Screen.width * 0.5f, Screen.height * (ScopedCenter ? 0.5f : (_webs ? _webs.aimViewportY : 0.55f)));
            // Base tolerance is 3.5% of screen height; for 1080 px that is 37.8 px.
            float tol = Screen.height * 0.035f;
            float reach = 350f;
            bool Near(Vector3 world)
            {
                var sp = cam.WorldToScreenPoint(world);
                if (sp.z <= 0f || sp.z >= reach) return false;
                // Nearer targets get a wider window: depth 15 gives factor 2 (75.6 px at 1080),
                // depth 100 clamps to 0.6 (about 22.7 px). Points behind the camera or 350 units
                // or more away are rejected.
                return (new Vector2(sp.x, sp.y) - c).magnitude < tol * Mathf.Clamp(30f / Mathf.Max(1f, sp.z), 0.6f, 2f);
            }
            if (_dir == null) _dir = FindAnyObjectByType<SwingOpponentDirector>();
            if (_dir != null && _dir.Opponents != null)
                foreach (var o in _dir.Opponents)
                {
                    if (o == null || o.populationDisabled || o.Dead || o.vanPassenger) continue;
                    // Samples a point 1.3 units above the scaled anchor position.
                    if (Near(o.anchor / 6.76f + Vector3.up * 1.3f)) return 1;
                }
            var civs = SwingBystanders.Instance ? SwingBystanders.Instance.Civs : null;
            if (civs != null)
                foreach (var civ in civs)
                {
                    if (civ == null || civ.isDead || civ.mark) continue;
                    if (Near(civ.pos / 6.76f + Vector3.up * 1.3f))
                        return civ.side == SwingBystanders.Ped.Side.Rival ? 2 : 1;
                }
            return 0;
        }

        // Where the crosshair last rested, for anything that wants to follow it.
        static Vector2 _restAt;
        static int _restFrame = -10;
        /// <summary>
        /// Returns a 60*K square centred on the last rest point; it counts as resting only if OnGUI
        /// recorded it this frame or the previous one, and the initial -10 keeps it false until the
        /// first draw.
        /// </summary>
        internal static bool Resting(out Rect r)
        {
            float h = 30f * SwingUI.K;
            r = new Rect(_restAt.x - h, _restAt.y - h, h * 2, h * 2);
            return _restFrame >= Time.frameCount - 1;
        }

        /// <summary>
        /// Turns off the Layout pass for this component's OnGUI, which only draws in Repaint.
        /// </summary>
        void Awake() { useGUILayout = false; }
        void OnGUI()
        {
            if (SwingHomeScreen.HudSuppressed || SwingCharacterEditor.Active || SwingPauseMenu.Up) return;
            if (SwingSettingsMenu.MapShowing) return;
            if (SwingBulletCam.Riding) return;
            if (SwingHud.Now == SwingHud.Owner.Wheel || SwingHud.Now == SwingHud.Owner.Card || SwingTitleCard.Up) return;
            // All drawing happens in the Repaint event; other GUI events return here.
            if (Event.current.type != EventType.Repaint || !_tex || !Shown) return;
            bool locked = _lockedNDC.HasValue && _texLocked;
            // Full opacity when locked or live, otherwise dimmer depending on whether a web is
            // attached.
            float dim = locked || _live ? 1f : (_webs && _webs.HasAttachedWeb ? attachedOpacity : baseOpacity);
            // A lock out of reach: the gold brackets still point the way, but slow-pulsing.
            if (locked && _lock != null && _lock.HoverOutOfReach)
                dim = 0.38f + 0.10f * Mathf.Sin(Time.unscaledTime * 5f);
            Texture2D tex = locked ? _texLocked : _tex;
            float canvas = locked ? CANVAS_LOCKED_PX : CANVAS_PX;
            // Scales the whole canvas, margin included: size 32 at scale 1 draws 48 px; locked at
            // scale 1.5 draws 32*1.5*2 = 96 px.
            float drawn = size * _scale * SizeK * (canvas / ELEM_PX);

            float cx, cy;
            if (locked)
            {
                // The lock-on marker rides the target's live screen position (ScreenNDC).
                var ndc = _lockedNDC.Value;
                // NDC runs -1..1; x maps to 0..width and y is negated because GUI y points down,
                // so (0,0) lands at the screen centre.
                cx = Screen.width * (ndc.x * 0.5f + 0.5f);
                cy = Screen.height * (-ndc.y * 0.5f + 0.5f);
            }
            else
            {
                cx = Screen.width * 0.5f;
                cy = Screen.height * (ScopedCenter ? 0.5f : topFraction);
                // Remember where the crosshair is, for the things that want to sit on it.
                _restFrame = Time.frameCount; _restAt = new Vector2(cx, cy);
                var rcam = _webs && _webs.aimCamera ? _webs.aimCamera : Camera.main;
                if (SwingDriverCamera.Overhead && SwingDriveBy.Up && rcam != null)
                {
                    var sp = rcam.WorldToScreenPoint(SwingDriverCamera.OverheadMark);
                    // WorldToScreenPoint has y up, so it is flipped into GUI space; a point behind
                    // the camera keeps the default position.
                    if (sp.z > 0f) { cx = sp.x; cy = Screen.height - sp.y; }
                }
            }
            Color prevA = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, dim);
            GUI.DrawTexture(new Rect(cx - drawn * 0.5f, cy - drawn * 0.5f, drawn, drawn), tex);
            // A spread for whoever has a gun in hand to aim — a driver included.
            if (_gunner != null && (SwingAbilityWheel.GunnerEnabled || SwingDriveBy.Up) && !locked && !ScopedCenter)
            {
                var cam = _webs && _webs.aimCamera ? _webs.aimCamera : Camera.main;
                // Projects the spread half-angle onto pixels: tan(angle)/tan(half FOV) times half
                // the screen height. With 2° spread, 60° FOV and 1080 px: 0.0349/0.577*540 ≈ 32.7
                // px.
                float want = cam ? Mathf.Tan(_gunner.SpreadNow * Mathf.Deg2Rad) / Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) * Screen.height * 0.5f : 0f;
                // Clamped to 3..90 px and eased at rate 14 so the ticks breathe instead of
                // jumping.
                _spreadPx = Mathf.Lerp(_spreadPx, Mathf.Clamp(want, 3f, 90f), Mathf.Min(1f, Time.unscaledDeltaTime * 14f));
                // Red for an opponent or ordinary passerby, light blue for a rival passerby,
                // translucent white over nothing.
                GUI.color = _over == 1 ? KillRed : (_over == 2 ? new Color(0.4f, 0.7f, 1f) : new Color(1f, 1f, 1f, 0.85f));
                // Gap from centre grows with spread; arm length and a thickness of at least 2 px
                // follow size.
                float g = size * 0.28f + _spreadPx, arm = size * 0.30f, th = Mathf.Max(2f, size * 0.07f);
                GUI.DrawTexture(new Rect(cx - th * 0.5f, cy - g - arm, th, arm), Texture2D.whiteTexture);
                GUI.DrawTexture(new Rect(cx - th * 0.5f, cy + g, th, arm), Texture2D.whiteTexture);
                GUI.DrawTexture(new Rect(cx - g - arm, cy - th * 0.5f, arm, th), Texture2D.whiteTexture);
                GUI.DrawTexture(new Rect(cx + g, cy - th * 0.5f, arm, th), Texture2D.whiteTexture);
                GUI.color = new Color(1f, 1f, 1f, dim);
            }
            // k is the age of the latest marker; kills stay 0.5 s, plain hits 0.25 s.
            float k = Time.unscaledTime - _markAt, life = _markKill ? KillLife : HitLife;
            if (HitMarkers && _texMark && k >= 0f && k < life)
            {
                // Starts 30% larger and shrinks back to normal over the first 0.06 s.
                float pop = 1f + 0.3f * Mathf.Clamp01(1f - k / 0.06f);
                float ms = size * (_markHead ? 1.55f : (_markKill ? 1.25f : 1f)) * pop * (MARK_CANVAS_PX / ELEM_PX);
                float f = k / life;
                var col = _markHead ? new Color(1f, 0.82f, 0.25f) : (_markKill ? KillRed : Color.white);
                // Quadratic fade keeps the marker strong early: halfway through its life alpha is
                // still 0.75.
                col.a = 1f - f * f;
                GUI.color = col;
                GUI.DrawTexture(new Rect(cx - ms * 0.5f, cy - ms * 0.5f, ms, ms), _texMark);
            }
            // Restores the caller's GUI colour before handing off to the HUD prompt.
            GUI.color = prevA;
            // Hints for whatever the lock is hovering.
            if (_lock != null)
            {
                // Returns how many entries of the buffer it filled; zero means no prompt.
                int hk = _lock.HoverHintAsks(_hoverAsks);
                if (hk > 0) SwingHud.Prompt(_hoverAsks, hk, SwingHud.Pri.Teach);
            }
        }
        /// <summary>
        /// The design is in units of u = 4 texels around the centre at 96, so 48 units span the
        /// texture, matching MARK_CANVAS_PX.
        /// </summary>
        static Texture2D BuildMark()
        {
            const float u = 4f, hi = 96f, w = 1.1f, r0 = 8f, r1 = 15f;
            var cov = new float[TEX * TEX];
            const int SS = 3;
            for (int py = 0; py < TEX; py++)
                for (int px = 0; px < TEX; px++)
                {
                    float s = 0f;
                    for (int sy = 0; sy < SS; sy++)
                        for (int sx = 0; sx < SS; sx++)
                        {
                            // Absolute values fold every pixel into one quadrant, so a single
                            // diagonal test yields all four arms.
                            float vx = Mathf.Abs((px + (sx + 0.5f) / SS - hi) / u), vy = Mathf.Abs((py + (sy + 0.5f) / SS - hi) / u);
                            // Rotates by 45°: du is the distance from the diagonal and dv the
                            // distance along it, giving dashes 2.2 units wide from radius 8 to 15
                            // with an empty centre.
                            float du = Mathf.Abs(vx - vy) * 0.70710677f, dv = (vx + vy) * 0.70710677f;
                            if (du <= w && dv >= r0 && dv <= r1) s += 1f;
                        }
                    // A 3x3 grid of subsamples gives fractional coverage, 0..1, for antialiased
                    // edges.
                    cov[py * TEX + px] = s / (SS * SS);
                }
            // Soft black shadow at 85% behind the white strokes, for contrast on bright scenes.
            var coreCol = Blur(cov, BoxRadius(u * 1.5f));
            var tex = new Texture2D(TEX, TEX, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave };
            tex.wrapMode = TextureWrapMode.Clamp; tex.filterMode = FilterMode.Bilinear;
            var c32 = new Color32[TEX * TEX];
            for (int i = 0; i < cov.Length; i++)
            {
                Color dst = Over(Color.clear, new Color(0f, 0f, 0f, Mathf.Clamp01(coreCol[i]) * 0.85f));
                c32[i] = Over(dst, new Color(1f, 1f, 1f, cov[i]));
            }
            tex.SetPixels32(c32);
            tex.Apply(false, false);
            return tex;
        }
        static Texture2D Build(float canvasPx, Color colour, float darkSigmaPx, float darkAlpha, float glowSigmaPx, float glowAlpha)
        {
            // u is texels per canvas pixel and u26 texels per design unit; for the 48 px canvas u
            // = 4 and u26 ≈ 4.92.
            float u = TEX / canvasPx;
            float u26 = u * ELEM_PX / VIEWBOX, c = TEX * 0.5f;
            float w = 1.1f * u26, r = 11f * u26, dot = 1.4f * u26, tick0 = 1.0f * u26, tick1 = 6f * u26, tickR = 13f * u26;
            var cov = new float[TEX * TEX];
            const int SS = 3;
            for (int py = 0; py < TEX; py++)
                for (int px = 0; px < TEX; px++)
                {
                    float s = 0f;
                    for (int sy = 0; sy < SS; sy++)
                        for (int sx = 0; sx < SS; sx++)
                        {
                            float x = px + (sx + 0.5f) / SS - c, y = py + (sy + 0.5f) / SS - c;
                            float rr = Mathf.Sqrt(x * x + y * y);
                            // A 0.7-strength ring at radius 11 units; the dot and ticks below
                            // override it to full strength where they overlap.
                            float v = Mathf.Abs(rr - r) <= w ? 0.7f : 0f;
                            if (rr <= dot) v = 1f;
                            float AY = Mathf.Abs(y), AX = Mathf.Abs(x);
                            // Vertical ticks cover 7 to 12 units from centre, tickR minus tick1 to
                            // tickR minus tick0; the next line does the same horizontally.
                            if (Mathf.Abs(x) <= w && AY >= tickR - tick1 && AY <= tickR - tick0) v = 1f;
                            if (Mathf.Abs(y) <= w && AX >= tickR - tick1 && AX <= tickR - tick0) v = 1f;
                            s += v;
                        }
                    cov[py * TEX + px] = s / (SS * SS);
                }
            // Sigmas are given in canvas pixels, so they are multiplied by u to work in texels.
            var darkCol = Blur(cov, BoxRadius(darkSigmaPx * u));
            var glowCol = Blur(cov, BoxRadius(glowSigmaPx * u));
            var tex = new Texture2D(TEX, TEX, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave };
            tex.wrapMode = TextureWrapMode.Clamp; tex.filterMode = FilterMode.Bilinear;
            var c32 = new Color32[TEX * TEX];
            for (int i = 0; i < cov.Length; i++)
            {
                Color dst = Color.clear;
                // Layers back to front: wide coloured glow, tighter dark shadow, then the sharp
                // stroke.
                dst = Over(dst, new Color(colour.r, colour.g, colour.b, Mathf.Clamp01(glowCol[i]) * glowAlpha));
                dst = Over(dst, new Color(0f, 0f, 0f, Mathf.Clamp01(darkCol[i]) * darkAlpha));
                dst = Over(dst, new Color(colour.r, colour.g, colour.b, cov[i]));
                c32[i] = dst;
            }
            tex.SetPixels32(c32);
            tex.Apply(false, false);
            return tex;
        }

        /// <summary>
        /// A box of width 2r+1 has variance r(r+1)/3; solving r(r+1) = sigma² makes three passes
        /// total sigma². Sigma 6 gives r ≈ 5.52, rounded to 6.
        /// </summary>
        static int BoxRadius(float sigma) => Mathf.Max(0, Mathf.RoundToInt((Mathf.Sqrt(4f * sigma * sigma + 1f) - 1f) * 0.5f));
        static float[] Blur(float[] src, int r)
        {
            // Radius 0 returns an unblurred copy, so callers always get a new array.
            if (r < 1) return (float[])src.Clone();
            var a = (float[])src.Clone(); var b = new float[src.Length];
            // Ping-pongs between two buffers, horizontal into b then vertical back into a, three
            // times, so the result ends in a.
            for (int p = 0; p < 3; p++) { Box(a, b, r, true); Box(b, a, r, false); }
            return a;
        }
        static void Box(float[] s, float[] d, int r, bool horizontal)
        {
            for (int y = 0; y < TEX; y++)
                for (int x = 0; x < TEX; x++)
                {
                    float sum = 0f; int n = 0;
                    for (int i = -r; i <= r; i++)
                    {
                        int sx = horizontal ? x + i : x, sy = horizontal ? y : y + i;
                        // Samples past the edge are skipped and the average uses only in-range
                        // samples, so borders are not darkened by zero padding.
                        if (sx < 0 || sx >= TEX || sy < 0 || sy >= TEX) continue;
                        sum += s[sy * TEX + sx]; n++;
                    }
                    d[y * TEX + x] = n > 0 ? sum / n : 0f;
                }
        }
        static Color Over(Color dst, Color src)
        {
            // Source-over with straight (non-premultiplied) alpha; colour is un-premultiplied by
            // dividing by the result alpha.
            float a = src.a + dst.a * (1f - src.a);
            // Near-zero alpha returns clear rather than dividing by almost nothing.
            if (a <= 0.0001f) return Color.clear;
            return new Color(
                (src.r * src.a + dst.r * dst.a * (1f - src.a)) / a,
                (src.g * src.a + dst.g * dst.a * (1f - src.a)) / a,
                (src.b * src.a + dst.b * dst.a * (1f - src.a)) / a, a);
        }
    }
}
