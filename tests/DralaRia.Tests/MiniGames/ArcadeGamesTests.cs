/*
 * Plays each arcade game through Minis.Play, given a kind, a test for the step in which the game
 * is being played, and a move called with a flag for whether the right answer is wanted. Each move
 * aims at the thing whose Good or matching flag equals that wish, so one delegate serves both
 * right and wrong play. Where a finder gets no match, the -1 index is passed on as it is.
 */
using System;
using System.Linq;
using DralaRia.MiniGames.Bricks;
using DralaRia.MiniGames.Catch;
using DralaRia.MiniGames.Cave;
using DralaRia.MiniGames.Defend;
using DralaRia.MiniGames.Flap;
using DralaRia.MiniGames.Orbit;
using DralaRia.MiniGames.Paddles;
using DralaRia.MiniGames.Raft;
using DralaRia.MiniGames.Runtime;
using DralaRia.MiniGames.Slice;
using DralaRia.MiniGames.Whack;
using DralaRia.MiniGames.Bubbles;
using Xunit;

namespace DralaRia.Tests.MiniGames
{
    /// <summary>The games played on a catch maker's rounds: take the right things as they come, leave the rest.</summary>
    public class ArcadeGamesTests
    {
        [Fact]
        public void CatchTakesEveryGoodFish() => Minis.Play<CatchGame>("catch.sums", g => g.Current == CatchGame.Step.Fishing,
            (g, right) => g.Take(g.Round.Fish.FindIndex(f => f.Good == right && !g.Caught[g.Round.Fish.IndexOf(f)])));

        [Fact]
        public void WhackHitsEveryGoodMole() => Minis.Play<WhackGame>("whack.fractions", g => g.Current == WhackGame.Step.Hitting,
            (g, right) => g.Whack(Array.FindIndex(g.Moles, m => m != null && g.Round.Fish[m.Item].Good == right)));

        [Theory]
        [InlineData("defend.continents")]
        [InlineData("defend.passwords")]
        public void DefendShootsTheAnswerOrEveryThreat(string kind) => Minis.Play<DefendGame>(kind, g => g.Current == DefendGame.Step.Guarding,
            (g, right) =>
            {
                // In answer mode the good thing is shot; otherwise the bad ones are, before they land.
                var target = g.Things.Where(t => t.Good == (g.Answer == right) && t.Y > 0.05).OrderByDescending(t => t.Y).FirstOrDefault();
                // Picks the highest-Y thing above 0.05 whose Good equals whether answer mode
                // matches the wish. With no target it stays in its lane and does not shoot.
                g.MoveTo(target?.Lane ?? g.Lane);
                if (target != null) g.Shoot();
            });

        [Fact]
        public void FlapFliesThroughTheGoodHalfOfEveryWall() => Minis.Play<FlapGame>("flap.kinds", g => g.Current == FlapGame.Step.Flying,
            (g, right) =>
            {
                var wall = g.Walls.First(w => w.Through == 0);
                // Aims at 0.3 when the wall's top half matches the wish, else at 0.7. It flaps
                // when above the aim and not falling faster than 0.2, and also flaps whenever it
                // is not moving.
                double aim = wall.TopGood == right ? 0.3 : 0.7;
                if (g.Y > aim && g.Speed >= -0.2) g.Flap();
                if (!g.Moving) g.Flap();
            });

        [Fact]
        public void SliceCutsEveryGoodThing() => Minis.Play<SliceGame>("slice.fractions", g => g.Current == SliceGame.Step.Slicing,
            (g, right) => g.Slice(g.Things.FindIndex(t => t.Good == right && g.CanSlice(t))));

        [Fact]
        public void BricksCatchesTheGoodDrops() => Minis.Play<BricksGame>("bricks.sums", g => g.Current == BricksGame.Step.Playing,
            (g, right) =>
            {
                var drop = g.Drops.Where(d => d.Good == right).OrderByDescending(d => d.Y).FirstOrDefault();
                var bad = g.Drops.Where(d => d.Good != right).OrderByDescending(d => d.Y).FirstOrDefault();
                // Goes under the highest wanted drop. With none, it keeps clear of the highest
                // unwanted drop: one at 0.7 sends it to 0.1. With no drops at all it follows the
                // ball.
                g.MoveTo(drop?.X ?? (bad == null ? g.BallX : bad.X > 0.5 ? 0.1 : 0.9));
            });

        [Fact]
        public void CaveWalksToTheRightGem() => Minis.Play<CaveGame>("cave.rivers_mountains", g => g.Current == CaveGame.Step.Walking,
            (g, right) => { if (!g.Walking) g.WalkToGem(right ? g.Good : g.Good == 0 ? 1 : 0); });

        [Fact]
        public void RaftLandsOnTheRightBank() => Minis.Play<RaftGame>("raft.prehistory", g => g.Current == RaftGame.Step.Sailing,
            (g, right) =>
            {
                // The wrong lane is the next one, wrapping at Lanes.
                int want = right ? g.GoodLane : (g.GoodLane + 1) % RaftGame.Lanes;
                bool Clear(int lane) => !g.Logs.Any(l => !l.Hit && l.Lane == lane && l.Distance > g.Progress && l.Distance < g.Progress + 1.5);
                // A lane is clear with no unhit log in the next 1.5 of distance; otherwise it
                // takes the nearest clear lane, and First throws if none is.
                g.MoveTo(Clear(want) ? want : Enumerable.Range(0, RaftGame.Lanes).OrderBy(l => Math.Abs(l - want)).First(Clear));
            });

        [Fact]
        public void OrbitLaunchesAtTheRightStation() => Minis.Play<OrbitGame>("orbit.planets", g => g.Current == OrbitGame.Step.Playing,
            (g, right) =>
            {
                int at = g.StationAt(g.Angle);
                // Presses to set off when not moving, and otherwise only at a station whose match
                // with Good equals the wish.
                if (!g.Moving || (at >= 0 && (at == g.Good) == right)) g.Press();
            });

        [Fact]
        public void PaddlesSendTheBallToTheRightGoal() => Minis.Play<PaddlesGame>("paddles.landscapes", g => g.Current == PaddlesGame.Step.Playing,
            (g, right) =>
            {
                int goal = right ? g.GoodGoal : (g.GoodGoal + 1) % PaddlesGame.Goals;
                // The ball is placed at the centre of the chosen goal's slice of a 2·Half span,
                // measured from the paddle's edge at -Half; goal 0 gives the largest shift.
                g.MoveTo(g.BallX + g.Half - (goal + 0.5) * 2 * g.Half / PaddlesGame.Goals);
            });

        [Fact]
        public void BubblesPopsEveryFillerWordAndNoOther() => Minis.Play<BubblesGame>("bubbles.fillers", g => g.Current == BubblesGame.Step.Talking,
            (g, right) =>
            {
                // Go is called on every move; the pop takes a flying bubble of the wanted kind
                // higher than 0.1.
                g.Go();
                g.Pop(g.Bubbles.FindIndex(b => g.Flying(b) && b.Filler == right && g.Height(b) > 0.1));
            });
    }
}
