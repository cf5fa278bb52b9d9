using System;
using Newtonsoft.Json;

namespace DralaRia.Online.Account
{
    /// <summary>
    /// Where the game calls, and how patiently it asks for an email.
    /// </summary>
    public sealed class OnlineSettings
    {
        /// <summary>
        /// API root. Blank means "do not call out".
        /// </summary>
        public string ServerUrl { get; set; } = string.Empty;

        /// <summary>Minutes of play before the first ask.</summary>
        public float AskEmailAfterMinutes { get; set; } = 15f;

        /// <summary>Minutes of play before asking again, from the time of saying "not today".</summary>
        public float AskAgainAfterMinutes { get; set; } = 30f;

        /// <summary>True when there is a parseable absolute URL to call out to.</summary>
        public bool HasServer => ServerUri != null;

        /// <summary>
        /// <see cref="ServerUrl"/> as a usable root ending in a slash, or null when it is blank
        /// or not an absolute http(s) address.
        /// </summary>
        public Uri ServerUri
        {
            get
            {
                string text = ServerUrl?.Trim();
                if (string.IsNullOrEmpty(text)) return null;
                // Without the trailing slash, relative paths would replace the last path segment
                // instead of being added after it.
                if (!text.EndsWith("/", StringComparison.Ordinal)) text += "/";

                Uri uri;
                if (!Uri.TryCreate(text, UriKind.Absolute, out uri)) return null;
                // Only http and https roots count; any other scheme gives null, so HasServer is
                // false.
                if (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp) return null;

                return uri;
            }
        }

        public static OnlineSettings FromJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return new OnlineSettings();

            // Fields missing from the JSON keep their default values; malformed JSON throws here.
            OnlineSettings settings = JsonConvert.DeserializeObject<OnlineSettings>(json);
            return settings ?? new OnlineSettings();
        }
    }
}
