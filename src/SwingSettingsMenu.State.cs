using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The menu's own state: the rows and their caches, the map's view and its places, the
    /// player menu's page and the controls panels. Also the small types those are made of.
    /// </summary>
    public sealed partial class SwingSettingsMenu : MonoBehaviour
    {
        // ---- the rows -------------------------------------------------------------------
        private readonly List<Row> _rows = new List<Row>(512);
        private string _group = "game";
        private int _visRows, _visBuilt = -1;
        private int _selScrolled = -1;
        private readonly Dictionary<Row, float> _roomKept = new Dictionary<Row, float>();
        private readonly Dictionary<string, Row> _roomRows = new Dictionary<string, Row>();
        private int _openedFrame = -1;

        // ---- the player menu ------------------------------------------------------------
        private string _rCat = "game";
        private readonly List<string> _rCats = new List<string>(8);
        private readonly Dictionary<string, List<Row>> _rLists = new Dictionary<string, List<Row>>();
        private readonly List<Row> _rTableRows = new List<Row>(64);
        private readonly List<Row> _rPanels = new List<Row>(16);
        private int _rFollowed = -1;
        private int _rHoverCat = -9;
        // One slot for each prompt in the foot: select, back and reset.
        private readonly Rect[] _rPromptR = new Rect[3];
        private readonly int[] _rPromptId = new int[3];
        private int _quality = 2;
        private readonly Dictionary<Row, float> _qKept = new Dictionary<Row, float>();
        private readonly List<Vector2Int> _res = new List<Vector2Int>(32);
        private int _scrPending = -1, _resPending = -1;

        // ---- the controls panels --------------------------------------------------------
        private float _pW = 1920f, _pH = 1080f;
        private readonly List<string> _pNames = new List<string>(16);
        private readonly List<string> _pSubs = new List<string>(16);
        private readonly Dictionary<string, string> _pFile = new Dictionary<string, string>();
        private readonly Dictionary<string, int> _pCount = new Dictionary<string, int>();

        // ---- the map --------------------------------------------------------------------
        private float _mapZoom = 1f;
        private Vector2 _mapCenter = new Vector2(0.5f, 0.5f);
        private int _mapHover = -1;
        // int.MinValue while no culling mask of the main camera is kept aside.
        private int _mapMainMask = int.MinValue;
        private float _lastClickAt = -10f;
        private bool _layLabels = true, _layTransit = true, _layBoats = true;
        private readonly List<SwingBoats.MapBoat> _mapBoats = new List<SwingBoats.MapBoat>();
        private readonly Dictionary<Color, Texture2D> _tex = new Dictionary<Color, Texture2D>();
        private readonly List<Place> _places = new List<Place>(64);
        // Far in the past, so the first draw builds the places at once.
        private float _placesAt = -10f;
        private int _placeSel = -1, _placePinned = -1;
        private string _travelNote = "";
        private float _travelNoteAt = -10f;
        private int _playArmed = -1;
        private float _playArmedAt;
        private readonly List<DropRow> _dropRows = new List<DropRow>(64);
        private int _dropSel = -1;

        /// <summary>Whether the frame-rate meter is drawn over the game.</summary>
        public static bool FpsMeter = true;

        /// <summary>The three lists that drop from the map's tabs, or none.</summary>
        enum Drop { None, Places, Missions, Cuts }

        /// <summary>
        /// What a row is: a value on a range, an on/off switch, one of a few options, or an
        /// action button.
        /// </summary>
        enum RowType { Value, Toggle, Seg, Act }

        /// <summary>
        /// One line of a map list: a heading when head is set, otherwise a place, a story
        /// chapter or a cutscene, by whichever index is not -1.
        /// </summary>
        sealed class DropRow
        {
            public string head;
            public string name;
            public string note;
            public string why;
            public Color tint;
            public bool big;
            public int place = -1;
            public int chapter = -1;
            public int cut = -1;
            public float h = 22f;
        }

        /// <summary>
        /// Where everything on the player menu sits this frame, in screen pixels; k is the UI
        /// scale it was laid out at.
        /// </summary>
        struct RealLay
        {
            public float k, m, titleSize, rowH, catH, catSize;
            public bool hasDoor;
            public Rect title, foot, about, cats, list, door, doorRule;
        }
    }
}

// The namespaces that the menu's files name in their using lines. Everything the menu reaches is
// declared in Swing.UnityPort, so these hold nothing of their own yet.
namespace Swing.Character { }
namespace Swing.Cityscape { }
namespace Swing.Meters { }
namespace Swing.Modes { }
namespace Swing.Neon { }
namespace Swing.Story { }
namespace Swing.Traffic { }
namespace Swing.Weather { }
namespace Swing.UnityPort.UI { }
