using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The shark in the bay: it can take him and hold him under. Its look (the loft of its body and
    /// its colours) is shared with the carcass it leaves.
    /// </summary>
    public sealed class SwingShark : MonoBehaviour
    {
        /// <summary>True while it holds him.</summary>
        public static bool Holding { get; private set; }

        /// <summary>The body's rings along its length: z, half width, half height, centre height.</summary>
        /// <remarks>Ten rings, nose aft: the nose at z 3.05, the gills' joint at 1.4, the dorsal's at
        /// -0.5, the tail's at -2.4 and the tail's root at -2.85.</remarks>
        public static float[,] Loft => _loft;
        static readonly float[,] _loft =
        {
            { 3.05f, 0.04f, 0.04f, 0f },
            { 2.70f, 0.36f, 0.30f, 0f },
            { 2.30f, 0.52f, 0.45f, 0.02f },
            { 1.85f, 0.72f, 0.60f, 0.05f },
            { 1.40f, 0.80f, 0.68f, 0.06f },
            { 0.50f, 0.82f, 0.70f, 0.04f },
            { -0.50f, 0.66f, 0.60f, 0f },
            { -1.50f, 0.42f, 0.42f, -0.02f },
            { -2.40f, 0.20f, 0.22f, 0f },
            { -2.85f, 0.08f, 0.10f, 0.02f },
        };
        /// <summary>Its hide.</summary>
        /// <remarks>A plain white hide, made once: the mesh's own colours carry the back and belly.</remarks>
        public static Material SkinMaterial
        {
            get
            {
                if (_skin == null)
                {
                    _skin = new Material(Shader.Find("Standard")) { name = "SharkSkin", color = Color.white };
                    _skin.SetFloat("_Glossiness", 0.35f);
                }
                return _skin;
            }
        }
        static Material _skin;
        /// <summary>Its colours: back, belly, markings, mouth and teeth.</summary>
        public static Color SlateColour => new Color(0.33f, 0.37f, 0.41f);
        public static Color BellyColour => new Color(0.86f, 0.85f, 0.80f);
        public static Color InkColour => new Color(0.05f, 0.05f, 0.06f);
        public static Color MouthColour => new Color(0.55f, 0.22f, 0.24f);
        public static Color ToothColour => new Color(0.95f, 0.93f, 0.86f);

        /// <summary>Lets him go at once; nothing happens when it doesn't hold him.</summary>
        public static void Cancel()
        {
            if (!Holding) return;
            Holding = false;
            Debug.Log("[SWING] shark · lets him go");
        }
    }
}
