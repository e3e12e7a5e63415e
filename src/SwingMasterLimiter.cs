using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// A limiter on the listener's output, so loud moments don't clip: the gain falls at once
    /// when a sample would pass the ceiling and comes back slowly.
    /// </summary>
    public sealed class SwingMasterLimiter : MonoBehaviour
    {
        const float Ceiling = 0.95f;
        float _gain = 1f;

        void OnAudioFilterRead(float[] data, int channels)
        {
            for (int i = 0; i < data.Length; i++)
            {
                float a = Mathf.Abs(data[i] * _gain);
                if (a > Ceiling) _gain *= Ceiling / a;
                data[i] *= _gain;
                _gain += (1f - _gain) * 0.00005f;
            }
        }
    }
}
