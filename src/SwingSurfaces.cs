using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// What a surface is made of, for its sounds.
    /// </summary>
    public static class SwingSurfaces
    {
        /// <summary>What the thing hit is made of.</summary>
        /// <remarks>A breakable says what it is made of; anything else is read from its name and its
        /// material's name (the city's streets, walks, facades, the park's pieces, the tower's plan
        /// pieces); what names nothing is concrete.</remarks>
        public static SwingSfx.Surface Of(RaycastHit hit)
        {
            var c = hit.collider;
            if (c == null) return SwingSfx.Surface.Concrete;
            var b = c.GetComponentInParent<SwingBreakable>();
            if (b != null)
            {
                switch (b.stuff)
                {
                    case SwingBreakable.Stuff.Wood: return SwingSfx.Surface.Wood;
                    case SwingBreakable.Stuff.Metal: return SwingSfx.Surface.Metal;
                    case SwingBreakable.Stuff.Appliance: return SwingSfx.Surface.Plastic;
                    case SwingBreakable.Stuff.Stone: return SwingSfx.Surface.Tile;
                    case SwingBreakable.Stuff.Screen: return SwingSfx.Surface.GlassSmall;
                    case SwingBreakable.Stuff.Flesh:
                    case SwingBreakable.Stuff.Bone: return SwingSfx.Surface.Body;
                    case SwingBreakable.Stuff.Soft: return SwingSfx.Surface.Upholstery;
                    case SwingBreakable.Stuff.Foliage: return SwingSfx.Surface.Foliage;
                }
            }
            var r = c.GetComponent<Renderer>();
            string n = c.gameObject.name + " " + (r != null && r.sharedMaterial != null ? r.sharedMaterial.name : "");
            if (Has(n, "Glass")) return SwingSfx.Surface.Glass;
            if (Has(n, "Brick")) return SwingSfx.Surface.Brick;
            if (Has(n, "Street")) return SwingSfx.Surface.Asphalt;
            if (Has(n, "Sea") || Has(n, "Pond")) return SwingSfx.Surface.Water;
            if (Has(n, "Tree") || Has(n, "Crown") || Has(n, "Leaf") || Has(n, "Leaves")) return SwingSfx.Surface.Foliage;
            if (Has(n, "ParkGround") || Has(n, "Lawn") || Has(n, "Gravel")) return SwingSfx.Surface.Dirt;
            if (Has(n, "Bench") || Has(n, "Slat") || Has(n, "Door") || Has(n, "Desk")) return SwingSfx.Surface.Wood;
            if (Has(n, "Lamp") || Has(n, "Iron") || Has(n, "Bin") || Has(n, "Lift") || Has(n, "Car")) return SwingSfx.Surface.Metal;
            if (Has(n, "Sofa") || Has(n, "Chair") || Has(n, "Seat")) return SwingSfx.Surface.Upholstery;
            if (Has(n, "LobbyWall") || Has(n, "ShellWall") || Has(n, "Plaster")) return SwingSfx.Surface.Drywall;
            return SwingSfx.Surface.Concrete;
        }

        static bool Has(string s, string part) => s.IndexOf(part, System.StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
