namespace DralaRia.Online
{
    /// <summary>
    /// Where the device keeps its session while the game is closed.
    ///
    /// Only the refresh side is persisted, never the access token: it is short-lived and a
    /// fresh one is one request away.
    /// </summary>
    public interface IDeviceTokenStore
    {
        /// <summary>The stored refresh token, or null when there is none.</summary>
        string Load();

        /// <summary>Keep the token for the next run.</summary>
        void Save(string refreshToken);

        /// <summary>Forget it.</summary>
        void Clear();
    }
}
