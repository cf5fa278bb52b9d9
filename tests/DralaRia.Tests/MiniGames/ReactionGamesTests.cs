/*
 * Drives each timing or chasing game through Minis.Play. A move callback gets the game and whether
 * this round should be played right, and acts while the playing predicate holds. Each callback
 * decides from the exposed state whether to act at this moment: cross, stop the clock, throw,
 * catch or steer. The shared Play wrapper always passes 0.01 as the last argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.MiniGames.BigFish;
using DralaRia.MiniGames.ClockStop;
using DralaRia.MiniGames.CoinRain;
using DralaRia.MiniGames.Cross;
using DralaRia.MiniGames.Darts;
using DralaRia.MiniGames.FoodChain;
using DralaRia.MiniGames.Runtime;
using Xunit;

namespace DralaRia.Tests.MiniGames
{
    /// <summary>The timing and chasing games: act at the right moment, on the right thing.</summary>
    public class ReactionGamesTests
    {
        static void Play<T>(string kind, Func<T, bool> playing, Action<T, bool> move) where T : class, IMiniGame => Minis.Play(kind, playing, move, 0.01);

        [Fact]
        public void CrossingOnlyWhenItIsSafe() => Play<CrossGame>("cross.street", g => g.Current == CrossGame.Step.Looking,
            (g, right) => { if (g.Round.Brake ? !right || g.Elapsed > g.Round.PedestrianAt : g.Round.Safe(g.Elapsed) == right) g.Cross(); });

        [Fact]
        public void StoppingTheClockOnTheAskedTime() => Play<ClockStopGame>("clockstop.time", g => g.Current == ClockStopGame.Step.Running,
            (g, right) => { double off = Math.Abs(g.Now - g.Target); if (right ? off < 1 : off > 3 * ClockStopGame.Margin(g.Level)) g.Stop(); });

        [Fact]
        public void DartsRaceToZeroWithoutGoingBust() => Play<DartsGame>("darts.zero", g => g.Current == DartsGame.Step.Aiming,
            (g, right) =>
            {
                // A right throw wants the remaining score capped at the strip size. A wrong one
                // overshoots with the largest value when it can, else throws 1. With Mine 3 and
                // Strip.Count 5, right wants 3 and wrong wants 5.
                int want = right ? Math.Min(g.Mine, g.Strip.Count) : g.Mine < g.Strip.Count ? g.Strip.Count : 1;
                if (g.Current == DartsGame.Step.Aiming && g.Strip[g.Under] == want) g.Throw();
            });

        [Fact]
        public void CoinRainCatchesTheExactSum() => Play<CoinRainGame>("coinrain.exact", g => g.Current == CoinRainGame.Step.Catching,
            (g, right) =>
            {
                // The lowest coin still above the mouth that fits what is left of the target (for
                // a right play) or does not fit (for a wrong one).
                var wanted = g.Coins.Where(c => c.Y < CoinRainGame.MouthBottom && (c.Cents <= g.Target - g.Sum) == right).OrderByDescending(c => c.Y).FirstOrDefault();
                var unwanted = g.Coins.Where(c => c.Y > 0.5 && c.Y < CoinRainGame.MouthBottom && (c.Cents <= g.Target - g.Sum) != right).ToList();
                // With nothing worth catching, moves to the x among 0, 0.1 ... 1 farthest from any
                // unwanted coin past the middle; with no such coin every x scores 1, so 0 is
                // chosen.
                g.MoveTo(wanted?.X ?? Enumerable.Range(0, 11).Select(i => i / 10.0).OrderByDescending(x => unwanted.Select(c => Math.Abs(c.X - x)).DefaultIfEmpty(1).Min()).First());
            });

        /// <summary>Heads for the nearest thing to eat (or the nearest danger), turning away from danger that comes close.</summary>
        static (double, double) Chase(double x, double y, IEnumerable<(double X, double Y, bool Good)> things, bool right)
        {
            // Dangers within 0.25 across and 0.2 up or down count as close.
            var near = things.Where(t => !t.Good && Math.Abs(t.X - x) < 0.25 && Math.Abs(t.Y - y) < 0.2).ToList();
            // A right play dodges vertically by 0.3 away from the first close danger, kept inside
            // 0.05 to 0.95.
            if (right && near.Count > 0) return (x, near[0].Y > y ? Math.Max(0.05, y - 0.3) : Math.Min(0.95, y + 0.3));
            // Otherwise heads for the nearest thing by summed distance that is food when playing
            // right or danger when playing wrong, ignoring things at or past the edges; the
            // default tuple means none, so it goes to the centre.
            var goal = things.Where(t => t.Good == right && t.X > 0 && t.X < 1).OrderBy(t => Math.Abs(t.X - x) + Math.Abs(t.Y - y)).FirstOrDefault();
            return goal == default ? (0.5, 0.5) : (goal.X, goal.Y);
        }

        [Fact]
        public void TheFishEatsSmallerFishUpToItsGoal() => Play<BigFishGame>("bigfish.sums", g => g.Current == BigFishGame.Step.Swimming,
            (g, right) =>
            {
                // A fish counts as food when its Tenths are below the player's Me.
                var (x, y) = Chase(g.X, g.Y, g.Fish.Select(f => (f.X, f.Y, f.Tenths < g.Me)), right);
                g.SwimTo(x, y);
            });

        [Fact]
        public void TheRoamerEatsItsFoodAndKeepsAwayFromItsHunter() => Play<FoodChainGame>("foodchain.roam", g => g.Current == FoodChainGame.Step.Roaming,
            (g, right) =>
            {
                // Any creature that is not a hunter counts as food.
                var (x, y) = Chase(g.X, g.Y, g.Creatures.Select(c => (c.X, c.Y, !c.Hunter)), right);
                g.MoveTo(x, y);
            });
    }
}
