/*
 * Holds the settings menu's fixed data: two colour palettes, the tab and group names, option lists
 * for screen mode, frame rate and quality, and the Table of Line entries. Each Line maps a setting
 * key to a tab, a label, one line of help, and optionally a value formatter and a question asked
 * before acting. The keys take the form "prefix.name", and the prefix matches the first column of
 * Groups. AddResolution, AddPlace and AddDropHead append to the _res, _places and _dropRows lists,
 * each applying its own defaults. Row, Place and Line are plain records with no behaviour beyond
 * two computed properties on Row.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Swing.UnityPort
{
    /// The settings menu, in six tabs: GAME, SANDBOX, CONTROLS, GRAPHICS, HUD and SOUND.
    /// GAME is everything about play. SANDBOX is the clock and who is on the streets.
    /// CONTROLS is how the game reads the mouse and the controller. GRAPHICS is the picture
    /// and how much it draws. HUD is the screen's own dials. SOUND is how loud it is.
    public sealed partial class SwingSettingsMenu : MonoBehaviour
    {
        /// <summary>
        /// The panel colour's alpha is 237 of 255, so the panel is slightly see-through rather than
        /// fully opaque.
        /// </summary>
        static readonly Color CPanel = new Color32(6, 10, 18, 237);
        static readonly Color CBorder = new Color32(27, 39, 64, 255);
        static readonly Color CText = new Color32(193, 206, 224, 255);
        static readonly Color CTitle = new Color32(245, 248, 252, 255);
        static readonly Color CHint = new Color32(156, 173, 194, 255);
        static readonly Color CCyan = new Color32(57, 208, 255, 255);
        static readonly Color CTab = new Color32(170, 184, 203, 255);
        static readonly Color CTabEdge = new Color32(82, 98, 122, 255);
        // Each chapter of the sandbox map gets its own colour: a dam, a road course, a range,
        // the marina and the carrier.
        static readonly Color32 CDam = new Color32(201, 58, 46, 255);
        static readonly Color32 CCourse = new Color32(58, 181, 122, 255);
        static readonly Color32 CRange = new Color32(217, 184, 77, 255);
        static readonly Color32 CMarina = new Color32(60, 156, 255, 255);
        static readonly Color32 CCarrier = new Color32(156, 178, 200, 255);
        static readonly Color CChaosBg = new Color32(11, 17, 28, 255);
        static readonly Color CChaosTx = new Color32(209, 219, 232, 255);
        static readonly Color CChaosEd = new Color32(102, 118, 141, 255);
        static readonly Color CRed = new Color32(255, 96, 123, 255);
        static readonly Color CRedEdge = new Color32(101, 56, 75, 255);
        static readonly Color CLabel = new Color32(211, 221, 234, 255);
        static readonly Color CLabelSel = new Color32(232, 238, 247, 255);
        // The tint behind a highlighted row, the bar around it, and the lighter tint
        // under the pointer.
        static readonly Color CSelBg = new Color(0.22352941f, 0.8156863f, 1f, 0.09f);
        static readonly Color CSelEdge = new Color(0.22352941f, 0.8156863f, 1f, 0.45f);
        static readonly Color CHoverBg = new Color(0.22352941f, 0.8156863f, 1f, 0.04f);
        /// <summary>
        /// CSelBg, CSelEdge, CHoverBg and CToastBg share one hue and differ only in alpha: 0.04 for
        /// hover, 0.09 for a selected row, 0.14 for a toast, and 0.45 for the edge bar.
        /// </summary>
        static readonly Color CToastBg = new Color(0.22352941f, 0.8156863f, 1f, 0.14f);
        static readonly Color CTrack = new Color32(24, 33, 50, 255);
        /// <summary>
        /// Black at 72% opacity, dark enough to push most of whatever lies behind it into the
        /// background.
        /// </summary>
        static readonly Color CMapDim = new Color(0, 0, 0, 0.72f);
        // The world map's own dots, one colour per kind.
        static readonly Color CStation = new Color32(255, 150, 60, 255);
        static readonly Color CPeer = new Color32(120, 255, 170, 255);
        static readonly Color CWaypoint = new Color32(255, 208, 60, 255);
        static readonly Color CWarehouse = new Color32(255, 138, 26, 255);

        /// Noir settings menu: ink/cyan instead of the dark navy. Default ON.
        public static bool NoirMap = true;
        static readonly Color NInk = new Color32(8, 8, 10, 255);
        static readonly Color NPaper = new Color32(243, 233, 194, 255); // #f3e9c2
        static readonly Color NBlue = new Color32(92, 194, 255, 255);   // #5cc2ff
        static readonly Color NOrange = new Color32(255, 107, 61, 255); // #ff6b3d
        static readonly Color NWater = new Color32(168, 197, 204, 255); // #a8c5cc
        static readonly Color NRule = new Color(1f, 1f, 1f, 0.4f);
        static readonly Color NDim = new Color32(169, 166, 156, 255);   // #a9a69c
        static readonly Color NRead = new Color32(230, 224, 203, 255);  // #e6e0cb
        static readonly Color NMapInk = new Color32(36, 43, 45, 255);   // #242b2d

        /// <summary>
        /// The columns are the key prefix and its heading, so "perf.shadow distance" falls under
        /// PERFORMANCE. Some headings differ from their prefix: "volume" reads SOUND and "web"
        /// reads LINES. The "real" prefix used in Table has no entry here.
        /// </summary>
        static readonly string[,] Groups =
        {
            { "game", "GAME" }, { "health", "HEALTH" }, { "volume", "SOUND" }, { "display", "DISPLAY" },
            { "perf", "PERFORMANCE" }, { "speed", "SPEED" }, { "crawl", "CRAWL" }, { "wall", "WALL" }, { "web", "LINES" },
            { "body", "BODY" }, { "rag", "RAGDOLL" }, { "neon", "NEON" }, { "world", "WORLD" }, { "enemies", "ENEMIES" }, { "police", "POLICE" }, { "water", "WATER" },
            { "weather", "WEATHER" }, { "chute", "PARACHUTE" }, { "render", "RENDER" }, { "army", "ARMY" }, { "hybrid", "HYBRID" }, { "morality", "MORALITY" },
        };

        /// <summary>
        /// The columns are the id, the tab title and the tab's description, with six rows. Table
        /// also uses the category "room", which has no row here.
        /// </summary>
        static readonly string[,] Cats =
        {
            { "game", "GAME", "How the game plays." },
            { "sandbox", "SANDBOX", "Your city in SANDBOX: the clock and who is on the streets." },
            { "controls", "CONTROLS", "How the game answers your hands, and every control in the game." },
            { "graphics", "GRAPHICS", "The screen, and how much the game draws." },
            { "hud", "HUD", "What the screen shows you while you play." },
            { "sound", "SOUND", "How loud the game is." }
        };

        // Names along the time-of-day slider.
        static readonly (float at, string label)[] TodMarks =
        {
            (0, "NIGHT"), (18, "DAWN"), (38, "MORNING"), (42, "NOON"), (55, "AFTERNOON")
        };

        /// <summary>
        /// Five key names, kept in a fixed order.
        /// </summary>
        static readonly string[] ArmyArranged = { "menAtOnce", "threatMore", "toKill", "standIns", "pool" };
        static readonly string[] ScreenNames = { "Fullscreen", "Borderless", "Window" };
        /// <summary>
        /// FrameNames and FrameRates are parallel by index, so both arrays must keep the same
        /// length and order. For example, index 0 pairs "Off" with -1, and index 4 pairs "120" with
        /// 120.
        /// </summary>
        static readonly string[] FrameNames = { "Off", "30", "60", "90", "120", "144", "240" };
        // -1 stands for Off.
        static readonly int[] FrameRates = { -1, 30, 60, 90, 120, 144, 240 };
        /// <summary>
        /// Custom is the last of the four names, at index 3.
        /// </summary>
        static readonly string[] QualityNames = { "Low", "Medium", "High", "Custom" };
        /// <summary>
        /// Each entry gives a setting key with one value for Low and one for High. For example,
        /// "perf.real bodies in cars · at once" is 4 at Low and 8 at High. Wet streets is 1 at both
        /// levels. No Medium value is listed here.
        /// </summary>
        static readonly (string key, float low, float high)[] QualityExtras =
        {
            ("display.wet streets", 1f, 1f), ("perf.real bodies in cars · at once", 4f, 8f),
            ("perf.real bodies in cars · range", 25f, 30f), ("world.wrecks kept · 0 → 150", 5f, 10f),
            ("neon.bloom spread · passes", 1f, 2f), ("game.parachute 6 · fabric detail", 1f, 2f),
        };
        /// <summary>
        /// White at 45% alpha, a faded ink.
        /// </summary>
        static readonly Color InkOff = new Color(1f, 1f, 1f, 0.45f);

        /// <summary>
        /// Four mode names, listed in this order.
        /// </summary>
        static readonly string[] ChaosModes = { "MIN", "MAX", "RANDOM", "DEFAULT" };

        // (tab, key, label, one-line help, value text, question asked first).
        static readonly Line[] Table =
        {
            new Line("game", "game.gore", "Gore", "Blood and wounds on people. Off, a fight stays clean."),
            new Line("game", "game.kill cam", "Kill cam", "The slow shot that follows a round in to its kill.",
                v => v >= 2f ? "Scoped and action shots" : v >= 1f ? "Scoped shots" : "Off"),
            new Line("game", "game.players can hurt each other", "Players can hurt each other", "Online only. Off, rounds and blows pass through other players."),
            new Line("game", "display.tips", "Tips", "Short reminders on the screen about what you can do next."),
            new Line("game", "world.everything", "Reset everything", "Puts every setting on this menu back to how the game came.",
                ask: "Reset every setting on this menu?"),
            new Line("sandbox", "weather.time of day", "Time of day", "Where the clock stands. It moves on from here."),
            new Line("sandbox", "weather.day length", "Day length", "How long one day takes. All the way down stops the clock."),
            new Line("sandbox", "world.enemies", "Enemies", "Crooks and gangs on the streets.",
                v => v > 0.5f ? "On" : "Off"),
            new Line("sandbox", "world.police", "Police", "Patrol cars and officers on the streets."),
            new Line("room", "weather.weather", "Weather", "The sky over the room's city."),
            new Line("room", "world.boats", "Boats", "The fleet out on the water."),
            new Line("room", "game.parachute 6 · wind", "Wind", "How hard the wind blows under a parachute.",
                v => Pct100(v)),
            new Line("room", "water.wave height", "Wave height", "How big the sea runs."),
            new Line("room", "water.swell length", "Swell length", "How far apart the swells are."),
            new Line("room", "water.choppiness", "Choppiness", "How sharp the waves are."),
            new Line("room", "water.wind direction", "Wind direction", "Which way the sea is running."),
            new Line("room", "water.wave speed", "Wave speed", "How fast the waves move."),
            new Line("room", "water.whitecaps", "Whitecaps", "How much foam is on the sea."),
            new Line("room", "water.ripples", "Ripples", "How rough the water's surface is up close."),
            new Line("controls", "real.mouse sensitivity", "Mouse sensitivity", "How far the view turns for a move of the mouse. 100% is the game as it was made."),
            new Line("controls", "game.padLookScale", "Pad look speed", "How fast the view turns with {RS}.||How fast the view turns on a controller's stick.",
                v => Pct100(v)),
            new Line("controls", "game.invert cam y", "Invert look", "Pushing forward looks down, and pulling back looks up."),
            new Line("controls", "real.vibration", "Vibration", "The controller's rumble."),
            new Line("controls", "game.controller buttons", "Button style", "Which controller's buttons the game shows. Auto follows the one in your hands."),
            new Line("graphics", "real.screen mode", "Screen mode", "The whole screen, a borderless window or a window. Press {A|ENTER} to apply."),
            new Line("graphics", "real.resolution", "Resolution", "How many pixels the game fills. Press {A|ENTER} to apply."),
            new Line("graphics", "real.brightness", "Brightness", "A last lift or dip over the whole picture. 100% is the picture as it was made."),
            new Line("graphics", "real.vsync", "V-sync", "Keeps the frame rate to your screen's, so the picture does not tear."),
            new Line("graphics", "real.frame limit", "Frame limit", "The most frames a second the game will draw."),
            new Line("graphics", "real.quality", "Quality", "Sets render scale, shadow distance and a few smaller costs together. Move either of the rows under it and it says Custom."),
            new Line("graphics", "game.render scale · 1.0 = full", "Render scale", "How sharp the picture is. Lower runs faster and looks softer.",
                v => Pct100(v)),
            new Line("graphics", "perf.shadow distance", "Shadow distance", "How far away shadows are drawn. Shorter runs faster."),
            new Line("graphics", "game.motion blur", "Motion blur", "Smears fast movement, the way a camera does."),
            new Line("hud", "display.UI scale", "UI scale", "How big everything on the screen is, this menu too."),
            new Line("hud", "display.minimap", "Minimap", "The map in the corner of the screen."),
            new Line("hud", "display.compass bar", "Compass", "The bar across the top of the screen with north, east, south and west."),
            new Line("hud", "display.crosshair", "Crosshair", "The mark in the middle of the screen that shows where you aim."),
            new Line("hud", "display.crosshair size", "Crosshair size", "How big that mark is."),
            new Line("hud", "display.goals panel", "Objectives", "The list of what to do next."),
            new Line("hud", "display.map markers", "Map markers", "Place names that float over the city."),
            new Line("hud", "display.speedometer", "Speedometer", "Your speed on the screen."),
            new Line("sound", "volume.MASTER VOLUME", "Master volume", "Everything the game plays."),
            new Line("sound", "volume.music", "Music", "The score."),
            new Line("sound", "volume.music level", "Music level", "The score against everything else."),
            new Line("sound", "real.effects", "Effects", "Every other sound: the city, your moves, guns and traffic. 100% is the mix as it was made."),
            new Line("sound", "volume.show track names", "Show track names", "A card with each track's name as it starts."),
        };

        /// <summary>Adds a resolution to the list, once, if it is at least 640 by 480.</summary>
        void AddResolution(int w, int h)
        {
            // Vector2Int compares by value, so adding 1920 by 1080 twice leaves a single entry.
            // Sizes below 640 by 480 are dropped; for example, 640 by 400 fails the height test.
            var size = new Vector2Int(w, h);
            if (w >= 640 && h >= 480 && !_res.Contains(size))
                _res.Add(size);
        }

        /// <summary>
        /// When no label is given, it falls back to the lower-cased name, so "Marina" becomes
        /// "marina". The why and later fields are left at their defaults, null and false.
        /// </summary>
        void AddPlace(string group, string name, string note, Vector3 at, bool exact, Color tint, string label = null)
        {
            _places.Add(new Place
            {
                group = group, name = name, note = note, at = at, exact = exact, tint = tint,
                label = label ?? name.ToLowerInvariant()
            });
        }

        /// <summary>A heading in the drop list; big headings are taller.</summary>
        void AddDropHead(string text, Color tint, bool big, string note = null)
        {
            // A heading row points at no place, chapter or cut, so all three are set to -1. Its
            // height is 28 when big and 22 otherwise.
            _dropRows.Add(new DropRow
            {
                head = text, tint = tint, big = big, note = note,
                place = -1, chapter = -1, cut = -1, h = big ? 28f : 22f
            });
        }

        /// <summary>
        /// One menu row. It carries a float path through Get, Set and Fmt bounded by Min, Max and
        /// Step; an index path through GetOpt and SetOpt over Opts; and a plain Act. Stepped is
        /// true for any type other than Value. A Value row counts as stepped only if Step is
        /// positive and spans at most three steps: Min 0, Max 3 and Step 1 gives 3 steps, so it is
        /// stepped, while Step 0.5 gives 6 steps, so it slides. The 3.01 bound leaves room for
        /// float rounding.
        /// </summary>
        sealed class Row
        {
            public RowType Type;
            public string Group;
            public string Label;
            public string Key;
            public float Min;
            public float Max;
            public float Step;
            public Func<float> Get;
            public Action<float> Set;
            public Func<float, string> Fmt;
            public string[] Opts;
            public Func<int> GetOpt;
            public Action<int> SetOpt;
            public Action Act;
            public string ActText;
            public Func<string> ActFn;
            public float Default;
            public string Missing;
            public bool Unsaved;
            public string PlayerTab;
            public string RealLabel;
            public string About;
            public string Ask;
            public Func<float, string> RealFmt;
            public Func<string> Greyed;
            public bool LoadLast;
            public string DevTab;
            public bool Dialed;
            public string RoomNote;
            public string RoomId;
            /// <summary>
            /// Backed is the only field that starts true; every other bool starts false and every
            /// reference field starts null.
            /// </summary>
            public bool Backed = true;

            /// <summary>Moves in a few fixed steps rather than sliding.</summary>
            public bool Stepped => Type != RowType.Value || Step > 0f && (Max - Min) / Step <= 3.01f;

            /// <summary>
            /// Shown returns DevTab when it is set and falls back to Group otherwise.
            /// </summary>
            public string Shown => DevTab ?? Group;
        }

        /// <summary>
        /// A point on the map with its group, name, note, colour and display label.
        /// </summary>
        sealed class Place
        {
            public string group;
            public string name;
            public string note;
            public string label;
            public string why;
            public bool later;
            public Vector3 at;
            public bool exact;
            public Color tint;
        }

        /// <summary>
        /// One Table entry that ties a key to its tab, label and help text.
        /// </summary>
        sealed class Line
        {
            /// <summary>
            /// Cat is one of the Cats ids, or "room".
            /// </summary>
            public string Cat;
            public string Key;
            public string Label;
            /// <summary>
            /// About is kept as raw text, including brace tokens such as {RS} or {A|ENTER} and, in
            /// one entry, a "||" separator between two phrasings.
            /// </summary>
            public string About;
            /// <summary>
            /// In Table, only the "world.everything" entry sets Ask.
            /// </summary>
            public string Ask;
            /// <summary>
            /// Fmt is null when omitted. In the kill cam entry, a value of 2 or more reads "Scoped
            /// and action shots", 1.5 reads "Scoped shots", and 0.5 reads "Off".
            /// </summary>
            public Func<float, string> Fmt;

            /// <summary>
            /// The constructor copies its arguments unchanged; fmt and ask default to null.
            /// </summary>
            public Line(string cat, string key, string label, string about, Func<float, string> fmt = null, string ask = null)
            {
                Cat = cat;
                Key = key;
                Label = label;
                About = about;
                Fmt = fmt;
                Ask = ask;
            }
        }
    }
}
