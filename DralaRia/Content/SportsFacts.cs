/*
 * Collects the text keys of sports facts from JSON, rejecting blank or repeated keys with a
 * FormatException. SportsLoader deserializes with default Json.NET settings and adds each key
 * through SportsFacts.Add in file order, which Facts keeps.
 */
using System;
using System.Collections.Generic;
using DralaRia.Persistence;
using Newtonsoft.Json;

namespace DralaRia.Content
{
    /// <summary>
    /// The sports facts the notebook can give: one text key each, each there once.
    /// </summary>
    public sealed class SportsFacts
    {
        private readonly List<string> _facts = new List<string>();

        public IReadOnlyList<string> Facts
        {
            get { return _facts; }
        }

        /// <summary>
        /// Returns a new instance on each read, so additions to one Empty object are not shared.
        /// </summary>
        public static SportsFacts Empty
        {
            get { return new SportsFacts(); }
        }

        public void Add(string factKey)
        {
            if (string.IsNullOrWhiteSpace(factKey))
            {
                throw new FormatException("A sports fact needs its text key.");
            }

            // An exact, case-sensitive match through List.Contains, done as a linear scan on each
            // Add.
            if (_facts.Contains(factKey))
            {
                throw new FormatException("'" + factKey + "' is there twice.");
            }

            _facts.Add(factKey);
        }
    }

    public static class SportsLoader
    {
        public static SportsFacts Load(string json)
        {
            var file = JsonConvert.DeserializeObject<File>(json);
            if (file == null)
            {
                throw new FormatException("sports.json is empty.");
            }

            var catalog = new SportsFacts();
            // A file with no facts list yields an empty catalog; a null entry inside the list is
            // rejected by Add.
            foreach (var fact in file.Facts ?? new List<string>())
            {
                catalog.Add(fact);
            }

            return catalog;
        }

        private sealed class File
        {
            public int Version { get; set; }

            public List<string> Facts { get; set; }
        }
    }
}
