using UnityEngine;
using UnityEngine.InputSystem;

namespace Swing.UnityPort
{
    /// <summary>
    /// New Input System → clean per-frame axes:
    ///   Left stick / WASD          → Move (camera-relative)
    ///   Right stick / mouse        → Look (delta for the orbit camera)
    ///   D-pad / arrows             → Trick direction
    ///   A / Space                  → Jump
    ///   X / X key                  → Punch
    ///   B / C                      → Kick
    ///   V                          → Web combo
    ///   LT / Q / RMB               → Left web
    ///   RT / E / LMB               → Right web
    ///   Left stick click / Shift   → Fight mode toggle
    ///   Right stick click          → View tap (tap) / slow time (hold)
    /// </summary>
    [DefaultExecutionOrder(-100)]
    public sealed class SwingInput : MonoBehaviour
    {
        // Right-stick click: a tap (released within TapSeconds) flips the
        // camera behind; held past the window it is slow time.
        public const float TapSeconds = 0.25f;
        bool _rsClickPrev, _rsVoid;
        float _rsHeldFor = -1f;

        // LB — a tap (released within TapSeconds) reloads.
        float _lbHeldFor = -1f;
        bool _lbPrev;

        public Vector2 Move { get; private set; }
        public Vector2 Look { get; private set; }

        /// <summary>Right stick after the dead zone, with small values zeroed — not blended with the mouse.</summary>
        public Vector2 RightStickRaw { get; private set; }
        Vector2 _rsRaw;

        /// <summary>+1 on period (.), -1 on comma (,), pressed this frame.</summary>
        public int FlickKey
        {
            get
            {
                var kb = Keyboard.current;
                return kb == null ? 0
                    : (kb.periodKey.wasPressedThisFrame ? 1 : 0)
                    - (kb.commaKey.wasPressedThisFrame ? 1 : 0);
            }
        }
        /// <summary>Left stick alone (dead-zoned), zero when there is no move input.</summary>
        public Vector2 PadMove { get; private set; }

        /// <summary>Look input size 0..1: set by mouse or right stick, decays each real frame.</summary>
        public float LookInputMag { get; private set; }
        Vector2 _padLs;

        // Wall run: Q / E, the triggers, or the mouse buttons.
        public bool WallRunLeftHeld { get; private set; }
        public bool WallRunRightHeld { get; private set; }
        public bool FreeRunHeld { get; private set; }
        bool _wallRunL, _wallRunR, _freeRun;

        public Vector2 Trick { get; private set; } // d-pad / arrow direction
        public bool JumpHeld { get; private set; }
        public bool JumpPressed { get; private set; } // edge, published in FixedUpdate
        public bool KickPressed { get; private set; }
        public bool PunchHeld { get; private set; }
        public bool KickHeld { get; private set; }
        public bool WebComboHeld { get; private set; }
        public float PadThrottle { get; private set; }
        public bool PadJumpHeld { get; private set; }
        public bool PoseModifierHeld { get; private set; }
        public int PoseFaceMask { get; private set; }
        public bool LeftWebHeld { get; private set; }
        public bool RightWebHeld { get; private set; }
        public bool ReelHeld { get; private set; }
        public bool FightHeld { get; private set; }
        // E, left mouse button or LB.
        public bool DriveByFireHeld { get; private set; }
        bool _driveByFire;
        public bool CarLockHeld { get; private set; }
        bool _carLock;
        float _carLockDownAt = -9f;   // fight-key tap timer
        /// <summary>Longest press on the fight key that still toggles the car lock.</summary>
        public const float CarLockClick = 0.3f;
        public bool StanceSwapHeld { get; private set; }
        public bool DetachPressed { get; private set; }
        public bool DpadUpPressed { get; private set; }
        public bool WeaponSwapPressed { get; private set; }
        // I key.
        public bool InvertPressed { get; private set; }
        public bool ReloadPressed { get; private set; }
        public bool ViewTapPressed { get; private set; }  // right-stick click released within TapSeconds
        // Right-stick click held past TapSeconds.
        public bool SlowTimeHeld { get; private set; }

        public bool PadYPressed { get; private set; }
        public bool InteractPressed { get; private set; }
        /// <summary>Eats the interact and pad-Y edges (and the weapon swap riding on pad Y) for the rest of this frame.</summary>
        public void ConsumeInteract() { InteractPressed = false; if (PadYPressed) { PadYPressed = false; WeaponSwapPressed = false; } }
        /// <summary>T / Y keys or pad Y, held.</summary>
        public bool InteractHeld { get; private set; }
        public bool MenuOpen { get; private set; }
        float _timeScaleBeforeMenu = 1f;
        public bool SettingsOpen { get; private set; }
        // Set by the character studio while it is open.
        public bool CharacterStudioActive { get; private set; }
        /// <summary>True while the studio's editor panel owns the input.</summary>
        public bool CharacterStudioEditorOwnsInput { get; private set; }
        public bool CharacterStudioPaintMode { get; private set; }
        public void SetCharacterStudioInput(bool active, bool editorOwnsInput, bool paintMode)
        {
            CharacterStudioActive = active;
            CharacterStudioEditorOwnsInput = active && editorOwnsInput;
            CharacterStudioPaintMode = active && paintMode;
            // Only the editor or paint mode clear motion and edges and free the cursor; merely
            // being active leaves them alone. Both flags read false whenever the studio is
            // inactive.
            if (active && (editorOwnsInput || paintMode))
            {
                Move = Vector2.zero;
                PadMove = Vector2.zero;
                _jumpEdgePending = false;
                JumpPressed = false;
                _kickEdgePending = false;
                KickPressed = false;
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
        }

        public void SetSettingsOpen(bool open)
        {
            // Repeated calls with the same state do nothing, so the cursor is freed only on the
            // opening transition.
            if (open == SettingsOpen) return;
            SettingsOpen = open;
            if (!open) return;
            // Melee/jump latches from before the covered frames must not
            // fire when the menu closes.
            _jumpEdgePending = false; JumpPressed = false; _kickEdgePending = false; KickPressed = false;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        /// <summary>Drops fight mode.</summary>
        public void ClearFightLatch() { _fightLatch = false; FightHeld = false; }
        public void SetFightLatch(bool on) { _fightLatch = on; FightHeld = on; }
        bool _fightLatch;
        bool _fightPrev;
        float _edgesHeldUntil = -1f;

        // Drops jump/kick edges for `seconds` of unscaled time from now.
        public void HoldJumpKick(float seconds = TapSeconds)
        {
            // Uses unscaled time so the hold still expires while time is slowed or paused.
            _edgesHeldUntil = Time.unscaledTime + seconds;
            _jumpEdgePending = false; JumpPressed = false;
            _kickEdgePending = false; KickPressed = false;
        }

        // Swallows the current jump press until the jump key is released.
        bool _jumpEaten;
        public void EatJump() { _jumpEaten = true; _jumpEdgePending = false; JumpPressed = false; }

        public void SetMenuOpen(bool open)
        {
            if (open == MenuOpen) return;
            MenuOpen = open;
            // Closing restores the saved scale only outside a network room, where opening had
            // paused time.
            if (!open) { if (!SwingNet.InRoom) Time.timeScale = _timeScaleBeforeMenu; return; }
            // Drop this latch cycle's jump/kick edges while the menu is up.
            _jumpEdgePending = false; JumpPressed = false;
            _kickEdgePending = false; KickPressed = false;
            // A time scale of zero is saved as 1, so closing never restores a frozen game.
            _timeScaleBeforeMenu = Time.timeScale > 0f ? Time.timeScale : 1f;
            // A network game must not pause for one player's private menu.
            if (!SwingNet.InRoom) Time.timeScale = 0f;
        }

        void OnDisable()
        {
            // A scene unload while paused must not freeze Time.deltaTime at zero.
            if (MenuOpen) Time.timeScale = _timeScaleBeforeMenu;
        }

        void OnGUI() { if (MenuOpen) SwingHud.Tag("photo", "PHOTO PAUSE", SwingUI.Ink); }

        void FixedUpdate()
        {
            // Edges latched in Update are published here, once per fixed step, so physics code
            // sees each jump or kick press for exactly one step. Presses from several Update
            // frames before one fixed step collapse into one edge; if no fixed step runs between
            // frames, the pending flag simply waits.
            if (Time.unscaledTime < _edgesHeldUntil)
            {
                _jumpEdgePending = false;
                _kickEdgePending = false;
            }
            // JumpPressed is overwritten every fixed step, so an unconsumed press lasts only until
            // the next step.
            JumpPressed = _jumpEdgePending;
            _jumpEdgePending = false;
            KickPressed = _kickEdgePending;
            _kickEdgePending = false;
        }

        public bool ConsumeJumpPressed()
        {
            if (!JumpPressed) return false;
            JumpPressed = false;
            return true;
        }

        public void DropPendingJump()
        {
            _jumpEdgePending = false;
            JumpPressed = false;
        }

        bool _jumpPrev, _detachPrev, _dpadUpPrev, _weaponSwapPrev, _reloadPrev;
        bool _jumpEdgePending;
        bool _kickPrev;
        bool _kickEdgePending;
        bool _menuTogglePrev;

        /// <summary>Trigger travel past which a trigger counts as pressed.</summary>
        [Range(0.05f, 0.9f)]
        public float triggerSense = 0.3f;
        /// <summary>Logs punch/kick/web presses and the gamepad connecting or disconnecting.</summary>
        public bool logCombatInput = true;
        bool _logPunchPrev, _logKickPrev, _logWebPrev;
        bool _logPadSeen;  // last logged pad presence

        /// <summary>Mouse look scale.</summary>
        public static float MouseScale = 1f;

        /// <summary>Floor on the scoped pad look slowdown; the slowdown itself is the zoom's FOV ratio raised to scopeAimSlowdownCurve.</summary>
        [Tooltip("The FLOOR on scoped look sensitivity — the slowest it may ever get, however far you zoom — NOT the value reached at max zoom, which is derived from real magnification at the use site. 0.10 lets the 9.5x full-zoom case run at its true ~0.105 instead of being clamped short of it. Pad only; mouse look stays untouched.")]
        [Range(0.02f, 1f)] public float scopeAimSlowdown = 0.1f;
        [Tooltip("Exponent on the FOV ratio. 1 is physically exact — an angular input covers the same distance across the visible image at any zoom. Below 1 keeps more speed at high zoom; above 1 makes extreme zoom slower still.")]
        [Range(0.5f, 2f)] public float scopeAimSlowdownCurve = 1f;

        // Right-stick look scale.
        [Range(0.2f, 1.5f)] public float padLookScale = 1f;

        SwingSpiderSense _sense;
        SwingGunner _gunner;

        // Stick dead zone, rescaled to 0..1 outside it.
        static float Dz(float v, float d = 0.16f) => Mathf.Abs(v) < d ? 0f : (v - Mathf.Sign(v) * d) / (1f - d);

        bool _padYPrev;
        bool _interactPrev;

        // P toggles the pause menu.
        void ReadMenuToggle()
        {
            bool pressed = false;
            if (Keyboard.current != null) pressed |= Keyboard.current.pKey.isPressed;
            // Toggles on the press edge only, and never while the director, pause menu or a
            // home-screen text field has it.
            if (pressed && !_menuTogglePrev && !SwingDirector.On && !SwingPauseMenu.Up && !SwingHomeScreen.Typing)
                SetMenuOpen(!MenuOpen);
            _menuTogglePrev = pressed;
        }

        void Update()
        {
            ReadMenuToggle();

            var moveAxes = Vector2.zero;
            _padLs = Vector2.zero;
            var lookDelta = Vector2.zero;
            var trickAxes = Vector2.zero;

            // Frame time in 60 fps units, clamped to 0.25..2. At 60 fps dt60 is 1 and the
            // magnitude keeps 0.55 of itself. At 240 fps it is still credited 0.25, keeping
            // 0.55^0.25 ≈ 0.86 per frame.
            var dt60 = Mathf.Clamp(Time.unscaledDeltaTime * 60f, 0.25f, 2f);
            // Decay at a fixed real-time rate.
            LookInputMag *= Mathf.Pow(0.55f, dt60);

            bool jumpHeld = false, padJumpHeld = false, poseModifierHeld = false,
                 poseNorth = false, poseEast = false,
                 punchHeld = false, kickHeld = false, webHeld = false,
                 poseKey1 = false, poseKey2 = false,
                 wallL = false, wallR = false, isHeld = false, fKeyDown = false;
            _driveByFire = false;
            bool stanceSwapHeld = false, detachPressed = false, dpadUpPressed = false,
                 invertHeld = false, weaponSwapPressed = false, reloadPressed = false;
            bool viewTapHeld = false, lb = false, padYHeld = false;
            var kb = Keyboard.current;
            if (kb != null)
            {
                moveAxes.x += (kb.dKey.isPressed ? 1f : 0f) - (kb.aKey.isPressed ? 1f : 0f);
                moveAxes.y += (kb.wKey.isPressed ? 1f : 0f) - (kb.sKey.isPressed ? 1f : 0f);
                jumpHeld |= kb.spaceKey.isPressed;
                poseModifierHeld |= kb.leftAltKey.isPressed || kb.rightAltKey.isPressed;
                poseNorth |= kb.spaceKey.isPressed; poseEast |= kb.cKey.isPressed;
                poseKey1 |= kb.digit1Key.isPressed;
                poseKey2 |= kb.digit2Key.isPressed;
                punchHeld |= kb.xKey.isPressed;
                kickHeld |= kb.cKey.isPressed; webHeld |= kb.vKey.isPressed;
                _wallRunL |= kb.qKey.isPressed; _wallRunR |= kb.eKey.isPressed;
                _freeRun |= kb.eKey.isPressed;
                wallL |= kb.qKey.isPressed; wallR |= kb.eKey.isPressed;
                isHeld |= kb.downArrowKey.isPressed;
                fKeyDown |= kb.leftShiftKey.isPressed || kb.rightShiftKey.isPressed;
                _driveByFire |= kb.eKey.isPressed
                    || (Mouse.current != null && Mouse.current.leftButton.isPressed);
                stanceSwapHeld |= kb.backquoteKey.isPressed;
                detachPressed |= kb.zKey.isPressed;
                weaponSwapPressed |= kb.gKey.isPressed;
                reloadPressed |= kb.rKey.isPressed;
                invertHeld |= kb.iKey.wasPressedThisFrame;
                // Escape frees the cursor.
                if (kb.escapeKey.wasPressedThisFrame && !MenuOpen)
                {
                    Cursor.lockState = CursorLockMode.None;
                    Cursor.visible = true;
                }
                trickAxes.y += (kb.upArrowKey.isPressed ? 1f : 0f) - (kb.downArrowKey.isPressed ? 1f : 0f);
                trickAxes.x += (kb.leftArrowKey.isPressed ? 1f : 0f) - (kb.rightArrowKey.isPressed ? 1f : 0f);
            }

            if (Mouse.current != null)
            {
                var m = Mouse.current;
                // Left button fires the right web, right button the left web.
                wallR |= m.leftButton.isPressed;
                wallL |= m.rightButton.isPressed;
                _wallRunL |= m.rightButton.isPressed;
                _wallRunR |= m.leftButton.isPressed;
                _freeRun |= m.leftButton.isPressed;
                // A left click locks the cursor for orbit look when nothing else owns it.
                if (!MenuOpen && !SettingsOpen && !CharacterStudioActive && !SwingHomeScreen.OnlineUp && !SwingPauseMenu.RoomUp && m.leftButton.wasPressedThisFrame && Cursor.lockState != CursorLockMode.Locked)
                {
                    Cursor.lockState = CursorLockMode.Locked;
                    Cursor.visible = false;
                }
                if (Cursor.lockState == CursorLockMode.Locked)
                {
                    var d = m.delta.ReadValue();
                    // Pixels become radians, then degrees. Horizontal uses 0.0025 rad/px and
                    // vertical 0.002, so 10 px across is about 1.43° and 10 px up is about 1.15°.
                    // The y sign flips so moving the mouse up looks up.
                    lookDelta.x += d.x * 0.0025f * Mathf.Rad2Deg * MouseScale;
                    lookDelta.y += -d.y * 0.002f * Mathf.Rad2Deg * MouseScale;
                    // Magnitude from the raw pixel delta, reaching 1 at 26 px of combined motion;
                    // 13 px gives 0.5. Max keeps the larger of this frame's motion and the decayed
                    // value.
                    LookInputMag = Mathf.Max(LookInputMag, Mathf.Min(1f, (Mathf.Abs(d.x) + Mathf.Abs(d.y)) / 26f));
                }
            }

            var pad = Gamepad.current;
            if (pad != null)
            {
                var rsRaw = pad.rightStick.ReadUnprocessedValue();
                // Each axis is dead-zoned separately, so a diagonal can keep one axis while the
                // other drops to zero.
                var ls = new Vector2(Dz(pad.leftStick.ReadUnprocessedValue().x), Dz(pad.leftStick.ReadUnprocessedValue().y));
                var rs = new Vector2(Dz(rsRaw.x), Dz(rsRaw.y));
                // The stick overwrites the magnitude rather than taking the max, so any stick
                // input replaces a larger decayed mouse value.
                if (rs.x != 0f || rs.y != 0f) LookInputMag = Mathf.Min(1f, rs.magnitude);
                moveAxes.x += ls.x; moveAxes.y += ls.y;
                _padLs = ls;

                var dt = Mathf.Clamp(Time.unscaledDeltaTime * 60f, 0.25f, 2f);
                // Spider-sense look multiplier, pad only.
                if (!_sense) _sense = Object.FindAnyObjectByType<SwingSpiderSense>();
                float senseMul = _sense != null && _sense.SenseOn ? _sense.senseLookMultiplier : 1f;

                // Scoped aim: the further the zoom, the slower the pad look —
                // FOV ratio ^ curve, floored at scopeAimSlowdown.
                if (_gunner == null) _gunner = GetComponent<SwingGunner>();
                float scopedSlowdown = 1f;
                if (_gunner != null && _gunner.Scoped && _gunner.aimCamera != null)
                {
                    // The ratio is 1 at a 76° field of view. At 8°, the ratio is ≈ 0.105; with
                    // curve 1 that is the slowdown, just above the 0.1 floor. The 0.0001 floor
                    // keeps Pow defined if the field of view reaches zero.
                    float zoomRatio = _gunner.aimCamera.fieldOfView / 76f;
                    scopedSlowdown = Mathf.Clamp(
                        Mathf.Pow(Mathf.Max(0.0001f, zoomRatio), scopeAimSlowdownCurve),
                        scopeAimSlowdown, 1f);
                }
                // Second threshold on the already rescaled stick, so RightStickRaw drops small
                // values that still reach Look.
                _rsRaw = new Vector2(Mathf.Abs(rs.x) > 0.16f ? rs.x : 0f,
                                     Mathf.Abs(rs.y) > 0.16f ? rs.y : 0f);
                // Only pad look is scaled by spider sense, scope zoom and padLookScale; the mouse
                // path above ignores them.
                lookDelta.x += rs.x * 0.058f * dt * senseMul * scopedSlowdown * padLookScale * Mathf.Rad2Deg;
                lookDelta.y += (-rs.y) * 0.045f * dt * senseMul * scopedSlowdown * padLookScale * Mathf.Rad2Deg;
                padJumpHeld |= pad.buttonSouth.isPressed;
                jumpHeld |= padJumpHeld;
                poseModifierHeld |= pad.rightShoulder.isPressed;
                poseNorth |= pad.buttonSouth.isPressed;
                poseEast |= pad.buttonEast.isPressed;
                punchHeld |= pad.buttonWest.isPressed;
                kickHeld |= pad.buttonEast.isPressed;
                weaponSwapPressed |= pad.buttonNorth.isPressed;
                lb = pad.leftShoulder.isPressed;
                viewTapHeld = pad.rightStickButton.isPressed;
                padYHeld = pad.buttonNorth.isPressed;
                wallL |= pad.leftTrigger.isPressed || pad.leftTrigger.ReadValue() > triggerSense;
                wallR |= pad.rightTrigger.isPressed || pad.rightTrigger.ReadValue() > triggerSense;
                _wallRunL |= pad.leftTrigger.isPressed || pad.leftTrigger.ReadValue() > triggerSense;
                _wallRunR |= pad.rightTrigger.isPressed || pad.rightTrigger.ReadValue() > triggerSense;
                _freeRun |= pad.rightTrigger.isPressed || pad.rightTrigger.ReadValue() > triggerSense;
                // Throttle is the analog trigger value, forced to 1 whenever the control reports
                // pressed.
                PadThrottle = Mathf.Max(pad.rightTrigger.ReadValue(), pad.rightTrigger.isPressed ? 1f : 0f);
                fKeyDown |= pad.leftStickButton.isPressed;
                _driveByFire |= pad.leftShoulder.isPressed;
                var dpad = pad.dpad.ReadValue();
                dpadUpPressed = dpad.y > 0.5f;
                trickAxes.y += dpad.y; trickAxes.x += -dpad.x;
                isHeld |= dpad.y < -0.5f;
            }

            // Holding the pose modifier with the gunner enabled takes over look and trick just as
            // the open radial does.
            bool driverGunHeld = SwingAbilityWheel.GunnerEnabled && poseModifierHeld && !MenuOpen && !SettingsOpen;
            if (SwingAbilityWheel.Open || driverGunHeld)
            {
                // The radial or a held gunner aim owns look and trick.
                lookDelta = Vector2.zero; trickAxes = Vector2.zero;
                LookInputMag = 0f; _rsRaw = Vector2.zero;
            }

            // The masks run in order: settings and the studio editor clear look too, while the
            // pause menu keeps look so the camera can still orbit.
            if (SettingsOpen)
            {
                moveAxes = Vector2.zero;
                lookDelta = Vector2.zero;
                trickAxes = Vector2.zero;
                jumpHeld = padJumpHeld = poseModifierHeld = false;
                poseNorth = poseEast = false;
                poseKey1 = poseKey2 = false;
                punchHeld = kickHeld = webHeld = false;
                wallL = wallR = isHeld = fKeyDown = stanceSwapHeld = false;
                detachPressed = dpadUpPressed = false;
                weaponSwapPressed = false; reloadPressed = false; invertHeld = false;
            }
            // The character studio's editor or paint mode must not drive the
            // live character behind it.
            if (CharacterStudioActive)
            {
                if (CharacterStudioEditorOwnsInput || CharacterStudioPaintMode)
                {
                    moveAxes = Vector2.zero;
                    trickAxes = Vector2.zero;
                    if (CharacterStudioEditorOwnsInput)
                        lookDelta = Vector2.zero;
                    jumpHeld = padJumpHeld = poseModifierHeld = false;
                    poseNorth = poseEast = false;
                    poseKey1 = poseKey2 = false;
                    punchHeld = kickHeld = webHeld = false;
                    wallL = wallR = isHeld = fKeyDown = stanceSwapHeld = false;
                    detachPressed = dpadUpPressed = false;
                    weaponSwapPressed = false; reloadPressed = false; invertHeld = false;
                }
            }
            // Pause menu: no walk, trick or strikes; look stays.
            if (MenuOpen)
            {
                moveAxes = Vector2.zero;
                trickAxes = Vector2.zero;
                jumpHeld = padJumpHeld = poseModifierHeld = false;
                poseNorth = poseEast = false;
                poseKey1 = poseKey2 = false;
                punchHeld = kickHeld = webHeld = false;
                wallL = wallR = isHeld = fKeyDown = stanceSwapHeld = false;
                detachPressed = dpadUpPressed = false;
                weaponSwapPressed = false; reloadPressed = false; invertHeld = false;
            }
            if (!SwingAbilityWheel.WebsEnabled)
            {
                // Webs switched off: no web, web combo or reel.
                wallL = wallR = false; webHeld = false; isHeld = false;
            }
            // Once eaten, jump stays suppressed every frame until no jump source is held; only
            // then does the flag clear.
            if (_jumpEaten)  // held until the jump key is released
            {
                if (jumpHeld) { jumpHeld = padJumpHeld = false; poseNorth = false; }
                else _jumpEaten = false;
            }

            Move = Vector2.ClampMagnitude(moveAxes, 1f);
            // PadMove is zero whenever combined move is zero, even if the stick alone was nonzero;
            // WASD cancelling a stick input can cause this.
            PadMove = moveAxes == Vector2.zero ? Vector2.zero : Vector2.ClampMagnitude(_padLs, 1f);
            Look = lookDelta;
            Trick = new Vector2(Mathf.Clamp(trickAxes.x, -1f, 1f), Mathf.Clamp(trickAxes.y, -1f, 1f));

            JumpHeld = jumpHeld;
            // The jump and kick edges are taken before the 1 and 2 keys fold into the pose flags,
            // so those keys never raise a jump or kick edge. Kick edges follow poseEast, which C
            // and pad East both set.
            if (jumpHeld && !_jumpPrev) _jumpEdgePending = true;
            if (poseEast && !_kickPrev) _kickEdgePending = true;
            if (poseKey1) { poseModifierHeld = true; poseNorth = true; }
            if (poseKey2) { poseModifierHeld = true; poseEast = true; }
            PadJumpHeld = padJumpHeld;
            if (logCombatInput)
            {
                // Logs only on a fresh press or a change in gamepad presence, not every frame a
                // button stays down.
                bool pressedNow = (punchHeld && !_logPunchPrev) || (kickHeld && !_logKickPrev) || (webHeld && !_logWebPrev);
                var logPad = Gamepad.current;
                bool padSeen = logPad != null;
                if (pressedNow || padSeen != _logPadSeen)
                {
                    Debug.Log($"[SWING] input punch={punchHeld} kick={kickHeld} web={webHeld} | " +
                              $"pad={(padSeen ? logPad.displayName : "NONE")} " +
                              $"north={(padSeen && logPad.buttonNorth.isPressed)} " +
                              $"west={(padSeen && logPad.buttonWest.isPressed)} " +
                              $"lt={(padSeen ? logPad.leftTrigger.ReadValue() : 0f):F2}");
                    _logPadSeen = padSeen;
                }
                _logPunchPrev = punchHeld; _logKickPrev = kickHeld; _logWebPrev = webHeld;
            }

            RightStickRaw = _rsRaw;

            // Wall runs drop while the menu is open.
            bool driveByMenuDrop = !wallL && !wallR && (_wallRunL || _wallRunR) && MenuOpen;
            WallRunLeftHeld = _wallRunL && !driveByMenuDrop;
            WallRunRightHeld = _wallRunR && !driveByMenuDrop;
            // The wall-run and free-run accumulators are OR'd by every device during the frame, so
            // they must be reset after publishing or a press would stick.
            _wallRunL = _wallRunR = false;
            FreeRunHeld = _freeRun && !MenuOpen;
            _freeRun = false;

            PunchHeld = punchHeld; KickHeld = kickHeld; WebComboHeld = webHeld;
            PoseModifierHeld = poseModifierHeld;
            // Bit 1 is north and bit 4 is east; bit 2 is never set here.
            PoseFaceMask = (poseNorth ? 1 : 0) | (poseEast ? 4 : 0);
            DetachPressed = detachPressed && !_detachPrev;
            DpadUpPressed = dpadUpPressed && !_dpadUpPrev;
            WeaponSwapPressed = weaponSwapPressed && !_weaponSwapPrev;

            {
                // Frame time is capped at 0.05 s for the tap timers, so a hitch cannot push a
                // quick release past TapSeconds. A 0.25 s window needs at least five credited
                // frames.
                float dt = Mathf.Min(Time.unscaledDeltaTime, 0.05f);
                bool reloadUp = SettingsOpen || MenuOpen
                             || (CharacterStudioActive && (CharacterStudioEditorOwnsInput || CharacterStudioPaintMode));
                {
                    bool reloadTap = false;
                    // −1 means no tap is armed. A press starts at 0, holding adds time, and a
                    // release within TapSeconds counts as a reload tap. A menu or editor resets
                    // the timer so a press spanning it never taps.
                    if (reloadUp) _lbHeldFor = -1f;
                    else if (lb && !_lbPrev) _lbHeldFor = 0f;
                    else if (lb && _lbHeldFor >= 0f) _lbHeldFor += dt;
                    else if (!lb && _lbPrev && _lbHeldFor >= 0f)
                    { reloadTap = _lbHeldFor <= TapSeconds; _lbHeldFor = -1f; }
                    _lbPrev = lb;
                    ReloadPressed = (reloadPressed && !_reloadPrev) || reloadTap;
                    ViewTapPressed = false;
                    bool reading = SwingDriver.Active || SwingBoats.AtHelm || SwingAircraft.Piloting;
                    // A click held when entering a vehicle is marked void. After leaving the
                    // vehicle it gives neither a tap nor slow time until it is released and
                    // pressed again.
                    if (reading)
                    {
                        // In a vehicle: no slow time, and a click held on the way in stays void.
                        SlowTimeHeld = false;
                        _rsVoid = viewTapHeld; _rsHeldFor = -1f;
                    }
                    else
                    {
                    if (viewTapHeld && !_rsClickPrev) { _rsHeldFor = 0f; _rsVoid = false; }
                    else if (viewTapHeld && _rsHeldFor >= 0f) _rsHeldFor += dt;

                    bool armed = !_rsVoid && _rsHeldFor >= 0f;
                    // A release after 0.2 s gives ViewTapPressed. A hold past 0.25 s turns on slow
                    // time instead, and its release gives no tap.
                    if (!viewTapHeld && _rsClickPrev && armed && _rsHeldFor <= TapSeconds)
                        ViewTapPressed = true;
                    SlowTimeHeld = viewTapHeld && armed && _rsHeldFor > TapSeconds;
                    if (!viewTapHeld) { _rsVoid = false; _rsHeldFor = -1f; }
                    }
                    _rsClickPrev = viewTapHeld;

                    PadYPressed = padYHeld && !_padYPrev;
                    _padYPrev = padYHeld;
                    // Interact: T / Y keys or pad Y.
                    bool interactHeld = false;
                    if (kb != null) interactHeld = kb.tKey.isPressed || kb.yKey.isPressed;
                    // Pad Y feeds interact, PadYPressed and the weapon swap at once, which is why
                    // ConsumeInteract clears all three.
                    if (Gamepad.current != null) interactHeld |= Gamepad.current.buttonNorth.isPressed;
                    InteractPressed = interactHeld && !_interactPrev;
                    InteractHeld = interactHeld;
                    _interactPrev = interactHeld;
                    DriveByFireHeld = _driveByFire;
                    LeftWebHeld = wallL;
                    RightWebHeld = wallR;
                    ReelHeld = isHeld;
                    if (fKeyDown && !_fightPrev)
                    {
                        // When cover takes the press, fight mode is cleared instead of toggled.
                        if (SwingCover.TakesPress()) _fightLatch = false;
                        else _fightLatch = !_fightLatch;
                    }
                    // A quick tap on the fight key also toggles the car gun lock.
                    if ((!SwingAbilityWheel.CarGunEnabled || MenuOpen || SettingsOpen))
                        _carLock = false;
                    else if (fKeyDown && !_fightPrev)
                        _carLockDownAt = Time.unscaledTime;
                    else if (!fKeyDown && _fightPrev
                             && Time.unscaledTime - _carLockDownAt < CarLockClick)
                        _carLock = !_carLock;
                    CarLockHeld = _carLock;
                    _fightPrev = fKeyDown;
                    // No fight mode while a menu or the studio owns input.
                    if (MenuOpen || SettingsOpen || CharacterStudioActive)
                    {
                        _fightLatch = false;
                    }
                    FightHeld = _fightLatch;
                    StanceSwapHeld = stanceSwapHeld;
                    InvertPressed = invertHeld;
                    // The previous-state fields update only after every edge above has been
                    // computed from them.
                    _jumpPrev = jumpHeld;
                    _kickPrev = poseEast;
                    _detachPrev = detachPressed;
                    _dpadUpPrev = dpadUpPressed;
                    _weaponSwapPrev = weaponSwapPressed;
                    _reloadPrev = reloadPressed;

                    // No gunfire or traversal may read through the drive loop's bodies.
                    MaskWhileDriving();
                }
            }
        }

        /// <summary>Zeroes the on-foot axes and edges while driving, sailing or flying.</summary>
        void MaskWhileDriving()
        {
            // Transitioning is included so input stays masked while entering or leaving a car as
            // well.
            if (!SwingDriver.Active && !SwingDriver.Transitioning
                && !SwingBoats.AtHelm && !SwingAircraft.Piloting) return;
            Move = Vector2.zero;  Trick = Vector2.zero;
            JumpHeld = false;     PadJumpHeld = false;
            PunchHeld = false;    KickHeld = false;
            WebComboHeld = false; PoseModifierHeld = false; PoseFaceMask = 0;
            LeftWebHeld = false;  RightWebHeld = false;
            ReelHeld = false;     FightHeld = false;
            StanceSwapHeld = false; _fightLatch = false;
            DetachPressed = false; DpadUpPressed = false; WeaponSwapPressed = false;
            ReloadPressed = false;
            // Clearing _interactPrev means a button still held on leaving the vehicle fires
            // InteractPressed on the next frame.
            InteractPressed = false; InteractHeld = false; _interactPrev = false;
            JumpPressed = false;  KickPressed = false;
            _jumpEdgePending = false; _kickEdgePending = false;
        }
    }
}
