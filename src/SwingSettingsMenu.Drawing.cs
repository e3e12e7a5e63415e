using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// What the menu draws each frame: the map while it is up, the settings while they are open,
    /// the toast a change leaves, and the frame-rate meter over the game.
    /// </summary>
    public sealed partial class SwingSettingsMenu : MonoBehaviour
    {
        void LateUpdate()
        {
            // The render scale and shadow distance the rows set reach the engine here.
            SwingRenderPath.Sync();
        }

        void OnGUI()
        {
            // In front of the game's other screens, since the menu opens over them.
            GUI.depth = -100;
            if (_mapOpen)
            {
                if (NoirMap) DrawMapNoir();
                else DrawMapPlain();
            }
            else if (_open)
            {
                RealGUI();
            }
            if (Event.current.type != EventType.Repaint) return;
            if (_toastT > 0f && !string.IsNullOrEmpty(_toast)) DrawToast();
            if (FpsMeter && !_open && !_mapOpen) DrawFps();
        }

        /// <summary>The last change's word, in a paper band along the foot of the screen.</summary>
        void DrawToast()
        {
            float k = SwingUI.K;
            // It fades over its last half second.
            float a = Mathf.Clamp01(_toastT / 0.5f);
            string t = _toast.ToUpperInvariant();
            float w = SwingType.CapsWidth(t, 28f) + 48f * k, h = 52f * k;
            var r = new Rect(Mathf.Round((Screen.width - w) * 0.5f), Mathf.Round(Screen.height - h - 120f * k), w, h);
            SwingInk.Fill(r, new Color(SwingUI.Paper.r, SwingUI.Paper.g, SwingUI.Paper.b, a));
            SwingType.Caps(r, t, 28f, new Color(SwingUI.Black.r, SwingUI.Black.g, SwingUI.Black.b, a), TextAnchor.MiddleCenter);
        }

        /// <summary>The smoothed frame rate in the top left corner.</summary>
        void DrawFps()
        {
            float k = SwingUI.K;
            string line = Mathf.RoundToInt(_fps) + " FPS";
            float w = SwingType.CapsWidth(line, 22f) + 20f * k;
            var r = new Rect(Mathf.Round(12f * k), Mathf.Round(12f * k), w, Mathf.Round(32f * k));
            SwingInk.Fill(r, new Color(0f, 0f, 0f, 0.55f));
            SwingType.Caps(r, line, 22f, SwingUI.White, TextAnchor.MiddleCenter);
        }

        /// <summary>
        /// The plain map, for when the noir map is turned off: the art with its layers and pins
        /// (DrawMapLayer), a top bar, the list of places down the left and a go button, and the
        /// floating controls (MapControls).
        /// </summary>
        void DrawMapPlain()
        {
            bool ready = SwingMap.Ensure();
            float s = MapScale;
            Matrix4x4 restore = GUI.matrix;
            GUI.matrix = Matrix4x4.Scale(new Vector3(s, s, 1));
            float W = Screen.width / s, H = Screen.height / s;
            // Input is taken in the one Repaint pass a frame, as on the noir map.
            bool act = Event.current.type == EventType.Repaint;
            Vector2 m = SwingPointer.Position;
            bool click = act && SwingPointer.Pressed;
            var screen = new Rect(0, 0, W, H);
            var topBar = new Rect(0, 0, W, 56);
            var list = new Rect(16, topBar.yMax + 16, 300, H - topBar.yMax - 120);
            var goR = new Rect(list.x, list.yMax + 12, list.width, 44);
            if (!ready)
            {
                Fill(screen, CPanel);
                GUI.Label(new Rect(0, H * 0.5f - 20, W, 40), "NO CITY GENERATED YET", Mono(22, CText, FontStyle.Bold, TextAnchor.MiddleCenter));
                SwingPointer.Draw(Color.white);
                GUI.matrix = restore;
                return;
            }
            if (Time.unscaledTime - _placesAt > 1f) { _placesAt = Time.unscaledTime; BuildPlaces(); }
            if (!motor) motor = FindAnyObjectByType<SwingPlayerMotor>();

            int hot = DrawMapLayer(screen, new Rect(list.xMax + 12, topBar.yMax + 12, W - list.xMax - 24, H - topBar.yMax - 24),
                m, act, U, out Rect baseR, out Rect img);

            // The top bar: the title and what is pinned.
            Fill(topBar, CPanel);
            Fill(new Rect(0, topBar.yMax - 1, W, 1), CBorder);
            GUI.Label(new Rect(20, 0, 300, topBar.height), "CITY MAP", Mono(22, CTitle, FontStyle.Bold, TextAnchor.MiddleLeft));
            string pinned = SwingWaypoint.Active && motor
                ? "WAYPOINT  " + SwingWaypoint.Label.ToUpperInvariant() + "  ·  " + Mathf.RoundToInt(SwingWaypoint.DistanceMetres(motor.transform.position)) + " M"
                : "NO WAYPOINT";
            bool noting = Time.unscaledTime - _travelNoteAt < 2.5f && _travelNote.Length > 0;
            GUI.Label(new Rect(W - 720, 0, 700, topBar.height), noting ? _travelNote.ToUpperInvariant() : pinned,
                Mono(14, noting ? CRed : CHint, FontStyle.Bold, TextAnchor.MiddleRight));

            // The places down the left: a row each, a click pins it.
            Fill(list, CPanel);
            Frame(list, CBorder);
            float y = list.y + 8;
            for (int i = 0; i < _places.Count && y + 26 <= list.yMax; i++)
            {
                Place p = _places[i];
                if (p.name == null || !(p.group == "LOCATIONS" || p.group == "SUBWAY")) continue;
                var row = new Rect(list.x + 6, y, list.width - 12, 26);
                y += 28;
                bool on = i == _placePinned && SwingWaypoint.Active;
                if (on) Fill(row, CSelBg);
                else if (row.Contains(m)) Fill(row, CHoverBg);
                GUI.Label(new Rect(row.x + 10, row.y, row.width - 20, row.height), p.name, Mono(13, on ? CLabelSel : CLabel, FontStyle.Bold, TextAnchor.MiddleLeft));
                if (click && row.Contains(m)) { click = false; _placeSel = i; Pin(i); }
            }

            // The go button fast travels to the pin.
            string blocked = SwingFastTravel.Blocked(motor);
            bool can = SwingWaypoint.Active && blocked.Length == 0;
            Fill(goR, can ? CCyan : CTrack);
            GUI.Label(goR, blocked.Length > 0 ? blocked.ToUpperInvariant() : "FAST TRAVEL", Mono(15, can ? CPanel : CHint, FontStyle.Bold, TextAnchor.MiddleCenter));
            if (click && goR.Contains(m))
            {
                click = false;
                if (can) TravelToPin();
                else if (blocked.Length > 0) { _travelNote = "cannot fast travel: " + blocked; _travelNoteAt = Time.unscaledTime; }
            }
            if (!_mapOpen) { GUI.matrix = restore; return; }

            MapControls(screen, baseR, img, m, act, ref click, list, goR, topBar, hot);
            // The travel key, as on the noir map.
            if (act && _mapTravel)
            {
                _mapTravel = false;
                if (can) TravelToPin();
            }
            SwingPointer.Draw(Color.white);
            GUI.matrix = restore;
        }
    }
}
