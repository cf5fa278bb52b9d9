/*
 * Runs an ActivitySession around the quick-math choice game, created by the shared factory as
 * Session shows. Answer ticks the session until the game asks, answers right or wrong, and ticks
 * once more. The tests then check what BuildResult reports and how a lost run sets the retry's
 * pass mark.
 */
using System.Collections.Generic;
using DralaRia.Learning.Activities;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Runtime;
using Xunit;

namespace DralaRia.Tests.MiniGames
{
    public class ActivitySessionTests
    {
        /// <summary>
        /// One skill with weight 0.5 and a difficulty range of 10 to 50.
        /// </summary>
        static readonly ActivityDefinition Activity = new ActivityDefinition
        {
            Id = "market_sums", Game = "q.quick_math",
            Skills = { new ActivitySkill { Id = "math.addition", Weight = 0.5 } },
            Difficulty = new DifficultyRange { Min = 10, Max = 50 },
        };

        /// <summary>A session started as 008's ActivityService starts one: the game from the factory, the run plan's overrides.</summary>
        static ActivitySession Session(int length)
        {
            var factory = Minis.Factory();
            Assert.True(factory.Knows(Activity.Game));
            // RunPlan.Overrides(length) sets how many questions the run has.
            var session = new ActivitySession(Activity, factory.Create(Activity.Game), 80, 42, RunPlan.Overrides(length));
            session.Game.StartGame();
            return session;
        }

        static void Answer(ActivitySession session, bool right)
        {
            var game = (ChoiceGame)session.Game;
            while (game.Current != ChoiceGame.Step.Asking) session.Tick(0.1);
            Assert.Equal(right, QuestionGamesTests.Answer(game, right));
            session.Tick(0.1);
        }

        [Fact]
        public void AFinishedRunIsReportedWithItsScoreSkillsAndTheLevelReached()
        {
            var session = Session(2);
            // The session's difficulty is expected at 50, the top of the range.
            Assert.Equal(50, session.Difficulty);
            Answer(session, true);
            // One right and one wrong out of two gives accuracy 0.5 and one error, and the run
            // still counts as passed.
            Answer(session, false);
            while (!session.IsFinished) session.Tick(0.1);

            var result = session.BuildResult();
            Assert.Equal("market_sums", result.ActivityId);
            Assert.Equal(ActivityOutcome.Completed, result.Outcome);
            Assert.True(session.Game.Passed);
            Assert.Equal(0.5, result.Accuracy);
            Assert.Equal(1, result.Errors);
            Assert.InRange(result.Difficulty, 10, 50);
            Assert.True(result.DurationSeconds > 0);
            // The result's only skill keeps its 0.5 weight.
            Assert.Equal(new SkillWeight(new DralaRia.Learning.Skills.SkillId("math.addition"), 0.5), Assert.Single(result.Skills));
        }

        [Fact]
        public void ALostRunEasesTheRetrysPassMarkAndAnAbandonedRunIsReportedSo()
        {
            var session = Session(6);
            // Six wrong answers lose the run and must make the next pass mark 2 right answers.
            for (int i = 0; i < 6; i++) Answer(session, false);
            while (!session.IsFinished) session.Tick(0.1);
            Assert.False(session.Game.Passed);
            Assert.Equal(2, session.NextPassCorrect);

            // After Replan and Retry the new game's IStepRun.PassCorrect carries that 2.
            session.Replan(RunPlan.Overrides(6));
            session.Retry();
            Assert.Equal(2, ((IStepRun)session.Game).PassCorrect);
            session.Game.StartGame();
            // Abandoning the started retry reports Abandoned with 2 attempts, the lost run and the
            // retry.
            session.Abandon();
            var result = session.BuildResult();
            Assert.Equal(ActivityOutcome.Abandoned, result.Outcome);
            Assert.Equal(2, result.Attempts);
        }
    }
}
