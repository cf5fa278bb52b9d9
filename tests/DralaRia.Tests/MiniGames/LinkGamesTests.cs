/*
 * Checks the linking games and the memory duel on the shared factory. The theory runs every link
 * kind through the same script: join each left item to its partner, then make one wrong join. In
 * these games Pick returns null while a round is still open, true when it is completed and false
 * when a wrong join ends it.
 */
using System.Linq;
using DralaRia.MiniGames.Link;
using DralaRia.MiniGames.MemDuel;
using Xunit;

namespace DralaRia.Tests.MiniGames
{
    public class LinkGamesTests
    {
        [Theory]
        [InlineData("link.roman")]
        [InlineData("link.en_numbers")]
        [InlineData("link.complementary")]
        [InlineData("link.times")]
        [InlineData("link.division")]
        [InlineData("link.english")]
        [InlineData("link.antonyms")]
        [InlineData("link.word_pairs")]
        public void JoiningEveryPairIsRightAndAWrongJoinEndsTheRound(string kind)
        {
            var game = Minis.Start<LinkGame>(Minis.Factory(), kind);
            Minis.TickUntil(game, () => game.Current == LinkGame.Step.Joining);
            var round = game.Round;
            // Partner maps each left index to a right index. Distinct partners as many as left
            // items means the pairing is one-to-one.
            Assert.Equal(round.Left.Count, round.Partner.Distinct().Count());
            for (int i = 0; i < round.Left.Count; i++)
            {
                Assert.Null(game.Pick(0, i));
                // Choosing a left item gives no verdict yet. Each right choice gives null until
                // the last pair, which completes the round with true.
                Assert.Equal(i == round.Left.Count - 1 ? true : null, game.Pick(1, round.Partner[i]));
            }

            Minis.TickUntil(game, () => game.Current == LinkGame.Step.Joining);
            round = game.Round;
            game.Pick(0, 0);
            // Pairing left 0 with the next right item, wrapping round, is never its partner under
            // the one-to-one pairing.
            Assert.False(game.Pick(1, (round.Partner[0] + 1) % round.Right.Count));
            Minis.Finished(game, 1, 1);
        }

        [Fact]
        public void TheDuelIsWonByTakingEveryPairAndLostByMissing()
        {
            var game = Minis.Start<MemDuelGame>(Minis.Factory(), "memduel.times");
            while (game.Current == MemDuelGame.Step.Mine)
            {
                // Owner 0 marks a card nobody has taken yet, so this finds the first free card.
                int first = game.Owner.IndexOf(0);
                game.Flip(first);
                game.Flip(Enumerable.Range(0, game.Cards.Count).First(c => c != first && game.PairOf[c] == game.PairOf[first]));
                // The flipped pair stays on view while Showing. The test ticks past that view
                // before the next turn.
                Minis.TickUntil(game, () => game.Current != MemDuelGame.Step.Showing);
            }
            Assert.Equal(MemDuelGame.Step.Right, game.Current);

            Minis.TickUntil(game, () => game.Current == MemDuelGame.Step.Mine);
            while (game.Current != MemDuelGame.Step.Right && game.Current != MemDuelGame.Step.Wrong)
            {
                if (game.Current == MemDuelGame.Step.Mine)
                {
                    var free = Enumerable.Range(0, game.Cards.Count).Where(c => game.Owner[c] == 0).ToList();
                    game.Flip(free[0]);
                    // Flips a free card whose pair differs from free[0], or free[1] when every
                    // free card belongs to the same pair. Ticking gives the other side its turns
                    // until the duel is settled.
                    game.Flip(free.FirstOrDefault(c => game.PairOf[c] != game.PairOf[free[0]], free[1]));
                }
                game.Tick(0.1);
            }
            Assert.Equal(MemDuelGame.Step.Wrong, game.Current);
            Minis.Finished(game, 1, 1);
        }
    }
}
