using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Unity rejects adding a second instance to the same GameObject.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class SwingTimesSquareFacade : MonoBehaviour
    {
        /// <summary>
        /// Public parameterless constructor; Unity creates components itself, not via new.
        /// </summary>
        public SwingTimesSquareFacade()
        {
        }

        const float U = 6.76f;
        /// <summary>How far in from a block's slab edge a building's face may stand and still face the square, source units.</summary>
        const float FaceReach = 40f;
        /// <summary>The boards' colours, round in turn.</summary>
        static readonly Color[] Palette =
        {
            new Color(1f, 0.25f, 0.3f), new Color(0.3f, 0.6f, 1f), new Color(1f, 0.85f, 0.2f),
            new Color(0.3f, 1f, 0.5f), new Color(0.9f, 0.4f, 1f), new Color(1f, 0.55f, 0.2f),
        };

        /// <summary>Hangs the square's boards on the building faces round the plaza, stacked up each face.</summary>
        void Awake()
        {
            SwingSignage.Clear();
            float cx = SwingCityBoxes.CellX, cz = SwingCityBoxes.CellZ;
            float hx = SwingCityBoxes.SidewalkX * 0.5f, hz = SwingCityBoxes.SidewalkZ * 0.5f;
            int n = 0;
            foreach (var b in SwingCityBoxes.Boxes)
            {
                if (b.baseY > 0f) continue;
                int gx = SwingCityBoxes.CellOfX(b.x), gz = SwingCityBoxes.CellOfZ(b.z);
                Vector3 normal;
                float face, along;
                if (gx == -1 && (gz == -2 || gz == -1) && b.MaxX >= -cx + hx - FaceReach) { normal = Vector3.right; face = b.MaxX; along = b.d; }
                else if (gx == 1 && (gz == -2 || gz == -1) && b.MinX <= cx - hx + FaceReach) { normal = Vector3.left; face = b.MinX; along = b.d; }
                else if (gx == 0 && gz == -3 && b.MaxZ >= -3f * cz + hz - FaceReach) { normal = Vector3.forward; face = b.MaxZ; along = b.w; }
                else if (gx == 0 && gz == 0 && b.MinZ <= -hz + FaceReach) { normal = Vector3.back; face = b.MinZ; along = b.w; }
                else continue;
                // Boards a little narrower than the face, 16:9, stacked from 8 m up to under the roof.
                float w = Mathf.Min(along / U * 0.8f, 30f), h = w * 9f / 16f;
                float y = 8f;
                for (int k = 0; k < 3 && y + h < b.top / U - 5f; k++, y += h + 3f)
                {
                    Vector3 c = normal.x != 0f
                        ? new Vector3(face / U, y + h * 0.5f, b.z / U)
                        : new Vector3(b.x / U, y + h * 0.5f, face / U);
                    SwingSignage.AddBoard(transform, c + normal * 0.05f, normal, w, h, true,
                        Palette[n++ % Palette.Length]);
                }
            }
            SwingSignage.Done();
        }
    }
}
