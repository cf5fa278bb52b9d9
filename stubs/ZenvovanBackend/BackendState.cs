// Stand-in for the game's online server: what it remembers, in memory, while it runs.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using DralaRia.Online.Contracts;
using DralaRia.Stats;

namespace ZenvovanBackend
{
    /// <summary>One child the server knows: a guest until a parent claims it.</summary>
    public sealed class Child
    {
        public Guid Id { get; set; }
        public string Nickname { get; set; }
        public bool Guest { get; set; } = true;
        public string PendingEmail { get; set; }

        /// <summary>Every report this child sent, oldest first.</summary>
        public List<FeedbackStatusDto> Reports { get; } = new List<FeedbackStatusDto>();
    }

    /// <summary>One device's sign-in: a refresh token and the one access token it was last given.</summary>
    public sealed class DeviceSession
    {
        public Child Child { get; set; }
        public string RefreshToken { get; set; }
        public string AccessToken { get; set; }
        public DateTime AccessExpires { get; set; }
    }

    /// <summary>One game install counting stats, known by its install token.</summary>
    public sealed class Install
    {
        public string Token { get; set; }
        public MinigameStatsSnapshot Snapshot { get; set; }
        public int PlayedMinutes { get; set; }
    }

    /// <summary>
    /// Everything the server holds. One lock guards it all: the requests are few and small.
    /// </summary>
    public sealed class BackendState
    {
        public BackendState(TimeSpan accessLifetime)
        {
            AccessLifetime = accessLifetime;
        }

        /// <summary>How long an access token lasts.</summary>
        public TimeSpan AccessLifetime { get; }

        public object Gate { get; } = new object();

        /// <summary>Children by nickname, case ignored: a name is one child's.</summary>
        public Dictionary<string, Child> Children { get; } = new Dictionary<string, Child>(StringComparer.OrdinalIgnoreCase);

        public Dictionary<string, DeviceSession> ByRefresh { get; } = new Dictionary<string, DeviceSession>();
        public Dictionary<string, DeviceSession> ByAccess { get; } = new Dictionary<string, DeviceSession>();
        public Dictionary<string, Install> Installs { get; } = new Dictionary<string, Install>();

        /// <summary>
        /// New tokens for the session; the old ones stop working, so only the device that
        /// refreshed last can call.
        /// </summary>
        public DeviceSessionResponse Issue(DeviceSession session)
        {
            if (session.RefreshToken != null) ByRefresh.Remove(session.RefreshToken);
            if (session.AccessToken != null) ByAccess.Remove(session.AccessToken);
            session.RefreshToken = NewToken();
            session.AccessToken = NewToken();
            session.AccessExpires = DateTime.UtcNow + AccessLifetime;
            ByRefresh[session.RefreshToken] = session;
            ByAccess[session.AccessToken] = session;
            return new DeviceSessionResponse
            {
                ChildId = session.Child.Id,
                Nickname = session.Child.Nickname,
                AccessToken = session.AccessToken,
                ExpiresAt = session.AccessExpires,
                RefreshToken = session.RefreshToken,
            };
        }

        /// <summary>The child behind a live access token, or null.</summary>
        public Child Bearer(string accessToken)
        {
            DeviceSession session;
            if (accessToken == null || !ByAccess.TryGetValue(accessToken, out session)) return null;
            return DateTime.UtcNow < session.AccessExpires ? session.Child : null;
        }

        public static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
    }
}
