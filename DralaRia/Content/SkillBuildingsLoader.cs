/*
 * Turns skill buildings JSON into a SkillBuildingCatalog using the persistence serializer
 * settings. The catalog's own Add and AddGroup checks reject bad entries, and the first failure
 * aborts the whole load.
 */
using System;
using System.Collections.Generic;
using DralaRia.Persistence;
using DralaRia.Progression;
using Newtonsoft.Json;

namespace DralaRia.Content
{
    public static class SkillBuildingsLoader
    {
        public static SkillBuildingCatalog Load(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                throw new FormatException("The skill buildings content is empty.");
            }

            // Content such as the literal null deserializes to null and is reported here rather
            // than failing later.
            var file = JsonConvert.DeserializeObject<SkillBuildingsFile>(json, SaveSerializer.Settings)
                       ?? throw new FormatException("The skill buildings content could not be read.");

            var catalog = new SkillBuildingCatalog();
            // All groups go in first, so each building's group lookup in Add succeeds wherever the
            // group appears in the file.
            foreach (var group in file.Groups)
            {
                catalog.AddGroup(group);
            }

            foreach (var building in file.Buildings)
            {
                catalog.Add(building);
            }

            return catalog;
        }

        public sealed class SkillBuildingsFile
        {
            public int Version { get; set; }

            public List<SkillBuildingGroup> Groups { get; set; } = new List<SkillBuildingGroup>();

            public List<SkillBuilding> Buildings { get; set; } = new List<SkillBuilding>();
        }
    }
}
