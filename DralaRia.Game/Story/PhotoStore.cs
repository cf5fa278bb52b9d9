using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace DralaRia.Game.Story
{
    /// The player's photos: one JPEG per key, kept under the app's persistent
    /// storage. A later photo under the same key replaces the earlier one.
    public sealed class PhotoStore
    {
        const int Quality = 85;

        /// Where a spot's photo lives, derived from its id so every caller agrees
        /// on the key.
        public static string AnimalKey(string animalId) => "animal." + animalId;

        /// <summary>
        /// Islands get "aerial." keys, every other place "place."; a null id gives "place.".
        /// </summary>
        public static string PlaceKey(string locationId) =>
            (locationId?.StartsWith("location.island.") ?? false ? "aerial." : "place.") + locationId;

        readonly Dictionary<string, Texture2D> _loaded = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Keys that failed once are remembered so the disk is not read again; Keep clears the
        /// mark.
        /// </summary>
        readonly HashSet<string> _missing = new HashSet<string>();

        static string Folder => Path.Combine(Application.persistentDataPath, "photos");

        static string FileOf(string key) => Path.Combine(Folder, key + ".jpg");

        /// The stored photo, or null if none was ever taken of that spot.
        public Texture2D Get(string key)
        {
            if (string.IsNullOrEmpty(key) || _missing.Contains(key)) return null;
            if (_loaded.TryGetValue(key, out Texture2D cached)) return cached;
            try
            {
                string path = FileOf(key);
                if (File.Exists(path))
                {
                    // The 2x2 size is replaced by LoadImage; the texture is marked not to be saved
                    // or shown in the hierarchy, so it must be destroyed here by hand.
                    var texture = new Texture2D(2, 2, TextureFormat.RGB24, false)
                    {
                        name = key,
                        hideFlags = HideFlags.HideAndDontSave,
                    };
                    if (texture.LoadImage(File.ReadAllBytes(path), true))
                    {
                        _loaded[key] = texture;
                        return texture;
                    }
                    // A file that does not decode is released and the key marked missing.
                    Object.Destroy(texture);
                }
            }
            catch (System.Exception) { /* a missing or scrambled file simply is not there */ }
            _missing.Add(key);
            return null;
        }

        public bool Has(string key) => Get(key) != null;

        /// Stores the photo under the key, in memory and on disk, releasing the
        /// one it replaces.
        public void Keep(string key, Texture2D photo)
        {
            if (string.IsNullOrEmpty(key) || photo == null) return;

            // The replaced texture is destroyed unless it is the very photo being kept.
            if (_loaded.TryGetValue(key, out Texture2D old) && old != null && old != photo) Object.Destroy(old);
            photo.name = key;
            photo.hideFlags = HideFlags.HideAndDontSave;
            _loaded[key] = photo;
            _missing.Remove(key);

            try
            {
                Directory.CreateDirectory(Folder);
                // Written after the cache update, so a failed write still leaves the photo for
                // this session.
                File.WriteAllBytes(FileOf(key), photo.EncodeToJPG(Quality));
            }
            catch (System.Exception) { /* keeping it for this session is still worth something */ }
        }
    }
}
