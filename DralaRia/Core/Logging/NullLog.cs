namespace DralaRia.Core.Logging
{
    /// <summary>Drops every line; for callers that have no log to hand.</summary>
    public sealed class NullLog : ILog
    {
        public static readonly NullLog Instance = new NullLog();

        private NullLog() { }

        public void Info(string message) { }
        public void Warn(string message) { }
        public void Error(string message) { }
    }
}
