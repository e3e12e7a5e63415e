using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    public sealed partial class SwingStoryDamSignal : MonoBehaviour
    {
        /// <summary>Bearings of the six flood covers round the chamber, degrees.</summary>
        static readonly float[] Floods = { 15f, 75f, 135f, 195f, 255f, 315f };
        /// <summary>Width of his line, m.</summary>
        const float LineWidth = 0.025f;

        // the dam's own lights held off while the scene plays
        readonly List<Light> _damLights = new List<Light>();
        readonly List<UnityEngine.Renderer> _coilGlow = new List<UnityEngine.Renderer>();
        readonly UnityEngine.Transform[] _houseCover = new UnityEngine.Transform[6];
        // the men at the window posts: each one's post, home mark, side of the blue man, and
        // whether he stands by him
        readonly List<Vector3> _posts = new List<Vector3>();
        readonly List<Vector3> _home = new List<Vector3>();
        readonly List<Vector3> _markAt = new List<Vector3>();
        readonly List<float> _sideOf = new List<float>();
        readonly List<bool> _flank = new List<bool>();
        readonly List<SwingActor> _window = new List<SwingActor>();
        // the whip: its up, its wind and where it ends, degrees
        Vector3 _whipUp = Vector3.up;
        float _whipWind, _whipEnd;

        /// <summary>Stands the jewel case, shut, where the scene takes it from: the story's chamber.</summary>
        public static void StandCase()
        {
            var c = SwingDam.ChamberCentre;
            var d = Flat(SwingDam.ChamberDoorAt - c).normalized;
            SwingCase.Make(c + d * CaseFrom, Yaw(-d)).Open(0f);
        }

        /// <summary>A plain dark material, made once.</summary>
        static Material Dark()
        {
            if (_dark == null)
            {
                _dark = new Material(Shader.Find("Standard")) { name = "SignalDark", color = new Color(0.08f, 0.08f, 0.09f) };
                _dark.SetFloat("_Glossiness", 0.3f);
            }
            return _dark;
        }

        /// <summary>The steel's material, made once.</summary>
        static Material Steel()
        {
            if (_steelMat == null)
            {
                _steelMat = new Material(Shader.Find("Standard")) { name = "SignalSteel", color = new Color(0.55f, 0.56f, 0.58f) };
                _steelMat.SetFloat("_Metallic", 0.85f);
                _steelMat.SetFloat("_Glossiness", 0.6f);
            }
            return _steelMat;
        }

        /// <summary>A material that glows in a colour.</summary>
        static Material Emissive(string name, Color glow)
        {
            var m = new Material(Shader.Find("Standard")) { name = name, color = Color.black };
            m.EnableKeyword("_EMISSION");
            m.SetColor("_EmissionColor", glow);
            return m;
        }

        /// <summary>Takes a part's shadow away.</summary>
        static void NoShadow(UnityEngine.Transform t)
        {
            var r = t != null ? t.GetComponent<UnityEngine.Renderer>() : null;
            if (r != null) r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        /// <summary>A light of the scene, under its set.</summary>
        Light NewLight(string name, LightType type, Color colour, float intensity, float range)
        {
            var go = new GameObject(name);
            go.transform.SetParent(_set, false);
            var l = go.AddComponent<Light>();
            l.type = type;
            l.color = colour;
            l.intensity = intensity;
            l.range = range;
            l.shadows = LightShadows.None;
            return l;
        }

        /// <summary>Where the scene's ear is: his head.</summary>
        Vector3 HimHead()
        {
            return _him != null ? _him.transform.position + Vector3.up * 1.65f : P(HimFrom, 0f, 1.65f);
        }

        // The scene itself.

        /// <summary>Puts everything the scene made or moved back as it was.</summary>
        void Clear()
        {
            _cut = null;
            if (_set != null) Object.Destroy(_set.gameObject);
            _set = null;
            _him = _blue = null;
            _steel = _mic = _blaze = _column = null;
            _line = null;
            _score = _pa = _klaxon = _hum = null;
            if (_hide != null)
            {
                for (int i = 0; i < _hide.Length; i++) if (_hide[i] != null) _hide[i].enabled = _hideWas[i];
                _hide = null; _hideWas = null;
            }
            SwingCutscene.HidesHim = false;
            foreach (var l in _damLights) if (l != null) l.enabled = true;
            _damLights.Clear();
            _coilGlow.Clear();
            for (int i = 0; i < _houseCover.Length; i++) _houseCover[i] = null;
            _posts.Clear(); _home.Clear(); _markAt.Clear(); _sideOf.Clear(); _flank.Clear(); _window.Clear();
            _launched = _caught = _loosed = _speared = _teared = _stoneOut = _slammed = _hitWall = false;
            _columnFound = false;
            SwingMusic.Hush = false;
        }

        void Lights()
        {
            // The dam's own lights near the chamber are held off while the scene plays.
            foreach (var l in Object.FindObjectsByType<Light>(FindObjectsSortMode.None))
            {
                if (l == null || !l.enabled || l.type == LightType.Directional || l.transform.IsChildOf(_set)) continue;
                if ((l.transform.position - _C).sqrMagnitude > 30f * 30f) continue;
                l.enabled = false;
                _damLights.Add(l);
            }
            // A cold key on his marks, the core's flash, and the column's glow up the axis.
            _key = NewLight("Key on him", LightType.Spot, new Color(0.8f, 0.88f, 1f), 2.2f, 14f);
            _key.transform.position = P(HimFrom - 3f, 2f, 4f);
            _key.transform.rotation = Quaternion.LookRotation(P(HimFrom, 0f, 1.4f) - _key.transform.position);
            _key.spotAngle = 50f;
            _flash = NewLight("The core's flash", LightType.Point, new Color(0.85f, 0.93f, 1f), 0f, 30f);
            _flash.transform.position = SwingDam.JewelCentre;
            _columnLight = NewLight("The column", LightType.Point, new Color(0.5f, 0.7f, 1f), 0f, 40f);
            _columnLight.transform.position = P(0f, 0f, 10f);
        }

        void Sound()
        {
            // The score, and the hum of the coils: a silent scene where the clips are missing.
            var clip = Resources.Load<AudioClip>("Music/dam_signal");
            if (clip != null)
            {
                _score = _set.gameObject.AddComponent<AudioSource>();
                _score.clip = clip; _score.playOnAwake = false; _score.spatialBlend = 0f; _score.priority = 16;
                _score.ignoreListenerPause = true;
            }
            else Log("no Music/dam_signal yet: the scene plays without its score");
            var hum = Resources.Load<AudioClip>("SFX/dam_hum");
            if (hum != null)
            {
                _hum = _blaze.gameObject.AddComponent<AudioSource>();
                _hum.clip = hum; _hum.loop = true; _hum.playOnAwake = false; _hum.spatialBlend = 1f; _hum.minDistance = 4f;
            }
        }

        /// <summary>Version B and C's wall staging.</summary>
        void StageB()
        {
            // The blast throws him onto the chamber's wall: the steel's whip ends lower there, and
            // a light picks out the wall where he lands.
            _whipEnd = WallDegEnd;
            _whipWind = WallDegHit - WallDegEnd;
            SteelWay();
            _wallLight = NewLight("The wall", LightType.Spot, new Color(1f, 0.85f, 0.7f), 0f, 12f);
            _wallLight.transform.position = Ring(WallDegHit, 10f, WallHHit + 2f);
            _wallLight.transform.rotation = Quaternion.LookRotation(Ring(WallDegHit, 13.9f, WallHHit) - _wallLight.transform.position);
        }

        /// <summary>The scene's shots and cues.</summary>
        void Direct(List<SwingCutscene.Shot> shots, List<SwingCutscene.Cue> cues)
        {
            float end = EndAt;
            Vector3 blueFace = _blueAt + Vector3.up * 1.55f;
            shots.Add(new SwingCutscene.Shot { at = 0f, len = TLight, eye = P(HimFrom + 4f, 2.2f, 2.2f), eyeTo = P(HimFrom + 3f, 1.6f, 1.9f),
                look = P(0f, 0f, 2f), fov = 48f, note = "the chamber, the case coming to him" });
            shots.Add(new SwingCutscene.Shot { at = TLight, len = TBoom - TLight, eye = P(HimFrom - 2.6f, 1.4f, 1.7f),
                look = P(HimFrom, 0f, 1.6f), lookOn = HimHead, fov = 38f, hand = 0.5f, note = "him, the core waking" });
            shots.Add(new SwingCutscene.Shot { at = TBoom, len = TTear - TBoom, eye = P(3f, -5f, 3f), eyeTo = P(4f, -5.5f, 4f),
                look = SwingDam.JewelCentre, lookTo = blueFace, fov = 44f, note = "the blast, the window" });
            shots.Add(new SwingCutscene.Shot { at = TTear, len = OrderAt - TTear, eye = P(HimStands - 3f, 3f, 2.2f),
                look = P(HimStands, 0f, 1.4f), lookOn = () => _steel != null ? _steel.position : HimHead(), fov = 40f, hand = 0.6f,
                note = _b ? "the steel, the wall" : "the steel, the line" });
            shots.Add(new SwingCutscene.Shot { at = OrderAt, len = end - OrderAt, eye = _blueAt + _winGlass * 3f + Vector3.up * 1.6f,
                look = blueFace, fov = 32f, note = "the blue man's order" });

            void Cue(float at, string note, System.Action act) => cues.Add(new SwingCutscene.Cue { at = at, note = note, act = act });
            Cue(TClunk, "the blast door shuts", () => SwingSfx.Scene("dam_clunk", P(0f, -12f, 1f), 1f, 10f));
            Cue(TLight, "the core wakes", () =>
            {
                if (_blaze != null) _blaze.gameObject.SetActive(true);
                foreach (var r in _coilGlow) if (r != null) r.gameObject.SetActive(true);
                if (_hum != null) _hum.Play();
                if (_score != null) _score.Play();
            });
            Cue(TLid, "the case opens", () => { var c = SwingCase.It; if (c != null) c.Open(1f); });
            Cue(TBoom, "the blast", () =>
            {
                if (_flash != null) _flash.intensity = 8f;
                SwingSfx.Scene("dam_boom", SwingDam.JewelCentre, 1f, 20f);
                var c = SwingCase.It; if (c != null) c.Let(true);
                if (_wallLight != null) _wallLight.intensity = 3f;
            });
            Cue(TBoom + 0.4f, "the flash dies down", () => { if (_flash != null) _flash.intensity = 1.5f; });
            Cue(TAlarm, "the alarm", () =>
            {
                SwingSfx.Scene("klaxon", P(0f, 0f, 6f), 1f, 20f);
                foreach (var w in _window) if (w != null) w.Show(true);
            });
            Cue(_tLaunch, "the steel comes off the core", () => { if (_steel != null) _steel.gameObject.SetActive(true); _launched = true; });
            Cue(THit1, "his line catches it", () => { _caught = true; if (_line != null) _line.enabled = true; });
            Cue(TLoose, "he lets it go", () => { _loosed = true; if (_line != null) _line.enabled = false; });
            Cue(_tSpear, "it buries itself", () => { _speared = true; SwingSfx.Scene("steel_stick", _spearTip, 1f, 12f); });
            Cue(OrderAt, "the blue man's order", () =>
            {
                if (_blue != null) _blue.Nod();
                SwingSubtitle.Say("THE BLUE MAN", "Bring me the core.", 3f, true);
            });
            Cue(TwistAt, "the column lights", () => { SwingStoryDam.ColumnOn(); if (_columnLight != null) _columnLight.intensity = 4f; });
        }

        void Update()
        {
            if (_cut == null || _steel == null || !SwingCutscene.Playing) return;
            float t = _cut.Now;
            if (!_launched) return;
            // The steel flies and hangs, then the whip carries it and it flies on to where it sticks.
            Vector3 at = t < TWind ? HangAt(t) : WhipAt(t);
            Vector3 fwd = t < TLoose ? (t < TWind ? _steelDir : (at - _whipPivot).normalized) : _throwDir;
            _steel.position = at;
            if (fwd.sqrMagnitude > 1e-4f) _steel.rotation = Quaternion.LookRotation(fwd);
            if (_line != null && _line.enabled)
            {
                Vector3 hand = _wrR != null ? _wrR.position : HimHead() + Vector3.down * 0.3f;
                _line.SetPosition(0, hand);
                _line.SetPosition(1, at);
            }
        }

        /// <summary>Where the steel hangs at a time of the scene.</summary>
        Vector3 HangAt(float t)
        {
            if (t <= _tLaunch) return _steelFrom;
            float flown = (t - _tLaunch) * SteelSpeed;
            if (flown < _steelLen) return _steelFrom + _steelDir * flown;
            // Caught on his line it swings out toward where he pulls it, and settles there.
            float k = S01(Seg(t, THit1, TWind));
            return Vector3.Lerp(_steelHang, _hangTo, k) + Vector3.up * (0.25f * Bump(t, THit1, TWind));
        }

        /// <summary>Where the whip carries the steel at a time of the scene.</summary>
        Vector3 WhipAt(float t)
        {
            if (t <= TLoose)
            {
                // Round the pivot in the plane of his forward and up, from where the wind began,
                // back by the wind and over to the whip's end.
                float k = Seg(t, TWind, TLoose);
                float deg = Mathf.Lerp(_whip0 + _whipWind, _whipEnd, S01(k)) - _whipWind * (1f - k) * (1f - k);
                float r = deg * Mathf.Deg2Rad;
                return _whipPivot + (_whipFwd * Mathf.Cos(r) + _whipUp * Mathf.Sin(r)) * _whipR;
            }
            float along = (t - TLoose) * ThrowSpeed;
            float far = Vector3.Distance(_throwFrom, _throwTo);
            return along >= far ? _throwTo : _throwFrom + _throwDir * along;
        }

        /// <summary>The scene played to its end.</summary>
        void End()
        {
            Log("played to its end");
            Done();
        }

        /// <summary>The scene skipped.</summary>
        void Skipped()
        {
            // The scene left as its end would have: the column lit and the case loose.
            SwingStoryDam.ColumnOn();
            Log("skipped");
            Done();
        }

        void Done()
        {
            bool watching = _watching;
            Clear();
            if (watching) EndWatching();
        }
    }
}
