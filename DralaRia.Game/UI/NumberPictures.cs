using System.Collections.Generic;
using UnityEngine;

namespace DralaRia.Game.UI
{
    /// <summary>
    /// A drawing of a number, loaded from Resources/ZenvovanContent/NumberPictures/ and
    /// cached, for when the number is the thing being asked.
    /// </summary>
    public sealed class NumberPictures
    {
        const string Folder = "ZenvovanContent/NumberPictures/";
        /// <summary>
        /// Numbers with no drawing are cached as null, so Resources is searched only once for each.
        /// </summary>
        readonly Dictionary<int, Texture2D> _loaded = new Dictionary<int, Texture2D>();

        /// <summary>
        /// The project's drawing of a number, or null when there is none for it.
        /// </summary>
        public Texture2D Get(int number)
        {
            if (_loaded.TryGetValue(number, out var cached)) return cached;
            var texture = Resources.Load<Texture2D>(Folder + number);
            _loaded[number] = texture;
            return texture;
        }
    }
}
