using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// One prompt: the pad button(s), the keyboard key(s), what is done with them and the verb.
    /// The default value is no prompt at all.
    /// </summary>
    public struct SwingAsk
    {
        public SwingBtn btn, btn2;
        public string key, key2, verb;
        public SwingGesture gesture;
        /// <summary>True for a prompt with two buttons pressed together; false for either of two.</summary>
        public bool together, two;
        /// <summary>How far a hold has gone, 0 to 1, or below 0 for none shown.</summary>
        public float progress;
        /// <summary>The stick's tilt, and the other way for a tilt both ways.</summary>
        public Vector2 dir, dir2;

        /// <summary>True for the default value: nothing to show.</summary>
        public bool None => verb == null && key == null;

        static SwingAsk One(SwingBtn b, string key, string verb, SwingGesture g, float progress = -1f)
            => new SwingAsk { btn = b, key = key, verb = verb, gesture = g, progress = progress };

        public static SwingAsk Press(SwingBtn b, string key, string verb) => One(b, key, verb, SwingGesture.Press);
        public static SwingAsk Tap(SwingBtn b, string key, string verb) => One(b, key, verb, SwingGesture.Tap);
        public static SwingAsk Click(SwingBtn b, string key, string verb) => One(b, key, verb, SwingGesture.Click);
        public static SwingAsk Hold(SwingBtn b, string key, string verb, float progress = -1f) => One(b, key, verb, SwingGesture.Hold, progress);

        public static SwingAsk Tilt(SwingBtn b, Vector2 dir, string key, string verb)
        {
            var a = One(b, key, verb, SwingGesture.Tilt);
            a.dir = dir;
            return a;
        }

        /// <summary>Two buttons held together, or two keys.</summary>
        public static SwingAsk Together(SwingBtn b, SwingBtn b2, string key, string key2, string verb)
        {
            var a = One(b, key, verb, SwingGesture.Press);
            a.btn2 = b2; a.key2 = key2; a.two = true; a.together = true;
            return a;
        }

        /// <summary>Either of two buttons (or keys), as up and down or left and right.</summary>
        public static SwingAsk Either(SwingBtn b, SwingBtn b2, string key, string key2, string verb, SwingGesture g)
        {
            var a = One(b, key, verb, g);
            a.btn2 = b2; a.key2 = key2; a.two = true;
            return a;
        }

        /// <summary>A prompt whose key is already named as text.</summary>
        public static SwingAsk Named(string key, string verb) => new SwingAsk { key = key, verb = verb, gesture = SwingGesture.Press, progress = -1f, btn = (SwingBtn)(-1) };

        /// <summary>The interact button: pad Y, or T.</summary>
        public static SwingAsk Interact(string verb) => Press(SwingBtn.Y, "T", verb);
        /// <summary>Aiming: the left trigger, or the right mouse button.</summary>
        public static SwingAsk Aim(string verb) => Hold(SwingBtn.LT, "RIGHT CLICK", verb);
        /// <summary>Firing: the right trigger, or the left mouse button.</summary>
        public static SwingAsk Fire(string verb) => Press(SwingBtn.RT, "LEFT CLICK", verb);
        /// <summary>The jump button: pad A, or space.</summary>
        public static SwingAsk Jump(string verb) => Press(SwingBtn.A, "SPACE", verb);
        /// <summary>Accepting in a menu: pad A, or enter.</summary>
        public static SwingAsk Accept(string verb) => Press(SwingBtn.A, "ENTER", verb);
        /// <summary>Going back in a menu: pad B, or escape.</summary>
        public static SwingAsk Back(string verb) => Press(SwingBtn.B, "ESC", verb);
    }
}
