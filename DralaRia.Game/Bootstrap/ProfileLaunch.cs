using DralaRia.Core.Logging;
using DralaRia.Persistence;
using UnityEngine;

namespace DralaRia.Game.Bootstrap
{
    /// <summary>
    /// The profile hint's hand-off to this scene: which slot to play, and whether to
    /// continue it, start it new, or leave the choice to the title screen.
    /// </summary>
    public static class ProfileLaunch
    {
        public enum Mode { Title, Continue, New }

        public static string Slot { get; private set; }
        private static Mode _next;

        public static void Set(string slot, Mode mode)
        {
            Slot = slot;
            _next = mode;
        }

        /// <summary>Takes the scene's one-shot instruction; Continue/New pick the player, else Title decides.</summary>
        public static Mode Take()
        {
            var mode = _next;
            // Each mode is handed out once: a second Take returns Title until Set is called again.
            // Slot is not cleared.
            _next = Mode.Title;
            return mode;
        }
    }
}
