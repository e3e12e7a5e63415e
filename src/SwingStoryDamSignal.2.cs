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

        // The scene itself: the story issue.

        /// <summary>Puts everything the scene made or moved back as it was.</summary>
        void Clear() { throw new System.NotImplementedException("gap"); }
        void Lights() { throw new System.NotImplementedException("gap"); }
        void Sound() { throw new System.NotImplementedException("gap"); }
        /// <summary>Version B and C's wall staging.</summary>
        void StageB() { throw new System.NotImplementedException("gap"); }
        /// <summary>The scene's shots and cues.</summary>
        void Direct(List<SwingCutscene.Shot> shots, List<SwingCutscene.Cue> cues) { throw new System.NotImplementedException("gap"); }
        /// <summary>Where the steel hangs at a time of the scene.</summary>
        Vector3 HangAt(float t) { throw new System.NotImplementedException("gap"); }
        /// <summary>Where the whip carries the steel at a time of the scene.</summary>
        Vector3 WhipAt(float t) { throw new System.NotImplementedException("gap"); }
        /// <summary>The scene played to its end.</summary>
        void End() { throw new System.NotImplementedException("gap"); }
        /// <summary>The scene skipped.</summary>
        void Skipped() { throw new System.NotImplementedException("gap"); }
    }
}
