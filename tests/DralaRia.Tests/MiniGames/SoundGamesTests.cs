/*
 * Drives five listening and memory mini-games through their step machines. Each test starts a game
 * with Minis.Start and a content kind, ticks until the game waits for input, and answers one step
 * correctly using the round's own answer data. It then answers the next step wrongly and ends with
 * Minis.Finished(game, 1, 1). The correct input is read from the round objects rather than written
 * into the test.
 */
using System.Linq;
using DralaRia.MiniGames.Bells;
using DralaRia.MiniGames.Drum;
using DralaRia.MiniGames.Frog;
using DralaRia.MiniGames.Melody;
using DralaRia.MiniGames.Safe;
using Xunit;

namespace DralaRia.Tests.MiniGames
{
    /// <summary>The games played by ear and by memory: hear or watch, then answer.</summary>
    public class SoundGamesTests
    {
        [Fact]
        public void EveryForkTheTuneTakesIsRightAndTheOtherWrong()
        {
            var game = Minis.Start<MelodyGame>(Minis.Factory(), "melody.fly");
            // A melody step can hold several forks, so the loop keeps flying the correct lane
            // until the game counts the step as answered.
            while (game.StepsAnswered == 0)
            {
                Minis.TickUntil(game, () => game.Current == MelodyGame.Step.Choosing);
                // Round.Way(Progress) is the way the tune takes at the current fork, and its index
                // in Lanes is the lane to fly.
                game.Fly(System.Array.IndexOf(game.Round.Lanes, game.Round.Way(game.Progress)));
            }
            Assert.Equal(MelodyGame.Step.Right, game.Current);
            Minis.TickUntil(game, () => game.Current == MelodyGame.Step.Choosing);
            // FindIndex takes the first lane whose way differs from the tune's, so the first wrong
            // fork is expected to make Fly return false.
            Assert.False(game.Fly(System.Array.FindIndex(game.Round.Lanes, way => way != game.Round.Way(game.Progress))));
            Minis.Finished(game, 1, 1);
        }

        [Fact]
        public void TappingTheBeatsHeardIsRightAndOneTooManyWrong()
        {
            var game = Minis.Start<DrumGame>(Minis.Factory(), "drum.count");
            // With extra 0, each pad is hit exactly as often as the round counts it.
            Tap(game, 0);
            Assert.True(game.Finish());
            // One extra hit on pad 0 makes the total one beat too many.
            Tap(game, 1);
            Assert.False(game.Finish());
            Minis.Finished(game, 1, 1);
        }

        /// <summary>
        /// Waits for Playing, then hits each pad Round.Count(pad) times and adds the extra hits to
        /// pad 0 only. For example, counts 2, 1, 2 with extra 1 give pad 0 three hits.
        /// </summary>
        static void Tap(DrumGame game, int extra)
        {
            Minis.TickUntil(game, () => game.Current == DrumGame.Step.Playing);
            for (int pad = 0; pad < game.Round.Pads; pad++)
                for (int i = 0; i < game.Round.Count(pad) + (pad == 0 ? extra : 0); i++) game.Hit(pad);
        }

        [Fact]
        public void KeyingTheShownCodeOpensTheSafeAndAWrongDigitDoesNot()
        {
            var game = Minis.Start<SafeGame>(Minis.Factory(), "safe.code");
            Minis.TickUntil(game, () => game.Current == SafeGame.Step.Keying);
            foreach (int digit in game.Round.Answer) game.Press(digit);
            Assert.Equal(SafeGame.Step.Right, game.Current);
            Minis.TickUntil(game, () => game.Current == SafeGame.Step.Keying);
            // Adding one modulo 10 keeps the digit in 0..9 but changes it, so 9 becomes 0. The
            // code is therefore wrong from the first press.
            Assert.False(game.Press((game.Round.Answer[0] + 1) % 10));
            Minis.Finished(game, 1, 1);
        }

        [Fact]
        public void BellsSortedLowToHighAreRightAndAnUnsortedRowWrong()
        {
            var game = Minis.Start<BellsGame>(Minis.Factory(), "bells.sort");
            Minis.TickUntil(game, () => game.Current == BellsGame.Step.Sorting);
            // These are bubble-sort passes: a bell higher than its right neighbour is picked with
            // Ring(i) and moved with Shift(1). Order.Count passes are enough for any row.
            for (int pass = 0; pass < game.Order.Count; pass++)
                for (int i = 0; i + 1 < game.Order.Count; i++)
                    if (game.Order[i] > game.Order[i + 1]) { game.Ring(i); game.Shift(1); }
            Assert.True(game.Check());
            Minis.TickUntil(game, () => game.Current == BellsGame.Step.Sorting);
            // The next row may come already sorted. In that case the last bell is picked and
            // shifted left until Picked reaches 0, which leaves the highest bell first.
            if (BellsGame.InOrder(game.Order))
            {
                game.Ring(game.Order.Count - 1);
                while (game.Picked > 0) game.Shift(-1);
            }
            Assert.False(game.Check());
            Minis.Finished(game, 1, 1);
        }

        [Fact]
        public void HoppingOnThePadThatSingsTheFlysNoteIsRightAndTheTriesRunOut()
        {
            var game = Minis.Start<FrogGame>(Minis.Factory(), "frog.hop");
            // Each hop waits until the game is in Hopping and no note is sounding.
            Minis.TickUntil(game, () => game.Current == FrogGame.Step.Hopping && !game.Sounding);
            Assert.True(game.Hop(game.Round.Target));
            // After the right hop, StepsAnswered is 1. Each further hop takes the first pad that
            // is not the target, not the start and not yet tried, until the tries run out and the
            // step is counted.
            while (game.StepsAnswered == 1)
            {
                Minis.TickUntil(game, () => game.Current == FrogGame.Step.Hopping && !game.Sounding);
                game.Hop(Enumerable.Range(0, game.Round.Notes.Count).First(p => p != game.Round.Target && p != game.Round.Start && !game.Tried[p]));
            }
            Minis.Finished(game, 1, 1);
        }
    }
}
