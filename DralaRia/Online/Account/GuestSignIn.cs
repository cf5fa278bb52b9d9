using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using DralaRia.Online.Contracts;

namespace DralaRia.Online.Account
{
    /// <summary>What signing in automatically ended with.</summary>
    public enum SignInOutcome
    {
        AlreadySignedIn,

        /// <summary>No session existed, so this device was started as a guest.</summary>
        StartedAsGuest,

        /// <summary>Could not reach the Backend, or it was too busy — the game carries on as before.</summary>
        Offline,

        /// <summary>The Backend said no, so the caller keeps making up a name itself.</summary>
        Refused
    }

    /// <summary>
    /// Turns "this device has no session" into "this device has a name", as quietly as it can.
    /// </summary>
    public static class GuestSignIn
    {
        /// <summary>Tries a few variants, so an ordinary "someone else has that" is rare rather than common.</summary>
        const int Attempts = 5;

        /// <summary>Longest name produced here, a number included.</summary>
        public const int MaxNameLength = 16;

        /// <param name="characterName">The game's own name, and the first candidate.</param>
        public static async Task<(SignInOutcome Outcome, string Nickname)> EnsureAsync(
            ZenvovanBackendClient client, string characterName, Random random = null, CancellationToken ct = default)
        {
            if (client == null) throw new ArgumentNullException(nameof(client));
            if (client.IsLinked) return (SignInOutcome.AlreadySignedIn, client.Nickname);
            // Blank names are not sent; the caller makes up a name instead.
            if (string.IsNullOrWhiteSpace(characterName)) return (SignInOutcome.Refused, null);

            random = random ?? new Random();

            string candidate = characterName.Trim();
            for (int attempt = 0; attempt < Attempts; attempt++)
            {
                // The first try is the trimmed character name as given, which may be longer than
                // MaxNameLength.
                OnlineResult<DeviceSessionResponse> result = await client.StartGuestAsync(candidate, ct).ConfigureAwait(false);

                if (result.Ok) return (SignInOutcome.StartedAsGuest, result.Value.Nickname);
                // No response, rate limiting (429) and server errors count as offline, not
                // refusal, so the caller can try again later.
                if (result.Offline || result.Status == 429 || result.Status >= 500)
                    return (SignInOutcome.Offline, null);
                if (result.ErrorCode != ApiErrorCodes.NameTaken) return (SignInOutcome.Refused, null);

                // Somebody else already began under this name. Add a digit and look again,
                // rather than making the child do it themselves before they have begun.
                candidate = Variant(characterName.Trim(), random);
            }

            // All five names were taken.
            return (SignInOutcome.Refused, null);
        }

        /// <summary>
        /// The name again with one random digit added, kept inside
        /// <see cref="MaxNameLength"/> by cutting the name down where needed.
        /// </summary>
        public static string Variant(string name, Random random)
        {
            // Always a single digit, 0 to 9.
            string digit = random.Next(0, 10).ToString(CultureInfo.InvariantCulture);
            int keep = MaxNameLength - 1;
            // Keeps 15 characters and adds the digit, so a 20-character name gives 16 characters.
            return (name.Length > keep ? name.Substring(0, keep) : name) + digit;
        }
    }
}
