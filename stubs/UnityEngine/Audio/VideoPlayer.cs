// Stand-in for the Unity engine (headless): VideoPlayer, which decodes no pictures but keeps the movie's clock.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip = 0, Url = 1 }
    public enum VideoRenderMode { CameraFarPlane = 0, CameraNearPlane = 1, RenderTexture = 2, MaterialOverride = 3, APIOnly = 4 }
    public enum VideoAspectRatio { NoScaling = 0, FitVertically = 1, FitHorizontally = 2, FitInside = 3, FitOutside = 4, Stretch = 5 }
    public enum VideoAudioOutputMode { None = 0, AudioSource = 1, Direct = 2, APIOnly = 3 }

    /// <summary>
    /// Prepares a movie from its url (the file must be there; its length is read from the MP4
    /// header), then runs its clock while playing. No picture reaches the target texture.
    /// </summary>
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        static readonly List<VideoPlayer> s_live = new List<VideoPlayer>();

        bool _preparing, _playing, _wantPlay;
        double _time;

        public event ErrorEventHandler errorReceived;

        public VideoSource source { get; set; } = VideoSource.VideoClip;
        public string url { get; set; } = "";
        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.MaterialOverride;
        public RenderTexture targetTexture { get; set; }
        public VideoAspectRatio aspectRatio { get; set; } = VideoAspectRatio.FitHorizontally;
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public bool skipOnDrop { get; set; } = true;
        public float playbackSpeed { get; set; } = 1f;

        public bool isPrepared { get; private set; }
        public bool isPlaying => _playing;
        /// <summary>Seconds in the movie, 0 until it is prepared or when its header gives none.</summary>
        public double length { get; private set; }
        /// <summary>The clock in seconds; a seek lands inside the movie.</summary>
        public double time
        {
            get => _time;
            set => _time = Math.Max(0.0, length > 0 ? Math.Min(value, length) : value);
        }

        /// <summary>Starts preparing; it completes (or fails) on the next frame.</summary>
        public void Prepare() { if (!isPrepared) _preparing = true; }

        public void Play()
        {
            if (!isActiveAndEnabled) return;
            if (isPrepared) _playing = true;
            else { _wantPlay = true; Prepare(); }
        }

        public void Pause() { _playing = false; _wantPlay = false; }

        /// <summary>Stops, rewinds and lets the movie go: it must be prepared again.</summary>
        public void Stop() { _playing = _wantPlay = _preparing = isPrepared = false; _time = 0; }

        internal override void EngineAdded() => s_live.Add(this);
        internal override void EngineRemoved() { s_live.Remove(this); Stop(); }
        internal override void EngineActiveChanged()
        {
            if (!isActiveAndEnabled) Stop();
            else if (playOnAwake && !string.IsNullOrEmpty(url)) Play();
        }

        /// <summary>Finishes pending prepares and moves every playing clock by dt; the engine calls it once a frame.</summary>
        internal static void EngineTick(float dt)
        {
            foreach (var v in s_live.ToArray()) v.Advance(dt);
        }

        void Advance(float dt)
        {
            if (_preparing)
            {
                _preparing = false;
                string error = Open();
                if (error != null) { _wantPlay = false; errorReceived?.Invoke(this, error); return; }
                isPrepared = true;
                if (_wantPlay) { _wantPlay = false; _playing = true; }
                return;
            }
            if (!_playing) return;
            _time += dt * playbackSpeed;
            if (length > 0 && _time >= length)
            {
                if (isLooping) _time %= length;
                else { _time = length; _playing = false; }
            }
        }

        /// <summary>Checks the source and reads the movie's length; returns an error message or null.</summary>
        string Open()
        {
            if (source != VideoSource.Url) return "VideoPlayer has no clip to play";
            string path = url ?? "";
            if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) path = new Uri(path).LocalPath;
            else if (path.Contains("://")) return "Cannot read url " + url + ": no network when headless";
            if (!File.Exists(path)) return "Cannot read file " + url;
            try { length = Mp4Seconds(path); }
            catch (IOException e) { return "Cannot read file " + url + ": " + e.Message; }
            return null;
        }

        /// <summary>The duration in the MP4 movie header (moov/mvhd), or 0 when there is none.</summary>
        static double Mp4Seconds(string path)
        {
            using var f = File.OpenRead(path);
            var r = new BinaryReader(f);
            long end = f.Length;
            while (f.Position + 8 <= end)
            {
                long start = f.Position;
                long size = Big(r.ReadBytes(4));
                string type = Encoding.ASCII.GetString(r.ReadBytes(4));
                if (size == 1) size = Big(r.ReadBytes(8));
                else if (size == 0) size = end - start;
                if (size < 8) return 0;
                if (type == "moov") { end = start + size; continue; }   // step into the movie box
                if (type == "mvhd")
                {
                    int version = r.ReadByte(); r.ReadBytes(3);
                    r.ReadBytes(version == 1 ? 16 : 8);                 // creation and modification times
                    long scale = Big(r.ReadBytes(4));
                    long duration = Big(r.ReadBytes(version == 1 ? 8 : 4));
                    return scale > 0 ? duration / (double)scale : 0;
                }
                f.Position = start + size;
            }
            return 0;
        }

        static long Big(byte[] b) { long v = 0; foreach (byte x in b) v = (v << 8) | x; return v; }
    }
}
