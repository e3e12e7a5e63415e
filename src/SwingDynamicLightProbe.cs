using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>A light probe that follows a moving thing (a car), updated every few frames.</summary>
    public sealed class SwingDynamicLightProbe : MonoBehaviour
    {
        /// <summary>Gives go a probe of the given strength, refreshed every frames frames.</summary>
        public static void Attach(GameObject go, float strength, int frames) => throw new System.NotImplementedException("gap");
    }
}
