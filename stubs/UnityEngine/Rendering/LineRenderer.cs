// Stand-in for the Unity engine (headless): LineRenderer and TrailRenderer, keeping their points
// and looks.
using System;

namespace UnityEngine
{
    public enum LineAlignment { View = 0, TransformZ = 1 }
    public enum LineTextureMode { Stretch = 0, Tile = 1, DistributePerSegment = 2, RepeatPerSegment = 3, Static = 4 }

    /// <summary>What a line and a trail share: their points and their looks.</summary>
    public abstract class PointsRenderer : Renderer
    {
        protected Vector3[] _points = new Vector3[0];

        public float widthMultiplier { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; } = AnimationCurve.Linear(0f, 1f, 1f, 1f);
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public Gradient colorGradient { get; set; } = new Gradient();
        public LineAlignment alignment { get; set; } = LineAlignment.View;
        public LineTextureMode textureMode { get; set; } = LineTextureMode.Stretch;
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }

        /// <summary>Copies as many points as fit and returns how many were copied.</summary>
        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, _points.Length);
            Array.Copy(_points, positions, n);
            return n;
        }
    }

    public class LineRenderer : PointsRenderer
    {
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }

        internal override void EngineAdded() { base.EngineAdded(); _points = (Vector3[])_points.Clone(); }

        /// <summary>Growing keeps the old points and adds zeros; shrinking drops the last ones.</summary>
        public int positionCount
        {
            get => _points.Length;
            set { var p = _points; Array.Resize(ref p, Math.Max(0, value)); _points = p; }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= _points.Length) throw new ArgumentOutOfRangeException(nameof(index));
            _points[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= _points.Length) throw new ArgumentOutOfRangeException(nameof(index));
            return _points[index];
        }

        /// <summary>Takes the first positionCount points of the array.</summary>
        public void SetPositions(Vector3[] positions) => Array.Copy(positions, _points, Math.Min(positions.Length, _points.Length));


        internal override Bounds EngineBounds()
        {
            if (_points.Length == 0) return base.EngineBounds();
            Vector3 lo = Vector3.positiveInfinity, hi = Vector3.negativeInfinity;
            foreach (var q in _points)
            {
                var p = useWorldSpace ? q : transform.TransformPoint(q);
                lo = Vector3.Min(lo, p); hi = Vector3.Max(hi, p);
            }
            var half = Vector3.one * (widthMultiplier * 0.5f);
            return new Bounds((lo + hi) * 0.5f, hi - lo + half * 2f);
        }
    }

    /// <summary>Nothing moves a trail headless, so the points it has laid stay as they are.</summary>
    public class TrailRenderer : PointsRenderer
    {
        public int positionCount => _points.Length;
    }
}
