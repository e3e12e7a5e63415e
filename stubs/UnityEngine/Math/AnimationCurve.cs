// Stand-in for the Unity engine (headless): AnimationCurve, Keyframe, Gradient and its keys.
using System;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;

        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    /// <summary>Keys joined by cubic Hermite segments; held flat before the first key and after the last.</summary>
    public class AnimationCurve
    {
        Keyframe[] _keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get => (Keyframe[])_keys.Clone();
            set
            {
                _keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(_keys, (a, b) => a.time.CompareTo(b.time));
            }
        }
        public int length => _keys.Length;

        /// <summary>A straight line from (timeStart, valueStart) to (timeEnd, valueEnd).</summary>
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        /// <summary>
        /// Unity's curve also has preWrapMode and postWrapMode, and its Keyframe carries tangent
        /// weights. This stub has neither, so outside the keys it always holds the end values, and
        /// each segment is an unweighted Hermite curve.
        /// </summary>
        public float Evaluate(float time)
        {
            int n = _keys.Length;
            if (n == 0) return 0f;
            if (n == 1 || time <= _keys[0].time) return _keys[0].value;
            if (time >= _keys[n - 1].time) return _keys[n - 1].value;
            int i = 0;
            while (time > _keys[i + 1].time) i++;
            Keyframe a = _keys[i], b = _keys[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;   // stepped
            return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * dt * a.outTangent
                 + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * dt * b.inTangent;
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    /// <summary>Colour and alpha keys, each blended linearly over time 0..1.</summary>
    public class Gradient
    {
        GradientColorKey[] _color = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] _alpha = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])_color.Clone();
            set { _color = (GradientColorKey[])value.Clone(); Array.Sort(_color, (a, b) => a.time.CompareTo(b.time)); }
        }
        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])_alpha.Clone();
            set { _alpha = (GradientAlphaKey[])value.Clone(); Array.Sort(_alpha, (a, b) => a.time.CompareTo(b.time)); }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            int n = _color.Length;
            if (n > 0)
            {
                if (time <= _color[0].time) c = _color[0].color;
                else if (time >= _color[n - 1].time) c = _color[n - 1].color;
                else
                {
                    int i = 0;
                    while (time > _color[i + 1].time) i++;
                    var a = _color[i]; var b = _color[i + 1];
                    c = Color.Lerp(a.color, b.color, b.time > a.time ? (time - a.time) / (b.time - a.time) : 1f);
                }
            }
            float al = 1f;
            n = _alpha.Length;
            if (n > 0)
            {
                if (time <= _alpha[0].time) al = _alpha[0].alpha;
                else if (time >= _alpha[n - 1].time) al = _alpha[n - 1].alpha;
                else
                {
                    int i = 0;
                    while (time > _alpha[i + 1].time) i++;
                    var a = _alpha[i]; var b = _alpha[i + 1];
                    al = Mathf.Lerp(a.alpha, b.alpha, b.time > a.time ? (time - a.time) / (b.time - a.time) : 1f);
                }
            }
            c.a = al;
            return c;
        }
    }
}
