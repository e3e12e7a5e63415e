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

        /// <summary>Shows the stop the car is at or last passed.</summary>
        void Update()
        {
            if (_lift == null || _text == null || _labels == null) return;
            int i = Mathf.Clamp(_lift.Stop, 0, _labels.Length - 1);
            if (_text.text != _labels[i]) _text.text = _labels[i];
        }
    }
}
