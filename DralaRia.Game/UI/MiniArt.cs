using System.Collections.Generic;
using UnityEngine;

namespace DralaRia.Game.UI
{
    /// <summary>
    /// The art behind a mini-game. Drawings are loaded from Resources/ZenvovanMiniArt/&lt;set&gt;/
    /// and cached by name; the set last used for an activity is remembered for the next load.
    /// </summary>
    public static class MiniArt
    {
        const string Folder = "ZenvovanMiniArt/";
        /// <summary>
        /// Keyed by texture name only, so two sets with a drawing of the same name must never share
        /// the cache; switching set always releases first.
        /// </summary>
        static readonly Dictionary<string, Texture2D> Cache = new Dictionary<string, Texture2D>();
        static string _set;
        static string _learning;

        static string Key(string activityId) => "miniart." + activityId;

        /// Loads the remembered set for the activity up front, with the guess when none is remembered.
        public static void Preload(string activityId, string guess)
        {
            // Remembered until the next Get, which then stores the set actually used for this
            // activity.
            _learning = activityId;
            string set = string.IsNullOrEmpty(activityId)
                ? guess : PlayerPrefs.GetString(Key(activityId), guess);
            // With no remembered set and no guess there is nothing to preload, and the current
            // cache is left alone.
            if (string.IsNullOrEmpty(set)) return;
            if (_set != set)
            {
                Release();
                _set = set;
            }
            foreach (var texture in Resources.LoadAll<Texture2D>(Folder + set))
                if (texture != null && !Cache.ContainsKey(texture.name)) Cache[texture.name] = texture;
        }

        /// Returns a drawing from Resources/ZenvovanMiniArt/&lt;set&gt;/&lt;name&gt;, loading it on first use.
        public static Texture2D Get(string set, string name)
        {
            if (_learning != null)
            {
                // Only the first Get after a Preload records the set, and it writes only when the
                // stored value differs.
                if (PlayerPrefs.GetString(Key(_learning), string.Empty) != set)
                    PlayerPrefs.SetString(Key(_learning), set);
                _learning = null;
            }
            // Asking for another set unloads the whole cache, so textures returned earlier for the
            // old set must not be used after this.
            if (_set != set)
            {
                Release();
                _set = set;
            }
            if (!Cache.TryGetValue(name, out var texture))
            {
                texture = Resources.Load<Texture2D>(Folder + set + "/" + name);
                // A missing drawing is cached as null too, so the folder is not searched again for
                // it.
                Cache[name] = texture;
            }
            return texture;
        }

        /// Unloads every cached drawing and forgets the current set.
        public static void Release()
        {
            // Clips live in a static dictionary shared by every instance and are built once;
            // sources are per instance.
            foreach (var texture in Cache.Values)
                if (texture != null) Resources.UnloadAsset(texture);
            Cache.Clear();
            _set = null;
        }
    }
}
