using System.Collections.Generic;

namespace Swing.UnityPort
{
    /// <summary>A look: the outfit preset, skin and clothing colours (as "#RRGGBB", empty for the outfit's own), headgear and parts.</summary>
    [System.Serializable]
    public sealed class SwingCharacterSkinData
    {
        public int outfitPreset;
        public string skinColor = "";
        public string clothingColor = "";
        public int headgear;
        /// <summary>The parts worn over the outfit, by name.</summary>
        public List<string> parts = new List<string>();

        /// <summary>A copy to change without touching this one.</summary>
        public SwingCharacterSkinData Clone()
        {
            var c = (SwingCharacterSkinData)MemberwiseClone();
            c.parts = new List<string>(parts);
            return c;
        }
    }
}
