// The park's art models: each names an imported resource together with its own size and the direction it faces at yaw zero.

using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DralaRia.Content
{
    /// <summary>One art model: an imported resource, what it measures in its own units, and the way it faces when placed at yaw zero.</summary>
    public sealed class ArtModel
    {
        public string Id { get; set; }
        public string Resource { get; set; }
        /// <summary>The height of the model as imported, in native units.</summary>
        public float NativeHeight { get; set; }
        /// <summary>The metres each native unit is worth.</summary>
        public float MetersPerUnit { get; set; } = 1;
        /// <summary>The height the model has in the world: what it measures as imported, times <see cref="MetersPerUnit"/>.</summary>
        public float HeightMeters
        {
            get { return NativeHeight * MetersPerUnit; }
        }
        /// <summary>The yaw that turns the front of the model forward.</summary>
        public float FrontYaw { get; set; }
    }

    /// <summary>A named group of art models to pick from.</summary>
    public sealed class ArtGroup
    {
        public string Name { get; set; }
        public List<string> Ids { get; set; } = new List<string>();
    }

    /// <summary>The catalog of art models and their groups.</summary>
    public sealed class ArtCatalog
    {
        private readonly Dictionary<string, ArtModel> _models = new Dictionary<string, ArtModel>();
        private readonly Dictionary<string, List<string>> _groups = new Dictionary<string, List<string>>();

        public static ArtCatalog Empty
        {
            get { return new ArtCatalog(); }
        }

        public static ArtCatalog FromJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                throw new FormatException("The art catalog is empty.");
            }
            // Both a null result and unreadable JSON end in FormatException, though the second one
            // comes from the library.
            ArtFile file = JsonConvert.DeserializeObject<ArtFile>(json, Persistence.SaveSerializer.Settings) ?? throw new FormatException("The art catalog could not be read.");
            ArtCatalog catalog = new ArtCatalog();
            // A "models": null in the file replaces the default list, and the loop then throws.
            foreach (ArtModel model in file.Models)
            {
                if (string.IsNullOrEmpty(model.Id) || string.IsNullOrEmpty(model.Resource))
                {
                    throw new FormatException("An art model has no id or resource.");
                }
                // Each model must have a positive height and a positive metres-per-unit scale, so
                // HeightMeters stays above zero: 2 units at 0.5 m each is 1 m.
                if (model.NativeHeight <= 0f || model.MetersPerUnit <= 0f)
                {
                    throw new FormatException("Art model '" + model.Id + "' needs a positive height and scale.");
                }
                if (catalog._models.ContainsKey(model.Id))
                {
                    throw new FormatException("Duplicate art model '" + model.Id + "'.");
                }
                catalog._models.Add(model.Id, model);
            }
            foreach (ArtGroup group in file.Groups)
            {
                // Groups are checked after all models, so a group may name models listed anywhere
                // in the file.
                if (string.IsNullOrEmpty(group.Name) || group.Ids.Count == 0)
                {
                    throw new FormatException("An art group has no name or no models.");
                }
                foreach (string id in group.Ids)
                {
                    if (!catalog._models.ContainsKey(id))
                    {
                        throw new FormatException("Art group '" + group.Name + "' names unknown model '" + id + "'.");
                    }
                }
                // A later group with the same name quietly replaces the earlier one.
                catalog._groups[group.Name] = group.Ids;
            }
            return catalog;
        }

        private sealed class ArtFile
        {
            public List<ArtModel> Models { get; set; } = new List<ArtModel>();
            public List<ArtGroup> Groups { get; set; } = new List<ArtGroup>();
        }

        public bool TryGet(string id, out ArtModel model)
        {
            // A null id is looked up as empty rather than throwing.
            return _models.TryGetValue(id ?? string.Empty, out model);
        }

        public int GroupSize(string group)
        {
            // A null group name throws here; an unknown one counts as zero.
            if (!_groups.TryGetValue(group, out List<string> ids))
            {
                return 0;
            }
            return ids.Count;
        }

        public string Pick(string group, int seed)
        {
            if (!_groups.TryGetValue(group, out List<string> ids))
            {
                return null;
            }
            // Stable for a given seed; negatives wrap round, so seed −1 in a group of 3 picks
            // index 2.
            int i = seed % ids.Count;
            if (i < 0)
            {
                i += ids.Count;
            }
            return ids[i];
        }

        public IReadOnlyCollection<ArtModel> Models
        {
            get { return _models.Values; }
        }
    }
}
