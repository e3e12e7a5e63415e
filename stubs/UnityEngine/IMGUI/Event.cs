// Stand-in for the Unity engine (headless): IMGUI events. GUIHost hands one to each OnGUI pass.
namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseMove = 2,
        MouseDrag = 3,
        KeyDown = 4,
        ScrollWheel = 6,
        Repaint = 7,
        Layout = 8,
        Used = 12,
    }

    public sealed class Event
    {
        // Where the pointer was, in screen pixels with the origin at the top left.
        readonly Vector2 _screen;

        internal Event(EventType type, Vector2 screenTopLeft)
        {
            this.type = type;
            _screen = screenTopLeft;
        }

        /// <summary>The event being processed; null outside OnGUI.</summary>
        public static Event current { get; internal set; }

        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }

        /// <summary>The pointer in the current GUI space (after GUI.matrix and clips).</summary>
        public Vector2 mousePosition => GUI.ToGui(_screen);

        /// <summary>0 left, 1 right, 2 middle.</summary>
        internal int button;
        /// <summary>Pointer or wheel motion of this event.</summary>
        internal Vector2 delta;

        /// <summary>Marks the event as handled, so later controls and scripts don't see it.</summary>
        public void Use()
        {
            if (type == EventType.Repaint || type == EventType.Layout) return;
            type = EventType.Used;
        }
    }
}
