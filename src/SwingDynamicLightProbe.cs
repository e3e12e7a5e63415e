using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>A light probe that follows a moving thing (a car), updated every few frames.</summary>
    public sealed class SwingDynamicLightProbe : MonoBehaviour
    {
        const float U = 6.76f;
        /// <summary>How much of the light a roof overhead takes away, at full strength.</summary>
        const float CoverDim = 0.6f;

        float _strength;
        int _frames = 1;
        int _phase;
        Renderer[] _renderers;
        MaterialPropertyBlock _block;

        /// <summary>The light level last sampled where it stands, 1 = open sky.</summary>
        public float Level { get; private set; } = 1f;

        /// <summary>Gives go a probe of the given strength, refreshed every frames frames.</summary>
        public static void Attach(GameObject go, float strength, int frames)
        {
            if (go == null) return;
            var probe = go.GetComponent<SwingDynamicLightProbe>();
            if (probe == null) probe = go.AddComponent<SwingDynamicLightProbe>();
            probe._strength = Mathf.Clamp01(strength);
            probe._frames = Mathf.Max(1, frames);
            // Probes start on different frames, so a fleet of them does not all sample at once.
            probe._phase = Random.Range(0, probe._frames);
        }

        void Update()
        {
            if ((Time.frameCount + _phase) % _frames != 0) return;
            Vector3 p = transform.position * U;
            // Under a roof (an overpass, a tier) the thing is in shade; in the open it takes the sky's light.
            bool covered = SwingCityBoxes.RoofBoxAt(p.x, p.z, float.MaxValue, out var roof) && roof.top > p.y + 1f && roof.baseY > p.y;
            float level = SwingTimeOfDay.LightLevel * (covered ? 1f - CoverDim * _strength : 1f);
            if (Mathf.Approximately(level, Level) && _renderers != null) return;
            Level = level;
            if (_renderers == null) _renderers = GetComponentsInChildren<Renderer>(true);
            if (_block == null) _block = new MaterialPropertyBlock();
            _block.SetFloat("_ProbeLevel", Level);
            foreach (Renderer r in _renderers) if (r != null) r.SetPropertyBlock(_block);
        }
    }
}
