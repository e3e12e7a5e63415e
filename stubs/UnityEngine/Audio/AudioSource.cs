// Stand-in for the Unity engine (headless): AudioSource, a voice whose playback clock runs without a device.
using System;
using System.Collections.Generic;
using UnityEngine.Headless;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    /// <summary>
    /// Plays a clip as state: the play head moves with the frame's time and the pitch, a clip that
    /// is not looped ends on its own, one-shots run out after their length. Its samples reach the
    /// scripts' audio filters; nothing is heard.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        static readonly List<AudioSource> s_live = new List<AudioSource>();
        static double s_owed;   // output samples a frame's time leaves over, carried to the next

        AudioClip _clip;
        float _time, _volume = 1f, _pitch = 1f, _spatialBlend, _spread, _reverbZoneMix = 1f, _dopplerLevel = 1f;
        float _minDistance = 1f, _maxDistance = 500f;
        int _priority = 128;
        bool _playing, _paused;
        readonly List<float> _shots = new List<float>();   // seconds each one-shot has left

        public AudioClip clip
        {
            get => _clip;
            set { if (ReferenceEquals(_clip, value)) return; _clip = value; _playing = _paused = false; _time = 0f; }
        }
        public float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }
        public float pitch { get => _pitch; set => _pitch = Mathf.Clamp(value, -3f, 3f); }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool ignoreListenerPause { get; set; }
        public bool bypassListenerEffects { get; set; }
        public float spatialBlend { get => _spatialBlend; set => _spatialBlend = Mathf.Clamp01(value); }
        public float spread { get => _spread; set => _spread = Mathf.Clamp(value, 0f, 360f); }
        public float reverbZoneMix { get => _reverbZoneMix; set => _reverbZoneMix = Mathf.Clamp(value, 0f, 1.1f); }
        public float dopplerLevel { get => _dopplerLevel; set => _dopplerLevel = Mathf.Clamp(value, 0f, 5f); }
        public int priority { get => _priority; set => _priority = Mathf.Clamp(value, 0, 256); }
        public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;
        public float minDistance { get => _minDistance; set => _minDistance = Mathf.Max(0f, value); }
        public float maxDistance { get => _maxDistance; set => _maxDistance = Mathf.Max(0f, value); }

        /// <summary>The play head in seconds, kept inside the clip.</summary>
        public float time
        {
            get => _time;
            set { if (_clip != null) _time = Mathf.Clamp(value, 0f, _clip.length); }
        }

        /// <summary>True while the clip or a one-shot plays; a paused source is not playing.</summary>
        public bool isPlaying => !_paused && (_playing || _shots.Count > 0);

        /// <summary>Starts the clip from the play head; a source already playing starts over.</summary>
        public void Play()
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            if (_clip == null) return;
            if (_playing && !_paused) _time = 0f;
            _playing = true;
            _paused = false;
        }

        public void Stop() { _playing = _paused = false; _time = 0f; _shots.Clear(); }
        public void Pause() { if (_playing || _shots.Count > 0) _paused = true; }
        public void UnPause() { _paused = false; }

        /// <summary>Plays a clip over whatever else the source plays, leaving its clip and play head alone.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null || !isActiveAndEnabled) return;
            _shots.Add(clip.length);
        }

        internal override void EngineAdded() => s_live.Add(this);
        internal override void EngineRemoved() { s_live.Remove(this); Stop(); }
        internal override void EngineActiveChanged()
        {
            // Disabling a source stops it; enabling one that plays on awake starts its clip.
            if (!isActiveAndEnabled) Stop();
            else if (playOnAwake && _clip != null && !_playing) Play();
        }

        /// <summary>
        /// The engine calls it once a frame with the frame's time: a buffer of that many samples at
        /// the output rate, from each playing source's clip at its play head (silence without one),
        /// goes through OnAudioFilterRead on the scripts of the source's object; those that don't
        /// bypass the listener's effects are summed at their volume and go through the scripts on
        /// the listener's object. Then every playing source's clock moves by dt seconds.
        /// </summary>
        internal static void EngineTick(float dt)
        {
            AudioSettings.dspTime += dt;
            s_owed += dt * (double)AudioSettings.outputSampleRate;
            int channels = AudioSettings.outputChannels, frames = (int)s_owed;
            s_owed -= frames;
            var mix = new float[frames * channels];
            foreach (var s in s_live.ToArray())
            {
                if (s.isPlaying && !s.Held) s.Hear(mix, channels);
                s.Advance(dt);
            }
            var ear = AudioListener.Active;
            if (ear != null) Filter(ear.gameObject, mix, channels);
        }

        /// <summary>True while the source or the listener's pause holds its play head.</summary>
        bool Held => _paused || (AudioListener.pause && !ignoreListenerPause);

        void Hear(float[] mix, int channels)
        {
            var data = new float[mix.Length];
            if (_playing) Read(data, channels);
            Filter(gameObject, data, channels);
            if (!bypassListenerEffects) for (int i = 0; i < mix.Length; i++) mix[i] += data[i] * _volume;
        }

        static void Filter(GameObject go, float[] data, int channels)
        {
            foreach (var (script, method) in Host.Receivers(go, "OnAudioFilterRead", 2))
                Host.Guard(() => method.Invoke(script, new object[] { data, channels }));
        }

        /// <summary>The clip's frames from the play head on, stepped by the pitch at the output rate;
        /// each output channel takes the clip's channel of that number, or its last.</summary>
        void Read(float[] data, int channels)
        {
            var frame = new float[_clip.channels];
            for (int i = 0; i < data.Length / channels; i++)
            {
                int at = (int)((_time + i * _pitch / AudioSettings.outputSampleRate) * _clip.frequency);
                if (at < 0 || at >= _clip.samples) { if (!loop) return; at = (at % _clip.samples + _clip.samples) % _clip.samples; }
                _clip.GetData(frame, at);
                for (int c = 0; c < channels; c++) data[i * channels + c] = frame[Math.Min(c, frame.Length - 1)];
            }
        }

        void Advance(float dt)
        {
            if (Held) return;
            float step = dt * Mathf.Abs(_pitch);
            for (int i = _shots.Count - 1; i >= 0; i--) if ((_shots[i] -= step) <= 0f) _shots.RemoveAt(i);
            if (!_playing) return;
            float len = _clip != null ? _clip.length : 0f;
            if (len <= 0f) { _playing = false; _time = 0f; return; }
            _time += dt * _pitch;
            if (_time >= len || _time < 0f)
            {
                if (loop) _time = Mathf.Repeat(_time, len);
                else { _playing = false; _time = 0f; }
            }
        }
    }
}
