// Stand-in for the Unity engine (headless): AudioClip, PCM samples held in memory.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A clip of interleaved float samples. Nothing plays it (there is no audio device); its data,
    /// length and format are real.
    /// </summary>
    public sealed class AudioClip : Object
    {
        float[] _data;

        AudioClip() { }

        /// <summary>Frames in the clip (one frame holds a sample for each channel).</summary>
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        /// <summary>Length in seconds.</summary>
        public float length => frequency > 0 ? samples / (float)frequency : 0f;

        /// <summary>A silent clip of the given format; SetData fills it.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0)
            {
                Debug.LogError("AudioClip.Create: length, channels and frequency must be larger than 0");
                return null;
            }
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, _data = new float[lengthSamples * channels] };
        }

        /// <summary>Writes interleaved samples from frame offsetSamples on, wrapping past the end.</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0 || offsetSamples >= samples) return false;
            int at = offsetSamples * channels;
            for (int i = 0; i < data.Length; i++) _data[(at + i) % _data.Length] = data[i];
            return true;
        }

        /// <summary>Reads interleaved samples from frame offsetSamples on, wrapping past the end.</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0 || offsetSamples >= samples) return false;
            int at = offsetSamples * channels;
            for (int i = 0; i < data.Length; i++) data[i] = _data[(at + i) % _data.Length];
            return true;
        }
    }
}
