using Swing.UnityPort;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Swing.Tests
{
    /// <summary>The lock (the fight key on the ground) on a piece of the level, the reticle riding it, and the web it steers.</summary>
    public class LockOnTests : Scene
    {
        sealed class Post : SwingLockOn.IThing
        {
            public Vector3 LockPoint { get; set; }
            public bool Lockable { get; set; } = true;
        }

        [Fact]
        public void TheFightKeyLocksTheThingAheadTheReticleRidesItAndTheWebGoesThere()
        {
            var webs = WebTests.Hero(0f);
            WebTests.PastTheTitle();
            WebTests.Aim(0f);
            var reticle = new GameObject("Reticle").AddComponent<SwingReticle>();
            // A post ahead and to the right of the aim, in reach of the lock.
            var post = new Post { LockPoint = new Vector3(3f, 3f, 10f) };
            GameObject.CreatePrimitive(PrimitiveType.Cube).transform.position = post.LockPoint;
            SwingLockOn.Things.Add(post);
            try
            {
                var lockOn = webs.GetComponent<SwingLockOn>();
                ScriptedInput.Add(Host.Frame + 1, "key press LeftShift");
                Frames(3);
                Assert.Same(post, lockOn.ThingTarget);
                Assert.True(lockOn.Held);
                Vector2 ndc = lockOn.ScreenNDC().Value;
                Vector3 vp = Camera.main.WorldToViewportPoint(post.LockPoint);
                Assert.Equal(vp.x * 2f - 1f, ndc.x, 2);
                Assert.Equal(vp.y * 2f - 1f, ndc.y, 2);
                Assert.Equal(reticle.lockedScale, (float)typeof(SwingReticle).GetField("_scale", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(reticle));

                ScriptedInput.Add(Host.Frame + 1, "key down Q");
                Frames(30);
                Assert.True(webs.leftHand.attached);
                Assert.True(Vector3.Distance(webs.leftHand.anchor, post.LockPoint) < 1f);

                // Let go of the lock: the next press drops it.
                ScriptedInput.Add(Host.Frame + 1, "key press LeftShift");
                Frames(3);
                Assert.False(lockOn.Held);
            }
            finally { SwingLockOn.Things.Remove(post); }
        }

        /// <summary>A helicopter at a spot, as the hover can lock it.</summary>
        static SwingHeliDamage Heli(Vector3 at)
        {
            var go = new GameObject("Heli");
            go.transform.position = at;
            go.AddComponent<BoxCollider>().size = new Vector3(2.4f, 2.4f, 6f);
            var d = go.AddComponent<SwingHeliDamage>();
            d.rig = new SwingHeliDamage.Rig { Damage = d };
            return d;
        }

        [Fact]
        public void AHoverEnteredInFlightHoldsHimThereAndAFlickMovesItsLock()
        {
            var webs = WebTests.Hero(0f);
            WebTests.PastTheTitle();
            WebTests.Aim(0f);
            var a = Heli(new Vector3(0f, 3f, 15f));
            var b = Heli(new Vector3(8f, 3f, 15f));
            var motor = webs.GetComponent<SwingPlayerMotor>();
            var lockOn = webs.GetComponent<SwingLockOn>();
            SwingAbilityWheel.Reselect("FLIGHT");
            // A jump, and a second in the air: he flies; the fight key there enters the hover.
            ScriptedInput.Add(Host.Frame + 1, "key press Space");
            ScriptedInput.Add(Host.Frame + 15, "key press Space");
            Frames(20);
            Assert.True(motor.Flying);
            ScriptedInput.Add(Host.Frame + 1, "key press LeftShift");
            Frames(60);
            Assert.True(lockOn.InHover);
            Assert.True(motor.Floating);
            Assert.Same(a, lockOn.HoverHeli);
            ScriptedInput.Add(Host.Frame + 1, "key press Period");
            Frames(3);
            Assert.Same(b, lockOn.HoverHeli);
        }
    }
}
