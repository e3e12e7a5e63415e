using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The floor indicator over a lift door or in its car: it shows where the car is.</summary>
    public sealed class SwingLiftIndicator : MonoBehaviour
    {
        SwingApartmentLift _lift;
        string[] _labels;
        TextMesh _text;

        /// <summary>Joins it to its lift, the stops' names and the text that shows them.</summary>
        public void Configure(SwingApartmentLift lift, string[] labels, TextMesh text)
        {
            _lift = lift; _labels = labels; _text = text;
        }
    }
}
