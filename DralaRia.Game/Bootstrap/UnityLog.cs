using DralaRia.Core.Logging;

namespace DralaRia.Game.Bootstrap
{
    /// <summary>Routes the Core's logging through Unity's console.</summary>
    public sealed class UnityLog : ILog
    {
        /// <summary>
        /// Every line is prefixed "[DralaRia]" so the game's messages can be filtered in the
        /// console.
        /// </summary>
        public void Info(string message) => UnityEngine.Debug.Log("[DralaRia] " + message);
        public void Warn(string message) => UnityEngine.Debug.LogWarning("[DralaRia] " + message);
        public void Error(string message) => UnityEngine.Debug.LogError("[DralaRia] " + message);
    }
}
