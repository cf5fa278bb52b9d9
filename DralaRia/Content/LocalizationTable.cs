using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace DralaRia.Content
{
    /// <summary>Text lookup by stable key, with a fallback language.</summary>
    /// <remarks>
    /// A key missing from this table is asked of the fallback table; a key missing everywhere reads
    /// as the key itself marked '#' — a children's game never shows an empty string or an exception.
    /// Formatted arguments are marked and then passed through the language's contractions.
    /// </remarks>
    public sealed class LocalizationTable
    {
        private readonly Dictionary<string, string> _texts;
        private readonly LocalizationTable _fallback;

        /// <summary>Builds a table; the fallback, when given, answers for keys this one lacks.</summary>
        public LocalizationTable(string language, Dictionary<string, string> texts,
            LocalizationTable fallback = null)
        {
            Language = language;
            // A null dictionary becomes an empty one. This also covers FromJson on JSON text
            // "null", so lookups never hit null.
            _texts = texts ?? new Dictionary<string, string>();
            _fallback = fallback;
        }

        /// <summary>Gets the language code of this table.</summary>
        public string Language { get; }

        /// <summary>Parses one language's flat JSON object of key/text pairs.</summary>
        public static LocalizationTable FromJson(string language, string json, LocalizationTable fallback = null)
        {
            // Blank JSON gives an empty table whose keys all fall through to the fallback.
            Dictionary<string, string> texts = string.IsNullOrWhiteSpace(json)
                ? new Dictionary<string, string>()
                : JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
            return new LocalizationTable(language, texts, fallback);
        }

        /// <summary>True when the key resolves in this table or its fallback.</summary>
        public bool Has(string key) => key != null && (_texts.ContainsKey(key) ||
                                                       _fallback != null && _fallback.Has(key));

        /// <summary>Gets the text for a key; a missing key answers with itself, marked '#'.</summary>
        public string Get(string key)
        {
            // A null or empty key yields an empty string rather than a lone "#".
            if (string.IsNullOrEmpty(key)) return string.Empty;
            if (_texts.TryGetValue(key, out string text)) return text;
            // The fallback resolves through its own fallback first; only the last table in the
            // chain produces "#key".
            return _fallback != null ? _fallback.Get(key) : "#" + key;
        }

        /// <summary>
        /// Gets the text for a key with its arguments substituted, each one marked for the language's
        /// contractions. Templates with malformed format braces return their template unchanged rather
        /// than throwing.
        /// </summary>
        public string Format(string key, params object[] args)
        {
            string template = Get(key);
            try
            {
                return Contractions.Apply(Language,
                    string.Format(MarkedValues.Instance, template, args));
            }
            catch (FormatException)
            {
                // Catches bad braces such as "{0" and too few arguments for an index, and shows
                // the unfilled template rather than throwing.
                return template;
            }
        }

        private sealed class MarkedValues : IFormatProvider, ICustomFormatter
        {
            public static readonly MarkedValues Instance = new MarkedValues();

            /// <summary>
            /// Returning itself for ICustomFormatter makes string.Format route every argument
            /// through Format below.
            /// </summary>
            public object GetFormat(Type formatType) => formatType == typeof(ICustomFormatter) ? this : null;

            public string Format(string format, object arg, IFormatProvider formatProvider)
            {
                // Numbers and dates use the current culture, not the table's language. A null
                // argument becomes the marker with no text.
                string value = arg is IFormattable formattable
                    ? formattable.ToString(format, CultureInfo.CurrentCulture)
                    : arg?.ToString() ?? string.Empty;
                return "\u0001" + value;
            }
        }

        /// <summary>
        /// Gets a phrase with a localised noun filled into it. A phrase written for that noun in this
        /// table, under '<paramref name="key"/>.<paramref name="nameKey"/>', is used as it stands;
        /// otherwise the noun's text is formatted into the phrase of <paramref name="key"/>.
        /// </summary>
        public string Compose(string key, string nameKey)
        {
            // With no noun, the plain phrase is returned unformatted.
            if (string.IsNullOrEmpty(nameKey)) return Get(key);
            // A noun-specific phrase is looked up in this table only, never the fallback, and is
            // used as written without formatting.
            return _texts.TryGetValue(key + "." + nameKey, out string phrase)
                ? phrase
                : Format(key, Get(nameKey));
        }
    }
}
