/*
 * Once a second, this compares the followed mission's remaining games and each seat's shelf
 * shortfalls against the previous check, and toasts when CollectionNudges.JustReachedOne accepts
 * the change. When the coin total rises, it also asks CollectionNudges.CoinsShort about furniture
 * not yet owned. Init must supply the GameContext before any check runs. Each nudge is recorded in
 * _said under its own key, so a mission, shelf or furniture piece is announced at most once while
 * this watcher lives.
 */
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Progression.Cosmetics;
using UnityEngine;

namespace DralaRia.Game.Story
{
    /// Notices when a collection is one away from complete and says so, once per
    /// shortfall shown. It checks on its own clock and turns those changes into a
    /// nudge: the followed mission's games, the collection shelves and the coins
    /// still missing for a piece of furniture.
    public sealed class CollectionWatcher : MonoBehaviour
    {
        const float CheckEvery = 1f;

        GameContext _context;
        float _next;
        string _lastMission;
        int _lastGamesLeft;

        // What was last seen, so a nudge is made once, when the number reaches
        // one, rather than on every check.
        readonly Dictionary<string, int> _lastMissing = new Dictionary<string, int>();
        /// <summary>
        /// Keys are "mission:" plus the mission id, "coins:" plus a furniture id, or seat and shelf
        /// id as "1:animals". Nothing ever removes them.
        /// </summary>
        readonly HashSet<string> _said = new HashSet<string>();
        /// <summary>
        /// Minus one marks "no reading yet", so the first check only records a baseline and never
        /// nudges.
        /// </summary>
        int _lastCoins = -1;

        public void Init(GameContext context) => _context = context;

        void Update()
        {
            if (_context?.Collections == null || Time.unscaledTime < _next) return;
            // Unscaled time keeps the checks running while timeScale is zero.
            _next = Time.unscaledTime + CheckEvery;

            IReadOnlyList<Player.LocalPlayer> players = _context.Players.All;
            // With no players, nothing is checked, and the coin baseline is not updated.
            if (players.Count == 0) return;

            CheckMission();
            foreach (Player.LocalPlayer player in players)
                if (player != null) CheckShelves(player);
            CheckCoins();
        }

        void CheckMission()
        {
            if (!_context.Collections.FollowedPrize(out string missionId, out string prizeName, out int gamesLeft))
            {
                // Forgetting the mission means following it again later starts from no previous
                // count.
                _lastMission = null;
                return;
            }

            // A previous count only counts for the same mission; after a switch, JustReachedOne
            // receives null instead of another mission's number.
            int? before = missionId == _lastMission ? (int?)_lastGamesLeft : null;
            _lastMission = missionId;
            _lastGamesLeft = gamesLeft;

            if (!CollectionNudges.JustReachedOne(before, gamesLeft) || !_said.Add("mission:" + missionId)) return;
            _context.Players.ToastAll(_context.Text.Format("toast.nearly.mission", _context.Text.Get(prizeName)), "gift");
        }

        void CheckShelves(Player.LocalPlayer player)
        {
            foreach (CollectionShelf shelf in _context.Collections.For(player.Index))
            {
                string key = player.Index + ":" + shelf.Id;
                int? before = _lastMissing.TryGetValue(key, out int had) ? had : (int?)null;
                // Stored before the filter below, so the count stays current even for shelves that
                // never nudge.
                _lastMissing[key] = shelf.Missing;

                // Shelves with fewer than three entries never nudge.
                if (shelf.Total < 3 || !CollectionNudges.JustReachedOne(before, shelf.Missing) || !_said.Add(key)) continue;
                player.Toasts.Push(_context.Text.Format("toast.nearly.collection", _context.Text.Get(shelf.TitleKey)), shelf.Icon);
            }
        }

        void CheckCoins()
        {
            StoryProgress progress = _context.Story.Progress;
            int coins = progress.Work.Coins;
            // For example, with 40 coins last check and 55 now, gotMore is true and the furniture
            // is checked.
            bool gotMore = _lastCoins >= 0 && coins > _lastCoins;
            _lastCoins = coins;
            if (!gotMore) return;

            var options = new List<(string id, int price)>();
            foreach (Content.FurnitureItem piece in _context.Collections.Furniture.Items)
                if (!progress.Home.Owns(piece.Id)) options.Add((piece.Id, piece.Price));

            string cheapest = null;
            int shortBy = CollectionNudges.CoinsShort(coins, options, out cheapest);
            // Only a positive shortfall is announced, and once per furniture id.
            if (shortBy <= 0 || !_said.Add("coins:" + cheapest)) return;

            foreach (Content.FurnitureItem piece in _context.Collections.Furniture.Items)
                if (piece.Id == cheapest)
                    _context.Players.ToastAll(
                        _context.Text.Format("toast.nearly.furniture", shortBy, _context.Text.Get(piece.NameKey)), "coin");
        }
    }
}
