// Stand-in for the Unity engine (headless): AudioListener, AudioSettings and the audio filters and zones.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioSpeakerMode { Mono = 1, Stereo = 2, Quad = 3, Surround = 4, Mode5point1 = 5, Mode7point1 = 6, Prologic = 7 }

    public enum AudioReverbPreset { Off, Generic, PaddedCell, Room, Bathroom, Livingroom, Stoneroom, Auditorium, Concerthall, Cave, Arena, Hangar, CarpetedHallway, Hallway, StoneCorridor, Alley, Forest, City, Mountains, Quarry, Plain, ParkingLot, SewerPipe, Underwater, Drugged, Dizzy, Psychotic, User }

    /// <summary>The ear. Its global volume and pause are the listener-wide settings the sources obey.</summary>
    public sealed class AudioListener : Behaviour
    {
        static readonly List<AudioListener> s_live = new List<AudioListener>();
        static float s_volume = 1f;

        public static float volume { get => s_volume; set => s_volume = Mathf.Max(0f, value); }
        /// <summary>While true, every source that doesn't ignore the listener's pause holds its play head.</summary>
        public static bool pause { get; set; }

        /// <summary>The ear the mix goes to: the first enabled listener on an active object, or null.</summary>
        internal static AudioListener Active => s_live.Find(l => l.isActiveAndEnabled);

        internal override void EngineAdded() => s_live.Add(this);
        internal override void EngineRemoved() => s_live.Remove(this);
    }

    public struct AudioConfiguration
    {
        public AudioSpeakerMode speakerMode;
        public int dspBufferSize;
        public int sampleRate;
        public int numRealVoices;
        public int numVirtualVoices;
    }

    /// <summary>The output format. Headless there is no device, so a configuration within Unity's limits is always taken.</summary>
    public static class AudioSettings
    {
        static AudioConfiguration s_config = new AudioConfiguration
        {
            speakerMode = AudioSpeakerMode.Stereo, dspBufferSize = 1024, sampleRate = 48000, numRealVoices = 32, numVirtualVoices = 512,
        };

        public static int outputSampleRate => s_config.sampleRate;
        public static AudioSpeakerMode speakerMode => s_config.speakerMode;
        /// <summary>How many channels the speaker mode interleaves in a buffer.</summary>
        internal static int outputChannels => speakerMode switch
        {
            AudioSpeakerMode.Mono => 1, AudioSpeakerMode.Quad => 4, AudioSpeakerMode.Surround => 5,
            AudioSpeakerMode.Mode5point1 => 6, AudioSpeakerMode.Mode7point1 => 8, _ => 2,
        };
        /// <summary>Seconds of audio the (absent) mixer has run, moved on each frame with the sources.</summary>
        public static double dspTime { get; internal set; }

        public static AudioConfiguration GetConfiguration() => s_config;

        /// <summary>Takes a new configuration; false (and the old one kept) when a value is out of range.</summary>
        public static bool Reset(AudioConfiguration config)
        {
            if (config.sampleRate < 8000 || config.sampleRate > 192000 || config.dspBufferSize < 0
                || config.numRealVoices < 1 || config.numRealVoices > 255
                || config.numVirtualVoices < 1 || config.numVirtualVoices > 4095) return false;
            s_config = config;
            return true;
        }
    }

    public sealed class AudioLowPassFilter : Behaviour
    {
        float _cutoff = 5000f;
        public float cutoffFrequency { get => _cutoff; set => _cutoff = Mathf.Clamp(value, 10f, 22000f); }
    }

    public sealed class AudioReverbZone : Behaviour
    {
        public float minDistance { get; set; } = 10f;
        public float maxDistance { get; set; } = 15f;
        public AudioReverbPreset reverbPreset { get; set; } = AudioReverbPreset.Generic;
    }
}
