/*
 * Builds an activity record and game votes in memory, drives each through calls, then saves them
 * and loads the result into a fresh instance to check the copy. The record tests cover passes per
 * seat, standings with stars and streaks, run lengths and offered cards. The vote tests cover
 * asking, voting, skipping, toggling and tallying. Event handlers are attached before any call, so
 * the expected counts take in every change the test makes.
 */
using System.Collections.Generic;
using DralaRia.Progression.Activities;
using Xunit;

namespace DralaRia.Tests.Progression
{
    public class ActivityTests
    {
        [Fact]
        public void RecordKeepsPassesStandingsAndOffersThroughTheSave()
        {
            var record = new ActivityRecord();
            var passed = new List<string>();
            // The handler is attached before the first Record call, so the list sees that one
            // pass; the second Record returns false and adds no second entry.
            record.Passed += (seat, id) => passed.Add(seat + ":" + id);

            // Eight right out of ten on a finished run gives 2 stars; StarsForEachKindOfRun shows
            // that 7 of 10 gives 1 and 10 of 10 gives 3.
            int stars = ActivityStanding.StarsFor(8, 10, 6, true);
            record.SetStanding(1, "act.maths", new ActivityStanding(3, 1, 8, 10, 4, stars));
            record.SetRunLength(1, "act.maths", 12);
            record.Offer(1, "act.reflect", "card.1");
            Assert.True(record.Record(1, "act.maths"));
            Assert.False(record.Record(1, "act.maths"));

            var copy = new ActivityRecord();
            // Load takes passes, run lengths and standings together, while offers have their own
            // save and load pair, so a full copy needs both calls.
            copy.Load(record.Save(), record.SaveRunLengths(), record.SaveStandings());
            copy.LoadOffered(record.SaveOffered());

            Assert.Equal(new[] { "1:act.maths" }, passed);
            Assert.True(copy.HasPassed(1, "act.maths"));
            Assert.False(copy.HasPassed(0, "act.maths"));
            Assert.Equal(2, copy.Standing(1, "act.maths").BestStars);
            Assert.Equal(4, copy.Standing(1, "act.maths").BestStreak);
            // The last argument is the fallback: seat 1 has a stored run length of 12, and seat 0
            // has none, so it gets 10.
            Assert.Equal(12, copy.RunLength(1, "act.maths", 10));
            Assert.Equal(10, copy.RunLength(0, "act.maths", 10));
            Assert.True(copy.WasOffered(1, "act.reflect", "card.1"));
        }

        [Fact]
        public void StarsForEachKindOfRun()
        {
            Assert.Equal(0, ActivityStanding.StarsFor(10, 10, 6, false));
            Assert.Equal(0, ActivityStanding.StarsFor(0, 0, 0, true));
            Assert.Equal(1, ActivityStanding.StarsFor(7, 10, 6, true));
            Assert.Equal(2, ActivityStanding.StarsFor(8, 10, 6, true));
            Assert.Equal(3, ActivityStanding.StarsFor(10, 10, 6, true));
            // A star count of 9 reads back as 3 best stars, so stars are capped at 3 even when the
            // constructor is given more.
            Assert.Equal(3, new ActivityStanding(0, 0, 0, 0, -2, 9).BestStars);
        }

        [Fact]
        public void LoadReadsOldStandingsAndDropsBadEntries()
        {
            var record = new ActivityRecord();
            // Seat keys that are not numbers are dropped along with their passes, so "b" under "x"
            // never counts; null run lengths are accepted.
            record.Load(
                new Dictionary<string, HashSet<string>> { ["0"] = new HashSet<string> { "a" }, ["x"] = new HashSet<string> { "b" } },
                null,
                new Dictionary<string, Dictionary<string, int[]>>
                {
                    ["0"] = new Dictionary<string, int[]> { ["old"] = new[] { 2, 1, 5, 6 }, ["short"] = new[] { 1, 2, 3 } },
                });

            Assert.True(record.Standing(0, "old").HasPlayed);
            Assert.Equal(0, record.Standing(0, "old").BestStars);
            Assert.False(record.Standing(0, "short").HasPlayed);
            Assert.False(record.AnyonePassed("b"));
            // Missing lists what seat 0 has not passed, in the order given and once each, so the
            // repeated "b" appears only once.
            Assert.Equal(new[] { "b", "c" }, record.Missing(0, new[] { "a", "b", "c", "b" }));
        }

        [Fact]
        public void ForgottenOffersLeaveNothingInTheSave()
        {
            var record = new ActivityRecord();
            record.Offer(0, "act.reflect", "card.1");
            record.ForgetOffered(0, "act.reflect");

            Assert.Equal(0, record.OfferedCount(0, "act.reflect"));
            // Forgetting the only offer leaves no empty entry behind for the save to write.
            Assert.Empty(record.SaveOffered());
        }

        [Fact]
        public void VotesAreAskedOnceAndComeBackFromTheSave()
        {
            var votes = new GameVotes();
            int changes = 0;
            votes.Changed += () => changes++;

            Assert.True(votes.ShouldAsk(0, "act.chess"));
            votes.Vote(0, "act.chess", true);
            votes.Skip(1, "act.chess");
            Assert.False(votes.ShouldAsk(1, "act.chess"));
            // Toggling a like turns it into a dislike.
            Assert.Equal(GameVote.Disliked, votes.Toggle(0, "act.chess"));

            var copy = new GameVotes();
            copy.Load(votes.Export());
            VoteTally tally = copy.Tally("act.chess");

            // The vote, the skip and the toggle each raise Changed once; the copy has no handler
            // attached.
            Assert.Equal(3, changes);
            Assert.Equal(GameVote.Disliked, copy.Get(0, "act.chess"));
            Assert.Equal(GameVote.Skipped, copy.Get(1, "act.chess"));
            // After the toggle, seat 0 dislikes and seat 1 has skipped, so the tally is no likes,
            // one dislike and one skip.
            Assert.Equal((0, 1, 1), (tally.Likes, tally.Dislikes, tally.Skipped));
            Assert.Equal(new[] { "act.chess" }, copy.VotedGames());
        }

        [Fact]
        public void VoteRulesForRepeatsSkipsAndBadSaves()
        {
            var votes = new GameVotes();
            int changes = 0;
            votes.Changed += () => changes++;
            votes.Vote(0, "b", true);

            // Repeating the same vote changes nothing and returns false, and a skip cannot replace
            // a vote that has already been given.
            Assert.False(votes.Vote(0, "b", true));
            Assert.False(votes.Skip(0, "b"));
            votes.Skip(0, "a");
            // A skipped game can still be toggled, and toggling from a skip gives a like.
            Assert.Equal(GameVote.Liked, votes.Toggle(0, "a"));
            Assert.Equal(new[] { "a", "b" }, votes.LikedBy(0));
            // Seat 2 has no votes, but the answer is true because seat 0 likes "a".
            Assert.True(votes.AnyLikes("a", new[] { 2, 0 }));
            // Changed fired for the first vote, the skip of "a" and the toggle, and not for the
            // two refused calls.
            Assert.Equal(3, changes);

            // Load replaces all earlier votes; the negative seat and the vote word "Liked" in the
            // wrong case are dropped, which leaves only seat 1's dislike of "b".
            votes.Load(new Dictionary<string, Dictionary<string, string>>
            {
                ["-1"] = new Dictionary<string, string> { ["a"] = "liked" },
                ["1"] = new Dictionary<string, string> { ["a"] = "Liked", ["b"] = "disliked" },
            });
            Assert.Equal(new[] { "b" }, votes.VotedGames());
            Assert.True(votes.ShouldAsk(1, "a"));
        }
    }
}
