using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>Builds the city: its blocks, streets and buildings.</summary>
    public sealed class SwingCityGenerator : MonoBehaviour
    {
    }
}
