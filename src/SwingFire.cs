/*
 * Plays spark bursts from one shared particle system that is built on the first call, then moved,
 * given a new speed and fired again on each later call.
 */
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>Fire effects: sparks and flame.</summary>
    public static class SwingFire
    {
        /// <summary>
        /// Built on first use and reused by every burst. Each burst moves it, but sparks already
        /// flying stay where they are because they simulate in world space.
        /// </summary>
        static ParticleSystem _sparks;

        /// <summary>A burst of count sparks at at, flying at speed.</summary>
        public static void Sparks(Vector3 at, int count, float speed)
        {
            if (_sparks == null)
            {
                _sparks = new GameObject("Sparks").AddComponent<ParticleSystem>();
                // Only bursts: nothing is let out over time.
                _sparks.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                var em = _sparks.emission;
                em.enabled = false;
                var m = _sparks.main;
                m.simulationSpace = ParticleSystemSimulationSpace.World;
                m.startLifetime = new ParticleSystem.MinMaxCurve(0.3f, 0.8f);
                m.startSize = new ParticleSystem.MinMaxCurve(0.03f, 0.08f);
                m.startColor = new Color(1f, 0.85f, 0.45f);
                m.gravityModifier = 1f;
                var sh = _sparks.shape;
                sh.shapeType = ParticleSystemShapeType.Sphere;
                sh.radius = 0.1f;
                _sparks.GetComponent<ParticleSystemRenderer>().sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            }
            _sparks.transform.position = at;
            var main = _sparks.main;
            // Each spark gets a random start speed between half of speed and all of it: a speed of
            // 10 gives 5 to 10.
            main.startSpeed = new ParticleSystem.MinMaxCurve(speed * 0.5f, speed);
            // Emit lets the whole burst out at once, though emission over time is off.
            _sparks.Emit(count);
        }
    }
}
