/*
 * Plays the rhythm game and the piano game, one round right and one wrong each. The rhythm round
 * taps exactly on every hit slot, then leaves a round untapped to check the drum cues and the
 * missed results. The piano round replays its tune after using the single hear-again, then presses
 * a wrong first key.
 */
using System.Linq;
using DralaRia.MiniGames.Games;
using DralaRia.MiniGames.Piano;
using Xunit;

namespace DralaRia.Tests.MiniGames
{
    public class RhythmPianoTests
    {
        [Fact]
        public void RhythmTappedOnEveryNoteIsRightAndLeftUntappedIsMissed()
        {
            var game = Minis.Start<RhythmGame>(Minis.Factory(), "rhythm");
            // A tap before the playing phase is ignored.
            Assert.Equal(RhythmGame.TapResult.Ignored, game.Tap());
            Minis.TickUntil(game, () => game.Current == RhythmGame.Phase.Playing);
            for (int slot = 0; slot < game.Slots; slot++)
            {
                if (!game.Hits[slot]) continue;
                while (game.PhaseTime < slot * game.BeatSeconds / game.BeatSlots) game.Tick(0.01);
                Assert.Equal(RhythmGame.TapResult.Hit, game.Tap());
            }
            Minis.TickUntil(game, () => game.Current == RhythmGame.Phase.Judged);
            Assert.All(game.HitResults, hit => Assert.Equal(RhythmGame.HitResult.Perfect, hit));
            Minis.TickUntil(game, () => game.Current != RhythmGame.Phase.Judged);
            Assert.Equal(RhythmGame.Phase.Right, game.Current);

            Minis.TickUntil(game, () => game.Current == RhythmGame.Phase.Listening);
            int drums = 0;
            while (game.Current == RhythmGame.Phase.Listening)
            {
                game.Tick(0.1);
                // Counts drum cues tick by tick while listening; the total must equal the number
                // of hit slots.
                drums += game.Cues.Count(cue => cue.Kind == RhythmGame.CueKind.Drum);
            }
            Assert.Equal(game.Hits.Count(h => h), drums);
            Minis.TickUntil(game, () => game.Current == RhythmGame.Phase.Judged);
            // With no taps, every hit slot must be judged Missed.
            Assert.Equal(game.Hits.Count(h => h), game.HitResults.Count(hit => hit == RhythmGame.HitResult.Missed));
            Minis.TickUntil(game, () => game.Current != RhythmGame.Phase.Judged);
            Assert.Equal(RhythmGame.Phase.Wrong, game.Current);
            Minis.Finished(game, 1, 1);
        }

        [Fact]
        public void PianoTunePlayedBackIsRightAndAWrongKeyEndsTheRound()
        {
            var game = Minis.Start<PianoGame>(Minis.Factory(), PianoGames.Tune);
            Minis.TickUntil(game, () => game.Current == PianoGame.Step.Yours);
            var round = game.Round;
            // The sounds played must be the tune's keys mapped through the round's key list.
            Assert.Equal(round.Tune.Select(key => round.Keys[key]), game.Sounds);
            // Hearing the tune again is allowed once; a second request is refused.
            Assert.True(game.HearAgain());
            Minis.TickUntil(game, () => game.Current == PianoGame.Step.Yours);
            Assert.False(game.HearAgain());
            foreach (int key in round.Tune) game.Press(key);
            Assert.Equal(PianoGame.Step.Right, game.Current);
            Assert.Equal(round.Tune.Count, game.Progress);

            Minis.TickUntil(game, () => game.Current == PianoGame.Step.Yours);
            // The key after the tune's first key, wrapping at the key count, so it is always a
            // wrong first press.
            int wrong = (game.Round.Tune[0] + 1) % game.Round.Keys.Count;
            game.Press(wrong);
            Assert.Equal(PianoGame.Step.Wrong, game.Current);
            Assert.Equal(wrong, game.Mistake);
            Minis.Finished(game, 1, 1);
        }
    }
}
