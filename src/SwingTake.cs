using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// A recorded take of a body's movement: the root's place and turn and each bone's pose, frame
    /// by frame, played back by an actor.
    /// </summary>
    public sealed class SwingTake
    {
        /// <summary>One frame: its time, the feet, the root's position and rotation, and seven floats a bone
        /// (position x, y, z, then rotation x, y, z, w), in the take's bone order.</summary>
        public sealed class Frame
        {
            public float t;
            /// <summary>The feet, their velocity, and whether they are on the ground.</summary>
            public Vector3 p, v;
            public bool g;
            public Vector3 rp;
            public Quaternion rr = Quaternion.identity;
            public float[] q;
        }

        /// <summary>The names of the bones the frames pose.</summary>
        public readonly List<string> bones = new List<string>();
        /// <summary>The frames, in time order.</summary>
        public readonly List<Frame> frames = new List<Frame>();

        /// <summary>How long it runs, in seconds.</summary>
        public float Length => frames.Count > 0 ? frames[frames.Count - 1].t : 0f;

        /// <summary>The two frames either side of time, and how far from a to b it is (0 to 1).</summary>
        public void At(float time, out Frame a, out Frame b, out float u)
        {
            int lo = 0, hi = frames.Count - 1;
            if (hi <= 0 || time <= frames[0].t) { a = b = frames.Count > 0 ? frames[0] : null; u = 0f; return; }
            if (time >= frames[hi].t) { a = b = frames[hi]; u = 0f; return; }
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (frames[mid].t <= time) lo = mid; else hi = mid;
            }
            a = frames[lo]; b = frames[hi];
            float span = b.t - a.t;
            u = span > 0f ? (time - a.t) / span : 0f;
        }
    }
}
