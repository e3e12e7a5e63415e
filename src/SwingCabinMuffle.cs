/*
 * Muffles the audio passing through this component with a ramped low-pass filter and a gain cut
 * while the driver view is active. Update runs on the main thread. It advances the static progress
 * K, recomputes the coefficients and gain, and publishes them in volatile fields.
 * OnAudioFilterRead runs on the audio thread and reads those fields once per block. Registered
 * sources switch listener-effect bypass on or off with the muffle.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    // 驾驶舱闷音：在驾驶视角里（镜头模式 0、没在下车、没在播过场）逐渐压上一道低通 + 降音量，离开就慢慢松开。
    //
    //   · 闷音本身在 OnAudioFilterRead 里做：二阶低通，截止频率从 20kHz 滑到 ~1kHz，音量压到 0.6。
    //   · 通过 Exempt 登记的 AudioSource 在闷着的时候跳过监听器效果（bypassListenerEffects）。
    [DisallowMultipleComponent]
    public sealed class SwingCabinMuffle : MonoBehaviour
    {
        /// <summary>
        /// Update writes these and the audio thread reads them, so they are volatile and copied to
        /// locals once per block.
        /// </summary>
        volatile float _b0 = 1f, _b1, _b2;
        volatile float _gain = 1f;
        volatile float _a1 = 0, _a2;
        volatile bool _active;
        float _rate = 48000f;
        /// <summary>
        /// Filter state for each channel; channels past the eighth pass through unfiltered and at
        /// full gain.
        /// </summary>
        readonly float[] _z1 = new float[8], _z2 = new float[8];
        static readonly List<AudioSource> _inside = new List<AudioSource>(16);

        // 闷音进度，0..1；On == 正在闷着
        public static float K { get; private set; }
        public static bool On => K > 0.01f;

        // 登记一条 AudioSource：闷着的时候它跳过监听器效果
        public static void Exempt(AudioSource s)
        {
            // Null and duplicate registrations are ignored; Update removes destroyed sources
            // later.
            if (s != null && !_inside.Contains(s)) _inside.Add(s);
        }

        // 域重载关闭时静态成员会留到下一个 Play 会话，这里清零
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void Fresh()
        {
            K = 0;
            _inside.Clear();
        }

        void Awake()
        {
            _rate = Mathf.Max(8000, AudioSettings.outputSampleRate);
        }

        void Update()
        {
            bool want = SwingDriver.Active && !SwingDriver.Exiting && SwingDriverCamera.Mode == 0 && !SwingCutscene.Playing;
            // K moves at 3 per second in unscaled time, so a full ramp from 0 to 1 takes about a
            // third of a second whatever the time scale.
            K = Mathf.MoveTowards(K, want ? 1f : 0f, Time.unscaledDeltaTime * 3f);
            bool on = K > 0.01f;

            // 登记过的声源跟着开关切换 bypassListenerEffects；已销毁的顺手剔掉
            for (int i = _inside.Count - 1; i >= 0; i--)
            {
                AudioSource s = _inside[i];
                if (s == null) { _inside.RemoveAt(i); continue; }
                if (s.bypassListenerEffects != on) s.bypassListenerEffects = on;
            }

            // 截止频率在对数刻度上从 20kHz 滑到 1kHz（不超过 0.45 × 采样率），算出低通系数
            float f = Mathf.Min(Mathf.Exp(Mathf.Lerp(Mathf.Log(20000f), Mathf.Log(1000f), K)), _rate * 0.45f);
            // Example: at K = 0.5 the log-scale cutoff is sqrt(20000 × 1000) ≈ 4472 Hz; at a 44100
            // Hz output rate the K = 0 cutoff is clamped to 19845 Hz.
            float w0 = 2f * Mathf.PI * f / _rate;
            // Dividing sin(w0) by √2 sets Q ≈ 0.707, a Butterworth response; every coefficient is
            // normalised by a0.
            float c = Mathf.Cos(w0), al = Mathf.Sin(w0) / 1.4142f, a0 = 1f + al;
            _b0 = (1f - c) * 0.5f / a0;
            _b1 = (1f - c) / a0;
            _b2 = (1f - c) * 0.5f / a0;
            _a1 = -2f * c / a0;
            _a2 = (1f - al) / a0;
            _gain = Mathf.Lerp(1f, 0.6f, K);
            _active = on;
        }

        void OnAudioFilterRead(float[] data, int channels)
        {
            if (!_active)
            {
                for (int k = 0; k < 8; k++) { _z1[k] = 0; _z2[k] = 0; } // 重开时别带着旧状态炸一下
                return;
            }
            float b0 = _b0, b1 = _b1, b2 = _b2, a1 = _a1, a2 = _a2, g = _gain;
            int n = Mathf.Min(channels, 8);
            for (int i = 0; i < data.Length; i += channels)
                for (int ch = 0; ch < n; ch++)
                {
                    float x = data[i + ch];
                    // Transposed direct form II biquad: z1 and z2 carry the two delayed terms from
                    // one sample to the next and across blocks.
                    float y = b0 * x + _z1[ch];
                    _z1[ch] = b1 * x - a1 * y + _z2[ch];
                    _z2[ch] = b2 * x - a2 * y;
                    data[i + ch] = y * g;
                }
        }
    }
}
