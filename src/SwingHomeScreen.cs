/*
 * Runs the title screen as one MonoBehaviour: it picks a play mode from the cards, the story save
 * slots, the account form, a yes/no page and the PLAY ONLINE flow, and it also drives the camera.
 * Update reads keyboard, mouse and gamepad and dispatches on the current page. OnGUI draws that
 * same page and records the hit rectangles (cards, list rows, online rows, chips, strip) that the
 * next Update tests the mouse against. LateUpdate orbits the camera round the player while Active,
 * then swoops it to the play camera after Enter and disables the component. Static members expose
 * Active, Chosen and HudSuppressed to other scripts, and QuitToHome runs StandDown and then Arrive
 * through SwingSaveGame.ToHome to bring the screen back.
 */
using System;
using System.Collections;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Swing.UnityPort
{
    /// <summary>
    /// The title screen: the cards, the save slots, sign-in, ask-are-you-sure,
    /// and the PLAY ONLINE screen.
    /// </summary>
    [DefaultExecutionOrder(200)]                          // after the input script
    public sealed class SwingHomeScreen : MonoBehaviour
    {
        /// <summary>
        /// The mode the player left the menu in, stored in Chosen. Navigate maps the SANDBOX,
        /// CAMERA and SPACE cards straight to Enter, the online page enters Multiplayer through
        /// GoIn, and a story slot sets Story in EnterDirect.
        /// </summary>
        public enum Mode { None = 0, Sandbox = 1, Test = 2, Multiplayer = 3, Camera = 4, Space = 5, Story = 6 }
        /// <summary>
        /// Sub-states of the PLAY ONLINE page. BuildORows turns the current one into the list of
        /// rows, and OnlineBack steps from each one to the level above.
        /// </summary>
        enum Online { Home = 0, Create = 1, Join = 2, Getting = 3, Trouble = 4 }
        /// <summary>
        /// Which page is on screen. Navigate and OnGUI both switch on it, so the input handling and
        /// the drawing always agree about the page.
        /// </summary>
        enum Page { Cards = 0, Slots = 1, Ask = 2, Account = 3, Online = 4 }

        /// <summary>
        /// A title card. A locked card still draws, but hovering does not select it and pressing on
        /// it does nothing.
        /// </summary>
        struct Card
        {
            /// <summary>
            /// Drawn along the bottom of the card. DrawCard picks the font size from its length.
            /// </summary>
            public string title;
            public string sub;
            public Color accent;
            /// <summary>
            /// Only Navigate and DrawCard read this. All seven cards in the table are currently
            /// unlocked.
            /// </summary>
            public bool locked;
        }

        /// <summary>
        /// One row of a list page, built by AddItem. The id is either an It* constant or a save
        /// slot number from 1 to 3.
        /// </summary>
        struct Item
        {
            /// <summary>
            /// ListAccept's default case treats any id that is not an It* constant as a slot
            /// number, so the It* values must stay clear of 1 to 3.
            /// </summary>
            public int id;
            public string title;
            public string sub;
            /// <summary>
            /// A short label drawn just after the title, such as LAST PLAYED. Empty means none.
            /// </summary>
            public string tag;
            /// <summary>
            /// When false, the row draws greyed out and ListAccept ignores it.
            /// </summary>
            public bool on;
            /// <summary>
            /// The row carries a START OVER button on its right. Focusing it with right or a hover
            /// sets _side.
            /// </summary>
            public bool side;
        }

        /// <summary>
        /// True from Awake until a mode is entered, and again after Arrive. Update, OnGUI and the
        /// menu camera all stop when it is false.
        /// </summary>
        public static bool Active { get; private set; }
        /// <summary>
        /// Stays Mode.None while the cards are up. Enter or EnterDirect set it, and QuitToHome
        /// reads it before Arrive resets it.
        /// </summary>
        public static Mode Chosen { get; private set; } = Mode.None;

        /// <summary>True while the cards are up or the camera is still swooping in.</summary>
        public static bool HudSuppressed { get; private set; } = true;

        /// <summary>
        /// The one live screen that the static entry points act on. Awake sets it, and OnDestroy
        /// clears it only if it still points here.
        /// </summary>
        static SwingHomeScreen _it;

        /// <summary>
        /// Back to the title cards from play. Returns false while a save is
        /// busy or the cards are already up.
        /// </summary>
        public static bool QuitToHome()
        {
            // Refuses when there is no screen, when the cards are already up, or while the save
            // system is busy. In each of these cases nothing is torn down.
            if (_it == null || Active || SwingSaveGame.Busy) return false;
            // Captured before the hand-off, because Arrive puts Chosen back to None and then uses
            // this value to reselect the card the player came from.
            var was = Chosen;
            var me = _it;
            // SwingSaveGame.ToHome gets StandDown and a closure that calls Arrive on this captured
            // instance, and its result is passed straight back.
            return SwingSaveGame.ToHome(me.StandDown, () => me.Arrive(was));
        }

        public static void LeaveCameraMode()
        {
            // Only the camera mode is changed, falling back to plain sandbox play. Any other mode
            // is left as it is.
            if (Chosen == Mode.Camera) Chosen = Mode.Sandbox;
        }

        public static bool BackStep()
        {
            // False tells the caller the title screen did not take the back press, so the caller
            // can handle it.
            if (_it == null || !Active) return false;
            // While a save is busy the press counts as handled, but nothing moves.
            if (SwingSaveGame.Busy) return true;
            return _it.StepBack();
        }

        public static void HideHud(bool hide)
        {
            // Read by other scripts. Arrive and Awake set it true, and the end of the swoop or
            // EnterDirect set it false.
            HudSuppressed = hide;
        }

        // ====================================================== the screen

        [Header("Menu camera — first frame, exported 2026-08-22")]
        public float menuFeetBack = 506f;
        /// <summary>
        /// Orbit pitch in degrees, used each time MenuPose resets the orbit. The starting distance
        /// is derived from it and menuFeetBack.
        /// </summary>
        public float startPitch = 44.4f;
        public float menuFov = 70f;
        public float aimHeight = 6.87f;
        public float menuYaw = -50.8f;
        /// <summary>
        /// The live orbit pitch. MenuPose overwrites it with startPitch whenever _orbitInit is
        /// false, and SteerOrbit keeps it between MinPitch and MaxPitch.
        /// </summary>
        float _pitch = 45f;

        [Header("City overview — K")]
        public float overviewDist = 1500f;
        /// <summary>
        /// The pitch K switches to. ToggleOverview saves the current pitch and distance first and
        /// puts them back on the second press.
        /// </summary>
        public float overviewPitch = 62f;

        /// <summary>
        /// -1 means the play camera's own field of view has not been captured yet. The first menu
        /// LateUpdate stores it before forcing menuFov, and the swoop or EnterDirect later put it
        /// back.
        /// </summary>
        float _rigFov = -1f;

        /// <summary>
        /// Scale between this screen's units and the units of the city height query and the
        /// apartment spawn point. Positions are multiplied by U before GroundHeightAt, its result
        /// is divided by U, and SpawnSource is divided by U.
        /// </summary>
        const float U = 6.76f;
        /// <summary>
        /// The red used for error text and for the trouble box on the online page.
        /// </summary>
        static readonly Color Alarm = new Color(1f, 0.45f, 0.4f);

        /// <summary>True while the title cards are up and nothing is playing yet.</summary>
        public static bool OnlineUp => Active && _it != null && _it._page == Page.Online;

        /// <summary>True while a text field on this screen has the keyboard.</summary>
        public static bool Typing => Active && _it != null && _it.TypingNow;

        /// <summary>
        /// The account form counts as typing whenever it is open (_acct &gt; 0), whether or not a
        /// field has focus. The online page counts only while an IMGUI control holds the keyboard.
        /// &amp;&amp; binds tighter than ||, so the two page tests stay separate.
        /// </summary>
        bool TypingNow => _page == Page.Account && _acct > 0 || _page == Page.Online && GUIUtility.keyboardControl != 0;

        /// <summary>The controller button glyphs while it is plugged in - one source (SwingPrompt).</summary>
        static bool _padLast { get => SwingPrompt.Pad; set => SwingPrompt.Pad = value; }

        // ------------------------------------------------------- online state

        string _codeIn = "";
        /// <summary>
        /// The name typed on the online home row. KeepName copies it into SwingNet.PlayerName when
        /// the player is not signed in.
        /// </summary>
        string _nameIn = "";
        /// <summary>
        /// The normalised code of the last knock. It is shown while getting in and on the trouble
        /// page, and Enter hands it to the world session.
        /// </summary>
        string _roomCode = "";
        /// <summary>
        /// A short problem key taken from SwingNet.DoorProblem, or "other" on timeout. It picks the
        /// trouble rows, the message and where Back goes.
        /// </summary>
        string _problem = "";
        /// <summary>
        /// A one-off message that replaces the page blurb and turns it red. Any new activation or
        /// edit clears it.
        /// </summary>
        string _say = "";
        float _setTod = 44f;                    // the colour of the sky in the room, 0..100
        /// <summary>
        /// Starts well in the past so the copy button does not show COPIED. The COPIED state lasts
        /// 1.5 s after each CopyCode.
        /// </summary>
        float _copiedAt = -9f;

        /// <summary>
        /// Row ids, in screen order, for the current online sub-state. _oi indexes this list, and
        /// _oRect holds the matching rectangles from the last draw.
        /// </summary>
        readonly System.Collections.Generic.List<int> _oRows = new System.Collections.Generic.List<int>(6);
        //  1 name  2 code  3 time  4 weather  5 create  6 join
        //  7 create-a-room  8 join-a-room  9 back  10 cancel  11 try-again  12 the other way in
        const int OName = 1, OCode = 2, OTime = 3, OWeather = 4, OCreate = 5, OJoin = 6,
                  OGoCreate = 7, OGoJoin = 8, OBack = 9, OCancel = 10, ORetry = 11, OOther = 12;
        /// <summary>
        /// Hit rectangles for the online rows, filled in by DrawOnline. BuildORows makes at most
        /// five rows, and both loops stop at the shorter of the two lengths.
        /// </summary>
        readonly Rect[] _oRect = new Rect[8];

        /// <summary>
        /// One chip rectangle per weather name. Its length is also the modulus when left and right
        /// step through the weather.
        /// </summary>
        readonly Rect[] _wxRect = new Rect[SwingWeather.Names.Length];

        /// <summary>
        /// MaxCode and MaxName cap both the text fields and the pad speller. The speller lets the
        /// caret reach index max-1 at most.
        /// </summary>
        const int MaxCode = 16;
        const int MaxName = 20;
        /// <summary>
        /// Repeat delay for held stick or key moves. At 0.18 s a held direction steps about five or
        /// six rows a second.
        /// </summary>
        const float RowSlowCd = 0.18f;
        /// <summary>
        /// Holding left or right on the time row moves it one unit every 0.05 s, so the full 0 to
        /// 100 sweep takes about five seconds.
        /// </summary>
        const float SliderCd = 0.05f;
        // Give up getting into a room after this long.
        const float GiveUpAfter = 30f;

        /// <summary>
        /// NewCode picks one of these words at random and adds a number from 10 to 99.
        /// </summary>
        static readonly string[] CodeWords =
        {
            "TIGER", "ROBIN", "OTTER", "PANDA", "EAGLE", "SHARK", "ZEBRA", "CAMEL", "RAVEN", "BISON", "COBRA",
            "HIPPO", "KOALA", "LLAMA", "MOOSE", "RHINO", "TAXI", "ROOF", "BRICK", "NEON", "METRO", "BRIDGE",
            "HARBOR", "TOWER", "PIGEON", "ANCHOR", "ROCKET", "COMET", "SUBWAY", "PIZZA", "BAGEL", "MAPLE"
        };

        /// <summary>
        /// The current online sub-state. OActivate, Knock, OnlineBack and the timeout check in
        /// NavigateOnline change it.
        /// </summary>
        Online _on;
        /// <summary>
        /// Seconds since the last knock. It drives the 30 s give-up, the 0.4 s select guard and the
        /// "still trying" text after 6 s.
        /// </summary>
        float _getT;
        /// <summary>
        /// The chosen weather chip index, passed to SwingWeather when the creator enters the room.
        /// </summary>
        int _setWx;
        /// <summary>
        /// Index into _oRows, kept in range by BuildORows and MoveRow.
        /// </summary>
        int _oi;                                // which row the cards have
        /// <summary>
        /// Counts down the repeat delay for pad rows, sliders and the pad speller.
        /// </summary>
        float _oCd;
        /// <summary>
        /// Whether the last knock was a create. Back, retry and IntoTheRoom depend on it.
        /// </summary>
        bool _creating;
        bool _padEdit;                          // the stick is spelling out the name/code
        /// <summary>
        /// True while the left button, first pressed on the sky strip, is held. The strip then
        /// follows the mouse.
        /// </summary>
        bool _dragTod;
        /// <summary>
        /// The pad speller's position within the field text.
        /// </summary>
        int _caret;
        string _wantField;                      // a field to focus once, when its row arrives
        /// <summary>
        /// Last mouse position, used to tell a real hover movement from a still pointer.
        /// </summary>
        Vector3 _oMouse;
        /// <summary>
        /// Set while drawing and cleared at the start of each DrawOnline. A zero width means the
        /// item is not on screen this pass.
        /// </summary>
        Rect _copyRect, _stripRect;

        /// <summary>
        /// Built lazily inside DrawBox, because GUI.skin is only usable during OnGUI.
        /// </summary>
        GUIStyle _fieldBig;

        /// <summary>
        /// A gradient texture shared by every instance and built once on first use.
        /// </summary>
        static Texture2D _skyStrip;
        /// <summary>
        /// A 128x1 strip of sky colours for the time slider. Pixel x samples SkyAt at its centre
        /// (x+0.5)/128, so pixel 0 reads about 0.004 and pixel 127 about 0.996. Clamp wrap stops
        /// the ends bleeding when the strip is stretched.
        /// </summary>
        static Texture2D SkyStrip
        {
            get
            {
                if (_skyStrip != null) return _skyStrip;
                _skyStrip = new Texture2D(128, 1, TextureFormat.RGBA32, false)
                { wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
                for (int x = 0; x < 128; x++)
                    _skyStrip.SetPixel(x, 0, SwingTimeOfDay.SkyAt((x + 0.5f) / 128f));
                _skyStrip.Apply();
                return _skyStrip;
            }
        }

        /// <summary>
        /// Turns the 0 to 100 time value into a clock string using four uneven spans. 0 to 18
        /// covers midnight to 6:00, 18 to 42 covers 6:00 to 12:00, 42 to 62 covers 12:00 to 18:00,
        /// and 62 to 100 covers 18:00 to midnight. For example, 44 gives 12 + 2/20*6 = 12.6 h,
        /// which is 756 minutes and reads "12:36   NOON".
        /// </summary>
        static string ClockOf(float tod)
        {
            float hours = tod <= 18f ? tod / 18f * 6f
                : tod <= 42f ? 6f + (tod - 18f) / 24f * 6f
                : tod <= 62f ? 12f + (tod - 42f) / 20f * 6f
                : 18f + (tod - 62f) / 38f * 6f;
            // The modulo folds a full 24 h back to 00:00, so a time of 100 reads 00:00 instead of
            // 24:00.
            int m = Mathf.RoundToInt(hours * 60f) % 1440;
            // The word comes from the raw 0 to 100 value, not from the hour. The spans are set
            // separately from the clock mapping above.
            string part = tod < 18f ? "NIGHT" : tod < 30f ? "DAWN" : tod < 40f ? "MORNING" : tod < 46f ? "NOON"
                : tod < 58f ? "AFTERNOON" : tod < 68f ? "SUNSET" : tod < 78f ? "DUSK" : "NIGHT";
            return (m / 60).ToString("00") + ":" + (m % 60).ToString("00") + "   " + part;
        }

        // ------------------------------------------------------------- portrait

        GameObject _pvRoot;            // everything the portrait owns, off-stage
        /// <summary>
        /// Holds the rig while its skin is applied. PortraitStop destroys it.
        /// </summary>
        SwingEnemyMesh _pvBody;        // the rig, while it is being dressed
        IEnumerator _pvSteps;          // still spinning up skin records
        bool _pvShown;                 // dressed, layered on, and ready to draw
        /// <summary>
        /// The portrait camera draws into this texture, and DrawOnline shows it once _pvShown is
        /// true.
        /// </summary>
        RenderTexture _pvRt;

        /// <summary>
        /// Far away from the city, so the portrait's lights and mesh sit well apart from the play
        /// area.
        /// </summary>
        static readonly Vector3 PortraitAt = new Vector3(-20000f, 400f, -20000f);
        /// <summary>
        /// The portrait camera and its lights cull to this one layer, so they see only the portrait
        /// figure.
        /// </summary>
        const int PortraitLayer = 6;

        void PortraitStart()
        {
            // Runs at most once per opening. A portrait that is already built is kept.
            if (_pvRoot) return;
            try
            {
                _pvRoot = new GameObject("~OnlinePortrait");
                _pvRoot.transform.position = PortraitAt;

                _pvBody = new SwingEnemyMesh();
                // If the rig cannot be built, everything made so far is torn down and no portrait
                // is shown.
                if (!_pvBody.Build(_pvRoot.transform)) { PortraitStop(); return; }
                // Hidden until the skin finishes applying. PortraitStep then moves it onto the
                // portrait layer and shows it.
                _pvBody.root.gameObject.SetActive(false);

                var look = SwingCharacterSkin.PlayerLook ?? SwingCharacterSkin.Load();
                // ApplySlowly returns an enumerator. PortraitStep advances it over several frames
                // instead of dressing the rig all at once.
                _pvSteps = SwingCharacterSkin.ApplySlowly(_pvBody.Rig, look);

                // 512x640 with a 24-bit depth buffer and 4x antialiasing. DrawOnline scales it
                // with crop into the side panel.
                _pvRt = new RenderTexture(512, 640, 24, RenderTextureFormat.ARGB32)
                { name = "OnlinePortrait", antiAliasing = 4 };

                var lensGo = new GameObject("Lens");
                lensGo.transform.SetParent(_pvRoot.transform, false);
                // Placed in front of the figure at about chest height and turned 180 degrees so it
                // looks back toward the rig's origin.
                lensGo.transform.localPosition = new Vector3(0f, 1.03f, 5.6f);
                lensGo.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
                var pvCam = lensGo.AddComponent<Camera>();
                pvCam.cullingMask = 1 << PortraitLayer;
                pvCam.clearFlags = CameraClearFlags.SolidColor;
                pvCam.backgroundColor = new Color(0.07f, 0.09f, 0.13f, 1f);
                pvCam.fieldOfView = 26f;
                pvCam.nearClipPlane = 0.3f;
                // The near and far clip of 0.3 to 12 bracket the figure about 5.6 units away and
                // drop everything beyond it.
                pvCam.farClipPlane = 12f;
                pvCam.renderingPath = RenderingPath.Forward;
                pvCam.allowHDR = false;
                pvCam.allowMSAA = true;
                // The low depth means this camera renders before the main camera, and it draws
                // only into its texture.
                pvCam.depth = -50f;
                pvCam.useOcclusionCulling = false;
                pvCam.targetTexture = _pvRt;

                // A warm key light high on one side and a weaker cool fill light on the other.
                Lamp(new Vector3(-2f, 2.6f, 3.2f), 3.2f, new Color(1f, 0.96f, 0.9f));
                Lamp(new Vector3(2.4f, 1.4f, 2.4f), 1.3f, new Color(0.75f, 0.85f, 1f));

                void Lamp(Vector3 at, float power, Color tint)
                {
                    var l = new GameObject("Lamp");
                    l.transform.SetParent(_pvRoot.transform, false);
                    l.transform.localPosition = at;
                    var lt = l.AddComponent<Light>();
                    lt.type = LightType.Point;
                    lt.range = 12f;
                    lt.intensity = power;
                    lt.color = tint;
                    // Just him: the same one layer the lens sees.
                    lt.cullingMask = 1 << PortraitLayer;
                    lt.renderMode = LightRenderMode.ForcePixel;
                }
            }
            catch (Exception e) { UnityEngine.Debug.LogException(e); PortraitStop(); }
        }

        void PortraitStep()
        {
            // Does nothing if no portrait was started or it was stopped.
            if (!_pvRoot) return;
            if (_pvSteps != null)
            {
                // Spends roughly 3 ms of each frame advancing the skin enumerator. A single step
                // can still run past that budget.
                var sw = Stopwatch.StartNew();
                try
                {
                    while (sw.Elapsed.TotalMilliseconds <= 3d)
                    {
                        // The enumerator has finished, so dressing is done. This happens once,
                        // after which _pvSteps is null.
                        if (!_pvSteps.MoveNext())
                        {
                            _pvSteps = null;
                            // Whole tree onto the portrait layer: the lens sees only that one.
                            foreach (var t in _pvBody.root.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = PortraitLayer;
                            _pvBody.root.gameObject.SetActive(true);
                            _pvShown = true;
                            break;
                        }
                        // A Waiting yield hands control back until the next frame even if time
                        // remains in the budget.
                        if (_pvSteps.Current == SwingCharacterSkin.Waiting) break;   // next frame
                    }
                }
                catch (Exception e) { UnityEngine.Debug.LogException(e); _pvSteps = null; }
            }
            // Once shown, the figure sways ±24 degrees on a sine of unscaled time, a full cycle
            // about every 11.4 s.
            if (_pvShown && _pvBody.root)
                _pvBody.root.localRotation = Quaternion.Euler(0f, Mathf.Sin(Time.unscaledTime * 0.55f) * 24f, 0f);
        }

        void PortraitStop()
        {
            // Every part is checked before it is torn down, so calling this again, or after a
            // failed start, is harmless.
            _pvShown = false;
            _pvSteps = null;
            _pvBody?.Destroy(); _pvBody = null;
            if (_pvRoot) Destroy(_pvRoot);
            _pvRoot = null;
            // The render texture is released before it is destroyed, then cleared, so a later
            // PortraitStart makes a new one.
            if (_pvRt) { _pvRt.Release(); Destroy(_pvRt); _pvRt = null; }
        }

        static string NewCode()
        {
            // Random.Range with ints excludes its upper bound, so the number is always two digits,
            // from 10 to 99.
            return CodeWords[UnityEngine.Random.Range(0, CodeWords.Length)] + UnityEngine.Random.Range(10, 100).ToString();
        }

        static string CodeOf(string typed)
        {
            // Normalising is left to SwingNet.NormalRoom. Knock treats an empty result as "no code
            // typed".
            return SwingNet.NormalRoom(typed);
        }

        void OpenOnline()
        {
            _page = Page.Online;
            // Every opening starts at the online home with no message or problem and the pad
            // speller off.
            _on = Online.Home;
            _say = "";
            _problem = "";
            _padEdit = false;
            _nameIn = SwingNet.PlayerName ?? "";
            BuildORows();
            // With no name and no account, focus starts on the name row at index 0. Otherwise it
            // starts at index 1, clamped to the row count.
            _oi = _nameIn.Length == 0 && !SwingOnline.SignedIn ? 0 : Mathf.Min(1, _oRows.Count - 1);
            // A signed-in player has no name row, so index 0 is already CREATE A ROOM.
            if (SwingOnline.SignedIn) _oi = 0;
            WantFieldFor();
            PortraitStart();
        }

        void KeepName()
        {
            // A signed-in player's name comes from the account, so the typed name is not stored.
            if (SwingOnline.SignedIn) return;
            string name = (_nameIn ?? "").Trim();
            // A blank or all-space entry leaves the previously saved name in place.
            if (name.Length > 0) SwingNet.PlayerName = name;
        }

        void CloseOnline()
        {
            // Arrive calls this too, when the page may not be Online. Then only the portrait,
            // keyboard focus and speller are reset.
            PortraitStop();

            if (_page == Page.Online)
            {
                KeepName();
                _page = Page.Cards;
                // Returning from the online page leaves the PLAY ONLINE card selected.
                _sel = CardMultiplayer;
            }

            GUIUtility.keyboardControl = 0;
            _padEdit = false;
        }

        void OnlineBack()
        {
            // Each back clears the message, ends pad spelling and takes the keyboard off any field
            // before moving up a level.
            _say = "";
            _padEdit = false;
            GUIUtility.keyboardControl = 0;

            switch (_on)
            {
                case Online.Home: CloseOnline(); return;
                case Online.Create:
                case Online.Join: _on = Online.Home; _oi = 0; break;
                // Backing out while getting in drops the pending knock and returns to whichever
                // form started it.
                case Online.Getting: SwingNet.Leave(); _on = _creating ? Online.Create : Online.Join; _oi = 0; break;
                case Online.Trouble:
                    // A "noroom" failure goes to the join form. Any other problem goes back to the
                    // form the knock came from.
                    _on = _problem == "noroom" ? Online.Join : _creating ? Online.Create : Online.Join;
                    _oi = 0; break;
            }

            BuildORows();
            // Clamps to the new row count, with zero as the floor when there are no rows.
            _oi = Mathf.Clamp(_oi, 0, Mathf.Max(0, _oRows.Count - 1));
            WantFieldFor();
        }

        void BuildORows()
        {
            // Called every frame from both NavigateOnline and DrawOnline. The rows always reflect
            // _on, the sign-in state and _problem as they are now.
            _oRows.Clear();
            switch (_on)
            {
                case Online.Home:
                    if (!SwingOnline.SignedIn) _oRows.Add(OName);   // a signed-in player is his own name
                    _oRows.Add(OGoCreate); _oRows.Add(OGoJoin); _oRows.Add(OBack);
                    break;
                case Online.Create:
                    _oRows.Add(OCode); _oRows.Add(OTime); _oRows.Add(OWeather); _oRows.Add(OCreate); _oRows.Add(OBack);
                    break;
                case Online.Join:
                    _oRows.Add(OCode); _oRows.Add(OJoin); _oRows.Add(OBack);
                    break;
                case Online.Getting:
                    _oRows.Add(OCancel);
                    break;
                case Online.Trouble:
                    // A missing room offers to create it, a taken one offers to join it, and a
                    // version mismatch offers only Back.
                    if (_problem == "noroom" || _problem == "taken") _oRows.Add(OOther);
                    else if (_problem != "version") _oRows.Add(ORetry);   // an update will not be fixed by asking again
                    _oRows.Add(OBack);
                    break;
            }
            // Keeps _oi valid when the list shrinks. For example, going from four home rows to the
            // single Cancel row moves _oi to 0.
            _oi = Mathf.Clamp(_oi, 0, Mathf.Max(0, _oRows.Count - 1));
        }

        /// <summary>
        /// Returns 0, which matches no row id, when _oi is out of range or there are no rows.
        /// </summary>
        int ORow => _oi >= 0 && _oi < _oRows.Count ? _oRows[_oi] : 0;
        bool OnAField => ORow == OName || ORow == OCode;

        // ------------------------------------------------------------ keyboard

        void WantFieldFor()
        {
            // The stick spells a field out, so the keyboard stays off it.
            if (_padLast && OnAField)
            {
                // While the pad is in use, no field takes the keyboard, so pad buttons cannot type
                // into it.
                GUIUtility.keyboardControl = 0;
                _wantField = null;
                return;
            }
            // The field is not focused straight away. The id is stored and DrawOnline focuses it
            // on the next Repaint.
            if (OnAField) { _wantField = ORow == OName ? "on_name" : "on_code"; return; }

            // Any other row takes the keyboard off every field, so W, S, Space and Backspace act
            // as menu keys again.
            GUIUtility.keyboardControl = 0;
            _wantField = null;
        }

        void MoveRow(int step)
        {
            // With no rows there is nothing to move to.
            if (_oRows.Count == 0) return;
            // Wraps both ways. With 4 rows and _oi 0, a step of -1 gives ((-1 % 4) + 4) % 4 = 3,
            // the last row.
            _oi = ((_oi + step) % _oRows.Count + _oRows.Count) % _oRows.Count;
            _padEdit = false;
            WantFieldFor();
        }

        void OActivate(int row)
        {
            // Any activation clears the previous message, so only a new one can show.
            _say = "";
            switch (row)
            {
                case OName:
                case OCode:
                    _wantField = row == OName ? "on_name" : "on_code";
                    break;
                case OGoCreate:
                case OGoJoin:
                    // Without an account a non-blank name is required before either form opens.
                    // Otherwise focus goes back to the name row with a message.
                    if (!SwingOnline.SignedIn)
                    {
                        KeepName();
                        if ((_nameIn ?? "").Trim().Length == 0 || SwingNet.PlayerName.Length == 0)
                        {
                            _say = "Type your name first.";
                            _oi = 0;
                            WantFieldFor();
                            break;
                        }
                        // The field is replaced with the stored, trimmed name.
                        _nameIn = SwingNet.PlayerName;
                    }
                    if (row == OGoCreate)
                    {
                        _on = Online.Create;
                        // A new room gets a fresh random code that the player can still edit.
                        _codeIn = NewCode();
                        // Start where the game is right now.
                        var it = FindFirstObjectByType<SwingTimeOfDay>();
                        // The sliders start at the live time of day when a time script exists, and
                        // at the menu time otherwise.
                        _setTod = it ? it.GetTOD() : MenuTod;
                        _setWx = SwingWeather.Mode;
                        // Index 3 is the CREATE row in the create list (code, time, weather,
                        // create), so one press creates with the defaults.
                        _oi = 3;
                    }
                    else { _on = Online.Join; _codeIn = ""; _oi = 0; }
                    BuildORows();
                    WantFieldFor();
                    break;
                case OCreate:
                    Knock(true);
                    break;
                case OJoin:
                    Knock(false);
                    break;
                case ORetry:
                    Knock(_creating);
                    break;
                case OOther:
                    if (_problem == "noroom")
                    {
                        _on = Online.Create;
                        // The code that turned up no room is carried into a create form,
                        // uppercased, with the same time and weather defaults as a fresh create.
                        _codeIn = _roomCode.ToUpperInvariant();
                        var it = FindFirstObjectByType<SwingTimeOfDay>();
                        _setTod = it ? it.GetTOD() : MenuTod;
                        _setWx = SwingWeather.Mode;
                        _oi = 3;
                        BuildORows();
                        WantFieldFor();
                        break;
                    }
                    // For "taken", the other way in is to join the same code.
                    Knock(false);
                    break;
                case OBack:
                case OCancel:
                    OnlineBack();
                    break;
            }
        }

        void Knock(bool create)
        {
            // Normalised before use. The code drawn later while getting in is this normalised
            // form.
            string code = CodeOf(_codeIn);
            if (code.Length == 0)
            {
                _say = "Type a room code first.";
                // An empty code sends focus back to row 0, which is the code field on both forms.
                _oi = 0;
                BuildORows();
                WantFieldFor();
                return;
            }
            // Drops text focus so the field stops taking keys once the knock is under way.
            GUIUtility.keyboardControl = 0;

            _creating = create;
            _roomCode = code;
            _problem = "";
            // Restarts the clock that drives the timeout, the select guard and the waiting text.
            _getT = 0f;
            _on = Online.Getting;
            _oi = 0;
            _padEdit = false;
            // The rows are rebuilt to the single Cancel row before the network call, so they are
            // already right if the call acts at once.
            BuildORows();

            // The state here is set before this call. NavigateOnline then polls SwingNet.Inside
            // and DoorProblem each frame for the result.
            SwingNet.Knock(code, create);
        }

        void GoIn()
        {
            GUIUtility.keyboardControl = 0;
            // The portrait is torn down before play starts, and the page reset means the next
            // return home lands on the cards with PLAY ONLINE selected.
            PortraitStop();
            _page = Page.Cards;
            _sel = CardMultiplayer;
            Enter(Mode.Multiplayer);
        }

        void IntoTheRoom()
        {
            // SwingNet is told the player is in before the room settings below are applied.
            SwingNet.Entered();

            // Only the person who made it sets the room's time and weather:
            // an arriving guest keeps what the room already has.
            if (!_creating) return;

            // Chip 0 only sets the weather mode. Any higher chip also sets weather state index
            // chip-1.
            SwingWeather.Mode = _setWx;
            if (_setWx > 0) SwingWeather.Set(_setWx - 1);
            var it = FindFirstObjectByType<SwingTimeOfDay>();
            if (it) it.SetTOD(_setTod);
        }

        void NavigateOnline()
        {
            float dt = Time.unscaledDeltaTime;
            // The portrait keeps dressing and swaying every frame the online page is up, whatever
            // the input.
            PortraitStep();
            _oCd = Mathf.Max(0f, _oCd - dt);

            if (_on == Online.Getting)
            {
                _getT += dt;
                // Getting in successfully ends the online page at once and starts play.
                if (SwingNet.Inside) { GoIn(); return; }

                string fx = SwingNet.DoorProblem;
                // With no reported problem, a missing network object or more than 30 s of waiting
                // counts as a generic "other" failure.
                if (fx.Length == 0 && (SwingNet.Instance == null || _getT > GiveUpAfter)) fx = "other";
                if (fx.Length > 0)
                {
                    _problem = fx;
                    // Leave is called on every failure, so a stale attempt does not go on after
                    // the trouble page shows.
                    SwingNet.Leave();
                    _on = Online.Trouble;
                    _oi = 0;
                }
            }

            // Rebuilt after any state change above, so the row hit tests below see the rows of the
            // new state.
            BuildORows();

            // While a field has the keyboard, letter keys belong to the text. Only the arrows, Tab
            // and Enter move or select.
            bool typing = GUIUtility.keyboardControl != 0;
            // The mouse must move more than 2 pixels (squared distance 4) to count, so small
            // jitter does not steal the highlight.
            bool mouseMoved = (Input.mousePosition - _oMouse).sqrMagnitude > 4f;
            // Non-short-circuit | so both inputs are read. Any key or mouse movement switches the
            // hint glyphs back to keyboard.
            if (Input.anyKeyDown | mouseMoved) _padLast = false;
            _oMouse = Input.mousePosition;

            int dUp = 0, dAcross = 0;
            bool selectKey = false, backKey = false;
            bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            if (Input.GetKeyDown(KeyCode.UpArrow) || (!typing && Input.GetKeyDown(KeyCode.W))) dUp = -1;
            if (Input.GetKeyDown(KeyCode.DownArrow) || (!typing && Input.GetKeyDown(KeyCode.S))) dUp = 1;
            // Tab always moves rows, Shift+Tab backwards. DrawOnline eats the Tab event so no
            // field inserts it.
            if (Input.GetKeyDown(KeyCode.Tab)) dUp = shift ? -1 : 1;
            if (!typing)
            {
                // Held keys, not presses. Repeats are paced by _oCd further down.
                if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A)) dAcross = -1;
                if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D)) dAcross = 1;
                if (Input.GetKeyDown(KeyCode.Space)) selectKey = true;
                if (Input.GetKeyDown(KeyCode.Backspace)) backKey = true;
                if (_on == Online.Create && Input.GetKeyDown(KeyCode.C)) CopyCode();
            }
            // Enter selects even while typing, so a typed code can be submitted straight from its
            // field.
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) selectKey = true;
            // Ignore a select in the first moment of getting in.
            if (_on == Online.Getting && _getT < 0.4f) selectKey = false;

            // Input uses a bottom-left origin and IMGUI uses top-left. Flipping y matches the
            // rectangles recorded in OnGUI.
            Vector2 mp = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            bool click = Input.GetMouseButtonDown(0);
            // A click on the copy button copies and ends this frame's handling.
            if (click && _copyRect.width > 0f && _copyRect.Contains(mp)) { CopyCode(); return; }

            // Hover highlights; only an actual click acts.
            for (int r = 0; r < _oRows.Count && r < _oRect.Length; r++)
            {
                if (_oRect[r].width <= 0f || !_oRect[r].Contains(mp)) continue;
                int row = _oRows[r];
                bool isField = row == OName || row == OCode;
                // Hover never takes the highlight off the field being typed in.
                if (mouseMoved && !isField && !typing && r != _oi) { _oi = r; WantFieldFor(); }
                // Without a click, only the first row under the pointer is considered.
                if (!click) break;

                _oi = r;
                _padLast = false;
                if (isField)
                {
                    // A clicked field gets keyboard focus on the next Repaint, and nothing else
                    // happens this frame.
                    _wantField = row == OName ? "on_name" : "on_code";
                    return;
                }
                GUIUtility.keyboardControl = 0;
                if (row == OTime || row == OWeather) break;   // the slider underneath takes it
                OActivate(row);
                return;
            }

            // A press on the strip starts a drag, and the drag ends when the button is released or
            // the strip is no longer drawn.
            if (click && _stripRect.width > 0f && _stripRect.Contains(mp)) _dragTod = true;
            if (!Input.GetMouseButton(0) || _stripRect.width <= 0f) _dragTod = false;
            // The mouse x is mapped across the strip to 0 to 100. For example, a strip from 100 to
            // 500 with the mouse at 200 gives 25.
            if (_dragTod) _setTod = Mathf.Clamp(Mathf.InverseLerp(_stripRect.x, _stripRect.xMax, mp.x) * 100f, 0f, 100f);

            // A click on a chip picks that weather directly, whichever row has focus.
            if (click)
                for (int r = 0; r < _wxRect.Length; r++)
                    if (_wxRect[r].width > 0f && _wxRect[r].Contains(mp)) _setWx = r;

            var pad = Gamepad.current;
            if (pad != null)
            {
                // The d-pad and left stick are summed, so either one drives the same moves.
                Vector2 dv = pad.dpad.ReadValue() + pad.leftStick.ReadValue();
                bool padSelect = pad.buttonSouth.wasPressedThisFrame;
                bool padBack = pad.buttonEast.wasPressedThisFrame;
                // Stick movement beyond 0.5 or a face button switches the glyphs to the pad, the
                // reverse of the mouse check above.
                if (dv.sqrMagnitude > 0.25f | padSelect | padBack) _padLast = true;

                // The west button copies the code on the create form, matching the X glyph in the
                // hints.
                if (_on == Online.Create && pad.buttonWest.wasPressedThisFrame)
                {
                    _padLast = true;
                    CopyCode();
                }

                // While spelling, the pad edits only the field. This returns before back, row
                // moves, sliders or select are applied.
                if (_padEdit)
                {
                    PadEdit(dv, padSelect, padBack);
                    return;
                }

                // Stick up is positive y but the rows count downward, so up gives -1. Moves are
                // paced by RowSlowCd.
                if (_oCd <= 0f && Mathf.Abs(dv.y) > 0.5f)
                {
                    dUp = dv.y > 0f ? -1 : 1;
                    _oCd = RowSlowCd;
                }
                if (Mathf.Abs(dv.x) > 0.5f) dAcross = dv.x > 0f ? 1 : -1;
                if (padSelect)
                {
                    // South on a field starts spelling with the caret just past the last
                    // character, instead of selecting.
                    if (OnAField) { _padEdit = true; _caret = FieldText().Length; return; }
                    selectKey = true;
                }
                if (padBack) backKey = true;
            }

            // Back wins over moves, moves win over slider changes, and select comes last. Only one
            // of back or move acts per frame.
            if (backKey) { OnlineBack(); return; }

            if (dUp != 0) { MoveRow(dUp); return; }

            if (dAcross != 0 && _oCd <= 0f)
            {
                // The time moves one unit per SliderCd. The weather wraps, so left on the first
                // chip goes to the last.
                if (ORow == OTime) { _setTod = Mathf.Clamp(_setTod + dAcross, 0f, 100f); _oCd = SliderCd; }
                else if (ORow == OWeather) { _setWx = (_setWx + dAcross + _wxRect.Length) % _wxRect.Length; _oCd = RowSlowCd; }
            }

            if (selectKey)
            {
                int row = ORow;
                // Select on the join form's code field joins straight away. Other fields and
                // sliders just move to the next row.
                if (row == OCode && _on == Online.Join) OActivate(OJoin);
                else if (row == OName || row == OCode || row == OTime || row == OWeather) MoveRow(1);
                else OActivate(row);
            }
        }

        /// <summary>
        /// The text of whichever field row has focus, with null read as empty.
        /// </summary>
        string FieldText() => ORow == OName ? _nameIn ?? "" : _codeIn ?? "";

        // The stick spells the field out: up/down changes the letter under
        // the caret, left/right moves along.
        void PadEdit(Vector2 d, bool south, bool east)
        {
            // South or east only ends spelling. The field keeps what was spelled so far.
            if (south || east) { _padEdit = false; return; }         // enter / back: done
            if (_oCd > 0f) return;
            // The whole field is uppercased here, so spelling in the name field also uppercases
            // the rest of the name.
            string t = (FieldText()).ToUpperInvariant();
            int max = ORow == OName ? MaxName : MaxCode;
            // The caret may sit one past the end to append, but never at or past index max-1. A
            // 3-letter name with max 20 allows 0 to 3.
            _caret = Mathf.Clamp(_caret, 0, Mathf.Min(t.Length, max - 1));

            // Space, then A to Z, then 0 to 9: 37 characters cycled by up and down.
            const string Kept = " ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            if (Mathf.Abs(d.y) > 0.5f)
            {
                char c = _caret < t.Length ? t[_caret] : ' ';
                int k = Kept.IndexOf(c);
                // A character outside the set gives -1, which is treated as the space at index 0.
                // 'A' (1) goes up to 'B', and space (0) goes down to (0-1+37)%37 = 36, which is
                // '9'.
                k = (Mathf.Max(0, k) + (d.y > 0f ? 1 : -1) + Kept.Length) % Kept.Length;
                string s = _caret < t.Length
                    ? t.Substring(0, _caret) + Kept[k] + t.Substring(_caret + 1)
                    : t + Kept[k];
                // Trailing spaces are trimmed, so cycling the last character to space deletes it.
                // Spaces inside the text stay.
                s = s.TrimEnd();
                if (ORow == OName) _nameIn = s; else _codeIn = s;
                _oCd = 0.16f;
            }
            else if (Mathf.Abs(d.x) > 0.5f)
            {
                // The same upper limit as the clamp above, so right cannot move further than one
                // past the text.
                int end = Mathf.Min(t.Length, max - 1);
                _caret = Mathf.Clamp(_caret + (d.x > 0f ? 1 : -1), 0, end);
                _oCd = 0.2f;
            }
        }

        void CopyCode()
        {
            // The clipboard gets the normalised, uppercased code, the same form Knock would send.
            GUIUtility.systemCopyBuffer = CodeOf(_codeIn).ToUpperInvariant();
            _copiedAt = Time.unscaledTime;
        }

        void OnlineHeading(out string kicker, out string head, out string blurb, out bool alarm)
        {
            kicker = "PLAY ONLINE";
            // A pending message turns the blurb red, whichever sub-state is showing.
            alarm = _say.Length > 0;
            string code = _roomCode.ToUpperInvariant();

            switch (_on)
            {
                case Online.Create:
                    head = "CREATE A ROOM";
                    blurb = _say.Length > 0 ? _say : "Give your friend the code. The time and the weather are set here, once, for everyone in the room.";
                    break;
                case Online.Join:
                    head = "JOIN A ROOM";
                    blurb = _say.Length > 0 ? _say : "Type the code your friend gave you.";
                    break;
                case Online.Getting:
                    head = "GETTING IN";
                    // One to three dots, cycling 2.5 times a second.
                    string dots = new string('.', 1 + (int)(Time.unscaledTime * 2.5f) % 3);
                    // After 6 s the wording changes to say the server is slow, and the dots keep
                    // cycling.
                    blurb = (_getT > 6f ? "Still trying. The server is taking its time" :
                             _creating ? "Making room " + code : "Looking for room " + code) + dots;
                    break;
                case Online.Trouble:
                    head = "COULDN'T GET IN";
                    // On the trouble page the message sits in the red box drawn by DrawSaid
                    // instead of the blurb.
                    blurb = "";                                // the alarm box says it
                    break;
                default:
                    head = "PLAY ONLINE";
                    blurb = _say.Length > 0 ? _say : "Make a room and give a friend the code, or type the code they gave you.";
                    break;
            }
        }

        string TroubleSay()
        {
            // Maps each problem key to a sentence. "other" and any key not listed get the generic
            // try-again message.
            switch (_problem)
            {
                case "noroom": return "Nobody's in that room.";
                case "taken":  return "Somebody's already in that room.";
                case "full":   return "That room's full.";
                case "net":    return "Can't reach the server. Check your internet.";
                case "version": return "Your game is a different version from this room's. Get the latest from game-downloads.example/download.";
                default:       return "Something went wrong joining that room. Try again.";
            }
        }

        // ---------------------------------------------------------------- drawing

        // What the thing you are about to press does, named in that verb.
        string EnterSays()
        {
            // The label for the accept key: NEXT on rows that just move on, JOIN on the join
            // form's code field, and SELECT on buttons.
            switch (ORow)
            {
                case OName:
                case OTime:
                case OWeather:
                    return "NEXT";
                case OCode:
                    return _on == Online.Join ? "JOIN" : "NEXT";
                default:
                    return "SELECT";
            }
        }

        void OnlineHints(ref float x, float cy, System.Func<float, int> S)
        {
            // Each Hint call draws one key glyph and label and moves x right past it, so the order
            // here is the order on screen.
            Color cAccept = new Color(.35f, .72f, .4f), cBack = new Color(.82f, .30f, .30f);
            Color cMove = new Color(.35f, .55f, .85f);

            if (_padLast)
            {
                // While spelling, only the speller's own controls are shown.
                if (_padEdit)
                {
                    Hint(ref x, cy, "↑↓", "LETTER", cMove, S);
                    Hint(ref x, cy, "←→", "ALONG", cMove, S);
                    Hint(ref x, cy, SwingPrompt.Accept, "DONE", cAccept, S);
                    return;
                }
                // On a field, the pad's accept starts spelling, so its label says so instead of
                // NEXT.
                Hint(ref x, cy, SwingPrompt.Accept, OnAField ? "SPELL IT" : EnterSays(), cAccept, S);
                Hint(ref x, cy, SwingPrompt.Back, "BACK", cBack, S);
                if (ORow == OTime || ORow == OWeather) Hint(ref x, cy, "←→", "CHANGE", cMove, S);
                if (_on == Online.Create) Hint(ref x, cy, SwingPrompt.Key("X", "C"), "COPY CODE", new Color(.6f, .62f, .66f), S);
                return;
            }

            Hint(ref x, cy, "ENTER", EnterSays(), cAccept, S);
            Hint(ref x, cy, "ESC", "BACK", cBack, S);
            Hint(ref x, cy, "↑↓", "MOVE", cMove, S);
            if (ORow == OTime || ORow == OWeather) Hint(ref x, cy, "←→", "CHANGE", cMove, S);
            // C is a letter, so its hint only shows when no field has the keyboard. NavigateOnline
            // applies the same condition.
            if (_on == Online.Create && GUIUtility.keyboardControl == 0)
                Hint(ref x, cy, "C", "COPY CODE", new Color(.6f, .62f, .66f), S);
            Hint(ref x, cy, "CLICK", "SELECT", new Color(.6f, .62f, .66f), S);
        }

        void DrawOnline(float x, float y, float w, System.Func<float, int> S)
        {
            Event ev = Event.current;
            // Swallow Tab so no text field takes it: the rows move on it.
            if (ev.type == EventType.KeyDown && (ev.keyCode == KeyCode.Tab || ev.character == '\t'))
                ev.Use();

            // Rebuilt again here, because OnGUI runs several times per frame and the rows must
            // match what NavigateOnline used.
            BuildORows();
            float top = y;
            float gap = S(10f);
            // All hit rectangles are cleared first, so pieces not drawn in this state cannot catch
            // clicks.
            _copyRect = _stripRect = default;
            for (int i = 0; i < _wxRect.Length; i++) _wxRect[i] = default;
            for (int i = 0; i < _oRect.Length; i++) _oRect[i] = default;

            // A header block above the rows is drawn for the signed-in home, getting in and
            // trouble. Each one pushes the rows down by its height plus the gap.
            if (_on == Online.Home && SwingOnline.SignedIn)
            {
                DrawNameShown(new Rect(x, y, w, S(66f)), S);
                y += S(66f) + gap;
            }
            else if (_on == Online.Getting)
            {
                DrawGoing(new Rect(x, y, w, S(108f)), S);
                y += S(108f) + gap;
            }
            else if (_on == Online.Trouble)
            {
                y += DrawSaid(x, y, w, S) + gap;
            }

            // Rows are laid out top to bottom, and each one's rectangle is stored at the same
            // index as its id in _oRows for the next frame's hit tests.
            for (int r = 0; r < _oRows.Count && r < _oRect.Length; r++)
            {
                int row = _oRows[r];
                bool focused = r == _oi;
                float h;
                switch (row)
                {
                    case OName:
                        h = S(84f);
                        DrawBox(new Rect(x, y, w, h), "YOUR NAME", "on_name", ref _nameIn, MaxName, false, focused, S(22f), "TYPE YOUR NAME", S);
                        break;
                    case OCode:
                        bool joining = _on == Online.Join;
                        // The join form has a taller code box with larger type, and only the
                        // create form gets a copy button.
                        h = S(joining ? 132 : 108);
                        DrawBox(new Rect(x, y, w, h), "ROOM CODE", "on_code", ref _codeIn, MaxCode, !joining, focused, S(joining ? 56 : 44), "TYPE THE CODE", S);
                        break;
                    case OTime:
                        h = S(92f);
                        DrawTime(new Rect(x, y, w, h), focused, S);
                        break;
                    case OWeather:
                        h = S(78f);
                        DrawWeather(new Rect(x, y, w, h), focused, S);
                        break;
                    default:
                        Item item = OItem(row);
                        // Button rows with a subtitle are taller (66) than plain ones (46), the
                        // same as on the list pages.
                        h = item.sub.Length > 0 ? S(66f) : S(46f);
                        DrawItem(new Rect(x, y, w, h), default, item, focused, S);
                        break;
                }
                _oRect[r] = new Rect(x, y, w, h);
                y += h + gap;
            }

            // Give the focused field the keyboard - once, each time its row arrives.
            if (_wantField != null && ev.type == EventType.Repaint)
            {
                // Focusing only on Repaint, after the field has been declared this pass, means the
                // name lookup finds it.
                GUI.FocusControl(_wantField);
                _wantField = null;
            }

            // The portrait beside the menu, when there is room for it.
            float pw = S(300f);
            float px = x + w + S(36f);
            // The portrait panel shows only if it fits right of the menu with a 16 px margin.
            // Otherwise it is skipped.
            if (px + pw <= Screen.width - S(16f))
            {
                float ph = S(440f);
                Rect panel = new Rect(px, top, pw, ph);
                Fill(panel, new Color(0.05f, 0.06f, 0.08f, 0.9f));
                Frame(panel, new Color(1f, 1f, 1f, 0.14f), 1f);
                // The picture fills the panel except a 76-unit band at the bottom for the caption
                // and name.
                Rect pic = new Rect(panel.x + 1f, panel.y + 1f, panel.width - 2f, ph - S(76f));
                if (_pvShown && _pvRt) GUI.DrawTexture(pic, _pvRt, ScaleMode.ScaleAndCrop, false);
                GUI.Label(new Rect(panel.x + S(16f), pic.yMax + S(10f), pw - S(32f), S(16f)), "GOING IN AS",
                    St(S(11f), Blue, FontStyle.Bold, TextAnchor.UpperLeft));
                // The name shown is the account name when signed in, otherwise the typed name,
                // with "..." when empty.
                string who = SwingOnline.SignedIn ? SwingOnline.Name : _nameIn;
                GUI.Label(new Rect(panel.x + S(16f), pic.yMax + S(28f), pw - S(32f), S(30f)),
                    string.IsNullOrEmpty(who) ? "..." : who.ToUpperInvariant(),
                    St(S(22f), Ink, FontStyle.Bold, TextAnchor.UpperLeft));
            }
        }

        Item OItem(int row)
        {
            // Describes only the button rows. Field and slider rows are drawn separately. The
            // default covers BACK.
            switch (row)
            {
                case OGoCreate: return new Item { title = "CREATE A ROOM", sub = "Get a code to give your friends", on = true, tag = "" };
                case OGoJoin: return new Item { title = "JOIN A ROOM", sub = "A friend gave you a code", on = true, tag = "" };
                case OCreate: return new Item { title = "CREATE", sub = "Into the city, with this code", on = true, tag = "" };
                case OJoin: return new Item { title = "JOIN", sub = "Into your friend's city", on = true, tag = "" };
                case OCancel: return new Item { title = "CANCEL", sub = "", on = true, tag = "" };
                case ORetry: return new Item { title = "TRY AGAIN", sub = "", on = true, tag = "" };
                case OOther:
                    // "taken" offers to join the code and "noroom" offers to create it, matching
                    // what OActivate does for OOther.
                    if (_problem != "noroom")
                        return new Item { title = "JOIN IT", sub = "Go into " + _roomCode.ToUpperInvariant(), on = true, tag = "" };
                    return new Item { title = "CREATE THIS ROOM", sub = "Make " + _roomCode.ToUpperInvariant() + " yourself", on = true, tag = "" };
                default: return new Item { title = "BACK", sub = "", on = true, tag = "" };
            }
        }

        static void Panel(Rect r, bool focus, Color accent, System.Func<float, int> S)
        {
            // The shared panel look: a dark base, an accent-tinted top half, and a border that is
            // thicker and white when focused.
            Fill(r, new Color(0.05f, 0.06f, 0.08f, focus ? 0.95f : 0.84f));
            Fill(new Rect(r.x, r.y, r.width, r.height * 0.5f),
                new Color(accent.r * 0.25f, accent.g * 0.25f, accent.b * 0.25f, focus ? 0.55f : 0.3f));
            Frame(r, focus ? Color.white : new Color(1f, 1f, 1f, 0.14f), focus ? Mathf.Max(2f, S(3f)) : 1f);
            if (!focus) return;
            float len = S(22f);
            float t = Mathf.Max(3f, S(4f));
            // A focused panel gets an accent bracket at its top-left corner, drawn just outside
            // the panel.
            Fill(new Rect(r.x - t, r.y - t, len, t), accent);
            Fill(new Rect(r.x - t, r.y - t, t, len), accent);
        }

        void DrawBox(Rect r, string label, string id, ref string value, int most, bool copy, bool focus, int type, string empty, System.Func<float, int> S)
        {
            // Shared by the name and code fields. The edit is written back through the ref value.
            Panel(r, focus, Blue, S);
            GUI.Label(new Rect(r.x + S(16f), r.y + S(8f), r.width, S(16f)), label,
                St(S(11f), focus ? Ink : Dim, FontStyle.Bold, TextAnchor.UpperLeft));

            if (_fieldBig == null)
            {
                _fieldBig = new GUIStyle(GUI.skin.textField)
                { alignment = TextAnchor.MiddleLeft, wordWrap = false, richText = false, fontStyle = FontStyle.Bold };
                // The field background is removed so the dark box drawn under it shows through.
                _fieldBig.normal.background = _fieldBig.hover.background = _fieldBig.focused.background = _fieldBig.active.background = null;
                _fieldBig.normal.textColor = _fieldBig.hover.textColor = _fieldBig.focused.textColor = _fieldBig.active.textColor = Ink;
            }

            int pad = S(14f);
            // The one cached style is reset on every call, because each field passes its own font
            // size.
            _fieldBig.fontSize = type;
            _fieldBig.padding = new RectOffset(pad, pad, 0, 0);
            float copyW = copy ? S(96f) : 0f;
            // The text box leaves room on the right for the copy button plus an 8-unit gap when
            // the button is shown.
            Rect box = new Rect(r.x + pad, r.y + S(28f), r.width - 2f * pad - (copy ? copyW + S(8f) : 0f), r.height - S(38f));
            // Bool & and == bind tighter than ||. The underline shows when this field holds the
            // keyboard, or when the pad is spelling in the focused row.
            bool live = GUI.GetNameOfFocusedControl() == id || _padEdit & focus;
            Fill(box, new Color(0.02f, 0.02f, 0.03f, 0.92f));
            Frame(box, new Color(1f, 1f, 1f, focus ? 0.4f : 0.12f), 1f);
            if (live)
            {
                float t = Mathf.Max(2f, S(3f));
                Fill(new Rect(box.x, box.yMax - t, box.width, t), Blue);
            }
            // The placeholder is drawn before the field, so it sits under the field's transparent
            // background while the value is empty.
            if (string.IsNullOrEmpty(value))
                GUI.Label(new Rect(box.x + pad, box.y, box.width - 2f * pad, box.height), empty,
                    St(Mathf.Min(type, S(22f)), new Color(Dim.r, Dim.g, Dim.b, 0.55f), FontStyle.Bold, TextAnchor.MiddleLeft));

            // Named so that GUI.FocusControl and GetNameOfFocusedControl can find this field by
            // id.
            GUI.SetNextControlName(id);
            string typed = GUI.TextField(box, value ?? "", most, _fieldBig);
            if (typed != value)
            {
                // Code edits are uppercased as they are typed, names are kept as typed, and any
                // edit clears the message.
                value = id == "on_code" ? typed.ToUpperInvariant() : typed;
                _say = "";
            }

            if (_padEdit & focus && Event.current.type == EventType.Repaint)
            {
                string before = (value ?? "").Substring(0, Mathf.Min(_caret, (value ?? "").Length));
                // CalcSize includes the style's left and right padding, so taking 2*pad back off
                // leaves the left inset plus the width of the text before the caret.
                Fill(new Rect(box.x + pad + _fieldBig.CalcSize(new GUIContent(before)).x - 2f * pad, box.yMax - S(10f),
                    Mathf.Max(S(14f), type * 0.6f), Mathf.Max(2f, S(3f))), Color.white);
            }

            if (copy)
            {
                _copyRect = new Rect(box.xMax + S(8f), box.y, copyW, box.height);
                // The button turns green and reads COPIED for 1.5 s after each copy.
                bool copied = Time.unscaledTime - _copiedAt < 1.5f;
                Fill(_copyRect, copied ? new Color(0.14f, 0.4f, 0.22f, 0.95f) : new Color(0.12f, 0.13f, 0.16f, 0.95f));
                Frame(_copyRect, new Color(1f, 1f, 1f, _copyRect.Contains(Event.current.mousePosition) ? 0.6f : 0.22f), 1f);
                GUI.Label(_copyRect, copied ? "COPIED" : "COPY", St(S(12f), Ink, FontStyle.Bold, TextAnchor.MiddleCenter));
            }
        }

        void DrawNameShown(Rect r, System.Func<float, int> S)
        {
            Panel(r, false, Blue, S);
            GUI.Label(new Rect(r.x + S(16f), r.y + S(8f), r.width, S(16f)), "YOUR NAME",
                St(S(11f), Dim, FontStyle.Bold, TextAnchor.UpperLeft));
            // The account name is shown as plain text in place of the name field, because a
            // signed-in player cannot change it here.
            GUI.Label(new Rect(r.x + S(16f), r.y + S(26f), r.width - S(32f), S(32f)), SwingOnline.Name.ToUpperInvariant(),
                St(S(22f), Ink, FontStyle.Bold, TextAnchor.UpperLeft));
            GUI.Label(new Rect(r.x + S(16f), r.y + S(36f), r.width - S(32f), S(20f)), "From your account",
                St(S(12f), Dim, FontStyle.Normal, TextAnchor.UpperRight));
        }

        void DrawGoing(Rect r, System.Func<float, int> S)
        {
            Panel(r, false, Blue, S);
            GUI.Label(new Rect(r.x + S(16f), r.y + S(8f), r.width, S(16f)), "ROOM CODE",
                St(S(11f), Dim, FontStyle.Bold, TextAnchor.UpperLeft));
            GUI.Label(new Rect(r.x + S(16f), r.y + S(26f), r.width - S(32f), S(58f)), _roomCode.ToUpperInvariant(),
                St(S(44f), Ink, FontStyle.Bold, TextAnchor.MiddleLeft));

            Rect bar = new Rect(r.x + S(16f), r.yMax - S(16f), r.width - S(32f), Mathf.Max(2f, S(4f)));
            Fill(bar, new Color(1f, 1f, 1f, 0.12f));
            // A segment 28% of the bar wide sweeps across about every 1.43 s. It is clipped at
            // both ends so it slides in and out instead of jumping.
            float len = bar.width * 0.28f;
            float head = Mathf.Repeat(Time.unscaledTime * 0.7f, 1f) * (bar.width + len);
            float from = Mathf.Max(bar.x, bar.x + head - len);
            float to = Mathf.Min(bar.xMax, bar.x + head);
            if (to > from) Fill(new Rect(from, bar.y, to - from, bar.height), Blue);
        }

        float DrawSaid(float x, float y, float w, System.Func<float, int> S)
        {
            string said = TroubleSay();
            GUIStyle style = St(S(22f), Ink, FontStyle.Bold, TextAnchor.UpperLeft);
            style.wordWrap = true;
            float textW = w - S(32f);
            // Measures the wrapped message first, so the box grows to fit long messages.
            float textH = style.CalcHeight(new GUIContent(said), textW);
            Rect box = new Rect(x, y, w, S(36f) + textH + S(14f));
            Panel(box, false, Alarm, S);
            Fill(new Rect(box.x, box.y, Mathf.Max(3f, S(4f)), box.height), Alarm);
            GUI.Label(new Rect(box.x + S(16f), box.y + S(8f), textW, S(16f)), "ROOM " + _roomCode.ToUpperInvariant(),
                St(S(11f), Dim, FontStyle.Bold, TextAnchor.UpperLeft));
            GUI.Label(new Rect(box.x + S(16f), box.y + S(30f), textW, textH + S(4f)), said, style);
            // Returns the box height, which DrawOnline uses to move the rows below it down.
            return box.height;
        }

        void DrawTime(Rect r, bool focus, System.Func<float, int> S)
        {
            Panel(r, focus, Blue, S);
            GUI.Label(new Rect(r.x + S(16f), r.y + S(8f), r.width, S(16f)), "TIME OF DAY",
                St(S(11f), focus ? Ink : Dim, FontStyle.Bold, TextAnchor.UpperLeft));
            GUI.Label(new Rect(r.x, r.y + S(6f), r.width - S(16f), S(24f)), ClockOf(_setTod),
                St(S(16f), Ink, FontStyle.Bold, TextAnchor.UpperRight));
            // The strip rectangle is stored for NavigateOnline's drag test.
            _stripRect = new Rect(r.x + S(16f), r.y + S(40f), r.width - S(32f), S(30f));
            GUI.DrawTexture(_stripRect, SkyStrip, ScaleMode.StretchToFill, false);
            Frame(_stripRect, new Color(1f, 1f, 1f, 0.22f), 1f);
            // The marker sits at _setTod/100 across the strip. It is drawn black and then white,
            // one unit narrower, to give it an outline.
            float at = Mathf.Lerp(_stripRect.x, _stripRect.xMax, _setTod / 100f);
            float tw = Mathf.Max(3f, S(5f));
            Fill(new Rect(at - tw * 0.5f - 1f, _stripRect.y - S(5f), tw + 2f, _stripRect.height + S(10f)), new Color(0f, 0f, 0f, 0.7f));
            Fill(new Rect(at - tw * 0.5f, _stripRect.y - S(4f), tw, _stripRect.height + S(8f)), Color.white);
        }

        void DrawWeather(Rect r, bool focus, System.Func<float, int> S)
        {
            Panel(r, focus, Blue, S);
            GUI.Label(new Rect(r.x + S(16f), r.y + S(8f), r.width, S(16f)), "WEATHER",
                St(S(11f), focus ? Ink : Dim, FontStyle.Bold, TextAnchor.UpperLeft));
            string[] names = SwingWeather.Names;
            float gap = S(6f);
            // The width after the side insets and gaps is split evenly. With four names, a width
            // of 550 and a scale of 1 this gives (550-32-18)/4 = 125 per chip.
            float chipW = (r.width - S(32f) - gap * (names.Length - 1)) / names.Length;
            float chipH = S(34f);
            for (int i = 0; i < names.Length; i++)
            {
                Rect chip = new Rect(r.x + S(16f) + i * (chipW + gap), r.y + S(32f), chipW, chipH);
                // Each chip rectangle is stored for the click test in NavigateOnline.
                _wxRect[i] = chip;
                bool on = i == _setWx;
                Fill(chip, on ? new Color(Blue.r, Blue.g, Blue.b, 0.95f) : new Color(0.12f, 0.13f, 0.16f, 0.95f));
                Frame(chip, on ? Color.white : new Color(1f, 1f, 1f, chip.Contains(Event.current.mousePosition) ? 0.5f : 0.16f),
                    on ? Mathf.Max(1f, S(2f)) : 1f);
                GUI.Label(chip, names[i], St(S(12f), on ? Ink : Dim, FontStyle.Bold, TextAnchor.MiddleCenter));
            }
        }

        // ---------------------------------------------------------------- the cards

        SwingInput _input;
        /// <summary>
        /// Index into Cards. The grid in Navigate treats it as row * 3 + column.
        /// </summary>
        int _sel;
        /// <summary>
        /// Seven cards in three columns leave QUIT alone on the third row.
        /// </summary>
        const int CardColumns = 3;
        const int CardSandbox = 0;
        const int CardStory = 1;
        const int CardMultiplayer = 2;
        const int CardCamera = 3;
        const int CardSpace = 4;
        const int CardSettings = 5;
        const int CardQuit = 6;
        Vector3 _mousePrev;
        /// <summary>
        /// Repeat delay shared by card and list navigation. NavigateForm also counts it down for
        /// pad moves.
        /// </summary>
        float _navCd;
        SwingTimeOfDay _tod;
        /// <summary>
        /// The time of day the menu holds the world at while the cards are up.
        /// </summary>
        const float MenuTod = 44f;

        /// <summary>
        /// List item ids. They sit above the slot numbers 1 to 3, because ListAccept treats any
        /// other id as a slot.
        /// </summary>
        const int ItBack = 20;
        const int ItYes = 30;
        const int ItNo = 31;
        const int ItNewGame = 40;
        const int ItSignIn = 50;
        const int ItCreate = 51;
        const int ItOffline = 52;
        const int ItSignOut = 53;
        const int ItSubmit = 54;
        const int ItInfo = 55;

        /// <summary>
        /// The slot page is in "pick a game to overwrite" mode. It has no NEW GAME row, and every
        /// slot asks before it replaces.
        /// </summary>
        bool _replacing;
        /// <summary>
        /// 0 is the account choice list, 1 the sign-in form and 2 the create-account form.
        /// </summary>
        int _acct;
        /// <summary>
        /// Asks DrawFields to focus the name field once, on its next Repaint.
        /// </summary>
        bool _focusUser;
        /// <summary>
        /// The account page opens on its own at most once per screen.
        /// </summary>
        bool _acctAsked;
        /// <summary>
        /// Set when the player acts on the cards. After that the account page no longer opens on
        /// its own.
        /// </summary>
        bool _touched;
        /// <summary>
        /// The player badge in the hint bar. A click on it opens the account page.
        /// </summary>
        Rect _badgeRect;
        GUIStyle _field;
        Page _page;
        /// <summary>
        /// Focused row on a list page. On the slot page it equals the slot number, because row 0 is
        /// NEW GAME.
        /// </summary>
        int _li;
        bool _side;
        /// <summary>
        /// The action behind YES on the ask page. It is cleared on every exit from that page.
        /// </summary>
        Action _askYes;
        /// <summary>
        /// The page and row the ask page returns to, for both YES and NO.
        /// </summary>
        Page _askBack;
        int _askBackLi;
        /// <summary>
        /// The player's facing, captured on the first Update that finds the motor. PlaceHome turns
        /// the player back to it.
        /// </summary>
        float _homeYaw;
        bool _homeYawSet;
        /// <summary>
        /// Frames left before PlaceHome runs. 0 means nothing is pending.
        /// </summary>
        int _placeFrames;
        /// <summary>
        /// Failed placement attempts since the last Arrive, capped at 30.
        /// </summary>
        int _placeTries;

        /// <summary>
        /// The swoop from the menu orbit to the play camera takes 2.2 s of unscaled time.
        /// </summary>
        const float SwoopDur = 2.2f;
        /// <summary>
        /// The menu camera keeps at least this height above the ground below it.
        /// </summary>
        const float CamClearance = 2.5f;
        bool _swooping;
        float _swoopT;
        Vector3 _swoopFrom;
        Quaternion _swoopFromRot;
        /// <summary>
        /// The swoop start is fixed once, on the first swoop frame, from the menu orbit.
        /// </summary>
        bool _swoopFromSet;
        Vector3 _dest;
        Quaternion _destRot;
        /// <summary>
        /// The swoop target is first taken from the camera's pose on the first swoop frame, then
        /// eased each frame.
        /// </summary>
        bool _destSet;
        Transform _cam;
        SwingPlayerMotor _motor;

        /// <summary>
        /// Orbit limits applied by SteerOrbit. The distance limit rises to overviewDist while the
        /// overview is on.
        /// </summary>
        const float MinPitch = 8f;
        const float MaxPitch = 82f;
        const float MinDist = 12f;
        const float MaxDist = 420f;
        float _yaw;
        float _dist;
        /// <summary>
        /// When false, MenuPose reloads yaw, pitch and distance from the inspector values. Reset
        /// and Arrive clear it.
        /// </summary>
        bool _orbitInit;
        bool _overview;
        /// <summary>
        /// Pitch and distance from before the overview, restored when K is pressed again.
        /// </summary>
        float _savedPitch;
        float _savedDist;
        Vector3 _lastMouse;
        Camera _camC;

        /// <summary>
        /// Static textures built on first use and shared by every instance.
        /// </summary>
        static Texture2D _px;
        static Texture2D _scrim;
        static Texture2D _ring;

        string _user = "";
        string _pass = "";
        string _askTitle = "";
        string _askSub = "";
        readonly System.Collections.Generic.List<Item> _items = new System.Collections.Generic.List<Item>(5);

        /// <summary>
        /// Card hit rectangles from the last OnGUI. Each page clears the ones it does not draw.
        /// </summary>
        static readonly Rect[] _cardRect = new Rect[7];
        static readonly Color Red = new Color(0.83f, 0.16f, 0.19f);
        static readonly Color Blue = new Color(0.16f, 0.42f, 0.72f);
        static readonly Color Grey = new Color(0.18f, 0.19f, 0.22f);
        static readonly Color Ink = new Color(0.96f, 0.97f, 0.98f);
        static readonly Color Dim = new Color(0.62f, 0.65f, 0.7f);
        /// <summary>
        /// The order must match the Card* constants, because _sel indexes this table and Navigate
        /// compares it with them.
        /// </summary>
        static readonly Card[] Cards =
        {
            new Card { title = "SANDBOX", sub = "Explore the full city", accent = Red, locked = false },
            new Card { title = "STORY", sub = "Your saved games", accent = new Color(0.88f, 0.55f, 0.16f), locked = false },
            new Card { title = "PLAY ONLINE", sub = "With a friend", accent = Blue, locked = false },
            new Card { title = "CAMERA", sub = "Film your recordings", accent = new Color(0.66f, 0.42f, 1f), locked = false },
            new Card { title = "SPACE", sub = "The ship and the stars", accent = new Color(0.55f, 0.82f, 1f), locked = false },
            new Card { title = "SETTINGS", sub = "Controls, sound, picture", accent = new Color(0.6f, 0.62f, 0.66f), locked = false },
            new Card { title = "QUIT", sub = "Back to the desktop", accent = new Color(0.42f, 0.44f, 0.49f), locked = false },
        };
        /// <summary>
        /// Room for six rows. The longest list is the slot page's five (new game, three slots,
        /// back).
        /// </summary>
        static readonly Rect[] _listRect = new Rect[6];
        static readonly Rect[] _sideRect = new Rect[6];

        void Awake()
        {
            // The screen is up from the very first frame, so other scripts reading Active or
            // HudSuppressed see the menu before Start runs.
            _it = this;
            Active = true;
            HudSuppressed = true;
            Chosen = Mode.None;
        }

        void Start()
        {
            // The input script is told a menu is open while the cards are up. The swoop end and
            // EnterDirect tell it otherwise.
            _input = FindFirstObjectByType<SwingInput>();
            if (_input) _input.SetSettingsOpen(true);
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            _tod = FindFirstObjectByType<SwingTimeOfDay>();
            // The world is set to the menu time as soon as the screen starts.
            HoldTod();
        }

        void HoldTod()
        {
            // During the intro cutscene the time is left alone.
            if (SwingIntroCutscene.Playing) return;
            if (!_tod) _tod = FindFirstObjectByType<SwingTimeOfDay>();
            // The time is written only when it differs, so the hold does not set it every frame.
            if (_tod && !Mathf.Approximately(_tod.GetTOD(), MenuTod)) _tod.SetTOD(MenuTod);
        }

        void Update()
        {
            // Once a mode has been entered, nothing here runs until Arrive turns the screen back
            // on.
            if (!Active) return;
            HoldTod();
            // Captured once, so later returns home face the player the way he first stood.
            if (!_homeYawSet && Motor)
            {
                _homeYaw = Motor.FacingYaw;
                _homeYawSet = true;
            }
            // The countdown is decremented only while positive. Arrive sets 3, so PlaceHome runs
            // on the third Update after it.
            if (_placeFrames > 0 && --_placeFrames == 0) PlaceHome();

            if (SwingCharacterEditor.Active) return;
            // The time hold and placement above still run, but while any of these overlays is up
            // the menu takes no input.
            if (SwingStudioIdent.Up || SwingSaveGame.Busy || SwingSettingsMenu.IsOpen || SwingStoryOpening.Choosing) return;

            // The account page opens on its own only for a signed-out player who has not declined
            // and has not yet used the cards.
            if (!_acctAsked && !_touched && _page == Page.Cards
                && SwingOnline.Status == SwingOnline.State.SignedOut && !SwingOnline.Declined)
            {
                _acctAsked = true;
                OpenAccount();
            }
            // A successful sign-in from the form returns to the cards and clears the password.
            if (_page == Page.Account && _acct > 0 && SwingOnline.SignedIn)
            {
                _acct = 0;
                _pass = "";
                _page = Page.Cards;
                GUIUtility.keyboardControl = 0;
            }
            ToggleOverview();
            Navigate();
        }

        void Navigate()
        {
            // The online page and the list pages each have their own handler. Only the cards page
            // continues below.
            if (_page == Page.Online) { NavigateOnline(); return; }
            if (_page != Page.Cards) { NavigateList(); return; }

            _navCd = Mathf.Max(0f, _navCd - Time.unscaledDeltaTime);

            Vector2 mp = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            // && binds tighter than ||: either Tab, or a click inside the badge, opens the account
            // page.
            bool account = Input.GetKeyDown(KeyCode.Tab) || Input.GetMouseButtonDown(0) && _badgeRect.Contains(mp);
            var pad = Gamepad.current;
            if (pad != null && pad.buttonNorth.wasPressedThisFrame) account = true;
            if (account)
            {
                _touched = true;
                OpenAccount();
                return;
            }

            float dx = 0f, dy = 0f;
            bool go = false;
            if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A)) dx--;
            if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D)) dx++;
            if (Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W)) dy--;
            if (Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S)) dy++;
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Space)) go = true;

            // Any key or mouse movement of more than 2 pixels switches the hints back to keyboard
            // glyphs.
            if (Input.anyKeyDown || (Input.mousePosition - _mousePrev).sqrMagnitude > 4f) _padLast = false;
            _mousePrev = Input.mousePosition;

            for (int i = 0; i < Cards.Length && i < _cardRect.Length; i++)
            {
                // Hit tests use the rectangles from the last OnGUI. Cleared ones have zero width
                // and are skipped.
                if (_cardRect[i].width <= 0f || !_cardRect[i].Contains(mp)) continue;
                if (!Cards[i].locked)
                {
                    _sel = i;
                    _padLast = false;
                }
                // A click on the card under the pointer acts as a press on it.
                if (!Input.GetMouseButtonDown(0) || Cards[i].locked) break;
                go = true;
                break;
            }

            pad = Gamepad.current;
            if (pad != null)
            {
                Vector2 dv = pad.dpad.ReadValue() + pad.leftStick.ReadValue();
                if (Mathf.Abs(dv.x) > 0.5f) dx += Mathf.Sign(dv.x);
                // Stick up is positive y but the grid rows count down, so the sign is flipped.
                if (Mathf.Abs(dv.y) > 0.5f) dy -= Mathf.Sign(dv.y);
                if (pad.buttonSouth.wasPressedThisFrame) go = true;
                if (dv.sqrMagnitude > 0.25f || pad.buttonSouth.wasPressedThisFrame || pad.buttonEast.wasPressedThisFrame) _padLast = true;
            }

            if (_navCd <= 0f && (dx != 0f || dy != 0f))
            {
                int col = _sel % CardColumns;
                int row = _sel / CardColumns;
                // Moves within the 3x3 grid are clamped, not wrapped. The last row index is
                // (7-1)/3 = 2.
                if (dx != 0f) col = Mathf.Clamp(col + (int)Mathf.Sign(dx), 0, CardColumns - 1);
                if (dy != 0f) row = Mathf.Clamp(row + (int)Mathf.Sign(dy), 0, (Cards.Length - 1) / CardColumns);
                int n = row * CardColumns + col;
                while (n >= Cards.Length && col > 0) n = row * CardColumns + --col;
                _sel = Mathf.Clamp(n, 0, Cards.Length - 1);
                _navCd = RowSlowCd;
            }

            if (!go) return;
            // Pressing any card counts as using the menu, which stops the account page opening on
            // its own.
            _touched = true;
            if (Cards[_sel].locked) return;

            if (_sel == CardMultiplayer) { OpenOnline(); return; }
            if (_sel == CardStory) { OpenStory(); return; }
            if (_sel == CardSettings)
            {
                if (SwingSettingsMenu.Instance) SwingSettingsMenu.Instance.OpenPanel();
                return;
            }
            if (_sel == CardQuit)
            {
                // Quitting always goes through the are-you-sure page first.
                Ask("QUIT SWING?", "See you in the city.", SwingSaveGame.Quit);
                return;
            }
            // The remaining cards enter play directly: CAMERA and SPACE to their modes, anything
            // else to sandbox.
            Enter(_sel == CardCamera ? Mode.Camera : _sel == CardSpace ? Mode.Space : Mode.Sandbox);
        }

        void Enter(Mode mode)
        {
            // Every mode except Story goes through SwingSaveGame.EnterFreePlay first.
            if (mode != Mode.Story) SwingSaveGame.EnterFreePlay();

            if (mode == Mode.Multiplayer)
            {
                var session = FindAnyObjectByType<SwingWorldSession>();
                SwingApartment.WantRoomFlats();
                // The world session gets the room code from the last knock before the player
                // enters.
                if (session) session.ApplyRoomCode(_roomCode);
            }
            else if (mode == Mode.Test)
            {
                SwingTestEnvironment.Activate();
            }

            // Chosen is set before the space and room calls below, so they already see the new
            // mode.
            Chosen = mode;
            if (mode == Mode.Space) SwingSpace.EnterSpaceMode();
            if (mode == Mode.Multiplayer) IntoTheRoom();

            // Turning Active off stops the menu drawing. The next LateUpdate starts the swoop from
            // the current orbit.
            Active = false;
            _swooping = true;
            _swoopT = 0f;
            _swoopFromSet = false;
            _destSet = false;
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
        }

        // ---------------------------------------------------------------- the lists

        void AddItem(int id, string title, string sub, bool on, string tag = "", bool side = false)
        {
            // Null subtitles and tags become empty strings, because the drawing code reads their
            // Length.
            _items.Add(new Item { id = id, title = title, sub = sub ?? "", on = on, tag = tag ?? "", side = side });
        }

        void BuildItems()
        {
            _items.Clear();
            // Rebuilt every frame from live save and account state, so the rows follow changes
            // made elsewhere.
            if (_page == Page.Slots)
            {
                if (!_replacing)
                {
                    int empty = EmptySlot();
                    // The subtitle names the lowest empty slot, or warns that picking one will
                    // replace a game.
                    AddItem(ItNewGame, "NEW GAME",
                        empty > 0 ? "A new story, in Slot " + empty : "Every slot has a game: pick one to replace", true);
                }
                for (int slot = 1; slot <= 3; slot++)
                {
                    SwingSaveGame.Data data = SwingSaveGame.Peek(slot);
                    string sub = data == null ? "Empty  ·  a new game starts here"
                        : _replacing ? "Replace  ·  " + SwingSaveGame.Describe(data)
                        : SwingSaveGame.Describe(data);
                    AddItem(slot, "SLOT " + slot, sub, true,
                        data != null && slot == SwingSaveGame.Current ? "LAST PLAYED" : "", data != null && !_replacing);
                }
                AddItem(ItBack, "BACK", "", true);
            }
            else if (_page == Page.Account)
            {
                SwingOnline.State state = SwingOnline.Status;
                if (_acct > 0)
                {
                    bool working = state == SwingOnline.State.Working;
                    // Both buttons are disabled while a request is working, so neither can be
                    // pressed twice.
                    AddItem(ItSubmit, working ? "ONE MOMENT…" : _acct == 1 ? "SIGN IN" : "CREATE ACCOUNT",
                        _acct == 1 ? "Enter works too" : "Password: 8+ with a capital, a number and a symbol", !working);
                    AddItem(ItBack, "BACK", "", !working);
                }
                else if (SwingOnline.SignedIn)
                {
                    AddItem(ItSignOut, "SIGN OUT", "Play as someone else, or offline", true);
                    AddItem(ItBack, "BACK", "", true);
                }
                else if (state == SwingOnline.State.Connecting || state == SwingOnline.State.Working)
                {
                    AddItem(ItInfo, "CONNECTING…", "", false);
                    AddItem(ItOffline, "PLAY OFFLINE", "", true);
                }
                else
                {
                    // When the servers cannot be reached, sign-in and create are shown greyed, and
                    // offline stays available.
                    bool reachable = state != SwingOnline.State.Offline;
                    AddItem(ItSignIn, "SIGN IN", reachable ? "Your name on the Top 10" : "The SWING servers can't be reached", reachable);
                    AddItem(ItCreate, "CREATE ACCOUNT", reachable ? "Any name and a password. You get a login ID" : "", reachable);
                    AddItem(ItOffline, "PLAY OFFLINE", "Sign in later from your name, bottom right", true);
                }
            }
            else if (_page == Page.Ask)
            {
                AddItem(ItYes, "YES", "", true);
                AddItem(ItNo, "NO", "", true);
            }

            // Keeps the focused row valid as the list changes length.
            _li = Mathf.Clamp(_li, 0, Mathf.Max(0, _items.Count - 1));
            // _side is dropped when the focused row has no START OVER button.
            if (_side && (_items.Count == 0 || !_items[_li].side)) _side = false;
        }

        void OpenAccount()
        {
            _page = Page.Account;
            _acct = 0;
            _li = 0;
            _side = false;
            // Every opening starts from the choice list with no old error shown.
            SwingOnline.ClearError();
        }

        void Submit()
        {
            // _acct picks between sign-in and sign-up with the same two fields. With _acct at 0
            // nothing is sent.
            if (_acct == 1) { SwingOnline.SignIn(_user, _pass); return; }
            if (_acct == 2) SwingOnline.SignUp(_user, _pass);
        }

        void OpenStory()
        {
            _page = Page.Slots;
            _side = false;
            _replacing = false;
            // Row n of the slot page is slot n, so this focuses the last-played slot, or NEW GAME
            // when there is none.
            _li = SwingSaveGame.Current > 0 ? SwingSaveGame.Current : 0;
        }

        void NavigateList()
        {
            BuildItems();
            // The form pages only take mouse and pad moves here, because the keyboard types into
            // the fields.
            if (_page == Page.Account && _acct > 0) { NavigateForm(); return; }

            _navCd = Mathf.Max(0f, _navCd - Time.unscaledDeltaTime);
            float dy = 0f, dx = 0f;
            bool go = false, back = false;
            if (Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W)) dy--;
            if (Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S)) dy++;
            if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A)) dx--;
            if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D)) dx++;
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Space)) go = true;
            if (Input.GetKeyDown(KeyCode.Backspace)) back = true;

            bool moved = (Input.mousePosition - _mousePrev).sqrMagnitude > 4f;
            if (Input.anyKeyDown | moved) _padLast = false;
            _mousePrev = Input.mousePosition;

            Vector2 mp = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            // Hovering moves focus only when the mouse really moved. A click both focuses and
            // activates, including the START OVER button.
            for (int i = 0; i < _items.Count && i < _listRect.Length; i++)
            {
                if (_listRect[i].width <= 0f || !_listRect[i].Contains(mp)) continue;
                bool onSide = _items[i].side && _sideRect[i].Contains(mp);
                if (moved) { _li = i; _side = onSide; }
                if (!Input.GetMouseButtonDown(0)) break;
                _li = i;
                _side = onSide;
                go = true;
                break;
            }

            var pad = Gamepad.current;
            if (pad != null)
            {
                Vector2 dv = pad.dpad.ReadValue() + pad.leftStick.ReadValue();
                if (Mathf.Abs(dv.y) > 0.5f) dy -= Mathf.Sign(dv.y);
                if (Mathf.Abs(dv.x) > 0.5f) dx += Mathf.Sign(dv.x);
                if (pad.buttonSouth.wasPressedThisFrame) go = true;
                if (pad.buttonEast.wasPressedThisFrame) back = true;
                if (dv.sqrMagnitude > 0.25f || pad.buttonSouth.wasPressedThisFrame || pad.buttonEast.wasPressedThisFrame) _padLast = true;
            }

            if (_navCd <= 0f && dy != 0f && _items.Count > 0)
            {
                // Up and down wrap round the list and leave the side button.
                _li = (_li + (int)Mathf.Sign(dy) + _items.Count) % _items.Count;
                _side = false;
                _navCd = RowSlowCd;
            }
            else if (_navCd <= 0f && dx != 0f && _items.Count > 0)
            {
                // Right moves to the side button only if the row has one. Left always returns to
                // the main row.
                _side = dx > 0f && _items[_li].side;
                _navCd = RowSlowCd;
            }

            // Back is handled before accept, so both in one frame go back.
            if (back) { StepBack(); return; }
            if (go) ListAccept();
        }

        void NavigateForm()
        {
            // The mouse position is still tracked so that a later hover test sees real movement.
            bool moved = (Input.mousePosition - _mousePrev).sqrMagnitude > 4f;
            _mousePrev = Input.mousePosition;
            Vector2 mp = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            for (int i = 0; i < _items.Count && i < _listRect.Length; i++)
            {
                if (_listRect[i].width <= 0f || !_listRect[i].Contains(mp)) continue;
                if (moved) _li = i;
                if (!Input.GetMouseButtonDown(0)) break;
                _li = i;
                ListAccept();
                return;
            }

            var pad = Gamepad.current;
            if (pad != null)
            {
                _navCd = Mathf.Max(0f, _navCd - Time.unscaledDeltaTime);
                // Pad up is positive, so focus moves to the row above. The move wraps and is paced
                // by RowSlowCd.
                float dy = pad.dpad.ReadValue().y + pad.leftStick.ReadValue().y;
                if (_navCd <= 0f && Mathf.Abs(dy) > 0.5f && _items.Count > 0)
                {
                    _li = (_li - (int)Mathf.Sign(dy) + _items.Count) % _items.Count;
                    _navCd = RowSlowCd;
                    _padLast = true;
                }
                if (pad.buttonEast.wasPressedThisFrame) { _padLast = true; StepBack(); return; }
                if (pad.buttonSouth.wasPressedThisFrame) { _padLast = true; ListAccept(); return; }
            }

            // Enter submits the form from either field. Keyboard Tab and typing are handled in
            // DrawFields.
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) Submit();
        }

        void ListAccept()
        {
            // Ignores an out-of-range focus and disabled rows.
            if (_li < 0 || _li >= _items.Count) return;
            Item item = _items[_li];
            if (!item.on) return;

            switch (item.id)
            {
                case ItBack:
                case ItNo:
                    StepBack();
                    return;
                case ItYes:
                    Action yes = _askYes;
                    _askYes = null;
                    // The previous page is restored before the YES action runs, so an action that
                    // changes page, such as StartNew, has the last word.
                    _page = _askBack;
                    _li = _askBackLi;
                    _side = false;
                    yes?.Invoke();
                    return;
                case ItSignIn:
                case ItCreate:
                    // Opens the form for the chosen action with empty fields and the name field
                    // focused.
                    _acct = item.id == ItSignIn ? 1 : 2;
                    _user = "";
                    _pass = "";
                    _focusUser = true;
                    _li = 0;
                    SwingOnline.ClearError();
                    return;
                case ItOffline:
                    // Declining stops the account page from opening on its own again.
                    SwingOnline.Declined = true;
                    _page = Page.Cards;
                    return;
                case ItSignOut:
                    SwingOnline.SignOut();
                    _li = 0;
                    return;
                case ItSubmit:
                    Submit();
                    return;
                case ItNewGame:
                    int empty = EmptySlot();
                    if (empty > 0) { StartNew(empty); return; }
                    // With every slot full, NEW GAME switches to replace mode instead of
                    // overwriting one.
                    _replacing = true;
                    _li = 0;
                    _side = false;
                    return;
                default:
                    int slot = item.id;
                    SwingSaveGame.Data data = SwingSaveGame.Peek(slot);
                    // An empty slot starts a new game at once, without asking.
                    if (data == null) { StartNew(slot); return; }
                    // Overwriting a saved game, from the side button or in replace mode, always
                    // asks first.
                    if (_side || _replacing)
                    {
                        Ask("START OVER IN SLOT " + slot + "?", SwingSaveGame.Describe(data) + "  —  replaced by a new game.",
                            () => StartNew(slot));
                        return;
                    }
                    LoadSlot(slot);
                    return;
            }
        }

        static int EmptySlot()
        {
            // Returns the lowest empty slot from 1 to 3, or 0 when all three are full.
            for (int slot = 1; slot <= 3; slot++)
                if (SwingSaveGame.Peek(slot) == null) return slot;
            return 0;
        }

        void Ask(string title, string sub, Action yes)
        {
            _askBack = _page;
            _askBackLi = _li;
            _askTitle = title;
            _askSub = sub;
            _askYes = yes;
            _page = Page.Ask;
            // Index 1 is NO, so a stray accept press does not confirm.
            _li = 1;
            _side = false;
        }

        bool StepBack()
        {
            switch (_page)
            {
                case Page.Ask:
                    _page = _askBack;
                    _li = _askBackLi;
                    _askYes = null;
                    _side = false;
                    return true;
                case Page.Account:
                    // The form closes unless a request is working. While one works, back is
                    // swallowed but still reported as handled.
                    if (_acct > 0 && SwingOnline.Status != SwingOnline.State.Working)
                    {
                        _acct = 0;
                        _pass = "";
                        _li = 0;
                        GUIUtility.keyboardControl = 0;
                        SwingOnline.ClearError();
                        return true;
                    }
                    // From the choice list, back returns to the cards.
                    if (_acct == 0) _page = Page.Cards;
                    return true;
                case Page.Slots:
                    // In replace mode, back returns to the normal slot list first instead of
                    // leaving.
                    if (_replacing)
                    {
                        _replacing = false;
                        _li = 0;
                        _side = false;
                        return true;
                    }
                    _page = Page.Cards;
                    _sel = CardStory;
                    _side = false;
                    return true;
                case Page.Online:
                    OnlineBack();
                    return true;
                default:
                    return false;
            }
        }

        void StartNew(int slot)
        {
            // The slot is reset before the opening plays. EnterDirect runs when the opening
            // finishes.
            SwingSaveGame.NewGame(slot);
            _page = Page.Cards;
            _replacing = false;
            SwingStoryOpening.Play(EnterDirect);
        }

        void LoadSlot(int slot)
        {
            // EnterDirect is the callback for when loading finishes. The meaning of the last
            // argument is up to SwingSaveGame.
            SwingSaveGame.Load(slot, EnterDirect, true);
        }

        void EnterDirect()
        {
            _page = Page.Cards;
            Chosen = Mode.Story;
            Active = false;
            // Story play skips the swoop. The HUD, field of view and cursor are handed back at
            // once.
            _swooping = false;
            HudSuppressed = false;
            if (_camC && _rigFov > 0f) _camC.fieldOfView = _rigFov;
            if (_input) _input.SetSettingsOpen(false);
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
            // The component sleeps until Arrive turns it back on.
            enabled = false;
        }

        // ---------------------------------------------------------------- back home

        void StandDown()
        {
            // Each step runs on its own, so one failing system is logged and skipped without
            // stopping the rest.
            void Try(string what, Action act)
            {
                try { act(); }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                    UnityEngine.Debug.LogWarning("[SWING] home · couldn't put away " + what);
                }
            }

            Try("the pause menu", SwingPauseMenu.Resume);
            Try("the missions", SwingMissionMenu.StandDown);
            // Story guidance is only put away when a story is running.
            if (SwingSaveGame.InStory) Try("the story", SwingStoryGuide.PutAway);
            Try("the car", () =>
            {
                if (SwingDriver.Instance != null) SwingDriver.Instance.ExitNow();
            });
            Try("the helm", SwingBoats.LetGo);
            Try("the cockpit", SwingAircraft.LetGo);
            Try("the chute", SwingParachute.LetGo);
            Try("the shark", SwingShark.Cancel);
            Try("his web grabs", SwingCombatWeb.ClearAll);

            SwingPlayerMotor m = Motor;
            if (m)
            {
                // The seat and scope steps need the player motor and are skipped without one.
                Try("the seat", m.StandUp);
                Try("the scope", () =>
                {
                    var gunner = m.GetComponent<SwingGunner>();
                    if (gunner != null && gunner.Scoped) gunner.LeaveScope();
                });
            }

            if (!_input) _input = FindFirstObjectByType<SwingInput>();
            // The photo pause is only closed if it is open.
            if (_input && _input.MenuOpen) Try("the photo pause", () => _input.SetMenuOpen(false));
            if (_input) Try("the fight stance", _input.ClearFightLatch);

            Try("the room", SwingNet.Leave);
            Try("the wanted level", SwingWanted.Forget);
            Try("the TV", SwingScreen.StandDownAll);
            Try("the street", SwingStreetSweep.Sweep);
        }

        void Arrive(Mode was)
        {
            // Reselects the card for the mode the player came from, with sandbox as the fallback.
            _sel = was == Mode.Story ? CardStory
                : was == Mode.Space ? CardSpace
                : was == Mode.Camera ? CardCamera
                : was == Mode.Multiplayer ? CardMultiplayer
                : CardSandbox;
            Chosen = Mode.None;
            Active = true;
            HudSuppressed = true;
            _page = Page.Cards;
            _replacing = false;
            _side = false;
            _askYes = null;
            _acct = 0;
            // Also runs outside the online page, to stop any portrait and free the keyboard.
            CloseOnline();
            _swooping = false;
            _swoopFromSet = false;
            _destSet = false;
            // Resets the orbit so the camera comes back to the inspector pose, with no overview.
            _orbitInit = false;
            _overview = false;
            // The player is moved home a few frames later, not straight away.
            _placeFrames = 3;
            _placeTries = 0;
            // The swoop end or EnterDirect disabled the component, so it is switched back on here.
            enabled = true;

            if (!_input) _input = FindFirstObjectByType<SwingInput>();
            if (_input) _input.SetSettingsOpen(true);
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;

            // A failure restoring the launch city is logged, and the return home carries on.
            try
            {
                var session = FindAnyObjectByType<SwingWorldSession>();
                if (session) session.RestoreLaunchCity();
            }
            catch (Exception e) { UnityEngine.Debug.LogException(e); }

            SwingWeather.Hold(SwingWeather.State, 0f);
            // The storm broadcast is only started when it is not already on.
            if (SwingScreen.Programme != "news_storm") SwingScreen.Air("news_storm");
            SwingToast.Forget();
            UnityEngine.Debug.Log("[SWING] home · back to the cards from " + was.ToString().ToUpperInvariant());
        }

        void PlaceHome()
        {
            SwingPlayerMotor motor = Motor;
            // Without the player or a ready apartment, the player is left where play ended.
            if (!motor || !SwingApartment.Ready)
            {
                UnityEngine.Debug.Log("[SWING] home · no flat to stand him in: left where play ended");
                return;
            }
            // A failed move is retried every two frames up to 30 times, about 60 frames, before
            // giving up with a log line.
            if (!SwingFastTravel.ToSpot(motor, SwingApartment.SpawnSource / U, out string why))
            {
                if (++_placeTries < 30)
                {
                    _placeFrames = 2;
                    return;
                }
                UnityEngine.Debug.Log("[SWING] home · couldn't stand him in his flat (" + why + "): left where play ended");
                return;
            }
            // After a successful move, the old safe spot is cleared and the player and camera turn
            // to the facing saved at start.
            SwingPlayerDamage.ForgetSafeSpot();
            if (_homeYawSet)
            {
                motor.FaceYaw(_homeYaw);
                var rig = FindFirstObjectByType<SwingCameraRig>();
                if (rig != null) rig.SnapLook(_homeYaw, 8f);
            }
        }

        // ---------------------------------------------------------------- camera

        Transform Cam
        {
            get
            {
                // The first camera found is cached, the main camera first and then the rig's child
                // camera. _camC is kept for field of view changes.
                if (!_cam)
                {
                    Camera c = Camera.main;
                    if (!c)
                    {
                        var rig = FindFirstObjectByType<SwingCameraRig>();
                        if (rig) c = rig.GetComponentInChildren<Camera>();
                    }
                    if (c)
                    {
                        _cam = c.transform;
                        _camC = c;
                    }
                }
                return _cam;
            }
        }

        SwingPlayerMotor Motor
        {
            get
            {
                // Looked up again whenever the cached reference is missing or destroyed.
                if (!_motor) _motor = FindFirstObjectByType<SwingPlayerMotor>();
                return _motor;
            }
        }

        bool MenuPose(out Vector3 pos, out Quaternion rot)
        {
            pos = Vector3.zero;
            rot = Quaternion.identity;
            // Without a player there is no orbit centre, so the caller leaves the camera alone.
            if (!Motor) return false;

            // The feet are converted to metres. menuFeetBack 506 gives about 154.2, and dividing
            // by cos 44.4 (about 0.714) gives a slant distance near 215.9. The horizontal distance
            // is therefore exactly the configured back distance.
            float back = menuFeetBack * 0.3048f;
            Vector3 aim = Motor.transform.position + Vector3.up * aimHeight;
            if (!_orbitInit)
            {
                _yaw = menuYaw;
                _pitch = startPitch;
                _dist = back / Mathf.Cos(startPitch * Mathf.Deg2Rad);
                _orbitInit = true;
            }
            // The orbit is centred aimHeight above the player's feet and always looks at that
            // point.
            pos = OrbitPos(aim, _yaw, _pitch, _dist);
            rot = Quaternion.LookRotation((aim - pos).normalized, Vector3.up);
            return true;
        }

        void ToggleOverview()
        {
            // K is ignored while typing and during the swoop.
            if (TypingNow || !Input.GetKeyDown(KeyCode.K)) return;
            if (_swooping) return;
            if (!_overview)
            {
                _savedPitch = _pitch;
                _savedDist = _dist;
                _pitch = overviewPitch;
                _dist = overviewDist;
                _overview = true;
                return;
            }
            _pitch = _savedPitch;
            _dist = _savedDist;
            _overview = false;
        }

        static Vector3 OrbitPos(Vector3 aim, float yawDeg, float pitchDeg, float dist)
        {
            // Yaw 0 faces +z. The camera sits behind the aim along the yaw, dist*cos(pitch) away
            // horizontally and dist*sin(pitch) above it, so a pitch of 90 puts it straight
            // overhead.
            float yaw = yawDeg * Mathf.Deg2Rad;
            float pitch = pitchDeg * Mathf.Deg2Rad;
            Vector3 fwd = new Vector3(Mathf.Sin(yaw), 0f, Mathf.Cos(yaw));
            return aim - fwd * (dist * Mathf.Cos(pitch)) + Vector3.up * (dist * Mathf.Sin(pitch));
        }

        static void OrbitOf(Vector3 aim, Vector3 pos, out float yawDeg, out float pitchDeg, out float dist)
        {
            // The inverse of OrbitPos. The distance has a floor of 0.01 so the sine ratio never
            // divides by zero.
            Vector3 off = pos - aim;
            dist = Mathf.Max(0.01f, off.magnitude);
            pitchDeg = Mathf.Asin(Mathf.Clamp(off.y / dist, -1f, 1f)) * Mathf.Rad2Deg;
            Vector3 fwd = new Vector3(-off.x, 0f, -off.z);
            // Straight above or below the aim there is no horizontal direction, so yaw falls back
            // to 0.
            yawDeg = fwd.sqrMagnitude < 1e-06f ? 0f : Mathf.Atan2(fwd.x, fwd.z) * Mathf.Rad2Deg;
        }

        static float Dz(float v, float dz)
        {
            // Zeroes input inside the dead zone and rescales the rest to 0 to 1. With dz 0.24, an
            // input of 0.62 gives (0.62-0.24)/0.76 = 0.5.
            float a = Mathf.Abs(v);
            if (a <= dz) return 0f;
            return Mathf.Sign(v) * (a - dz) / (1f - dz);
        }

        void SteerOrbit()
        {
            float dt = Time.unscaledDeltaTime;
            float dYaw = 0f, dPitch = 0f, dDist = 0f;

            var pad = Gamepad.current;
            if (pad != null)
            {
                Vector2 rs = pad.rightStick.ReadValue();
                // Full right-stick deflection turns 110 degrees a second and tilts 70 degrees a
                // second.
                dYaw += Dz(rs.x, 0.24f) * 110f * dt;
                dPitch += Dz(rs.y, 0.24f) * 70f * dt;
                // The right trigger pulls in and the left trigger pushes out, at up to 30 units a
                // second.
                dDist -= (Dz(pad.rightTrigger.ReadValue(), 0.18f) - Dz(pad.leftTrigger.ReadValue(), 0.18f)) * 30f * dt;
            }

            // A right-button drag orbits. The start point is taken on the press so the first drag
            // frame does not jump.
            if (Input.GetMouseButtonDown(1)) _lastMouse = Input.mousePosition;
            if (Input.GetMouseButton(1))
            {
                Vector3 now = Input.mousePosition;
                Vector3 moved = now - _lastMouse;
                _lastMouse = now;
                dYaw += moved.x * 0.22f;
                dPitch += moved.y * 0.16f;
            }
            // Each scroll notch moves 3.5 units, and scrolling up moves closer.
            dDist -= Input.mouseScrollDelta.y * 3.5f;

            _yaw += dYaw;
            _pitch = Mathf.Clamp(_pitch + dPitch, MinPitch, MaxPitch);
            // The outer limit is widened while the overview is on, so its larger distance is not
            // clamped back.
            _dist = Mathf.Clamp(_dist + dDist, MinDist, _overview ? Mathf.Max(MaxDist, overviewDist) : MaxDist);

            // R, ignored while typing, or a middle click resets the orbit. && binds tighter than
            // ||.
            bool reset = !TypingNow && Input.GetKeyDown(KeyCode.R) || Input.GetMouseButtonDown(2);
            pad = Gamepad.current;
            if (pad != null && pad.rightStickButton.wasPressedThisFrame) reset = true;
            // Clearing _orbitInit makes the next MenuPose reload the inspector pose.
            if (reset) _orbitInit = false;
        }

        void LateUpdate()
        {
            if (!Cam) return;
            if (SwingCharacterEditor.Active) return;

            if (Active)
            {
                // The pose is applied before steering and then worked out again with the steered
                // angles, so this frame's input shows at once.
                if (MenuPose(out Vector3 pos, out Quaternion rot))
                {
                    Cam.position = pos;
                    Cam.rotation = rot;
                    SteerOrbit();
                    if (MenuPose(out pos, out rot))
                    {
                        // Ground height is asked for in city units (×U) from 40 units above the
                        // camera, and the camera is lifted to at least 2.5 above it.
                        float ground = SwingCityBoxes.GroundHeightAt(pos.x * U, pos.z * U, pos.y * U + 40f) / U;
                        pos.y = Mathf.Max(pos.y, ground + CamClearance);
                        Cam.position = pos;
                        Cam.rotation = Quaternion.LookRotation(
                            (Motor.transform.position + Vector3.up * aimHeight - pos).normalized, Vector3.up);
                    }
                }
                if (_camC)
                {
                    // The play camera's field of view is saved once, before the menu value
                    // overwrites it.
                    if (_rigFov <= 0f) _rigFov = _camC.fieldOfView;
                    _camC.fieldOfView = menuFov;
                }
                return;
            }

            if (!_swooping) return;

            _swoopT += Time.unscaledDeltaTime;
            // Smootherstep easing, 6t^5 - 15t^4 + 10t^3: it starts and ends with zero speed, and t
            // = 0.5 gives 0.5.
            float t = Mathf.Clamp01(_swoopT / SwoopDur);
            float e = t * t * t * (t * (t * 6f - 15f) + 10f);
            if (!Motor) return;

            Vector3 rigPos = Cam.position;
            Quaternion rigRot = Cam.rotation;
            // On the first swoop frame the target starts at the camera's current pose.
            if (!_destSet)
            {
                _dest = rigPos;
                _destRot = rigRot;
                _destSet = true;
            }
            // The target follows the camera's pose with a frame-rate-independent easing. At 60 fps
            // about 9.5% of the gap closes per frame, which smooths sudden jumps in the target.
            float follow = 1f - Mathf.Exp(-Time.unscaledDeltaTime * 6f);
            _dest = Vector3.Lerp(_dest, rigPos, follow);
            _destRot = Quaternion.Slerp(_destRot, rigRot, follow);
            Vector3 to = _dest;
            Quaternion toRot = _destRot;

            Vector3 aim = Motor.transform.position + Vector3.up * aimHeight;
            // The start is fixed once at the orbit pose the menu was showing.
            if (!_swoopFromSet)
            {
                _swoopFrom = OrbitPos(aim, _yaw, _pitch, _dist);
                _swoopFromRot = Quaternion.LookRotation((aim - _swoopFrom).normalized, Vector3.up);
                _swoopFromSet = true;
            }
            Vector3 from = _swoopFrom;
            Vector3 flat = new Vector3(to.x - from.x, 0f, to.z - from.z);
            // A cubic Bezier path. The first control point is 38% of the horizontal way across at
            // the start height.
            Vector3 c1 = from + flat * 0.38f;
            float facing = Motor.FacingYaw * Mathf.Deg2Rad;
            Vector3 fwd = new Vector3(Mathf.Sin(facing), 0f, Mathf.Cos(facing));
            // The second control point sits behind the target along the player's facing, by 22% of
            // the horizontal distance clamped to 18 to 70. A 200-unit move gives 44. It is raised
            // 20% of the way back toward the start height.
            float behind = Mathf.Clamp(flat.magnitude * 0.22f, 18f, 70f);
            Vector3 c2 = to - fwd * behind;
            c2.y = to.y + (from.y - to.y) * 0.2f;
            float u = 1f - e;
            Vector3 p = u * u * u * from + 3f * u * u * e * c1 + 3f * u * e * e * c2 + e * e * e * to;

            Cam.position = p;
            // The view turns from looking at the player toward the target rotation as the easing
            // goes from 0 to 1.
            Cam.rotation = Quaternion.Slerp(Quaternion.LookRotation((aim - p).normalized, Vector3.up), toRot, e);
            if (_camC)
            {
                // The field of view eases from the menu value to the saved play value, or 70 when
                // none was saved.
                float playFov = _rigFov > 0f ? _rigFov : 70f;
                _camC.fieldOfView = Mathf.Lerp(menuFov, playFov, e);
            }

            // Until the 2.2 s are up the swoop continues next frame. After that the HUD returns
            // and the component sleeps.
            if (t < 1f) return;
            _swooping = false;
            HudSuppressed = false;
            if (_input) _input.SetSettingsOpen(false);
            enabled = false;
            // The camera card goes straight into filming once the camera has landed.
            if (Chosen == Mode.Camera) FilmNewest();
        }

        /// <summary>
        /// The CAMERA card's play: the director films the newest take. With nothing recorded it
        /// says so and play goes on, out of camera mode.
        /// </summary>
        static void FilmNewest()
        {
            string take = SwingDirector.Newest();
            if (take != null) SwingDirector.OpenTake(take, fromMenu: true);
            // If a take opened, filming is on and play waits on the director.
            if (SwingDirector.On) return;
            SwingToast.Say("nothing recorded yet", SwingToast.Rank.Info, 2.2f, "camera");
            // Otherwise a short notice is shown and play continues as sandbox.
            LeaveCameraMode();
        }

        // ---------------------------------------------------------------- painting

        static Texture2D Px
        {
            get
            {
                if (_px != null) return _px;
                // A 1x1 white pixel. Fill tints it with GUI.color to draw solid rectangles of any
                // colour.
                _px = new Texture2D(1, 1) { hideFlags = HideFlags.HideAndDontSave };
                _px.SetPixel(0, 0, Color.white);
                _px.Apply();
                return _px;
            }
        }

        static Texture2D Scrim
        {
            get
            {
                if (_scrim != null) return _scrim;
                _scrim = new Texture2D(64, 1, TextureFormat.RGBA32, false)
                { wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
                for (int x = 0; x < 64; x++)
                {
                    // Dividing by 63 makes the last pixel exactly 1. Alpha falls smoothly from
                    // 0.94 at the left edge to 0 at the right, darkening the menu side of the
                    // screen.
                    float along = x / 63f;
                    float alpha = Mathf.SmoothStep(0.94f, 0f, along);
                    _scrim.SetPixel(x, 0, new Color(0.02f, 0.03f, 0.04f, alpha));
                }
                _scrim.Apply();
                return _scrim;
            }
        }

        static Texture2D Ring
        {
            get
            {
                if (_ring != null) return _ring;
                _ring = new Texture2D(256, 256, TextureFormat.RGBA32, false)
                { wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
                var pixels = new Color32[256 * 256];
                float mid = 127.5f;
                for (int y = 0; y < 256; y++)
                {
                    for (int x = 0; x < 256; x++)
                    {
                        // Pixel positions are normalised so the centre is 0 and the middle of each
                        // edge is 1.
                        float dx = (x - mid) / mid;
                        float dy = (y - mid) / mid;
                        float d = Mathf.Sqrt(dx * dx + dy * dy);
                        // Alpha rises over 0.72 to 0.86 and falls over 0.9 to 1.02, making a soft
                        // ring. The second Ramp has its edges reversed, so it falls.
                        float a = Ramp(0.72f, 0.86f, d) * Ramp(1.02f, 0.9f, d);
                        float ang = Mathf.Atan2(dy, dx);
                        // Angles above 2.5 or below -2.9 radians are dimmed to 15%. This leaves a
                        // gap of about 0.88 rad (about 51 degrees) on the left side of the ring.
                        if (ang > 2.5f || ang < -2.9f) a *= 0.15f;
                        pixels[y * 256 + x] = new Color(0.86f, 0.13f, 0.16f, a * 0.95f);
                    }
                }
                _ring.SetPixels32(pixels);
                _ring.Apply();
                return _ring;
            }
        }

        static float Ramp(float e0, float e1, float x)
        {
            // Smoothstep between e0 and e1. When e1 is below e0 the curve runs from 1 down to 0
            // instead.
            float t = Mathf.Clamp01((x - e0) / (e1 - e0));
            return t * t * (3f - 2f * t);
        }

        static void Fill(Rect r, Color c)
        {
            // GUI.color is put back afterwards, so the tint does not leak into later drawing.
            Color was = GUI.color;
            GUI.color = c;
            GUI.DrawTexture(r, Px);
            GUI.color = was;
        }

        static void Frame(Rect r, Color c, float t)
        {
            // Four strips of thickness t along the inside of the rectangle's edges.
            Fill(new Rect(r.x, r.y, r.width, t), c);
            Fill(new Rect(r.x, r.yMax - t, r.width, t), c);
            Fill(new Rect(r.x, r.y, t, r.height), c);
            Fill(new Rect(r.xMax - t, r.y, t, r.height), c);
        }

        static GUIStyle St(int size, Color c, FontStyle f, TextAnchor a = TextAnchor.UpperLeft)
        {
            // A new style is made on every call, so changing one caller's style never affects
            // another.
            return new GUIStyle(GUI.skin.label)
            {
                fontSize = size, fontStyle = f, alignment = a, wordWrap = false, richText = false,
                normal = { textColor = c }
            };
        }

        void OnGUI()
        {
            // Nothing is drawn after a mode is entered, under the character editor or settings, or
            // during the intro cutscene.
            if (!Active || SwingCharacterEditor.Active || SwingSettingsMenu.IsOpen) return;
            if (SwingIntroCutscene.Playing) return;

            // Sizes are authored for 1080 pixels tall. 720 scales by 0.667, and scaling never
            // drops below 0.55.
            float k = Mathf.Max(0.55f, Screen.height / 1080f);
            int S(float v) => Mathf.RoundToInt(v * k);

            // The dark gradient covers 62% of the width, up to 980 scaled units, behind the menu
            // column.
            float scrimW = Mathf.Min(Screen.width * 0.62f, S(980f));
            GUI.DrawTexture(new Rect(0f, 0f, scrimW, Screen.height), Scrim, ScaleMode.StretchToFill, true);

            float x = S(64f);
            float y = S(48f);
            float ringSize = S(190f);
            Color was = GUI.color;
            GUI.color = Color.white;
            GUI.DrawTexture(new Rect(x + S(150f), y - S(18f), ringSize, ringSize), Ring);
            GUI.color = was;
            GUI.Label(new Rect(x, y + S(28f), S(600f), S(96f)), "SWING", St(S(78f), Ink, FontStyle.Bold, TextAnchor.UpperLeft));
            y += S(168f);

            string kicker, head, blurb;
            bool alarm = false;
            // Each page picks its small red heading, main title and blurb here. They are drawn in
            // the same place below.
            switch (_page)
            {
                case Page.Slots:
                    if (_replacing)
                    {
                        kicker = "NEW GAME";
                        head = "PICK A GAME TO REPLACE";
                        blurb = "All three slots have a game in them.";
                    }
                    else
                    {
                        kicker = "STORY";
                        head = "YOUR SAVED GAMES";
                        blurb = SwingSaveGame.Any ? "Carry on with a game, or start a new one." : "Start your story.";
                    }
                    break;
                case Page.Ask:
                    kicker = "ARE YOU SURE?";
                    head = _askTitle;
                    blurb = _askSub;
                    break;
                case Page.Online:
                    OnlineHeading(out kicker, out head, out blurb, out alarm);
                    break;
                case Page.Account:
                    kicker = "WHO'S PLAYING";
                    // Signed in, the title greets by account name. Otherwise it names the form
                    // that is open.
                    head = SwingOnline.SignedIn ? "HI, " + SwingOnline.Name.ToUpperInvariant()
                        : _acct == 1 ? "SIGN IN" : _acct == 2 ? "CREATE AN ACCOUNT" : "SIGN IN TO SWING";
                    // A pending account error takes the blurb first. Otherwise the blurb follows
                    // the sign-in state, the form or the server reachability.
                    blurb = SwingOnline.Error.Length > 0 ? SwingOnline.Error
                        : SwingOnline.SignedIn
                            ? (SwingOnline.LoginId.Length > 0
                                ? "Your login ID is " + SwingOnline.LoginId + ". Keep it: you sign in with it."
                                : "Signed in. Your runs go on the Top 10.")
                        : _acct == 1 ? "Your login ID, like id_1, and your password."
                        : _acct == 2 ? "Any name you like, even one someone else has, and a password. You'll be given a login ID."
                                       + (_padLast ? "  Typing needs a keyboard." : "")
                        : SwingOnline.Status == SwingOnline.State.Offline ? "The SWING servers can't be reached. You can play offline."
                        : "Put your name on the Top 10, or just play.";
                    break;
                default:
                    kicker = SwingGoals.NameWord + " " + SwingGoals.Level.ToString();
                    head = "WELCOME TO SWING";
                    blurb = "Choose your path. The city is yours.";
                    break;
            }

            GUI.Label(new Rect(x, y, S(600f), S(20f)), kicker, St(S(13f), Red, FontStyle.Bold, TextAnchor.UpperLeft));
            y += S(22f);
            GUI.Label(new Rect(x, y, S(760f), S(38f)), head, St(S(30f), Ink, FontStyle.Bold, TextAnchor.UpperLeft));
            y += S(40f);
            // The blurb turns red for an online message or an account error.
            bool red = alarm || _page == Page.Account && SwingOnline.Error.Length > 0;
            GUI.Label(new Rect(x, y, S(760f), S(22f)), blurb, St(S(14f), red ? Alarm : Dim, FontStyle.Normal, TextAnchor.UpperLeft));
            y += S(38f);

            float w = S(550f);
            float gap = S(14f);

            if (_page == Page.Online)
            {
                // The card and list rectangles are cleared so Navigate's hit tests cannot use them
                // while the online page is up.
                for (int i = 0; i < _listRect.Length; i++)
                {
                    _listRect[i] = default;
                    _sideRect[i] = default;
                }
                for (int i = 0; i < _cardRect.Length; i++) _cardRect[i] = default;
                DrawOnline(x, y, w, S);
                DrawHintBar(S);
                return;
            }

            if (_page != Page.Cards)
            {
                BuildItems();
                // The form fields are drawn above the buttons, and their height pushes the buttons
                // down.
                if (_page == Page.Account && _acct > 0) y = DrawFields(x, y, w, S);
                for (int i = 0; i < _listRect.Length; i++)
                {
                    // Rows past the end of the list get empty rectangles, so old ones cannot catch
                    // clicks.
                    if (i >= _items.Count)
                    {
                        _listRect[i] = default;
                        _sideRect[i] = default;
                        continue;
                    }
                    Rect r = new Rect(x, y, w, _items[i].sub.Length > 0 ? S(66f) : S(46f));
                    _listRect[i] = r;
                    // The START OVER button sits at the right end of the row, centred vertically.
                    _sideRect[i] = _items[i].side
                        ? new Rect(r.xMax - S(128f), r.y + (r.height - S(30f)) * 0.5f, S(114f), S(30f))
                        : default;
                    DrawItem(r, _sideRect[i], _items[i], i == _li, S);
                    y += r.height + S(10f);
                }
                // Card rectangles are cleared while a list page is up.
                for (int i = 0; i < _cardRect.Length; i++) _cardRect[i] = default;
                DrawHintBar(S);
                return;
            }

            for (int i = 0; i < _listRect.Length; i++) _listRect[i] = default;

            // Three columns across the 550-unit menu width. At scale 1, (550-28)/3 = 174 per card.
            float cardW = (w - gap * 2f) / 3f;
            // Seven cards take three rows, so the cards are made shorter to fit.
            float cardH = S(Cards.Length > 6 ? 104 : 122);
            for (int i = 0; i < Cards.Length; i++)
            {
                float cx = x + i % CardColumns * (cardW + gap);
                float cy = y + i / CardColumns * (cardH + gap);
                Rect r = new Rect(cx, cy, cardW, cardH);
                if (i < _cardRect.Length) _cardRect[i] = r;
                Card card = Cards[i];
                // Card is a struct, so changing this copy leaves the table as it is.
                if (i == CardStory && !SwingSaveGame.Any) card.sub = "Start your story";
                DrawCard(r, card, i == _sel, S);
            }
            DrawHintBar(S);
        }

        float DrawFields(float x, float y, float w, System.Func<float, int> S)
        {
            if (_field == null)
            {
                // Built on first use inside OnGUI, where GUI.skin is available. The background is
                // stripped so the drawn box shows.
                _field = new GUIStyle(GUI.skin.textField) { alignment = TextAnchor.MiddleLeft, wordWrap = false, richText = false };
                _field.normal.background = _field.hover.background = _field.focused.background = _field.active.background = null;
                _field.normal.textColor = _field.hover.textColor = _field.focused.textColor = _field.active.textColor = Ink;
            }
            _field.fontSize = S(18f);
            _field.padding = new RectOffset(S(12f), S(12f), S(8f), S(8f));

            Event ev = Event.current;
            if (ev.type == EventType.KeyDown && (ev.keyCode == KeyCode.Tab || ev.character == '\t'))
            {
                // Tab flips focus between the two fields and is eaten, so the text fields never
                // receive it.
                GUI.FocusControl(GUI.GetNameOfFocusedControl() == "acct_user" ? "acct_pass" : "acct_user");
                ev.Use();
            }

            string focused = GUI.GetNameOfFocusedControl();
            for (int i = 0; i < 2; i++)
            {
                string id = i == 0 ? "acct_user" : "acct_pass";
                GUI.Label(new Rect(x, y, w, S(18f)), i == 0 ? (_acct == 1 ? "LOGIN ID" : "NAME") : "PASSWORD",
                    St(S(11f), focused == id ? Ink : Dim, FontStyle.Bold, TextAnchor.UpperLeft));
                y += S(20f);
                Rect box = new Rect(x, y, w, S(40f));
                Fill(box, new Color(0.05f, 0.06f, 0.08f, 0.95f));
                Frame(box, focused == id ? Color.white : new Color(1f, 1f, 1f, 0.22f), focused == id ? Mathf.Max(2f, S(2f)) : 1f);
                GUI.SetNextControlName(id);
                // The name or login ID is capped at 20 characters. The password is masked and
                // capped at 30.
                if (i == 0) _user = GUI.TextField(box, _user ?? "", 20, _field);
                else _pass = GUI.PasswordField(box, _pass ?? "", '•', 30, _field);
                y += S(40f) + S(12f);
            }

            // Focus goes to the name field once, on the first Repaint after the form opens.
            if (_focusUser && ev.type == EventType.Repaint)
            {
                GUI.FocusControl("acct_user");
                _focusUser = false;
            }
            // Returns where the buttons should start, below the fields.
            return y + S(6f);
        }

        void DrawItem(Rect r, Rect side, Item it, bool focused, System.Func<float, int> S)
        {
            // The accent follows the page: the story colour on the slot page, blue online, red
            // elsewhere.
            Color accent = _page == Page.Slots ? Cards[CardStory].accent : _page == Page.Online ? Blue : Red;
            Fill(r, new Color(0.05f, 0.06f, 0.08f, focused ? 0.95f : 0.84f));
            Fill(new Rect(r.x, r.y, r.width, r.height * 0.5f),
                new Color(accent.r * 0.25f, accent.g * 0.25f, accent.b * 0.25f, focused ? 0.55f : 0.3f));
            // Disabled rows are dimmed with a dark overlay and grey text.
            if (!it.on) Fill(r, new Color(0.02f, 0.02f, 0.03f, 0.45f));
            Frame(r, focused ? Color.white : new Color(1f, 1f, 1f, 0.14f), focused ? Mathf.Max(2f, S(3f)) : 1f);
            if (focused)
            {
                float len = S(22f);
                float t = Mathf.Max(3f, S(4f));
                Fill(new Rect(r.x - t, r.y - t, len, t), it.on ? accent : Dim);
                Fill(new Rect(r.x - t, r.y - t, t, len), it.on ? accent : Dim);
            }

            Color ink = it.on ? Ink : new Color(0.55f, 0.57f, 0.61f);
            bool hasSub = it.sub.Length > 0;
            GUIStyle titleStyle = St(S(20f), ink, FontStyle.Bold, TextAnchor.UpperLeft);
            Rect titleRect = new Rect(r.x + S(16f), r.y + (hasSub ? S(8f) : S(9f)), r.width - S(30f), S(28f));
            GUI.Label(titleRect, it.title, titleStyle);
            if (it.tag.Length > 0)
            {
                // The tag is placed just after the title's measured width.
                float tw = titleStyle.CalcSize(new GUIContent(it.title)).x;
                GUI.Label(new Rect(titleRect.x + tw + S(12f), titleRect.y + S(6f), S(160f), S(18f)), it.tag,
                    St(S(11f), Blue, FontStyle.Bold, TextAnchor.UpperLeft));
            }
            // The subtitle is narrowed so it does not run under the side button.
            float sideW = it.side ? side.width + S(24f) : 0f;
            if (hasSub)
                GUI.Label(new Rect(r.x + S(17f), r.y + S(38f), r.width - S(30f) - sideW, S(20f)), it.sub,
                    St(S(12f), it.on ? Dim : new Color(0.45f, 0.47f, 0.5f), FontStyle.Normal, TextAnchor.UpperLeft));

            if (!it.side) return;
            // The side button lights only when its row is focused and focus is on the side.
            bool lit = focused && _side;
            Fill(side, lit ? Red : new Color(0.12f, 0.13f, 0.16f, 0.95f));
            Frame(side, lit ? Color.white : new Color(1f, 1f, 1f, focused ? 0.35f : 0.16f), lit ? Mathf.Max(2f, S(2f)) : 1f);
            GUI.Label(side, "START OVER", St(S(11f), lit ? Ink : Dim, FontStyle.Bold, TextAnchor.MiddleCenter));
        }

        void DrawCard(Rect r, Card c, bool focused, System.Func<float, int> S)
        {
            Fill(r, new Color(c.accent.r * 0.3f, c.accent.g * 0.3f, c.accent.b * 0.3f, 0.93f));
            Fill(new Rect(r.x, r.y, r.width, r.height * 0.55f), new Color(c.accent.r * 0.42f, c.accent.g * 0.42f, c.accent.b * 0.42f, 0.55f));
            if (c.locked)
            {
                Fill(r, new Color(0.02f, 0.02f, 0.03f, 0.55f));
                DrawLock(new Rect(r.xMax - S(38f), r.y + S(12f), S(20f), S(24f)), S);
            }
            Frame(r, focused ? Color.white : new Color(1f, 1f, 1f, 0.14f), focused ? Mathf.Max(2f, S(3f)) : 1f);
            if (focused)
            {
                float len = S(22f);
                float t = Mathf.Max(3f, S(4f));
                Fill(new Rect(r.x - t, r.y - t, len, t), c.locked ? Dim : c.accent);
                Fill(new Rect(r.x - t, r.y - t, t, len), c.locked ? Dim : c.accent);
            }
            Color ink = c.locked ? new Color(0.55f, 0.57f, 0.61f) : Ink;
            // Long titles get smaller type. PLAY ONLINE (11 characters) uses 20, and SETTINGS (8)
            // uses 23.
            int size = c.title.Length > 11 ? S(17f) : c.title.Length > 8 ? S(20f) : S(23f);
            GUI.Label(new Rect(r.x + S(12f), r.yMax - S(52f), r.width - S(18f), S(30f)), c.title,
                St(size, ink, FontStyle.Bold, TextAnchor.UpperLeft));
            GUI.Label(new Rect(r.x + S(14f), r.yMax - S(26f), r.width - S(20f), S(20f)), c.sub,
                St(S(12f), c.locked ? new Color(0.45f, 0.47f, 0.5f) : Dim, FontStyle.Normal, TextAnchor.UpperLeft));
        }

        static void DrawLock(Rect r, System.Func<float, int> S)
        {
            Color c = new Color(0.85f, 0.86f, 0.88f, 0.85f);
            // The lower 58% is the lock body. Two posts and a bar above it make the shackle.
            float bodyH = r.height * 0.58f;
            Fill(new Rect(r.x, r.yMax - bodyH, r.width, bodyH), c);
            float t = Mathf.Max(1f, S(3f));
            float inset = r.width * 0.22f;
            Fill(new Rect(r.x + inset, r.y, t, r.height - bodyH), c);
            Fill(new Rect(r.xMax - inset - t, r.y, t, r.height - bodyH), c);
            Fill(new Rect(r.x + inset, r.y, r.width - inset * 2f, t), c);
        }

        void DrawHintBar(System.Func<float, int> S)
        {
            float barH = S(58f);
            Rect bar = new Rect(0f, Screen.height - barH, Screen.width, barH);
            Fill(bar, new Color(0.03f, 0.04f, 0.05f, 0.88f));
            Fill(new Rect(0f, bar.y, Screen.width, 1f), new Color(1f, 1f, 1f, 0.1f));

            float x = S(40f);
            float cy = bar.y + barH * 0.5f;
            // True when the focused slot row has a START OVER button, so its hint is added.
            bool startOver = _page == Page.Slots && _li >= 0 && _li < _items.Count && _items[_li].side;
            if (_page == Page.Online)
            {
                OnlineHints(ref x, cy, S);
            }
            else if (_padLast)
            {
                // Pad glyphs come from SwingPrompt, and on the slot page accept reads PLAY.
                Hint(ref x, cy, SwingPrompt.Accept, _page == Page.Slots ? "PLAY" : "SELECT", new Color(0.35f, 0.72f, 0.4f), S);
                Hint(ref x, cy, SwingPrompt.Back, "BACK", new Color(0.82f, 0.3f, 0.3f), S);
                if (startOver) Hint(ref x, cy, "→", "START OVER", new Color(0.88f, 0.55f, 0.16f), S);
                Hint(ref x, cy, SwingPrompt.Key("START", "ESC"), "SETTINGS", new Color(0.6f, 0.62f, 0.66f), S);
                if (_page == Page.Cards) Hint(ref x, cy, SwingPrompt.Key("Y", "TAB"), "ACCOUNT", new Color(0.88f, 0.75f, 0.3f), S);
            }
            else if (startOver)
            {
                Hint(ref x, cy, "ENTER", "PLAY", new Color(0.35f, 0.72f, 0.4f), S);
                Hint(ref x, cy, "ESC", "BACK", new Color(0.82f, 0.3f, 0.3f), S);
                Hint(ref x, cy, "→", "START OVER", new Color(0.88f, 0.55f, 0.16f), S);
                Hint(ref x, cy, "CLICK", "SELECT", new Color(0.6f, 0.62f, 0.66f), S);
            }
            else
            {
                Hint(ref x, cy, "ENTER", "SELECT", new Color(0.35f, 0.72f, 0.4f), S);
                Hint(ref x, cy, "ESC", "BACK", new Color(0.82f, 0.3f, 0.3f), S);
                Hint(ref x, cy, "WASD", "MOVE", new Color(0.35f, 0.55f, 0.85f), S);
                Hint(ref x, cy, "CLICK", "SELECT", new Color(0.6f, 0.62f, 0.66f), S);
                if (_page == Page.Cards) Hint(ref x, cy, "TAB", "ACCOUNT", new Color(0.88f, 0.75f, 0.3f), S);
            }

            float badgeW = S(190f);
            float badgeH = S(38f);
            Rect badge = new Rect(Screen.width - badgeW - S(40f), cy - badgeH * 0.5f, badgeW, badgeH);
            // Stored so that Navigate can open the account page on a click here.
            _badgeRect = badge;
            Fill(badge, new Color(0.08f, 0.09f, 0.11f, 0.95f));
            Frame(badge, new Color(1f, 1f, 1f, 0.12f), 1f);
            GUI.Label(new Rect(badge.x + S(48f), badge.y + S(4f), S(120f), S(18f)), SwingOnline.SignedIn ? SwingOnline.Name : "PLAYER 1",
                St(S(12f), Ink, FontStyle.Bold, TextAnchor.UpperLeft));
            string standing = SwingMorality.Standing;
            // An UNKNOWN standing reads Rookie. Any other standing is recased from its first
            // letter, so "HERO" would read "Hero".
            standing = standing == "UNKNOWN" ? "Rookie" : standing.Substring(0, 1) + standing.Substring(1).ToLowerInvariant();
            // Without sign-in the standing is replaced by the connection state.
            if (!SwingOnline.SignedIn)
                standing = SwingOnline.Status == SwingOnline.State.Offline ? "Offline" : "Not signed in";
            GUI.Label(new Rect(badge.x + S(48f), badge.y + S(19f), S(120f), S(16f)), standing,
                St(S(10f), Dim, FontStyle.Normal, TextAnchor.UpperLeft));
            Rect level = new Rect(badge.xMax - S(38f), badge.y + S(6f), S(28f), S(26f));
            Fill(level, Red);
            // The level is shown as two digits, so 7 reads 07.
            GUI.Label(level, SwingGoals.Level.ToString("00"), St(S(13f), Ink, FontStyle.Bold, TextAnchor.MiddleCenter));
        }

        static void Hint(ref float x, float cy, string glyph, string label, Color c, System.Func<float, int> S)
        {
            float h = S(24f);
            GUIStyle glyphStyle = St(S(12f), c, FontStyle.Bold, TextAnchor.MiddleCenter);
            // The key box is at least square and otherwise fits the glyph plus 12 units of
            // padding.
            float keyW = Mathf.Max(h, glyphStyle.CalcSize(new GUIContent(glyph)).x + S(12f));
            Rect key = new Rect(x, cy - h * 0.5f, keyW, h);
            Fill(key, new Color(c.r * 0.35f, c.g * 0.35f, c.b * 0.35f, 0.9f));
            Frame(key, c, Mathf.Max(1f, S(2f)));
            GUI.Label(key, glyph, glyphStyle);
            GUIStyle labelStyle = St(S(12f), new Color(0.85f, 0.87f, 0.9f), FontStyle.Bold, TextAnchor.UpperLeft);
            float labelW = labelStyle.CalcSize(new GUIContent(label)).x;
            GUI.Label(new Rect(x + keyW + S(8f), cy - S(9f), labelW + S(8f), S(20f)), label, labelStyle);
            // Moves x past the key, the label and a 30-unit space, ready for the next hint.
            x += keyW + S(8f) + labelW + S(30f);
        }

        void OnDestroy()
        {
            // _it is only cleared if it still points here, so a newer screen keeps its place.
            if (_it == this) _it = null;
            PortraitStop();
            // With the screen gone, other scripts no longer see the menu as up or the HUD as
            // hidden.
            Active = false;
            HudSuppressed = false;
        }
    }
}
