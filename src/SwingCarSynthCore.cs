using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The engine sound's maths, free of Unity objects so the audio thread can run it: the firing
    /// note of a four-stroke V8 at the given revs, rougher under load and with damage, a dip on a
    /// shift and a thump on a knock. Set, Shift and Thump come from the main thread.
    /// </summary>
    public sealed class SwingCarSynthCore
    {
        readonly float _rate;
        SwingCarSoundState _s;
        float _phase, _gain, _dip, _thump;
        uint _noise = 22222u;

        public SwingCarSynthCore(int sampleRate) { _rate = sampleRate; }

        public void Set(SwingCarSoundState s) { _s = s; }

        /// <summary>An upshift: the note dips for a moment.</summary>
        public void Shift() { _dip = 1f; }

        /// <summary>A knock on the body.</summary>
        public void Thump(float strength) { _thump = Mathf.Max(_thump, Mathf.Clamp01(strength)); }

        /// <summary>Mixes the engine into data, interleaved in channels.</summary>
        public void Render(float[] data, int channels)
        {
            var s = _s;
            // Eight cylinders firing every second turn: four pulses a revolution.
            float hz = Mathf.Max(1f, s.rpm) / 60f * 4f;
            float rough = 0.08f + 0.25f * (1f - Mathf.Clamp01(s.health)) + 0.1f * s.load;
            for (int i = 0; i < data.Length; i += channels)
            {
                _gain += (s.gain - _gain) * 0.001f;
                _dip *= 0.9995f;
                _thump *= 0.999f;
                _phase += hz * (1f - 0.3f * _dip) / _rate;
                if (_phase >= 1f) _phase -= 1f;
                _noise = _noise * 1664525u + 1013904223u;
                float n = (_noise >> 9) / 4194304f - 1f;
                float saw = 2f * _phase - 1f;
                float v = (saw * (0.6f + 0.4f * s.load) + n * rough + n * _thump) * _gain * 0.25f;
                for (int c = 0; c < channels; c++) data[i + c] += v;
            }
        }
    }
}
