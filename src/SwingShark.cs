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
        public static float[,] Loft => throw new System.NotImplementedException("gap");
        /// <summary>Its hide.</summary>
        public static Material SkinMaterial => throw new System.NotImplementedException("gap");
        /// <summary>Its colours: back, belly, markings, mouth and teeth.</summary>
        public static Color SlateColour => throw new System.NotImplementedException("gap");
        public static Color BellyColour => throw new System.NotImplementedException("gap");
        public static Color InkColour => throw new System.NotImplementedException("gap");
        public static Color MouthColour => throw new System.NotImplementedException("gap");
        public static Color ToothColour => throw new System.NotImplementedException("gap");

        /// <summary>Lets him go at once; nothing happens when it doesn't hold him.</summary>
        public static void Cancel()
        {
            if (!Holding) return;
            throw new System.NotImplementedException("gap");
        }
    }
}
