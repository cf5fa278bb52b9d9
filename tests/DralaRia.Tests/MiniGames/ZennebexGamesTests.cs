/*
 * Runs the quiz-style games through one shared pattern. A dynamic call reads each game's Answer
 * and calls its Choose, ticking until a pick is taken, and Step answers one whole step right or
 * with its first answer wrong. Step checks the correct-step count through IStepRun. The
 * hidden-word game is driven separately by typing letters and submitting rows.
 */
using System.Linq;
using DralaRia.MiniGames.Hidden;
using DralaRia.MiniGames.Runtime;
using Xunit;

namespace DralaRia.Tests.MiniGames
{
    public class ZennebexGamesTests
    {
        /// <summary>Picks the right option (or the one beside it) as soon as the game takes a pick.</summary>
        static bool? Choose(IMiniGame game, bool right)
        {
            dynamic picking = game;
            // Choose returns null while the game takes no pick. The loop ticks 0.1 at a time, up
            // to 3000 times (300 seconds of game time), and returns null if no pick is ever taken.
            for (int tick = 0; tick < 3000; tick++)
            {
                int answer = picking.Answer;
                // A wrong pick is the option beside the answer: 1 when the answer is 0, otherwise
                // 0.
                bool? took = picking.Choose(right ? answer : answer == 0 ? 1 : 0);
                if (took != null) return took;
                game.Tick(0.1);
            }
            return null;
        }

        /// <summary>Answers every question of one step: all right, or the first one wrong.</summary>
        static void Step(IMiniGame game, bool right)
        {
            var run = (IStepRun)game;
            int answered = run.StepsAnswered, correct = run.CorrectSteps;
            // In a wrong step, only the first answer is wrong. Later questions in that step are
            // answered right until StepsAnswered moves on.
            for (bool first = true; run.StepsAnswered == answered; first = false)
                Assert.Equal(right || !first, Choose(game, right || !first));
            Assert.Equal(correct + (right ? 1 : 0), run.CorrectSteps);
        }

        [Theory]
        [InlineData("coins")]
        [InlineData("staff_notes")]
        [InlineData("english_quiz")]
        [InlineData("word_flash")]
        [InlineData("speed_reading")]
        [InlineData("word_images")]
        public void PickingTheAnswerIsRightAndAnotherOptionWrong(string kind)
        {
            var game = Minis.Start<IMiniGame>(Minis.Factory(), kind);
            Step(game, true);
            Step(game, false);
            Minis.Finished(game, 1, 1);
        }

        [Fact]
        public void TheHiddenWordTypedInIsRightAndSixOtherTriesAreWrong()
        {
            var game = Minis.Start<HiddenWordGame>(Minis.Factory(), HiddenWordGame.Kind);
            // Draft may already hold the start of the word, so only the remaining letters are
            // added.
            foreach (char letter in game.Secret.Substring(game.Draft.Length)) game.Add(letter);
            Assert.True(game.Submit());
            Assert.Equal(HiddenWordGame.Step.Right, game.Current);
            Minis.TickUntil(game, () => game.Current == HiddenWordGame.Step.Solving);
            // A letter absent from the secret fills each row.
            char other = game.Alphabet.First(c => !game.Secret.Contains(c));
            while (game.Current == HiddenWordGame.Step.Solving)
            {
                // Add returns false once the row is full, and Submit then spends one try. This
                // repeats until the game leaves Solving.
                while (game.Add(other)) { }
                game.Submit();
            }
            Assert.Equal(HiddenWordGame.Tries, game.Rows.Count);
            Minis.Finished(game, 1, 1);
        }
    }
}
