/*
 * Passes car sound state and one-shot events from the main thread to a SwingCarSynthCore, which
 * renders into this component's audio buffer.
 */
using UnityEngine;

namespace Swing.UnityPort
{
    // 程序化车声的接线组件。数学都在 SwingCarSynthCore 里，这里只做转发：
    // 主线程通过 Set / Shift / Thump 喂状态和脉冲，音频线程在 OnAudioFilterRead 里渲染。
    [DisallowMultipleComponent]
    public sealed class SwingCarSynth : MonoBehaviour
    {
        SwingCarSynthCore _core;

        void Awake()
        {
            _core = new SwingCarSynthCore(Mathf.Max(8000, UnityEngine.AudioSettings.outputSampleRate));
        }

        public void Set(SwingCarSoundState s)
        {
            // Calls made before Awake are dropped, not queued.
            if (_core != null)
                _core.Set(s);
        }

        public void Shift()
        {
            if (_core != null)
                _core.Shift();
        }

        public void Thump(float strength)
        {
            if (_core != null)
                _core.Thump(strength);
        }

        void OnAudioFilterRead(float[] data, int channels)
        {
            // Reads the field once so the null check and the call use the same core.
            var c = _core;
            if (c != null)
                c.Render(data, channels);
        }
    }
}
