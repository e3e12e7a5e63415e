/*
 * Plays looped engine, tyre and road recordings on non-spatial sources and mixes them from the car
 * state given each frame. Ensure loads all five clips once and caches the result, so a missing
 * clip makes every later Step return false without loading again. Step starts playback at random
 * offsets, then sets each source's pitch and eases its volume toward a target in unscaled time.
 * Stop silences and stops the sources until the next Step.
 */
using UnityEngine;

namespace Swing.UnityPort
{
    // 录音采样的车声：引擎三段（CarAudio/eng_idle · eng_on · eng_off）+ tyre_squeal + road_noise。
    // 三段引擎按转速交叉淡化（怠速 ↔ 加载），加载部分再按油门在 on / off 之间分配，
    // 各段按录制时的转速变调；轮胎尖叫跟 squeal 走，路噪跟车速走。
    //
    //   · 各段音量按录音的 RMS 归一到 0.21。
    //   · 车内视角整体乘 0.8。
    //
    // 有任何一段没载进来，Step 返回 false，调用方自己换别的声源。
    public static class SwingCarSamples
    {
        /// <summary>
        /// The order matters: indices 0–2 pair with Pitch, and all five pair with Rms and with the
        /// source slots used in Step.
        /// </summary>
        static readonly string[] Names = { "eng_idle", "eng_on", "eng_off", "tyre_squeal", "road_noise" };

        // 三个引擎段录音的基频；以 eng_idle 对应怠速，换算出各段录制时的转速
        static readonly float[] Pitch = { 24.9f, 61.9f, 45.8f };
        const  float IdleRpm = 800f;

        // 各段录音的 RMS，用来把音量归一
        static readonly float[] Rms = { 0.21f, 0.206f, 0.225f, 0.146f, 0.109f };

        static AudioSource[] _src;
        static bool _tried, _ok, _playing;

        static bool Ensure()
        {
            if (_tried) return _ok;
            _tried = true;
            var host = new GameObject("~SwingCarSamples");
            Object.DontDestroyOnLoad(host);
            _src = new AudioSource[Names.Length];
            for (int i = 0; i < Names.Length; i++)
            {
                var clip = Resources.Load<AudioClip>("CarAudio/" + Names[i]);
                if (clip == null) { Debug.Log("[SWING] car samples · missing CarAudio/" + Names[i]); return _ok = false; }
                var s = host.AddComponent<AudioSource>();
                s.clip = clip; s.loop = true; s.playOnAwake = false;
                s.spatialBlend = 0f; s.volume = 0f; s.priority = 40;
                _src[i] = s;
                // Registered so these sources bypass listener effects while the cabin muffle is
                // on.
                SwingCabinMuffle.Exempt(s);
            }
            return _ok = true;
        }

        // 全部静音并停播；下一次 Step 会重新起播
        public static void Stop()
        {
            if (!_playing || _src == null) return;
            foreach (var s in _src) if (s) { s.volume = 0f; s.Stop(); }
            _playing = false;
        }

        /// <summary>
        /// eng_on is treated as recorded at 800 × 61.9 / 24.9 ≈ 1989 rpm and eng_off at ≈ 1471 rpm.
        /// </summary>
        static float RecordedRpm(int i) { return IdleRpm * Pitch[i] / Pitch[0]; }

        public static bool Step(float rpm, float load, float mph, float squeal, float gain, bool interior)
        {
            if (!Ensure()) return false;
            if (!_playing)
            {
                // Random start points within the first 90% of each clip keep the loops out of step
                // with each other.
                foreach (var s in _src) { s.time = Random.Range(0f, s.clip.length * 0.9f); s.Play(); }
                _playing = true;
            }
            float vol = gain * (interior ? 0.8f : 1f);

            float r = Mathf.Max(IdleRpm * 0.8f, rpm); // 转速下限，免得变调比率过低
            // Idle fades into the loaded pair between 900 and 1700 rpm.
            float crossBlend = Mathf.SmoothStep(0f, 1f,
                Mathf.InverseLerp(IdleRpm * 1.125f, IdleRpm * 2.125f, r));
            float l = Mathf.Clamp01(load);
            float[] m = {
                1f - crossBlend,
                crossBlend * Mathf.Lerp(0.25f, 1f, l),
                crossBlend * Mathf.Lerp(1f, 0.2f, l),
            };
            for (int i = 0; i < 3; i++)
            {
                float recRpm = RecordedRpm(i);
                // Example: at 3000 rpm eng_on plays at (3000 / 1989)^0.8 ≈ 1.39.
                _src[i].pitch = Mathf.Clamp(Mathf.Pow(r / recRpm, 0.8f), 0.6f, 2.8f);
                // Multiplying by 0.21 / Rms brings each clip to equal loudness before the mix
                // weight and master gain apply.
                float tgt = Mathf.Clamp01(m[i]) * vol * (0.21f / Rms[i]) * 0.85f;
                _src[i].volume = Mathf.MoveTowards(_src[i].volume, Mathf.Clamp01(tgt), Time.unscaledDeltaTime * 6f);
            }
            _src[3].volume = Mathf.MoveTowards(_src[3].volume, Mathf.Clamp01(squeal) * vol * (0.21f / Rms[3]) * 0.70f, Time.unscaledDeltaTime * 5f);
            _src[3].pitch  = 0.95f + Mathf.Clamp01(squeal) * 0.12f;
            float spd = Mathf.InverseLerp(3f, 110f, mph);
            _src[4].volume = Mathf.MoveTowards(_src[4].volume, spd * vol * (0.21f / Rms[4]) * 0.45f, Time.unscaledDeltaTime * 3f);
            _src[4].pitch  = 0.85f + spd * 0.3f;
            return true;
        }
    }
}
