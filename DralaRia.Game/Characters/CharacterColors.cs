using UnityEngine;

namespace DralaRia.Game.Characters
{
    /// <summary>Wearable stage colours that can become per-item customisation without changing the body.</summary>
    public sealed class CharacterColors
    {
        /// <summary>
        /// Null means the character wears no backpack.
        /// </summary>
        public Color? Backpack;
        public Color Shirt = new Color(1f, .48f, .12f, 1f);
        public Color Skin = new Color(1f, .84f, .68f, 1f);
        public Color Trousers = new Color(.25f, .42f, .85f, 1f);
        /// <summary>
        /// Shoes take the palette's dark colour by default.
        /// </summary>
        public Color Shoes = World.GreyboxPalette.Dark;
    }
}
