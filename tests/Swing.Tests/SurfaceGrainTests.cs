/*
 * NormalStrength is clamped to [0, 2] and multiplies each registered material's base value: a 0.7
 * base under 5, clamped to 2, becomes 1.4, and -1 clamps to 0, giving 0.
 */
using Swing.UnityPort;
using UnityEngine;
using Xunit;

namespace Swing.Tests
{
    public class SurfaceGrainTests : Scene
    {
        [Fact]
        public void StrengthIsClampedAndScalesRegisteredMaterials()
        {
            var m = new Material(Shader.Find("Standard"));
            m.SetFloat("_BumpScale", 0f);
            SwingSurfaceGrain.Register(m, "_BumpScale", 0.7f);
            SwingSurfaceGrain.NormalStrength = 5f;
            Assert.Equal(2f, SwingSurfaceGrain.NormalStrength);
            Assert.Equal(1.4f, m.GetFloat(Shader.PropertyToID("_BumpScale")), 4);
            SwingSurfaceGrain.NormalStrength = -1f;
            Assert.Equal(0f, m.GetFloat(Shader.PropertyToID("_BumpScale")));
            // The strength is static, so it is put back to 1 for the tests that follow.
            SwingSurfaceGrain.NormalStrength = 1f;
        }
    }
}
