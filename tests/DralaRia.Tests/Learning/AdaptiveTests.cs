/*
 * Exercises ZoneAdaptiveEngine with a LearnerProfile. RecordResult updates each skill of an
 * ActivityResult in the profile and returns the changes, and Recommend reads one skill to give an
 * action and a difficulty. Result builds results that default to the Sums skill at difficulty 20.
 * The tests check how recommendations follow results, the exact size of single updates, a round
 * trip through Json.NET, and the length of the kept history.
 */
using System;
using DralaRia.Core.Services;
using DralaRia.Learning.Activities;
using DralaRia.Learning.Adaptive;
using DralaRia.Learning.Profile;
using DralaRia.Learning.Skills;
using Newtonsoft.Json;
using Xunit;

namespace DralaRia.Tests.Learning
{
    public class AdaptiveTests
    {
        static readonly SkillId Sums = new SkillId("matematica.suma");

        // As 008 GameBootstrap builds it.
        static ZoneAdaptiveEngine Engine() => new ZoneAdaptiveEngine(new AdaptiveSettings(), new SystemClock());

        /// <summary>
        /// An empty skills array falls back to Sums; each skill is added with SkillWeight's
        /// one-argument constructor.
        /// </summary>
        static ActivityResult Result(double accuracy, double difficulty = 20, params SkillId[] skills)
        {
            var result = new ActivityResult { ActivityId = "a", Accuracy = accuracy, Difficulty = difficulty };
            foreach (var skill in skills.Length == 0 ? new[] { Sums } : skills) result.Skills.Add(new SkillWeight(skill));
            return result;
        }

        [Fact]
        public void RecommendationMovesWithTheRecordedResults()
        {
            var engine = Engine();
            var profile = new LearnerProfile();

            var first = engine.Recommend(profile, Sums);
            Assert.Equal(DifficultyAction.Maintain, first.Action);
            // An empty profile gives Maintain at 20 + 10·ln(1/3), about 9.014, checked to six
            // places.
            Assert.Equal(20 + 10 * Math.Log(1.0 / 3), first.Difficulty, 6);
            // Three perfect results must raise the action to Increase and the difficulty by more
            // than 5.
            for (var i = 0; i < 3; i++) engine.RecordResult(profile, Result(1.0));
            var easy = engine.Recommend(profile, Sums);
            Assert.Equal(DifficultyAction.Increase, easy.Action);
            Assert.True(easy.Difficulty > first.Difficulty + 5);

            // Three results of 0.2 at difficulty 40 must turn it to Decrease, offer support and
            // lower the difficulty.
            for (var i = 0; i < 3; i++) engine.RecordResult(profile, Result(0.2, 40));
            var hard = engine.Recommend(profile, Sums);
            Assert.Equal(DifficultyAction.Decrease, hard.Action);
            Assert.True(hard.OfferSupport);
            Assert.True(hard.Difficulty < easy.Difficulty);
        }

        [Fact]
        public void OneResultMovesEachSkillByTheRules()
        {
            var engine = Engine();
            var profile = new LearnerProfile();
            // Returns After from the first change RecordResult reports; each case below uses a new
            // skill, so it starts fresh.
            double After(ActivityResult result) => engine.RecordResult(profile, result)[0].After;

            // Start 20, difficulty 20: expected success 0.5, a full step of 12 at zero confidence.
            Assert.Equal(26, After(Result(1.0, 20, new SkillId("a.win"))), 6);
            // A loss from the same start drops by 3, half as far as the win rose.
            Assert.Equal(17, After(Result(0.0, 20, new SkillId("a.lose"))), 6);
            var hints = Result(0.9, 20, new SkillId("a.hints"));
            hints.HintsUsed = 2;
            // Two hints on 0.9 accuracy give 22.4, 2.4 above the start.
            Assert.Equal(22.4, After(hints), 6);
            var abandoned = Result(1.0, 20, new SkillId("a.left"));
            abandoned.Outcome = ActivityOutcome.Abandoned;
            // An abandoned run at full accuracy rises by only 1.5 and records 0.0 as its
            // performance.
            Assert.Equal(21.5, After(abandoned), 6);
            // Seeds the skill at 98; a win at difficulty 500 must end at exactly 100.
            profile.GetOrCreate(new SkillId("a.top"), 98);
            Assert.Equal(100, After(Result(1.0, 500, new SkillId("a.top"))));

            Assert.True(profile.TryGet(new SkillId("a.left"), out var left));
            Assert.Equal(new[] { 0.0 }, left.RecentPerformance);
            // Confidence after the abandoned run is 0.03, against 0.12 after the full win.
            Assert.Equal(0.03, left.Confidence, 6);
            Assert.Equal(0.12, profile.Skills["a.win"].Confidence, 6);
            Assert.NotNull(profile.Skills["a.win"].LastAssessmentUtc);
        }

        [Fact]
        public void ProfileKeepsEachSkillAndSurvivesTheSave()
        {
            var engine = Engine();
            var profile = new LearnerProfile();
            // The first result counts for both skills and the second only for lectura.letras.
            engine.RecordResult(profile, Result(1.0, 20, new SkillId("lectura.letras"), Sums));
            engine.RecordResult(profile, Result(1.0, 20, new SkillId("lectura.letras")));

            Assert.False(profile.TryGet(new SkillId("ciencia"), out _));
            // GetOrCreate on an existing skill returns it unchanged, so the seed of 50 leaves its
            // two attempts.
            Assert.Equal(2, profile.GetOrCreate(new SkillId("lectura.letras"), 50).AttemptCount);
            // With 2 passed, only "lectura" is listed; "matematica", with one attempt, is not.
            Assert.Equal(new[] { "lectura" }, profile.PracticedDisciplines(2));

            // 008 StoryProgress keeps the profile in the save.
            var loaded = JsonConvert.DeserializeObject<LearnerProfile>(JsonConvert.SerializeObject(profile));
            Assert.Equal(new[] { "lectura", "matematica" }, new System.Collections.Generic.SortedSet<string>(loaded.PracticedDisciplines()));
            Assert.Equal(engine.Recommend(profile, Sums).Difficulty, engine.Recommend(loaded, Sums).Difficulty);
        }

        [Fact]
        public void RecommendReadsOnlyTheLatestResults()
        {
            var engine = Engine();
            var profile = new LearnerProfile();
            for (var i = 0; i < 3; i++) engine.RecordResult(profile, Result(0.0));
            for (var i = 0; i < 2; i++) engine.RecordResult(profile, Result(1.0));
            // After three losses and two wins the action is still Maintain; one more win turns it
            // to Increase.
            Assert.Equal(DifficultyAction.Maintain, engine.Recommend(profile, Sums).Action);
            engine.RecordResult(profile, Result(1.0));
            Assert.Equal(DifficultyAction.Increase, engine.Recommend(profile, Sums).Action);
            for (var i = 0; i < 10; i++) engine.RecordResult(profile, Result(1.0));
            // After 16 results the recent list holds exactly HistoryLength entries.
            Assert.Equal(SkillEstimate.HistoryLength, profile.Skills[Sums.Value].RecentPerformance.Count);
        }
    }
}
