/*
 * Shows an end-of-mission results card through one persistent OnGUI object, which Results creates
 * on its first call and then fills in. The card stays up only while Results is called every frame,
 * because Up holds just for the frame it was posted and the next. Results copies the title, rank,
 * prompts, alpha and at most eight rows into the instance. OnGUI then draws them centred, scaled
 * by SwingUI.K and faded by alpha.
 */
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The results card at the end of a mission, posted each frame it shows.</summary>
    public sealed class SwingCard : MonoBehaviour
    {
        static SwingCard _it;
        string _title, _rank;
        readonly SwingCardRow[] _rows = new SwingCardRow[8];
        int _count;
        SwingAsk _a, _b;
        float _alpha;
        /// <summary>
        /// Starting at -10 keeps Up false before any post, since the frame count minus -10 is
        /// always more than 1.
        /// </summary>
        int _frame = -10;

        /// <summary>True while a card is on screen: one was posted this frame or the last.</summary>
        public static bool Up => _it != null && Time.frameCount - _it._frame <= 1;

        /// <summary>Draws the results card: its title, rows, rank, two prompts and its alpha.</summary>
        public static void Results(string title, SwingCardRow[] rows, int count, string rank, SwingAsk a, SwingAsk b, float alpha)
        {
            if (_it == null)
            {
                var go = new GameObject("~SwingCard");
                DontDestroyOnLoad(go);
                _it = go.AddComponent<SwingCard>();
            }
            // Up is checked before _frame is updated, so only the first frame of a showing logs.
            if (!Up) Debug.Log("[SWING] card · " + title + (string.IsNullOrEmpty(rank) ? "" : " · rank " + rank));
            _it._title = title; _it._rank = rank; _it._a = a; _it._b = b; _it._alpha = Mathf.Clamp01(alpha);
            // A count above eight is cut to eight, so 10 rows copy the first 8.
            _it._count = Mathf.Min(count, _it._rows.Length);
            for (int i = 0; i < _it._count; i++) _it._rows[i] = rows[i];
            _it._frame = Time.frameCount;
        }

        void Awake() { useGUILayout = false; }

        void OnGUI()
        {
            // Drawing happens only on Repaint events, and a card faded to almost nothing is
            // skipped.
            if (!Up || Event.current.type != EventType.Repaint || _alpha <= 0.002f) return;
            GUI.depth = -50;
            float k = SwingUI.K, W = Screen.width, H = Screen.height, a = _alpha;
            float w = 620f * k, rowH = 40f * k;
            // The height is the header, the rows and the prompt strip; with k = 1 and 3 rows that
            // is 150 + 120 + 70 = 340.
            float h = 150f * k + _count * rowH + 70f * k;
            var box = new Rect((W - w) * 0.5f, (H - h) * 0.5f, w, h);
            SwingUI.Plate(box, 0.85f * a);
            Color paper = new Color(SwingUI.Paper.r, SwingUI.Paper.g, SwingUI.Paper.b, a);
            SwingUI.Text(new Rect(box.x, box.y + 20f * k, w, 56f * k), _title, 40f, paper, TextAnchor.MiddleCenter, true);
            float y = box.y + 100f * k;
            for (int i = 0; i < _count; i++, y += rowH)
            {
                var row = _rows[i];
                // A row with no ink of its own takes the card's.
                Color ink = row.ink.a > 0f ? new Color(row.ink.r, row.ink.g, row.ink.b, a) : paper;
                SwingUI.Text(new Rect(box.x + 40f * k, y, w * 0.5f, rowH), row.key, 22f,
                    new Color(SwingUI.Dim.r, SwingUI.Dim.g, SwingUI.Dim.b, a), TextAnchor.MiddleLeft, true);
                SwingUI.Text(new Rect(box.x + w * 0.5f, y, w * 0.5f - 40f * k, rowH), row.value, 24f, ink, TextAnchor.MiddleRight, true);
            }
            if (!string.IsNullOrEmpty(_rank))
                SwingUI.Text(new Rect(box.xMax - 110f * k, box.y + 14f * k, 90f * k, 70f * k), _rank, 60f, paper, TextAnchor.MiddleCenter, true);
            // GUI.color is saved and restored so the prompts fade with the card without tinting
            // later GUI.
            Color was = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, a);
            float py = box.yMax - 36f * k;
            // Two prompts sit 120k either side of the centre, and a single prompt is centred.
            if (!_a.None && !_b.None)
            {
                SwingGlyph.Prompt(new Vector2(W * 0.5f - 120f * k, py), _a);
                SwingGlyph.Prompt(new Vector2(W * 0.5f + 120f * k, py), _b);
            }
            else if (!_a.None) SwingGlyph.Prompt(new Vector2(W * 0.5f, py), _a);
            else if (!_b.None) SwingGlyph.Prompt(new Vector2(W * 0.5f, py), _b);
            GUI.color = was;
        }
    }
}
