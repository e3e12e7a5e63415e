/*
 * Runs three full-screen immediate-mode GUI scenes from one component: the story opening, where
 * narration, captions and a growing line sketch lead to a hero-or-villain pick; a replay of that
 * opening that saves nothing; and a shorter ask that slides the morality meter and poses the
 * question again after an action. Play, Watch and Ask each create the single instance on a
 * DontDestroyOnLoad host if needed. They then set a static phase, which Update advances, OnGUI
 * draws and LateUpdate uses to steer the camera. Timing is taken from _spoken, a clock that
 * follows the playing voice clip, so captions, sketch edges and choice buttons stay in step with
 * the voice. A real opening saves the pick to PlayerPrefs and then stages the player in his
 * apartment at night. There he is seated on a sofa facing a TV when one is found, and the fixed
 * shot holds until he gets up.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Swing.UnityPort
{
    /// <summary>
    /// Unity runs Update and LateUpdate of lower execution orders first, so this component's camera
    /// writes in LateUpdate come after those of components with lower order values.
    /// </summary>
    [DefaultExecutionOrder(210)]
    public sealed class SwingStoryOpening : MonoBehaviour
    {
        /// <summary>
        /// Holds 0 until the opening saves Hero (1) or Villain (2). Choose also resets StageKey to
        /// 0 at that moment.
        /// </summary>
        public const string PathKey = "swing.story.path";
        public const string StageKey = "swing.story.stage";
        public const int Hero = 1, Villain = 2;
        /// <summary>
        /// Resources paths that Source loads. A missing clip leaves its source null, and every
        /// caller checks for that.
        /// </summary>
        private const string ScorePath = "Music/story_intro", VoicePath = "VO/story_intro_brian";
        /// <summary>
        /// VoiceAt is the seconds of score before narration starts. ScoreT adds it back to turn
        /// voice time into score time.
        /// </summary>
        private const float VoiceAt = 4f, ScoreVolume = 0.55f, VoiceVolume = 1f, FadeIn = 0.8f;
        /// <summary>
        /// Phase lengths in seconds on unscaled time: the Chosen hold, the title card in Dark, the
        /// wake fade, the camera blend back and the job card.
        /// </summary>
        private const float ChosenHold = 1.8f, DarkHold = 4.4f, WakeFade = 2.4f, BlendBack = 1.1f, JobHold = 4.8f;
        private const float NightTod = 8f;
        private const int StormWeather = 3;
        /// <summary>
        /// Voice-clip times at which the two options appear, shortly after the last caption at
        /// 37.14 s.
        /// </summary>
        private const float HeroAt = 39.59f, VillainAt = 41.35f;
        /// <summary>
        /// Question reveal times on the _spoken clock for the killed, hurt and saved versions of
        /// the full ask.
        /// </summary>
        private const float AskKilledAt = 6f, AskHurtAt = 6.48f, AskSavedAt = 6.35f;

        static readonly Color Ground = new Color(0.032f, 0.034f, 0.04f);
        /// <summary>
        /// The one live instance, created lazily by Play, Watch or Ask and kept across scene loads.
        /// </summary>
        static SwingStoryOpening _it;

        /// <summary>
        /// A caption that appears at voice time at. A card starts a new block on screen, and the
        /// non-card phrases after it stack beneath it in the same block.
        /// </summary>
        struct Phrase { public float at; public string text; public bool card; }

        static Phrase P(float at, string text, bool card = false)
            => new Phrase { at = at, text = text, card = card };

        /// <summary>
        /// Must stay sorted by at, because DrawWords stops at the first later phrase. BuildSketch
        /// also staggers sketch edges by these times.
        /// </summary>
        static readonly Phrase[] Words =
        {
            P(0f, "We like to think we're finished.", true), P(2.48f, "We're not.", false),
            P(4.27f, "Strip away the glass...", true), P(6.27f, "the steel...", false), P(7.81f, "the noise...", false),
            P(9.21f, "and we're still primitive.", false),
            P(10.89f, "Rough shapes.", true), P(12.02f, "Hard edges.", false), P(13.22f, "A few hundred polygons,", false),
            P(14.53f, "doing our best impression of a person.", false),
            P(17.53f, "Nobody's born a hero.", true), P(19.07f, "Nobody's born a villain.", false), P(20.69f, "We all start out as a sketch.", true),
            P(23.10f, "Every choice adds a line.", true),
            P(24.76f, "Make the same one enough times...", false), P(26.78f, "and it stops being a choice.", false),
            P(29.25f, "It's just who you are.", true),
            P(31.49f, "The city won't judge you.", true), P(32.80f, "It just keeps score.", false),
            P(35.49f, "So tell me.", true), P(37.14f, "How do you see yourself?", false),
        };

        /// <summary>
        /// Shown beneath the choice after an ask answer when SwingStoryAsk offers a way back.
        /// ThenAt is the second of Chosen at which the text and ThenClip start, and ThenAfter is
        /// the extra hold after the clip ends.
        /// </summary>
        const string ThenWords1 = "You can stop crimes around the city";
        const string ThenWords2 = "to redeem yourself and bring up the meter.";
        const string ThenClip = "VO/story_ask_redeem";
        const float ThenAt = 1.1f, ThenAfter = 0.7f;

        /// <summary>
        /// _askThen is set by Choose. _thenOn makes sure the then-voice is started only once per
        /// answer.
        /// </summary>
        bool _askThen, _thenOn;
        AudioSource _thenVoice;

        /// <summary>
        /// Reads and writes the shared SwingPrompt.Pad flag, which chooses gamepad or keyboard
        /// labels. ReadInput sets it from the most recent device used.
        /// </summary>
        static bool _padLast { get => SwingPrompt.Pad; set => SwingPrompt.Pad = value; }

        /// <summary>
        /// Also true during Dark, while the chapter title card is on screen.
        /// </summary>
        public static bool Choosing => _phase == Phase.Choose || _phase == Phase.Chosen || _phase == Phase.Dark;
        public static bool Up => _phase != Phase.Off;

        public static int Path => PlayerPrefs.GetInt(PathKey, 0);

        static readonly Phrase[] WordsKilled =
        {
            P(0f, "You just killed.", true), P(1.85f, "No one is judging.", true), P(3.67f, "Just keeping score.", true),
        };
        static readonly Phrase[] WordsHurt =
        {
            P(0f, "You just hurt someone.", true), P(2.15f, "No one is judging.", true), P(3.94f, "Just keeping score.", true),
        };
        static readonly Phrase[] WordsSaved =
        {
            P(0f, "You just saved someone.", true), P(2.12f, "No one is judging.", true), P(3.88f, "Just keeping score.", true),
        };
        /// <summary>
        /// Empty, so in the short ask DrawWords finds no card and draws no captions.
        /// </summary>
        static readonly Phrase[] WordsAgain = { };

        /// <summary>
        /// Ask and watch stop after Chosen. Only the real opening continues through Dark, Wake,
        /// Rising and Job.
        /// </summary>
        enum Phase { Off, Choose, Chosen, Dark, Wake, Rising, Job }
        /// <summary>
        /// Static so Choosing and Up can be read without the instance.
        /// </summary>
        static Phase _phase = Phase.Off;

        /// <summary>
        /// These per-scene timings default to the opening's values. BeginAsk overrides them, and
        /// OpeningsWords puts them back.
        /// </summary>
        Phrase[] _words = Words;
        float _heroAt = HeroAt, _villainAt = VillainAt, _voiceAt = VoiceAt;
        float _fadeIn = FadeIn, _chosenHold = ChosenHold;
        /// <summary>
        /// _t counts seconds since Begin or BeginAsk. _pt counts seconds since the last Go and
        /// resets on each phase change.
        /// </summary>
        float _t, _pt;
        /// <summary>
        /// Voice clock in seconds. It starts negative (minus the voice delay), so it reaches 0 just
        /// as the voice starts in TickChoose.
        /// </summary>
        float _spoken;
        /// <summary>
        /// Run once by GoDark and cleared before the call.
        /// </summary>
        System.Action _enter;
        /// <summary>
        /// _speaking is whichever source drives _spoken: the opening voice or the current ask
        /// voice.
        /// </summary>
        AudioSource _score, _voice, _speaking;
        bool _audioWas, _voiceOn;

        /// <summary>
        /// _camFov is the field of view used for the fixed shot during Dark and Wake. _fov0 is the
        /// camera's own value, captured in SetTheScene and restored at the end of Rising.
        /// </summary>
        float _camFov = 52f, _fov0 = 60f;

        /// <summary>
        /// Uses the opening's constant lead rather than _voiceAt. For example, _spoken 10 gives
        /// score time 14.
        /// </summary>
        float ScoreT => _spoken + VoiceAt;

        /// <summary>
        /// Begin does not reset the caption and timing fields itself, so EndAsk and OnDisable call
        /// this after an ask to hand the opening back its own values.
        /// </summary>
        void OpeningsWords()
        {
            _speaking = _voice;
            _words = Words;
            _heroAt = HeroAt;
            _villainAt = VillainAt;
            _voiceAt = 4f;
            _fadeIn = FadeIn;
            _chosenHold = ChosenHold;
        }

        /// <summary>
        /// A segment between two _pts indices that appears at voice time at. left marks a midpoint
        /// on the left half, which DrawSketch tints with the hero colour.
        /// </summary>
        struct Edge { public int a, b; public float at; public bool left; }

        /// <summary>
        /// Draws the segment as the white texture stretched to its length and rotated about a.
        /// GUI.matrix is restored afterwards, but GUI.color is left as set, and OnGUI restores it
        /// at the end.
        /// </summary>
        static void Line(Vector2 a, Vector2 b, float width, Color c)
        {
            Vector2 d = b - a;
            float len = d.magnitude;
            // Skips segments shorter than half a pixel and near-invisible colours.
            if (len < .5f || c.a <= .002f) { return; }
            Matrix4x4 old = GUI.matrix;
            GUIUtility.RotateAroundPivot(Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg, a);
            GUI.color = c;
            GUI.DrawTexture(new Rect(a.x, a.y - width * .5f, len, width), Texture2D.whiteTexture);
            GUI.matrix = old;
        }

        /// <summary>
        /// All drawing uses explicit rects, so the GUILayout pass is turned off.
        /// </summary>
        void Awake() { useGUILayout = false; }

        void OnGUI()
        {
            if (_phase == Phase.Off) { return; }
            // Depth is set before the early return so it still applies to the event's layering.
            // Only Repaint events draw.
            GUI.depth = -2500;
            if (Event.current.type != EventType.Repaint) { return; }
            float W = Screen.width, H = Screen.height;
            Color old = GUI.color;
            switch (_phase)
            {
                case Phase.Choose: case Phase.Chosen:
                    // black fades the scene in over _fadeIn at the start of Choose and stays at 1
                    // through Chosen.
                    float black = _phase == Phase.Choose ? Smooth(_t / _fadeIn) : 1f;
                    // gone fades the scene out near the end of the hold. It starts 0.45 s (ask) or
                    // 0.75 s (opening or watch) before _chosenHold and lasts 0.4 s or 0.7 s. With
                    // the 1.8 s opening hold, that runs from 1.05 s to 1.75 s.
                    float gone = _phase == Phase.Chosen ? Smooth((_pt - (_chosenHold - (_ask ? .45f : .75f))) / (_ask ? .4f : ThenAfter)) : 0f;
                    // In an ask the backdrop fades out with everything else. In the opening and
                    // the watch it stays opaque, so the screen is still dark entering Dark.
                    float veil = _ask ? black * (1f - gone) : black;
                    if (_shot && SwingIntroCutscene.Playing)
                    {
                        // While the intro shot plays, the veil stays full until score time HitAt,
                        // then thins to Veil over Cut seconds so the shot shows through. It
                        // thickens back to 1 as gone rises. At ScoreT 10.75: (10.75 − 10.69) /
                        // 0.12 = 0.5, so the veil is Lerp(1, 0.38, 0.5) = 0.69.
                        veil = Mathf.Lerp(Mathf.Lerp(1f, Veil, Mathf.Clamp01((ScoreT - HitAt) / Cut)), 1f, gone);
                    }
                    SwingUI.Fill(new Rect(0f, 0f, W, H), new Color(Ground.r, Ground.g, Ground.b, veil));
                    SwingBox.Ground(new Rect(0f, 0f, W, H), 0f);
                    DrawSketch(W, H, black * (1f - gone));
                    DrawWords(W, H, black * (1f - gone));
                    if (_ask) { DrawAskMeter(W, H, black * (1f - gone)); }
                    // Choice alpha ignores black, because DrawChoice fades each side in from its
                    // own reveal time.
                    DrawChoice(W, H, 1f - gone);
                    if (_askThen && _phase == Phase.Chosen)
                    {
                        // The way-back lines fade in over 0.4 s from ThenAt and sit below the
                        // choices, scaled by SwingUI.K.
                        float k = Smooth((_pt - ThenAt) / .4f) * (1f - gone);
                        float s = SwingUI.K;
                        if (k > .002f)
                        {
                            Color ink = new Color(SwingUI.Paper.r, SwingUI.Paper.g, SwingUI.Paper.b, k);
                            SwingType.Read(new Rect(0f, H * .5f + 110f * s, W, 56f * s), ThenWords1, 36f, ink, TextAnchor.MiddleCenter);
                            SwingType.Read(new Rect(0f, H * .5f + 164f * s, W, 56f * s), ThenWords2, 36f, ink, TextAnchor.MiddleCenter);
                        }
                    }
                    break;
                case Phase.Dark:
                    // The title fades in from 0.6 s to 1.1 s and out from 3.5 s to 4.1 s, before
                    // DarkHold (4.4 s) moves on to Wake.
                    SwingTitleCard.Paint("CHAPTER 1", "HOW DO YOU SEE YOURSELF", null,
                        Smooth((_pt - .6f) / .5f) * (1f - Smooth((_pt - 3.5f) / .6f)), Ground);
                    break;
                case Phase.Wake:
                {
                    float left = 1f - Smooth(_pt / WakeFade);
                    if (left > .001f) { SwingUI.Fill(new Rect(0f, 0f, W, H), new Color(Ground.r, Ground.g, Ground.b, left)); }
                    // The GET UP prompt appears only while seated, 6 s into Wake, and fades in
                    // over FadeIn.
                    if (_onSofa && _pt > 6f)
                    {
                        float show = Smooth((_pt - 6f) / FadeIn);
                        GUI.color = new Color(1f, 1f, 1f, show);
                        SwingUI.Prompt(W * .5f, H - 120f * SwingUI.K, _padLast ? "A" : "SPACE", "GET UP");
                    }
                    break;
                }
                case Phase.Job:
                    DrawJob(W, H);
                    break;
            }
            GUI.color = old;
        }

        /// <summary>
        /// Each edge flashes when it appears and decays to a faint base, with brightness (0.08 +
        /// 0.5·e^(−3·age)) times a 0.15 s ramp. At age 0.15 s this is about 0.40, and at 1 s about
        /// 0.105.
        /// </summary>
        void DrawSketch(float W, float H, float a)
        {
            if (_edges == null || a <= .002f) { return; }
            float now = _spoken;
            float width = Mathf.Max(1f, 1.4f * SwingUI.K);
            Color faint = new Color(.60f, .68f, .80f);
            // From 0.3 s before the hero reveal, over 1.2 s, edges shift from blue-grey to the
            // hero colour (left) or villain colour (right). Their brightness is then scaled
            // between 0.55 and 2.05 by how far the current pick leans to that side.
            float settle = Smooth((now - (_heroAt - .3f)) / 1.2f);
            // After a pick, every edge takes the chosen colour and eases to brightness 0.22 over
            // 0.45 s.
            float chosen = _phase == Phase.Chosen ? Smooth(_pt / .45f) : 0f;
            Color chosenC = _pick == Hero ? SwingUI.HeroC : SwingUI.VillainC;
            Edge[] shown = _ask ? _askEdges : _edges;
            foreach (Edge e in shown)
            {
                float age = now - e.at;
                if (age < 0f) { continue; }
                float bright = (.08f + .5f * Mathf.Exp(-age * 3f)) * Smooth(age / .15f);
                Color c = Color.Lerp(faint, e.left ? SwingUI.HeroC : SwingUI.VillainC, settle);
                float lit = e.left ? _heroK : _villainK;
                bright *= Mathf.Lerp(1f, .55f + 1.5f * lit, settle);
                if (chosen > 0f)
                {
                    c = Color.Lerp(c, chosenC, chosen);
                    bright = Mathf.Lerp(bright, .22f, chosen);
                }
                c.a = Mathf.Clamp01(bright) * a;
                Line(new Vector2(_pts[e.a].x * W, _pts[e.a].y * H),
                     new Vector2(_pts[e.b].x * W, _pts[e.b].y * H), width, c);
            }
        }

        /// <summary>
        /// Finds the last card already spoken and counts the non-card lines after it as one block.
        /// The block fades out in the 0.4 s before the next card, or before the hero reveal.
        /// Example at now 7.9: the block is the 4.27 card plus the lines at 6.27, 7.81 and 9.21, so
        /// four lines. Three are drawn: "the noise..." at full alpha, and the two before it at
        /// 0.55.
        /// </summary>
        void DrawWords(float W, float H, float a)
        {
            float now = _spoken;
            int shown = -1;
            for (int i = 0; i < _words.Length; i++)
            {
                if (_words[i].at > now) { break; }
                if (_words[i].card) { shown = i; }
            }
            if (shown < 0 || a <= .002f) { return; }
            int lines = 1;
            while (shown + lines < _words.Length && !_words[shown + lines].card) { lines++; }
            float nextAt = shown + lines < _words.Length ? _words[shown + lines].at : _heroAt;
            float show = 1f - Smooth((now - (nextAt - .4f)) / .4f);
            if (show <= 0f) { return; }
            float k = SwingUI.K;
            float h = 60f * k;
            // The block is centred on its full line count, unspoken lines included, so drawn lines
            // do not shift as later ones arrive.
            float y = H * .5f - lines * h * .5f;
            for (int i = 0; i < lines; i++)
            {
                Phrase p = _words[shown + i];
                if (p.at > now) { break; }
                // A line is "done" when nothing after it in the block has been spoken yet. Only
                // that line keeps full strength.
                bool done = shown + i + 1 >= _words.Length || _words[shown + i + 1].card || _words[shown + i + 1].at > now;
                float na = Smooth((now - p.at) / .5f) * show * a * (done ? 1f : .55f);
                SwingUI.Text(new Rect(0f, y + i * h, W, h), p.text, 40f,
                    new Color(SwingUI.Ink.r, SwingUI.Ink.g, SwingUI.Ink.b, na), TextAnchor.MiddleCenter);
            }
        }

        /// <summary>
        /// Nothing is drawn until 0.1 s before the hero reveal. Each side then fades in from its
        /// own time over 0.6 s (0.3 s in an ask). In the opening the villain comes 1.76 s after the
        /// hero; in an ask both come together.
        /// </summary>
        void DrawChoice(float W, float H, float a)
        {
            float now = _spoken;
            if (now < _heroAt - .1f || a <= .002f) { return; }
            float k = SwingUI.K;
            float heroCtrl = Smooth((now - _heroAt) / (_ask ? .3f : .6f));
            float villainCtrl = Smooth((now - _villainAt) / (_ask ? .3f : .6f));
            // Once picked, the side not chosen fades out over 0.5 s.
            float chosenT = _phase == Phase.Chosen ? Smooth(_pt / .5f) : 0f;
            if (chosenT > 0f) { if (_pick == Hero) { villainCtrl *= 1f - chosenT; } else { heroCtrl *= 1f - chosenT; } }
            // The question fades with the first reveal and leaves as the pick settles. The ask
            // shows it larger, in Ink, and the opening shows it smaller, in Dim.
            float ask = Smooth((now - _heroAt) / (_ask ? .3f : FadeIn)) * (1f - chosenT) * a;
            if (_ask)
            {
                SwingUI.Text(new Rect(0f, H * .5f - 165f * k, W, 56f * k), "How do you see yourself?",
                    40f, new Color(SwingUI.Ink.r, SwingUI.Ink.g, SwingUI.Ink.b, ask), TextAnchor.MiddleCenter);
            }
            else
            {
                SwingUI.Text(new Rect(0f, H * .5f - 170f * k, W, 40f * k), "How do you see yourself?", 26f,
                    new Color(SwingUI.Dim.r, SwingUI.Dim.g, SwingUI.Dim.b, ask), TextAnchor.MiddleCenter);
            }
            // The rects are stored on each repaint so TickChoose can hit-test the mouse. Until the
            // first draw they are empty, so nothing counts as under the cursor.
            _heroRect = new Rect(W * .27f - 280f * k, H * .5f - 70f * k, 560f * k, 140f * k);
            _villainRect = new Rect(W * .73f - 280f * k, H * .5f - 70f * k, 560f * k, 140f * k);
            Side(_heroRect, "THE HERO", SwingUI.HeroC, heroCtrl * a, _heroK, chosenT > 0f && _pick == Hero ? chosenT : 0f);
            Side(_villainRect, "THE VILLAIN", SwingUI.VillainC, villainCtrl * a, _villainK, chosenT > 0f && _pick == Villain ? chosenT : 0f);
            // The prompt shows only in Choose, once the villain side is more than half faded in.
            // It asks for a direction until something is picked.
            if (_phase == Phase.Choose && villainCtrl > .5f)
            {
                GUI.color = new Color(1f, 1f, 1f, Smooth((now - _villainAt - (_ask ? .2f : .5f)) / (_ask ? .3f : .6f)) * a);
                SwingUI.Prompt(W * .5f, H - 130f * k, _padLast ? "A" : "ENTER", _pick == 0 ? "LEFT OR RIGHT, THEN CHOOSE" : "CHOOSE");
                GUI.color = Color.white;
            }
        }

        /// <summary>
        /// lean (the eased selection, 0 to 1) and chosen grow the word by up to 20% and lift its
        /// alpha from 0.55 to 1. They also widen the underline from 35% to the full word width.
        /// With lean 0.5: size 64.48, alpha 0.775.
        /// </summary>
        static void Side(Rect r, string word, Color c, float a, float lean, float chosen)
        {
            if (a <= .002f) { return; }
            float k = SwingUI.K;
            float size = 62f * (1f + .08f * lean + .12f * chosen);
            float alpha = .55f + .45f * Mathf.Max(lean, chosen);
            SwingUI.Text(r, word, size, new Color(c.r, c.g, c.b, a * alpha), TextAnchor.MiddleCenter, true);
            float rule = (.25f + .75f * Mathf.Max(lean, chosen)) * a;
            float w = SwingUI.Width(word, size, true) * (.35f + .65f * Mathf.Max(lean, chosen));
            SwingUI.Fill(new Rect(r.center.x - w * .5f, r.yMax - 14f * k, w, 3f * k),
                new Color(c.r, c.g, c.b, rule));
        }

        void DrawJob(float W, float H)
        {
            // The job card fades in over 0.4 s and out over the last 0.6 s of JobHold.
            float show = Smooth(_pt / .4f) * (1f - Smooth((_pt - (JobHold - .6f)) / .6f));
            if (show <= .002f) { return; }
            float k = SwingUI.K;
            // hero is true when the saved path is Villain, which selects the villain colour and
            // the crew lines.
            bool hero = Path == Villain;
            Color c = hero ? SwingUI.VillainC : SwingUI.HeroC;
            string job = hero ? "HEAD TO WORK" : "GO TO WORK";
            float wordW = Mathf.Max(SwingUI.Width(job, 44f, true), 360f * k) + 160f * k;
            SwingUI.Plate(new Rect(W * .5f - wordW * .5f, H * .3f - 20f * k, wordW, 130f * k), .55f * show);
            SwingUI.Text(new Rect(0f, H * .3f - 6f * k, W, 30f * k), hero ? "the crew is expecting you" : "your shift starts soon",
                16f, new Color(SwingUI.Dim.r, SwingUI.Dim.g, SwingUI.Dim.b, show), TextAnchor.MiddleCenter, true);
            SwingUI.Text(new Rect(0f, H * .3f + 26f * k, W, 64f * k), job, 44f,
                new Color(c.r, c.g, c.b, show), TextAnchor.MiddleCenter, true);
        }

        /// <summary>
        /// Returns an empty string when a replay may start, or otherwise a short reason to show.
        /// The last check passes on SwingFastTravel's answer for the player as is.
        /// </summary>
        public static string WatchBlocked(bool shot)
        {
            if (Up) { return "a scene is playing"; }
            if (SwingHomeScreen.Active) { return "NEW GAME plays it here"; }
            if (SwingCutscene.Playing || SwingDirector.On) { return "a scene is playing"; }
            if (shot && !SwingIntroCutscene.Ready) { return "the shot isn't ready"; }
            SwingPlayerMotor motor = FindFirstObjectByType<SwingPlayerMotor>();
            if (motor == null) { return "no player"; }
            return SwingFastTravel.Blocked(motor);
        }

        /// <summary>
        /// Replays the opening with watch set, so Choose saves nothing and Chosen ends in EndWatch.
        /// </summary>
        public static void Watch(bool shot)
        {
            if (WatchBlocked(shot).Length > 0) { return; }
            if (_it == null)
            {
                GameObject host = new GameObject("~SwingStoryOpening");
                DontDestroyOnLoad(host);
                _it = host.AddComponent<SwingStoryOpening>();
            }
            _it.Begin(null, true, shot);
        }

        /// <summary>
        /// Undoes what Begin set up for a replay. The HUD is shown again only if this replay hid
        /// it, and the intro shot is released before it fades back up.
        /// </summary>
        void EndWatch()
        {
            _phase = Phase.Off;
            if (_score != null) { _score.Stop(); }
            if (_voice != null) { _voice.Stop(); }
            AudioListener.pause = _audioWas;
            SwingIntroCutscene.Release();
            if (_hidHud) { SwingHomeScreen.HideHud(false); _hidHud = false; }
            if (_watchInput != null) { _watchInput.SetSettingsOpen(false); _watchInput = null; }
            _watch = false;
            SwingIntroCutscene.FadeUp();
            Debug.Log("[SWING] story · the opening, watched");
        }

        /// <summary>
        /// kind selects the caption set and clip: 3 saved, 2 hurt, any other value killed. from and
        /// to are the meter values it slides between. answered receives (kind, side). The call is
        /// ignored while any scene is up.
        /// </summary>
        public static void Ask(int kind, float from, float to, bool full, System.Action<int, int> answered)
        {
            if (Up) { return; }
            if (_it == null)
            {
                GameObject host = new GameObject("~SwingStoryOpening");
                DontDestroyOnLoad(host);
                _it = host.AddComponent<SwingStoryOpening>();
            }
            _it.BeginAsk(kind, from, to, full, answered);
        }

        bool _ask, _askFull, _askHushWas, _askLocked, _letGo;
        int _askKind;
        float _askFrom, _askTo, _slideAt, _slideFor, _letGoT;
        System.Action<int, int> _askAnswered;
        AudioSource _askVoice;
        SwingInput _askInput;
        Edge[] _askEdges;

        void BeginAsk(int kind, float from, float to, bool full, System.Action<int, int> answered)
        {
            _ask = true;
            _askFull = full;
            _askKind = kind;
            _askFrom = from;
            _askTo = to;
            _askAnswered = answered;
            // An ask never drives the intro shot or runs an enter callback, even if the last
            // opening left these fields set.
            _watch = false;
            _shot = false;
            _enter = null;
            string clip;
            // The full ask speaks its three lines before the question. The short one has no
            // captions, and the question appears at 0.05 s.
            if (full)
            {
                _words = kind == 3 ? WordsSaved
                       : kind == 2 ? WordsHurt
                       : WordsKilled;
                _heroAt = kind == 3 ? AskSavedAt
                        : kind == 2 ? AskHurtAt : AskKilledAt;
                clip = kind == 3 ? "VO/story_ask_saved"
                     : kind == 2 ? "VO/story_ask_hurt" : "VO/story_ask_killed";
                _fadeIn = .5f;
                _slideAt = .7f;
                _slideFor = 2f;
                _voiceAt = 3.1f;
                _chosenHold = 1.5f;
            }
            else
            {
                _words = WordsAgain;
                _heroAt = .05f;
                clip = "VO/story_ask_again";
                _fadeIn = .25f;
                _slideAt = .3f;
                _slideFor = 1.1f;
                _voiceAt = 1.4f;
                _chosenHold = FadeIn;
            }
            // Both sides appear together in an ask.
            _villainAt = _heroAt;
            _t = _pt = 0f;
            _spoken = -_voiceAt;
            _voiceOn = false;
            // BuildAskSketch reads _edges, so the full sketch must exist first.
            BuildSketch();
            BuildAskSketch();
            // The short ask starts with the saved path already leaning. The full ask starts
            // unpicked.
            _pick = !full && Path != 0 ? Path : 0;
            _heroK = _pick == Hero ? 1f : 0f;
            _villainK = _pick == Villain ? 1f : 0f;
            // Takes the current mouse position and stick direction as the baseline, so a resting
            // cursor or a stick already held does not count as a fresh move.
            _mouseWas = MouseGui();
            Gamepad pad = Gamepad.current;
            float a = pad != null ? pad.leftStick.ReadValue().x + pad.dpad.ReadValue().x : 0f;
            _stickDir = a < -.6f ? -1 : a > .6f ? 1 : 0;
            _audioWas = AudioListener.pause;
            AudioListener.pause = true;
            _askHushWas = SwingMusic.Hush;
            SwingMusic.Hush = true;
            // A previous ask voice component is removed before a new one is added, so sources do
            // not pile up on the host.
            if (_askVoice != null) { Destroy(_askVoice); }
            _askVoice = Source(clip, VoiceVolume);
            _speaking = _askVoice;
            SwingSpiderSense.Asked = true;
            // While an earlier ask is still letting go, the cursor lock recorded then is kept
            // rather than read again.
            if (!_letGo)
            {
                _askLocked = Cursor.lockState == CursorLockMode.Locked;
            }
            _letGo = false;
            _askInput = FindFirstObjectByType<SwingInput>();
            // Kept open for the whole ask and closed by TickLetGo once the answer keys are
            // released.
            if (_askInput != null) { _askInput.SetSettingsOpen(true); }
            _phase = Phase.Choose;
            enabled = true;
        }

        /// <summary>
        /// The sketch's share grows with story progress, from 30% of edges at none to all of them.
        /// The chosen edges are retimed evenly between the end of the fade-in and the reveal.
        /// Example: chapter 1 of 4 gives real 0.5 and 65% of the 358 edges, which is 233.
        /// </summary>
        void BuildAskSketch()
        {
            int done = SwingStoryGuide.ChapterNow;
            int total = Mathf.Max(1, SwingStoryGuide.ChapterCount);
            // A negative chapter index counts as full progress and (done + 1) counts the current
            // chapter as done.
            float real = done < 0 ? 1f : Mathf.Clamp01((done + 1f) / total);
            int count = Mathf.Clamp(Mathf.CeilToInt(_edges.Length * Mathf.Lerp(.3f, 1f, real)), 1, _edges.Length);
            _askEdges = new Edge[count];
            // first is on the _spoken clock, which starts at −_voiceAt, so edges begin _fadeIn
            // seconds after BeginAsk. In the full killed ask they run from −2.6 to 6.
            float first = -_voiceAt + _fadeIn;
            float last = _heroAt;
            for (int i = 0; i < count; i++)
            {
                Edge e = _edges[i];
                e.at = Mathf.Lerp(first, last, i / (float)count);
                _askEdges[i] = e;
            }
        }

        /// <summary>
        /// answered has already been called in Choose, so here it is only cleared. _letGo then
        /// keeps input and the cursor held until the answer keys are released.
        /// </summary>
        void EndAsk()
        {
            _phase = Phase.Off;
            _ask = false;
            _askAnswered = null;
            if (_askVoice != null) { _askVoice.Stop(); }
            if (_thenVoice != null) { Destroy(_thenVoice); _thenVoice = null; }
            _askThen = false;
            _thenOn = false;
            OpeningsWords();
            AudioListener.pause = _audioWas;
            SwingMusic.Hush = _askHushWas;
            SwingSpiderSense.Asked = false;
            _letGo = true;
            _letGoT = 0f;
            // Keeps Update running after the phase goes Off, so TickLetGo can finish.
            enabled = true;
        }

        /// <summary>
        /// Waits until no choosing key is held, or 6 s have passed, so the press that answered does
        /// not reach play. If the pause menu is up, its input settings and cursor are left alone.
        /// </summary>
        void TickLetGo(float dt)
        {
            _letGoT += dt;
            if (AskHeld() && _letGoT < 6f) { return; }
            _letGo = false;
            if (SwingPauseMenu.Up) { _askInput = null; return; }
            if (_askInput != null) { _askInput.SetSettingsOpen(false); }
            _askInput = null;
            if (_askLocked)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
            Debug.Log("[SWING] story ask · back to play, " + _letGoT.ToString("0.00") + " s after the scene");
        }

        /// <summary>
        /// True while any key, button, stick direction or mouse button used for choosing is still
        /// down.
        /// </summary>
        static bool AskHeld()
        {
            Keyboard k = Keyboard.current;
            if (k != null)
            {
                if (k.enterKey.isPressed || k.numpadEnterKey.isPressed || k.spaceKey.isPressed ||
                    k.aKey.isPressed || k.dKey.isPressed || k.leftArrowKey.isPressed || k.rightArrowKey.isPressed)
                { return true; }
            }
            Gamepad g = Gamepad.current;
            if (g != null)
            {
                if (g.buttonSouth.isPressed || g.buttonEast.isPressed || Mathf.Abs(g.leftStick.ReadValue().x) > .6f)
                { return true; }
            }
            return Mouse.current != null && Mouse.current.leftButton.isPressed;
        }

        /// <summary>
        /// The meter value slides from _askFrom to _askTo over _slideFor, starting at _slideAt on
        /// _t. It then rises from 0.42H to 0.17H and shrinks from 2.2 to 1.6 over 0.45 s. This
        /// starts 0.1 s after the slide in the full ask (2.8 s to 3.25 s) and 0.25 s before its end
        /// in the short one.
        /// </summary>
        void DrawAskMeter(float W, float H, float a)
        {
            float slide = Smooth((_t - _slideAt) / _slideFor);
            bool moving = slide > 0f && slide < 1f;
            float settle = Smooth((_t - (_slideAt + _slideFor + (_askFull ? .1f : -.25f))) / .45f);
            SwingMorality.PaintBig(new Vector2(W * .5f, Mathf.Lerp(H * .42f, H * .17f, settle)),
                Mathf.Lerp(_askFrom, _askTo, slide), Mathf.Lerp(2.2f, 1.6f, settle), moving, a);
        }

        /// <summary>
        /// The real opening. It uses the story intro shot only when that shot is on and ready.
        /// </summary>
        public static void Play(System.Action enterPlay)
        {
            if (_it == null)
            {
                GameObject host = new GameObject("~SwingStoryOpening");
                DontDestroyOnLoad(host);
                _it = host.AddComponent<SwingStoryOpening>();
            }
            SwingIntroCutscene.Use(SwingIntroCutscene.StoryShot);
            _it.Begin(enterPlay, false, SwingIntroCutscene.On && SwingIntroCutscene.Ready);
        }

        void Begin(System.Action enterPlay, bool watch, bool shot)
        {
            _enter = enterPlay;
            _watch = watch;
            _shot = shot;
            _speaking = null;
            if (watch)
            {
                // The HUD is hidden only if it is not already suppressed, and _hidHud records that
                // so EndWatch restores only what this hid.
                if (!SwingHomeScreen.HudSuppressed)
                {
                    SwingHomeScreen.HideHud(true);
                    _hidHud = true;
                }
                _watchInput = FindFirstObjectByType<SwingInput>();
                if (_watchInput != null) { _watchInput.SetSettingsOpen(true); }
            }
            _t = _pt = 0f;
            _spoken = -VoiceAt;
            _voiceOn = false;
            _pick = 0;
            _heroK = _villainK = 0f;
            BuildSketch();
            _audioWas = AudioListener.pause;
            AudioListener.pause = true;
            // Sources are created once and reused on later runs. The score restarts from 0.
            if (_score == null) { _score = Source(ScorePath, ScoreVolume); }
            if (_voice == null) { _voice = Source(VoicePath, VoiceVolume); }
            if (_score != null) { _score.volume = ScoreVolume; _score.time = 0f; _score.Play(); }
            if (_voice != null)
            {
                _voice.volume = VoiceVolume;
                // The voice is only stopped here. TickChoose starts it once _t reaches the voice
                // delay.
                _voice.Stop();
            }
            _speaking = _voice;
            _phase = Phase.Choose;
            enabled = true;
            Debug.Log("[SWING] story · the opening: hero or villain");
        }

        /// <summary>
        /// Returns null when the clip is missing. The source ignores listener pause, so it plays
        /// while the scene keeps the rest of the game's audio paused.
        /// </summary>
        AudioSource Source(string path, float volume)
        {
            AudioClip clip = Resources.Load<AudioClip>(path);
            if (clip == null) { Debug.LogWarning("[SWING] story · missing " + path); return null; }
            AudioSource s = gameObject.AddComponent<AudioSource>();
            s.priority = 0;
            s.clip = clip;
            s.playOnAwake = false;
            s.loop = false;
            s.spatialBlend = 0f;
            s.volume = volume;
            s.ignoreListenerPause = true;
            SwingCabinMuffle.Exempt(s);
            return s;
        }

        /// <summary>
        /// Each phase change restarts _pt, which every phase uses for its own timings.
        /// </summary>
        void Go(Phase p) { _phase = p; _pt = 0f; }

        void Update()
        {
            // Let-go is ticked before the Off check, because it continues after an ask's phase has
            // ended.
            if (_letGo) { TickLetGo(Mathf.Min(Time.unscaledDeltaTime, .1f)); }
            if (_phase == Phase.Off) { if (!_letGo) { enabled = false; } return; }
            // Unscaled time capped at 0.1 s, so time scale has no effect and a long hitch cannot
            // skip past cues.
            float dt = Mathf.Min(Time.unscaledDeltaTime, .1f);
            _t += dt;
            _pt += dt;
            // The intro shot is driven only during Choose and Chosen, after the first FadeIn
            // seconds.
            if (_shot && (_phase == Phase.Choose || _phase == Phase.Chosen) && _t >= FadeIn)
            {
                SwingIntroCutscene.Drive(ShotK());
            }
            // Reasserted every frame, so the input settings stay open for the whole replay.
            if (_watch && _watchInput != null) { _watchInput.SetSettingsOpen(true); }
            switch (_phase)
            {
                case Phase.Choose:
                    TickChoose(dt);
                    break;
                case Phase.Chosen:
                    // The voice clock keeps running through Chosen so sketch and caption timings
                    // continue smoothly.
                    _spoken += dt;
                    // The score fades out across the hold, and the voice drops to silence over 0.6
                    // s.
                    float lift = Mathf.Clamp01(_pt / _chosenHold);
                    if (!_ask && _score != null) { _score.volume = ScoreVolume * (1f - lift); }
                    if (_speaking != null) { _speaking.volume = VoiceVolume * Mathf.Clamp01(1f - _pt / .6f); }
                    if (_askThen && !_thenOn && _pt >= ThenAt)
                    {
                        _thenOn = true;
                        if (_thenVoice != null)
                        {
                            _thenVoice.volume = VoiceVolume;
                            _thenVoice.Play();
                        }
                    }
                    if (_pt >= _chosenHold)
                    {
                        if (_ask) { EndAsk(); }
                        else if (_watch) { EndWatch(); }
                        else { GoDark(); }
                    }
                    break;
                case Phase.Dark:
                    // The TV switches on 2.9 s into Dark, while the title card is up, from the
                    // seat or the standing point.
                    if (_tvDue && _pt >= 2.9f)
                    {
                        _tvDue = false;
                        if (_tv != null)
                        {
                            _tv.SwitchOn(_tvFrom);
                            _tv.LockOffForOneBroadcast();
                        }
                    }
                    if (_pt >= DarkHold) { Go(Phase.Wake); }
                    break;
                case Phase.Wake:
                    // On the sofa he rises when he gets up (the GET UP prompt); on his feet, once the fade is done.
                    if (_pt >= WakeFade && !(_onSofa && _motor != null && _motor.Seated)) { Rise(); }
                    break;
                case Phase.Rising:
                    // The camera blend happens in LateUpdate. The field of view is put back
                    // exactly as the phase ends.
                    if (_pt >= BlendBack)
                    {
                        if (_camSet && Camera.main != null)
                        {
                            Camera.main.fieldOfView = _fov0;
                        }
                        Go(Phase.Job);
                    }
                    break;
                case Phase.Job:
                    if (_pt >= JobHold) { End(); }
                    break;
            }
        }

        /// <summary>
        /// Once playing, the voice clock follows the clip's own time. After the clip ends, or when
        /// there is no clip, it advances by dt. Before the voice starts, it follows _t minus the
        /// delay.
        /// </summary>
        void TickChoose(float dt)
        {
            if (!_voiceOn && _t >= _voiceAt && _speaking != null) { _speaking.time = 0f; _speaking.Play(); _voiceOn = true; }
            if (_voiceOn && _speaking != null && _speaking.isPlaying) { _spoken = _speaking.time; }
            else if (_voiceOn || _speaking == null) { _spoken += dt; }
            else { _spoken = _t - _voiceAt; }

            // An ask counts as revealed 0.35 s after its reveal, and the opening 0.2 s before the
            // villain appears. Before that, input can only skip.
            bool revealed = _ask ? _spoken >= _heroAt + .35f : _spoken >= _villainAt - .2f;
            ReadInput(out int dir, out bool accept, out bool skip);
            bool click = Clicked();
            if (!revealed)
            {
                // The short ask can be skipped after 0.2 s until its reveal, while the full ask
                // cannot be skipped. The opening and the replay can be skipped by accept, skip or
                // a click after 1.5 s.
                if (_ask ? (!_askFull && _spoken < _heroAt && (accept || skip || click) && _t > .2f)
                         : (accept || skip || click) && _t > 1.5f)
                { SkipToQuestion(); }
                return;
            }

            if (dir < 0) { _pick = Hero; } else if (dir > 0) { _pick = Villain; }
            Vector2 mouse = MouseGui();
            // The mouse counts only if it moved more than 2 pixels since the last frame, or
            // clicked. A resting cursor over a side therefore does not override a keyboard pick.
            bool moved = (mouse - _mouseWas).sqrMagnitude > 4f;
            _mouseWas = mouse;
            int under = _heroRect.Contains(mouse) ? Hero : _villainRect.Contains(mouse) ? Villain : 0;
            if (under != 0 && (moved || click)) { _pick = under; _padLast = false; }
            if (click && under != 0) { accept = true; }
            // Lean eases toward the pick at rate 10 per second. At dt 0.016 about 14.8% of the gap
            // closes each frame.
            float e = 1f - Mathf.Exp(-dt * 10f);
            _heroK += ((_pick == Hero ? 1f : 0f) - _heroK) * e;
            _villainK += ((_pick == Villain ? 1f : 0f) - _villainK) * e;
            if (accept && _pick != 0) { Choose(_pick); return; }
        }

        /// <summary>
        /// In an ask, moves the voice clock to the reveal and the meter clock past its settle, and
        /// restarts the ask clip from its start.
        /// </summary>
        void SkipToQuestion()
        {
            if (_ask)
            {
                _spoken = _heroAt;
                _t = Mathf.Max(_t, _slideAt + _slideFor + .45f);
                if (_speaking != null)
                {
                    _speaking.time = 0f;
                    if (!_speaking.isPlaying) { _speaking.Play(); }
                    _voiceOn = true;
                }
                return;
            }
            // The opening jumps to 39.34 s, 0.25 s before the hero reveal. Voice and score seek to
            // match, with the score VoiceAt later, each clamped 0.05 s short of the clip's end.
            _spoken = 39.34f;
            if (_voice != null)
            {
                _voice.time = Mathf.Min(_spoken, _voice.clip.length - .05f);
                if (!_voice.isPlaying) { _voice.Play(); }
                _voiceOn = true;
            }
            if (_score != null)
            {
                _score.time = Mathf.Min(VoiceAt + _spoken, _score.clip.length - .05f);
                if (!_score.isPlaying) { _score.Play(); }
            }
        }

        void Choose(int side)
        {
            _pick = side;
            if (side == Hero) { _heroK = 1f; _villainK = 0f; }
            else { _villainK = 1f; _heroK = 0f; }
            if (_ask)
            {
                // The way-back offer is checked only when a listener is waiting for the answer.
                _askThen = _askAnswered != null && SwingStoryAsk.OffersWayBack(_askKind, side);
                _askAnswered?.Invoke(_askKind, side);
                _askAnswered = null;
                if (_askThen)
                {
                    _thenVoice = Source(ThenClip, VoiceVolume);
                    if (_thenVoice != null) { _thenVoice.Stop(); }
                    // The hold stretches to cover the then-voice. With a 4.6 s clip: 1.1 + 4.6 +
                    // 0.7 = 6.4 s.
                    float thenLength = _thenVoice != null && _thenVoice.clip != null ? _thenVoice.clip.length : 4.6f;
                    _chosenHold = Mathf.Max(_chosenHold, ThenAt + thenLength + ThenAfter);
                }
                Go(Phase.Chosen);
                return;
            }
            if (_watch)
            {
                Go(Phase.Chosen);
                return;
            }
            // Only the real opening saves. The path is stored, the stage is reset, SwingStoryAsk
            // is told, and prefs are flushed before the drop-off.
            PlayerPrefs.SetInt(PathKey, side);
            PlayerPrefs.SetInt(StageKey, 0);
            SwingStoryAsk.Opening(side);
            PlayerPrefs.Save();
            SwingDropOff.Strike();
            Debug.Log("[SWING] story · " + (side == Hero ? "the hero" : "the villain"));
            Go(Phase.Chosen);
        }

        /// <summary>
        /// The intro shot is released and the audio stopped before the enter callback runs. The
        /// callback is cleared first so it runs once. HUD, music and the listener pause are set
        /// afterwards, and the room is staged last.
        /// </summary>
        void GoDark()
        {
            SwingIntroCutscene.Release();
            Go(Phase.Dark);
            if (_score != null) { _score.Stop(); }
            if (_voice != null) { _voice.Stop(); }
            System.Action enter = _enter;
            _enter = null;
            enter?.Invoke();
            SwingAbilityWheel.ClearSelection();
            SwingHomeScreen.HideHud(true);
            SwingMusic.Hush = true;
            AudioListener.pause = _audioWas;
            SetTheScene();
        }

        /// <summary>
        /// _hips is the seat's sit point and _room the facing toward the TV, both set only when
        /// seated. _camPos and _camRot hold the fixed shot that LateUpdate uses when _camSet is
        /// true.
        /// </summary>
        SwingPlayerMotor _motor;
        SwingScreen _tv;
        bool _tvDue;
        Vector3 _tvFrom;
        Vector3 _hips;
        Vector3 _room;
        bool _onSofa, _camSet;
        Vector3 _camPos;
        Quaternion _camRot;

        /// <summary>
        /// Sets night time, and holds the storm weather for 3600 s.
        /// </summary>
        void SetTheScene()
        {
            SwingTimeOfDay tod = FindFirstObjectByType<SwingTimeOfDay>();
            if (tod != null) { tod.SetTOD(NightTod); }
            SwingWeather.Hold(StormWeather, 3600f);

            _motor = FindFirstObjectByType<SwingPlayerMotor>();
            _onSofa = false;
            _camSet = false;
            _tv = null; _tvDue = false;
            Camera cam = Camera.main;
            _fov0 = cam != null ? cam.fieldOfView : 60f;
            // Without a player the camera field of view is still captured, but nothing is moved or
            // seated.
            if (_motor == null) { return; }
            Vector3 room = SwingApartment.SpawnSource / 6.76f;

            _tv = SwingScreen.Nearest(room, 25f);
            SwingCharacterSkinData skin = SwingCharacterSkin.Load();
            // The outfit, colour and headgear are saved to the skin data and then worn, so the
            // look persists after the scene.
            skin.outfitPreset = 43;
            skin.clothingColor = "";
            skin.headgear = 0;
            SwingCharacterSkin.Save(skin);
            SwingCharacterEditor.WearSaved();

            // He is stood on the floor of his room first, so the sofa he sits on is the one on his storey.
            if (Physics.Raycast(room, Vector3.down, out RaycastHit floor, 2f, _motor.environmentMask, QueryTriggerInteraction.Ignore)) { room = floor.point; }
            // Both the rigidbody and the transform are moved and velocity is cleared, so physics
            // does not carry the player back. ForgetSafePosition follows the move.
            Rigidbody rb = _motor.GetComponent<Rigidbody>();
            if (rb != null) { rb.position = room; rb.linearVelocity = Vector3.zero; }
            _motor.transform.position = room;
            _motor.ForgetSafePosition();
            // He is seated only when a screen is found, a sofa faces it, and SitDown accepts the
            // middle cushion.
            if (_tv != null && SofaFacing(_tv.Centre, out Bounds sofa, out Vector3 toTv, out SwingSeat middle)
                && _motor.SitDown(middle))
            {
                _onSofa = true;
                _hips = middle.SitPoint;
                _room = toTv;
            }

            SwingScreen.Air("news_storm");
            // Switching the TV on is left to Dark. It happens from the seat when seated, otherwise
            // from the standing point.
            _tvDue = _tv != null;
            _tvFrom = _onSofa ? _hips : room;

            // Switches within 30 m are turned off, and lamps whose tops lie within 30 m (900
            // squared).
            SwingLightSwitch.AllOffNear(room, 30f);
            foreach (SwingLamp l in SwingLamp.All)
            {
                if (l != null && (l.Top - room).sqrMagnitude < 900f)
                {
                    l.Set(false);
                }
            }

            SwingCameraRig rig = FindFirstObjectByType<SwingCameraRig>();
            if (rig != null)
            {
                rig.SetFirstPerson(true);
                // Only yaw is set from the aim's x and z, with pitch 0, to face the TV.
                Vector3 aim = _tv != null ? _tv.Centre - (_onSofa ? _hips : room) : _room;
                rig.SnapLook(Mathf.Atan2(aim.x, aim.z) * Mathf.Rad2Deg, 0f);
            }
            Debug.Log("[SWING] story · wakes " + (_onSofa ? "on the sofa" : "on his feet")
                + (_tv != null ? ", the set on" : ", no set found"));
        }

        /// <summary>
        /// Keeps seats with renderers 1.2 to 8 m across and up to 2.5 m above or below the TV,
        /// facing it within 60°. Each one is then grown into a sofa by absorbing matching
        /// neighbours, and the best-scoring sofa wins. middle is the cushion nearest that sofa's
        /// centre.
        /// </summary>
        static bool SofaFacing(Vector3 tv, out Bounds sofa, out Vector3 facing, out SwingSeat middle)
        {
            sofa = new Bounds(); facing = Vector3.forward; middle = null;
            List<(SwingSeat seat, Bounds span)> seen = new List<(SwingSeat, Bounds)>();
            foreach (SwingSeat seat in SwingSeat.All)
            {
                if (seat == null) { continue; }
                Renderer r = seat.GetComponent<Renderer>();
                if (r == null) { continue; }
                seat.Resolve();
                Vector3 toTv = tv - r.bounds.center;
                float rise = toTv.y;
                toTv.y = 0f;
                if (toTv.magnitude < 1.2f || toTv.magnitude > 8f || Mathf.Abs(rise) > 2.5f
                    || Vector3.Dot(seat.Facing, toTv.normalized) < .5f)
                { continue; }
                seen.Add((seat, r.bounds));
            }
            float best = 0f;
            string heard = "";
            foreach ((SwingSeat seat, Bounds span) in seen)
            {
                Vector3 face = seat.Facing;
                // along is the facing turned 90° in the ground plane. widthAxis takes its absolute
                // components so dot products with extents and sizes give positive widths.
                Vector3 along = new Vector3(face.z, 0f, -face.x);
                Vector3 widthAxis = new Vector3(Mathf.Abs(along.x), 0f, Mathf.Abs(along.z));
                Bounds whole = span;
                List<(SwingSeat, Bounds)> cushions = new List<(SwingSeat, Bounds)> { (seat, span) };
                bool grown = true;
                // Passes repeat until one adds nothing, because absorbing a cushion can bring
                // further ones within reach.
                while (grown)
                {
                    grown = false;
                    foreach ((SwingSeat other, Bounds box) in seen)
                    {
                        // A neighbour must face within about 18° (dot 0.95) and not already lie
                        // inside the group. It must sit within 0.25 m of the row, leave a gap of
                        // 0.3 m or less across, and have its top within 0.1 m of the group's top.
                        if (other == seat || whole.Contains(box.center)
                            || Vector3.Dot(other.Facing, face) < .95f) { continue; }
                        float runOff = Mathf.Abs(Vector3.Dot(box.center - whole.center, face));
                        float across = Mathf.Abs(Vector3.Dot(box.center - whole.center, along))
                                     - (Vector3.Dot(whole.extents, widthAxis) + Vector3.Dot(box.extents, widthAxis));
                        if (runOff > .25f || across > .3f
                            || Mathf.Abs(box.max.y - whole.max.y) > .1f)
                        { continue; }
                        whole.Encapsulate(box);
                        cushions.Add((other, box));
                        grown = true;
                    }
                }
                float wide = Vector3.Dot(whole.size, widthAxis);
                float deep = Vector3.Dot(whole.size, new Vector3(Mathf.Abs(face.x), 0f, Mathf.Abs(face.z)));
                Vector3 off = tv - whole.center;
                off.y = 0f;
                float far = off.magnitude;
                heard += $" [{wide:0.0}x{deep:0.0} m, {far:0.0} m off]";
                // Single chairs and deep pieces are dropped: a sofa must be at least 1.5 m wide
                // and no more than 1.25 m deep.
                if (wide < 1.5f || deep > 1.25f) { continue; }
                // The score favours sofas that face the TV squarely, are wide and sit close.
                // Facing dot 1, width 2 m and distance 3 m give 1 × 3 / 3 = 1.
                float score = Vector3.Dot(face, off / far) * (1f + wide) / far;
                if (score > best)
                {
                    best = score;
                    sofa = whole;
                    facing = face;
                    float seatAt = float.MaxValue;
                    foreach ((SwingSeat part, Bounds box) in cushions)
                    {
                        float d = (box.center - whole.center).sqrMagnitude;
                        if (d < seatAt) { seatAt = d; middle = part; }
                    }
                }
            }
            Debug.Log("[SWING] story · " + seen.Count + " seats face the set;" + (heard.Length > 0 ? heard : " none")
                + (best > 0f ? " — sitting on the " + Vector3.Dot(sofa.size, new Vector3(Mathf.Abs(facing.z), 0f, Mathf.Abs(facing.x))).ToString("0.0") + " m one" : " — no sofa"));
            return best > 0f && middle != null;
        }

        /// <summary>
        /// Tries four camera offers around the seat in order and takes the first usable one. Each
        /// is sphere-cast from 0.75 m above the hips. An offer blocked within 0.9 m is skipped, and
        /// one blocked farther away is pulled in to 0.1 m short of the hit. The shot aims 55% of
        /// the way from near the hips toward the TV.
        /// </summary>
        void PlanShot()
        {
            Vector3 toTv = _room;
            Vector3 across = new Vector3(toTv.z, 0f, -toTv.x);
            Vector3 up = Vector3.up;

            Vector3 heroEyes = _tv != null ? _tv.Centre : _hips + toTv * 3f + up * .6f;
            Vector3 hips = _hips + up * .75f;
            Vector3 pick = Vector3.Lerp(_hips + up * .15f, heroEyes, .55f);

            Vector3[] offers =
            {
                _hips - toTv * 1.45f - across * .75f + up * 1.15f,
                _hips - toTv * 1.1f  + across * .9f  + up * 1.1f,
                _hips + across * 2f  + toTv * .5f    + up * .9f,
                _hips + toTv * 1.7f  + across * 1.3f + up * 1f,
            };
            int mask = _motor != null ? (int)_motor.environmentMask : -5;
            foreach (Vector3 from in offers)
            {
                Vector3 there = from - hips;
                float dist = there.magnitude;
                Vector3 at = from;
                if (Physics.SphereCast(hips, .18f, there / dist, out RaycastHit hit, dist, mask,
                    QueryTriggerInteraction.Ignore))
                {
                    // If every offer is blocked close by, _camSet keeps its previous value.
                    if (hit.distance < 0.9f) { continue; }
                    at = hips + there / dist * (hit.distance - .1f);
                }
                _camPos = at;
                _camRot = Quaternion.LookRotation(pick - at, Vector3.up);
                _camSet = true;
                break;
            }
        }

        /// <summary>
        /// During Dark and Wake the camera is held on the fixed shot with a slow sine sway of at
        /// most 3.5 cm. During Rising it blends from that shot to the pose the camera already has
        /// this frame.
        /// </summary>
        void LateUpdate()
        {
            Camera cam = Camera.main;
            if (cam == null || !_camSet) { return; }
            if (_phase == Phase.Dark || _phase == Phase.Wake)
            {
                // Sway uses _t, which keeps counting across phases, so it does not jump when Dark
                // gives way to Wake.
                Vector3 shake = new Vector3(Mathf.Sin(_t * .23f), Mathf.Sin(_t * .31f) * .5f, Mathf.Sin(_t * .17f)) * .035f;
                cam.transform.SetPositionAndRotation(_camPos + shake, _camRot);
                cam.fieldOfView = _camFov;
            }
            else if (_phase == Phase.Rising)
            {
                float u = Smooth(_pt / BlendBack);
                Vector3 p = cam.transform.position;
                Quaternion q = cam.transform.rotation;
                cam.transform.SetPositionAndRotation(Vector3.Lerp(_camPos, p, u), Quaternion.Slerp(_camRot, q, u));
                cam.fieldOfView = Mathf.Lerp(_camFov, _fov0, u);
            }
        }

        /// <summary>
        /// The HUD returns and the story guide starts with the TV found in SetTheScene, or null.
        /// </summary>
        void Rise()
        {
            SwingHomeScreen.HideHud(false);
            Go(Phase.Rising);
            SwingStoryGuide.Begin(_tv);
        }

        /// <summary>
        /// The phase goes Off before disabling, so OnDisable does not restore audio a second time.
        /// </summary>
        void End()
        {
            _phase = Phase.Off;
            SwingMusic.Hush = false;
            enabled = false;
        }

        /// <summary>
        /// If disabled mid-scene, music and the listener pause are restored. Ask or let-go state is
        /// cleared and the opening timings returned. The intro shot is released in every case.
        /// </summary>
        void OnDisable()
        {
            if (_phase != Phase.Off)
            {
                SwingMusic.Hush = false;
                AudioListener.pause = _audioWas;
            }
            if (_ask || _letGo)
            {
                SwingSpiderSense.Asked = false;
                _ask = false;
                _letGo = false;
                _phase = Phase.Off;
                OpeningsWords();
                if (_askInput != null) { _askInput.SetSettingsOpen(false); }
                _askInput = null;
            }
            SwingIntroCutscene.Release();
        }

        bool _shot, _watch;
        bool _hidHud;
        SwingInput _watchInput;

        /// <summary>
        /// Shot progress runs from 0 at score time HitAt to 1 some 32.9 s later. ScoreT 27.14 gives
        /// 0.5.
        /// </summary>
        float ShotK()
        {
            return Mathf.Clamp01((ScoreT - HitAt) / 32.9f);
        }
        const float Veil = .38f, HitAt = 10.69f, Cut = .12f;
        /// <summary>
        /// 0 means nothing picked; otherwise Hero or Villain.
        /// </summary>
        int _pick;
        /// <summary>
        /// Last stick or d-pad direction (−1, 0 or 1). Only a change to a new nonzero direction
        /// counts as a move.
        /// </summary>
        int _stickDir;
        float _heroK, _villainK;
        Rect _heroRect, _villainRect;
        Vector2 _mouseWas;

        static bool Clicked()
        {
            return Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame;
        }

        /// <summary>
        /// Reports only presses made this frame. If left and right keys both go down in one frame,
        /// right wins. Any keyboard press switches prompts to keyboard labels, and gamepad input
        /// switches them back.
        /// </summary>
        void ReadInput(out int dir, out bool accept, out bool skip)
        {
            dir = 0;
            accept = false;
            skip = false;
            Keyboard k = Keyboard.current;
            if (k != null)
            {
                if (k.leftArrowKey.wasPressedThisFrame || k.aKey.wasPressedThisFrame) { dir = -1; }
                if (k.rightArrowKey.wasPressedThisFrame || k.dKey.wasPressedThisFrame) { dir = 1; }
                if (k.enterKey.wasPressedThisFrame || k.numpadEnterKey.wasPressedThisFrame || k.spaceKey.wasPressedThisFrame) { accept = true; }
                if (k.escapeKey.wasPressedThisFrame || k.backspaceKey.wasPressedThisFrame) { skip = true; }
                if (k.anyKey.wasPressedThisFrame) { _padLast = false; }
            }
            Gamepad g = Gamepad.current;
            if (g != null)
            {
                // Stick and d-pad are summed and thresholded at 0.6, so a pad move counts once per
                // crossing, not every frame it is held.
                float x = g.leftStick.ReadValue().x + g.dpad.ReadValue().x;
                int now = x < -.6f ? -1 : x > .6f ? 1 : 0;
                if (now != _stickDir)
                {
                    _stickDir = now;
                    if (now != 0) { dir = now; _padLast = true; }
                }
                if (g.buttonSouth.wasPressedThisFrame) { accept = true; _padLast = true; }
                if (g.buttonEast.wasPressedThisFrame || g.startButton.wasPressedThisFrame) { skip = true; _padLast = true; }
            }
        }

        /// <summary>
        /// Screen coordinates start at the bottom-left and GUI ones at the top-left, so y is
        /// flipped. Without a mouse this returns the origin.
        /// </summary>
        static Vector2 MouseGui()
        {
            if (Mouse.current != null)
            {
                Vector2 p = Mouse.current.position.ReadValue();
                return new Vector2(p.x, Screen.height - p.y);
            }
            return Vector2.zero;
        }

        /// <summary>
        /// Clamped smoothstep: 0 below 0, 1 above 1, with Smooth(0.25) = 0.15625 and Smooth(0.5) =
        /// 0.5.
        /// </summary>
        static float Smooth(float x)
        {
            x = Mathf.Clamp01(x);
            return x * x * (3f - 2f * x);
        }

        Vector2[] _pts;
        Edge[] _edges;
        /// <summary>
        /// Built once per instance. Fixed seed 7 gives the same sketch every run: a 15 × 9 grid of
        /// points jittered by up to ±0.35 of a cell, so some fall slightly outside 0 to 1.
        /// </summary>
        void BuildSketch()
        {
            if (_edges != null) { return; }
            System.Random R = new System.Random(7);
            const int cols = 14, rows = 8;
            _pts = new Vector2[(rows + 1) * (cols + 1)];
            for (int j = 0; j <= rows; j++)
            {
                for (int i = 0; i <= cols; i++)
                {
                    _pts[j * (cols + 1) + i] = new Vector2((i + (float)(R.NextDouble() - .5) * .7f) / cols, (j + (float)(R.NextDouble() - .5) * .7f) / rows);
                }
            }
            List<Edge> made = new List<Edge>();
            for (int j = 0; j <= rows; j++)
            {
                for (int i = 0; i <= cols; i++)
                {
                    int a = j * (cols + 1) + i;
                    // Each point links right and down, and each cell gets one diagonal chosen at
                    // random. That is 126 + 120 + 112 = 358 edges.
                    if (i < cols) { made.Add(new Edge { a = a, b = a + 1 }); }
                    if (j < rows) { made.Add(new Edge { a = a, b = a + cols + 1 }); }
                    if (i < cols && j < rows)
                    {
                        made.Add(R.NextDouble() < .5 ? new Edge { a = a, b = a + cols + 2 } : new Edge { a = a + 1, b = a + cols + 1 });
                    }
                }
            }
            Vector2 mid = new Vector2(.5f, .5f);
            // The key is minus the distance from the centre plus up to 0.2 of noise. Ascending
            // order therefore puts the farthest edges first, and the sketch draws from the edges
            // inward.
            List<(Edge e, float d)> ordered = made.Select(e => (e, -((_pts[e.a] + _pts[e.b]) * .5f - mid).magnitude + (float)R.NextDouble() * .2f)).OrderBy(p => p.Item2).ToList();
            // With 21 phrases, ceil(358 / 21) = 18 edges per stage. That fills stages 0 through
            // 19, so the final phrase starts no edges.
            int perStage = Mathf.CeilToInt(ordered.Count / (float)Words.Length);
            _edges = new Edge[ordered.Count];
            for (int i = 0; i < ordered.Count; i++)
            {
                Edge e = ordered[i].e;
                // Within a stage, edges come 0.06 s apart, so 18 edges span about 1.02 s after
                // their phrase.
                e.at = Words[Mathf.Min(Words.Length - 1, i / perStage)].at + (i % perStage) * .06f;
                e.left = (_pts[e.a].x + _pts[e.b].x) * .5f < .5f;
                _edges[i] = e;
            }
        }
    }
}
