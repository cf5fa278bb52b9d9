using System.Collections.Generic;
using DralaRia.Game.Player;
using UnityEngine;

namespace DralaRia.Game.Bootstrap
{
    /// <summary>
    /// The game's record of who is playing. One, until a second player asks in;
    /// toasts can go to everyone at once.
    /// </summary>
    public sealed class LocalPlayerRegistry
    {
        private readonly List<LocalPlayer> _players = new List<LocalPlayer>();

        public IReadOnlyList<LocalPlayer> All => _players;

        public void Add(LocalPlayer player)
        {
            // Null and duplicate players are ignored, so each player gets a toast once.
            if (player != null && !_players.Contains(player)) _players.Add(player);
        }

        public void ToastAll(string text, string icon = null)
        {
            foreach (var pl in _players) if (pl != null) pl.Toasts.Push(text, icon);
        }
    }
}
