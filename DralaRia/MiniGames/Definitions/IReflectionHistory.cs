namespace DralaRia.MiniGames.Definitions
{
    /// <summary>Remembers which keys have been offered.</summary>
    public interface IReflectionHistory
    {
        /// <summary>
        /// True once the key has been passed to Offered, until StartOver.
        /// </summary>
        bool WasOffered(string key);
        void Offered(string key);
        void StartOver();
    }
}
