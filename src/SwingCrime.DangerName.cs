using UnityEngine;

namespace Swing.UnityPort
{
    public sealed partial class SwingCrime : MonoBehaviour
    {
        /// <summary>The label of a "he asks" distance row: the slider's value as it is set, with
        /// zero read as off.</summary>
        public static string DangerName(float v)
        {
            return v <= 0f ? "off" : v.ToString("0.00");
        }
    }
}
