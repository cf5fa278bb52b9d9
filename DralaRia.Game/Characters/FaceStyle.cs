using UnityEngine;

namespace DralaRia.Game.Characters
{
    /// <summary>
    /// Style settings for a face: the town's people differ in a few features and a
    /// skin tone. Everything has a default.
    /// </summary>
    public sealed class FaceStyle
    {
        public string Eyes = "round";
        public string Nose = "none";
        public string Mouth = "smile";
        /// <summary>
        /// A light default skin tone, used unless a person's tone is set.
        /// </summary>
        public Color Skin = new Color(1f, 0.84f, 0.68f);
        public string Cheeks = "rosy";
        /// <summary>Per-person eye colour, if any.</summary>
        public Color? EyeColor;
        /// <summary>Brow colour, if any.</summary>
        public Color? Brows;
    }
}
