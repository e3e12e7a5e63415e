// Stand-in for the Unity engine (headless): Rect, RectOffset.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Rect : IEquatable<Rect>
    {
        float _x, _y, _w, _h;

        public Rect(float x, float y, float width, float height) { _x = x; _y = y; _w = width; _h = height; }
        public Rect(Vector2 position, Vector2 size) { _x = position.x; _y = position.y; _w = size.x; _h = size.y; }
        public Rect(Rect source) { this = source; }

        public static Rect zero => new Rect(0f, 0f, 0f, 0f);
        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) => new Rect(xmin, ymin, xmax - xmin, ymax - ymin);

        public float x { get => _x; set => _x = value; }
        public float y { get => _y; set => _y = value; }
        public float width { get => _w; set => _w = value; }
        public float height { get => _h; set => _h = value; }
        public Vector2 position { get => new Vector2(_x, _y); set { _x = value.x; _y = value.y; } }
        public Vector2 size { get => new Vector2(_w, _h); set { _w = value.x; _h = value.y; } }
        public Vector2 center { get => new Vector2(_x + _w / 2f, _y + _h / 2f); set { _x = value.x - _w / 2f; _y = value.y - _h / 2f; } }
        public Vector2 min { get => new Vector2(xMin, yMin); set { xMin = value.x; yMin = value.y; } }
        public Vector2 max { get => new Vector2(xMax, yMax); set { xMax = value.x; yMax = value.y; } }

        // Setting one edge keeps the opposite edge where it was.
        public float xMin { get => Math.Min(_x, _x + _w); set { float old = xMax; _x = value; _w = old - _x; } }
        /// <summary>
        /// With a negative height, yMin here gives the smaller of y and y + height and yMax the
        /// larger, and xMin and xMax do the same for width. Unity returns y and y + height as they
        /// stand. So with a negative width or height, these edges, the setters that read them, and
        /// min, max, Contains and Overlaps all give other results than Unity.
        /// </summary>
        public float yMin { get => Math.Min(_y, _y + _h); set { float old = yMax; _y = value; _h = old - _y; } }
        public float xMax { get => Math.Max(_x, _x + _w); set => _w = value - _x; }
        public float yMax { get => Math.Max(_y, _y + _h); set => _h = value - _y; }

        public void Set(float x, float y, float width, float height) { _x = x; _y = y; _w = width; _h = height; }

        /// <summary>True when the point is inside, the min edges included and the max edges not.</summary>
        public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
        public bool Contains(Vector3 p) => Contains(new Vector2(p.x, p.y));

        public bool Overlaps(Rect o) => o.xMax > xMin && o.xMin < xMax && o.yMax > yMin && o.yMin < yMax;

        public static bool operator ==(Rect a, Rect b) => a._x == b._x && a._y == b._y && a._w == b._w && a._h == b._h;
        public static bool operator !=(Rect a, Rect b) => !(a == b);
        public bool Equals(Rect o) => _x.Equals(o._x) && _y.Equals(o._y) && _w.Equals(o._w) && _h.Equals(o._h);
        public override bool Equals(object o) => o is Rect r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(_x, _y, _w, _h);
        public override string ToString()
        {
            var c = CultureInfo.InvariantCulture;
            return "(x:" + _x.ToString("F2", c) + ", y:" + _y.ToString("F2", c) + ", width:" + _w.ToString("F2", c) + ", height:" + _h.ToString("F2", c) + ")";
        }
    }

    /// <summary>Edge sizes (padding, margins, borders) of a GUI rectangle.</summary>
    public class RectOffset
    {
        public int left, right, top, bottom;

        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }

        public int horizontal => left + right;
        public int vertical => top + bottom;

        public Rect Add(Rect r) => new Rect(r.x - left, r.y - top, r.width + left + right, r.height + top + bottom);
        public Rect Remove(Rect r) => new Rect(r.x + left, r.y + top, r.width - left - right, r.height - top - bottom);

        public override string ToString() => "RectOffset (l:" + left + " r:" + right + " t:" + top + " b:" + bottom + ")";
    }
}
