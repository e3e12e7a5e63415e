/*
 * Draws the Noir look of the settings menu with immediate-mode GUI and holds the state fields used
 * by the rest of the partial class. Every mark is built from NFill, which tints the white texture.
 * NFrame, the buttons, map marks and plates are layered fills with text on top. Text goes through
 * one shared GUIStyle that NStyle reconfigures on each call. Buttons take the frame's click by ref
 * and clear it, so at most one control answers a press. The map helpers turn world points into
 * screen points through W2S and draw the subway line, a dashed route, place marks with name
 * plates, and a disc.
 */
using System;
using System.Collections.Generic;
using Unity.Profiling;
using UnityEngine;
using Swing;

namespace Swing.UnityPort
{
    /// <summary>
    /// The settings console in the Noir look: paper and ink, flat two-toned marks, and a map with ink pins,
    /// a dashed route and the subway as one orange line.
    /// </summary>
    public sealed partial class SwingSettingsMenu : MonoBehaviour
    {
        /// <summary>
        /// Fixed pixel sizes of the Noir layout: header height, footer height and panel width.
        /// </summary>
        private const float NHeadH = 82f, NFootH = 54f, NPanelW = 360f;
        private bool _noirPass;
        /// <summary>
        /// One style object shared by every text call; its font, size, alignment and wrapping
        /// change on each NStyle call, so a returned style must be used before the next call.
        /// </summary>
        private GUIStyle _nStyle;
        /// <summary>
        /// Built once by Disc and reused after that.
        /// </summary>
        private Texture2D _nDisc;

        private const string RealGroup = "real";
        private bool _rOnDoor, _rInRows;
        private float _rScroll, _rScrollTo;
        private Row _rDrag;
        private float _rDragX0, _rDragX1;
        private Vector2 _rMouseWas;
        private bool _rListsRoom;

        /// <summary>
        /// Quality preset indices, with QCustom after the three fixed levels.
        /// </summary>
        private const int QLow = 0, QMed = 1, QHigh = 2, QCustom = 3;
        private bool _qLoaded, _qApplying;
        private Row _rRender, _rShadow, _rQuality, _rVsync, _rFrame, _rScreen, _rRes;
        private int _keepMode, _keepW, _keepH;
        /// <summary>
        /// Full keys are PrefPrefix plus RealGroup plus a setting name.
        /// </summary>
        private const string ModeKey = "swingCfg.real.screen mode";
        private const string WKey = "swingCfg.real.resolution w";
        private const string HKey = "swingCfg.real.resolution h";

        private bool _askOn;
        private string _askTitle2, _askSub2, _askYesW, _askNoW;
        private Action _askYes, _askNo;
        private int _askSel;
        private float _askLeft;
        private Rect _askYesR, _askNoR;

        private Rect _pPrev, _pNext;
        private bool _pRead, _pOpen;
        private int _pCtx, _pPage;
        private string _pLoaded;
        private Texture2D _pTex;
        private Rect _pImg, _pNav, _pBackR, _pPrevR, _pNextR;
        private bool _pHasNav;

        /// <summary>
        /// Puts GUI.color back afterwards so the tint does not carry over to later drawing.
        /// </summary>
        private static void NFill(Rect r, Color c)
        {
            Color was = GUI.color;
            GUI.color = c;
            GUI.DrawTexture(r, Texture2D.whiteTexture);
            GUI.color = was;
        }

        /// <summary>
        /// The border lies inside r, and the corners are painted twice; a 100x40 rect with t=2 gets
        /// two 100x2 strips at top and bottom and two 2x40 strips at the sides.
        /// </summary>
        private static void NFrame(Rect r, Color c, float t = 1f)
        {
            NFill(new Rect(r.x, r.y, r.width, t), c); NFill(new Rect(r.x, r.yMax - t, r.width, t), c);
            NFill(new Rect(r.x, r.y, t, r.height), c); NFill(new Rect(r.xMax - t, r.y, t, r.height), c);
        }

        private GUIStyle NStyle(float size, TextAnchor a, bool reading)
        {
            if (_nStyle == null) _nStyle = new GUIStyle { clipping = TextClipping.Overflow, richText = false };
            _nStyle.font = reading ? SwingType.Reading : SwingType.Lettering;
            // Rounds the size and clamps it to at least 1, so a size of zero or below still gives
            // a usable font size.
            _nStyle.fontSize = Mathf.Max(1, Mathf.RoundToInt(size));
            // Only the reading font wraps; lettering stays on one line and may overflow the rect.
            _nStyle.alignment = a; _nStyle.wordWrap = reading;
            return _nStyle;
        }

        private void NText(Rect r, string s, float size, Color c, TextAnchor a = TextAnchor.MiddleLeft, bool reading = false)
        {
            // Null or empty text draws nothing.
            if (string.IsNullOrEmpty(s)) return;
            GUIStyle st = NStyle(size, a, reading); st.normal.textColor = c;
            GUI.Label(r, s, st);
        }

        private float NWidth(string s, float size)
        {
            // Always measured with the lettering font and no wrapping, so it does not give the
            // width of reading-font text.
            return string.IsNullOrEmpty(s) ? 0f : NStyle(size, TextAnchor.MiddleLeft, false).CalcSize(new GUIContent(s)).x;
        }

        /// <summary>
        /// Returns true only when live, the pointer is inside r and pressed is set; it then clears
        /// pressed so no later control in the same pass also fires. A button that is not live draws
        /// NDim text (unless paper) and never fires.
        /// </summary>
        private bool NButton(Rect r, string label, bool paper, Vector2 ptr, ref bool pressed,
                             float size = 22f, bool live = true)
        {
            bool hot = live && r.Contains(ptr);
            NFill(r, paper ? NPaper : NInk);
            // The hot frame is paper at 2 px; otherwise it is faint white at 1 px.
            NFrame(r, hot ? NPaper : new Color(1f, 1f, 1f, 0.4f), hot ? 2f : 1f);
            NText(r, label, size, paper ? NInk : (live ? Color.white : NDim), TextAnchor.MiddleCenter);
            if (live && pressed && hot) { pressed = false; return true; }
            return false;
        }

        private bool NTool(Rect r, Vector2 ptr, ref bool pressed)
        {
            bool hot = r.Contains(ptr);
            // Shadow offset 2 px down and right at 25% black, drawn before the face so the face
            // covers it.
            NFill(new Rect(r.x + 2f, r.y + 2f, r.width, r.height), new Color(0f, 0f, 0f, 0.25f));
            NFill(r, hot ? Color.white : NPaper);
            if (pressed && hot) { pressed = false; return true; }
            return false;
        }

        /// <summary>
        /// Alpha falls off over one pixel at radius 31.5 from the pixel centres: d near 0 gives
        /// 255, d=31 gives about 127, and d of 31.5 or more gives 0. Apply with
        /// makeNoLongerReadable frees the CPU copy once the texture is uploaded.
        /// </summary>
        private Texture2D Disc()
        {
            if (_nDisc != null) return _nDisc;
            Color32[] mask = new Color32[64 * 64];
            for (int y = 0; y < 64; y++)
                for (int x = 0; x < 64; x++)
                {
                    float d = new Vector2(x + .5f - 32f, y + .5f - 32f).magnitude;
                    mask[y * 64 + x] = new Color32(255, 255, 255, (byte)(Mathf.Clamp01(31.5f - d) * 255f));
                }
            _nDisc = new Texture2D(64, 64, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave };
            _nDisc.filterMode = FilterMode.Bilinear; _nDisc.wrapMode = TextureWrapMode.Clamp;
            _nDisc.SetPixels32(mask); _nDisc.Apply(false, true);
            return _nDisc;
        }

        private void NoirMark(Vector2 p, bool diamond, Color middle, float half = 11f)
        {
            Matrix4x4 was = GUI.matrix;
            // Rotates GUI.matrix 45 degrees about p to turn the squares into a diamond, and scales
            // half by .82 so the diamond's points reach about as far as the square's.
            if (diamond) { GUIUtility.RotateAroundPivot(45f, p); half *= .82f; }
            // Three nested squares (ink, paper, ink) then the middle colour; with half=11 they are
            // 24, 20 and 16 px wide, and the middle is about 8.4 px.
            NFill(new Rect(p.x - half - 1f, p.y - half - 1f, half * 2f + 2f, half * 2f + 2f), NInk);
            NFill(new Rect(p.x - half + 1f, p.y - half + 1f, half * 2f - 2f, half * 2f - 2f), NPaper);
            NFill(new Rect(p.x - half + 3f, p.y - half + 3f, half * 2f - 6f, half * 2f - 6f), NInk);
            float j = half * .38f;
            NFill(new Rect(p.x - j, p.y - j, j * 2f, j * 2f), middle);
            // Restores the matrix so the rotation does not reach later drawing.
            GUI.matrix = was;
        }

        private void NoirPlate(Vector2 at, string name, bool lit)
        {
            if (string.IsNullOrEmpty(name)) return;
            // Plate width is the text width at size 18 plus 16 px; the plate is 26 px tall and
            // centred on at.y, with the text inset 8 px.
            float w = NWidth(name, 18f) + 16f;
            Rect r = new Rect(at.x, at.y - 13f, w, 26f);
            NFill(r, lit ? NPaper : NInk);
            NFrame(r, NPaper);
            NText(new Rect(r.x + 8f, r.y, w - 8f, 26f), name, 18f,
                  lit ? NInk : Color.white, TextAnchor.MiddleLeft);
        }

        private void NoirTransit(Rect img, Rect screen)
        {
            // Uses x and z of each origin as map coordinates; consecutive origins are joined in
            // list order.
            List<Vector3> st = SwingSubway.Origins;
            for (int i = 0; i + 1 < st.Count; i++)
            {
                Vector2 a = W2S(img, st[i].x, st[i].z), b = W2S(img, st[i + 1].x, st[i + 1].z);
                // A 9 px dark line under a 5 px orange one gives the line an outline.
                MapLine(a, b, 9f, new Color(0f, 0f, 0f, 0.25f));
                MapLine(a, b, 5f, NOrange);
            }

            for (int i = 0; i < st.Count; i++)
            {
                Vector2 p = W2S(img, st[i].x, st[i].z);
                // Station squares are drawn only where the point falls inside screen; the line
                // segments are not tested.
                if (screen.Contains(p))
                {
                    NFill(new Rect(p.x - 8f, p.y - 8f, 16f, 16f), NInk);
                    NFill(new Rect(p.x - 6f, p.y - 6f, 12f, 12f), NPaper);
                }
            }
        }

        private void NoirRoute(Rect img)
        {
            // Dash phase in a 21 px cycle, carried across segments so the pattern runs on around
            // corners. For a 30 px segment from phase 0: a 13 px dash, then an 8 px gap that wraps
            // the phase to 0, then a dash cut at 30 with phase 9, so the next segment starts with
            // 4 px of dash.
            float used = 0f;
            Vector2 prev = default;
            for (int i = 0; i < SwingRoute.Count; i++)
            {
                Vector2 c = SwingRoute.At(i), s = W2S(img, c.x, c.y);
                if (i > 0)
                {
                    float len = (s - prev).magnitude, run = 0f;
                    // Near-zero segments get a zero direction rather than dividing by a tiny
                    // length.
                    Vector2 dir = len > .001f ? (s - prev) / len : Vector2.zero;
                    while (run < len)
                    {
                        float dash = used < 13f ? 13f - used : 0f;        // 13 on, 8 off
                        float gap = used >= 13f ? 21f - used : 0f;
                        if (dash > 0f)
                        {
                            float e = Mathf.Min(len, run + dash);
                            MapLine(prev + dir * run, prev + dir * e, 5f, NBlue);
                            // A step ending inside the segment sets the phase to its exact end, so
                            // rounding cannot leave a step too small to move run on.
                            used = e < len ? 13f : used + e - run; run = e;
                        }
                        else
                        {
                            float e = Mathf.Min(len, run + gap);
                            used = e < len ? 21f : used + e - run; run = e;
                        }

                        // Wraps the phase back into the cycle after a gap reaches 21.
                        if (used >= 21f) used -= 21f;
                    }
                }

                // prev keeps the screen point, not the world point.
                prev = s;
            }
        }

        /// <summary>
        /// Runs two passes over the places, marks first and plates second, so every plate draws
        /// over every mark. Returns the index of the first shown place within 15 px of the pointer
        /// (225 is 15 squared), and only while the pointer is inside fit; otherwise -1.
        /// </summary>
        private int NoirMarkers(Rect img, Rect screen, Rect fit, Vector2 ptr)
        {
            bool inMissions = _drop == Drop.Missions;
            int hover = -1;
            for (int pass = 0; pass < 2; pass++)
                for (int i = 0; i < _places.Count; i++)
                {
                    Place pl = _places[i];
                    // Places with no name, marked later, or with a non-empty why are never drawn.
                    if (pl.name == null || pl.later || !string.IsNullOrEmpty(pl.why)) continue;
                    bool ground = pl.group == "LOCATIONS" || pl.group == "SUBWAY";
                    // With the missions drop open only places outside LOCATIONS and SUBWAY show;
                    // otherwise only those two groups show.
                    if (inMissions == ground) continue;
                    // Place positions are scaled by U before conversion; subway and route points
                    // are passed as they are.
                    Vector2 p = W2S(img, pl.at.x * U, pl.at.z * U);
                    if (!screen.Contains(p)) continue;
                    bool near = (ptr - p).sqrMagnitude < 225f && fit.Contains(ptr);
                    if (near && hover < 0) hover = i;
                    bool on = near || i == _mapHover || i == _placeSel ||
                              (i == _placePinned && SwingWaypoint.Active);
                    if (pass == 0)
                        NoirMark(p, !ground, pl.group == "SUBWAY" ? NOrange : NPaper,
                                 pl.group == "SUBWAY" ? 8f : 11f);
                    else if (_layLabels && (pl.group != "SUBWAY" || on || _mapZoom > 2.2f))
                        NoirPlate(new Vector2(p.x + 19f, p.y), pl.name, on);
                }
            return hover;
        }

        private void NoirYouDisc(Vector2 p)
        {
            Color was = GUI.color;
            // Ink colour at 80% alpha over the 38 px disc texture, centred on p.
            GUI.color = new Color(NInk.r, NInk.g, NInk.b, .8f);
            GUI.DrawTexture(new Rect(p.x - 19f, p.y - 19f, 38f, 38f), Disc());
            GUI.color = was;
        }

        private void NGlyph(Vector2 centre, SwingBtn pad, string key, float k)
        {
            Matrix4x4 was = GUI.matrix;
            // Draws in untransformed screen space, with the centre scaled by k to place it there,
            // and then restores the matrix.
            GUI.matrix = Matrix4x4.identity;
            SwingGlyph.Draw(centre * k, pad, key, SwingGesture.Press, default(Vector2), 1f, -1f);
            GUI.matrix = was;
        }

        private const float U = 6.76f;
        private const string PrefPrefix = "swingCfg.";

        /// <summary>
        /// Static, so one value is shared by every instance of the menu.
        /// </summary>
        private static bool _door, _doorRead;

        private int _sel;
        private bool _closeRequested;
        private Vector2 _scroll;
        private bool _open, _built, _mapOpen, _prevMap;
        private string _toast;
        private float _toastT;
        private SwingPlayerMotor motor;
        private SwingProceduralRig rig;
        private SwingWebSystem web;
        private SwingWebThrow webThrow;
        private SwingWallContacts contacts;
        private SwingCameraRig cam;
        private SwingInput input;
        private SwingPostFX postfx;
        private SwingTimeOfDay tod;
        private float _repT;
        private int _rep, _navX, _navY;
        private bool _doorRequested, _prevY, _prevStart, _prevA, _prevB, _prevLB, _prevRB;
        private Vector2 _prevNav;
        private float _fps;
        private int _statLights, _statRenderers, _statBaked;
        private bool _roomWas, _armyQuiet;
        private GUIStyle _armyStyle;

        private const int PrefVersion = 3;

        private List<Row> _visible;
        private string _visGroup;
        private bool _visDev, _visRoom;
        private int _rowsBuilt = -1;
        private bool _mapSat;
        private float _mapWheel, _mapTrig;
        private Vector2 _mapStick;
        private bool _mapToggle, _mapPressing, _mapDragging;
        private Vector2 _mapDownAt, _mapDownCenter;
        private bool _prevMapRB, _prevMapT;
        private const float MapZoomMax = 10f;
        private Vector2 _lastClickPos;
        private bool _skyTried;

        private int _mapNav;
        private bool _mapTravel, _mapClear, _mapWarp;
        private bool _prevMapUp, _prevMapDown, _prevMapX, _prevMapY, _prevMapB;
        private bool _mapTurned, _mapNorthUp;
        private Vector2 _mapPivot;

        private bool _layersOpen, _layTraffic, _layCrime;
        private Drop _drop;
        private Rect _dropPanel;
        private float _dropScroll, _dropMax;

        private Font _monoStylesFont;
        private Font _mono;

        private ProfilerRecorder _recBatches;
        private ProfilerRecorder _recTris;
        private SwingCityGenerator _statGen;

        private string _fpsLine1, _fpsLine2, _fpsLine3, _fpsLine4, _fpsLine5;
        private bool _fpsKey3d;

        private GUIStyle _hintStyle;
        private float _hintH;
        private string _hintWas;

        private Font _measuredWith;
        private const string RoomAbout = "What this room has set. Whoever made the room chose it, and it is the same for everyone in it.";
    }

}
