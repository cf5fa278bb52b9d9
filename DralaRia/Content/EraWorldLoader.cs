/*
 * Parses the worlds-of-the-past JSON into an EraWorldCatalog and validates it with Check before
 * returning, so blank, null-literal or rule-breaking content all end in a FormatException.
 */
using System;
using DralaRia.Persistence;
using Newtonsoft.Json;

namespace DralaRia.Content
{
    public static class EraWorldLoader
    {
        public static EraWorldCatalog Load(string json, TimeTripCatalog trips)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                throw new FormatException("The worlds of the past content is empty.");
            }

            var catalog = JsonConvert.DeserializeObject<EraWorldCatalog>(json, SaveSerializer.Settings);
            if (catalog == null)
            {
                throw new FormatException("The worlds of the past content could not be read.");
            }

            // Null trips skip the home-year and trip-destination checks.
            catalog.Check(trips);
            return catalog;
        }
    }
}
