/*
 * Connects the activity catalog, the minigame factory, the adaptive engine and the story progress
 * so that a player at a spot can open a minigame, play it and be scored on it. The constructor
 * loads likes and minigame stats from save storage. Start builds a session at the recommended
 * difficulty and gives the player's activity panel callbacks that lead back to Plan, Report and
 * the vote store. Report turns a finished or abandoned session into skill updates, stats, stars,
 * coins and a passed event. A place challenge chains fixed-length stages over the seat's starred
 * games through OpenStage and ReportStage, and each stage opens the next one through a callback.
 */
using System.Collections.Generic;
using System.IO;
using DralaRia.Core.Events;
using DralaRia.Core.Logging;
using DralaRia.Game.Player;
using DralaRia.Game.Story;
using DralaRia.Game.UI;
using DralaRia.Learning.Activities;
using DralaRia.Learning.Adaptive;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Games;
using DralaRia.MiniGames.Runtime;
using DralaRia.Persistence.Storage;
using DralaRia.Progression.Activities;
using DralaRia.Stats;
using UnityEngine;

namespace DralaRia.Game.Activities
{
    public sealed class ActivityService
    {
        /// <summary>
        /// How many distinct starred, playable games a place's spots must offer before its
        /// challenge opens.
        /// </summary>
        const int ChallengeMinimum = 3;
        /// <summary>
        /// Steps in every challenge stage. It is also the full score given to a passed stage whose
        /// game does not count steps.
        /// </summary>
        const int StageSteps = 4;
        /// <summary>
        /// Coins paid for a won challenge, and only when Record accepts the place's pass id.
        /// </summary>
        const int ChallengeReward = 20;
        /// <summary>
        /// Coins for each star gained above the seat's previous best.
        /// </summary>
        const int CoinsPerStar = 2;

        readonly MiniGames.Definitions.ActivityCatalog _catalog;
        readonly MiniGames.Runtime.MiniGameFactory _games;
        readonly IAdaptiveEngine _engine;
        readonly Story.StoryProgress _progress;
        readonly IEventBus _events;
        readonly ILog _log;
        readonly MinigameStatsRecorder _stats;

        /// <summary>
        /// Shared vote store. The constructor loads it from saves and hands it to the stats
        /// recorder, and the voting callbacks in Start read and write it.
        /// </summary>
        public GameVotes Votes { get; } = new GameVotes();

        public ActivityService(MiniGames.Definitions.ActivityCatalog catalog, MiniGames.Runtime.MiniGameFactory games,
            IAdaptiveEngine engine, Story.StoryProgress progress, IEventBus events, ILog log)
        {
            // A null catalog becomes an empty one, so every lookup below simply finds nothing.
            _catalog = catalog ?? new MiniGames.Definitions.ActivityCatalog();
            _games = games; _engine = engine; _progress = progress; _events = events; _log = log;
            // Votes and stats share one storage rooted in a "saves" folder under the persistent
            // data path.
            ISaveStorage storage = BrowserSaveStorage.Wrap(new FileSaveStorage(Path.Combine(Application.persistentDataPath, "saves")));
            new Story.GameVotesFile(storage, Votes, log).Load();
            // The recorder exists before its file loads, so Load has an object to fill.
            _stats = new MinigameStatsRecorder(Application.version, Votes, null);
            new Story.MinigameStatsFile(storage, _stats, log).Load();

            // A catalog entry that names a minigame unknown to the factory is only logged here;
            // HasActivity, Start and ChallengeGames refuse it later.
            foreach (ActivityDefinition definition in _catalog.All)
                if (!_games.Knows(definition.Game))
                    log.Warn($"Activity '{definition.Id}' uses an unknown minigame '{definition.Game}'.");
        }

        public MiniGames.Definitions.ActivityCatalog Catalog { get { return _catalog; } }
        public IMinigameStats Stats { get { return _stats; } }

        public bool Likes(string spotId, int seat)
        {
            ActivityDefinition definition;
            // False when the spot carries no activity; otherwise the seat's vote for that activity
            // id.
            return _catalog.TryGetForSpot(spotId, out definition) && Votes.Likes(seat, definition.Id);
        }

        public int Stars(string spotId, int seat)
        {
            ActivityDefinition definition;
            // Zero stars when the spot has no activity.
            return _catalog.TryGetForSpot(spotId, out definition) ? _progress.Activities.Standing(seat, definition.Id).BestStars : 0;
        }

        public bool HasActivity(string spotId)
        {
            ActivityDefinition definition;
            return _catalog.TryGetForSpot(spotId, out definition) && _games.Knows(definition.Game);
        }

        public bool IsPlayable(string activityId)
        {
            ActivityDefinition definition;
            // An id missing from the catalog counts as playable; only a catalogued activity whose
            // minigame is unknown gives false.
            return !_catalog.TryGet(activityId, out definition) || _games.Knows(definition.Game);
        }

        public bool IsUnlocked(string spotId, int seat)
        {
            ActivityDefinition definition;
            // A spot with no activity, or an activity with no prerequisite, is always unlocked.
            if (!_catalog.TryGetForSpot(spotId, out definition) || string.IsNullOrEmpty(definition.UnlockAfter)) return true;
            return _progress.Activities.HasPassed(seat, definition.UnlockAfter);
        }

        /// The title key of the game that must be passed first, or null.
        public string UnlockAfterTitleKey(string spotId)
        {
            ActivityDefinition definition;
            if (!_catalog.TryGetForSpot(spotId, out definition) || string.IsNullOrEmpty(definition.UnlockAfter)) return null;
            ActivityDefinition friend;
            // Also null when the prerequisite id is not itself in the catalog.
            return _catalog.TryGet(definition.UnlockAfter, out friend) ? friend.TitleKey : null;
        }

        /// Starts the game and lets it race another player who has the same game open.
        public bool Start(string spotId, LocalPlayer player, System.Collections.Generic.IReadOnlyList<LocalPlayer> players)
        {
            // The plain Start does all the checks, so the race is wired only once a session is
            // open.
            if (!Start(spotId, player)) return false;
            string gameId = player.Activity.Session.Definition.Id;
            // The rival is looked up inside the callback, not here, so each call searches the
            // players anew and sees who has the same activity open at that moment.
            player.Activity.EnableRace(player.Index, () =>
            {
                if (players == null) return null;
                foreach (LocalPlayer other in players)
                    if (other != null && other != player && other.Activity.IsOpen && other.Activity.Seat >= 0 && other.Activity.Session.Definition.Id == gameId)
                        return other.Activity;
                return null;
            });
            return true;
        }

        /// +1 harder / -1 easier, as the adaptive engine recommends; 0 otherwise.
        public int Trend(int seat, string activityId)
        {
            ActivityDefinition definition;
            // With no engine, or for an activity id missing from the catalog, the trend is 0.
            if (_engine == null || !_catalog.TryGet(activityId, out definition)) return 0;
            DifficultyRecommendation advice = _engine.Recommend(_progress.LearningFor(seat), ActivitySession.PrimarySkill(definition));
            return advice.Action == DifficultyAction.Increase ? 1 : advice.Action == DifficultyAction.Decrease ? -1 : 0;
        }

        public bool Start(string spotId, LocalPlayer player)
        {
            ActivityDefinition definition;
            // Returns false before any side effect when there is no player, no activity on the
            // spot, or a minigame the factory does not know.
            if (player == null || !_catalog.TryGetForSpot(spotId, out definition) || !_games.Knows(definition.Game)) return false;

            int seat = player.Index;
            // The difficulty is the engine's recommendation for the activity's primary skill,
            // taken from this seat's learning profile.
            double recommended = _engine.Recommend(_progress.LearningFor(seat), ActivitySession.PrimarySkill(definition)).Difficulty;
            // The seat's saved run length for this activity; Plan overwrites it when the player
            // picks another length.
            int length = _progress.Activities.RunLength(seat, definition.Id, 10);
            ActivityStanding standing = _progress.Activities.Standing(seat, definition.Id);

            MiniGames.Runtime.IMiniGame game = _games.Create(definition.Game);
            // A reflection game gets a history scoped to this seat and activity, so sayings
            // already offered are tracked across sessions in the activity record.
            if (game is ReflectionGame) ((ReflectionGame)game).UseHistory(new OfferedHistory(_progress.Activities, seat, definition.Id), new System.Random(System.Environment.TickCount));
            ActivitySession session = new ActivitySession(definition, game, recommended, System.Environment.TickCount, RunPlan.Overrides(length, standing.Level, standing.Pressure));
            // The bests from before this run are kept on the session, so Report pays only for
            // improvement.
            session.RecordBefore = standing.BestStreak; session.StarsBefore = standing.BestStars;

            string gameId = definition.Id;
            // Finishing routes to Report, choosing a length routes to Plan, and each round start
            // is counted in the stats. The standing's last correct and question counts are passed
            // along.
            player.Activity.Open(session, finished => Report(finished, seat),
                chosen => Plan(seat, gameId, chosen),
                standing.LastCorrect, standing.LastQuestions,
                started => _stats.RoundStarted(gameId));
            // Counts the opening itself, apart from the rounds started inside it.
            _stats.Opened(gameId);

            string tId = definition.Id;
            // The player is asked only when Votes.ShouldAsk agrees. A null answer records a skip
            // instead of a vote.
            player.Activity.EnableVoting(Votes.ShouldAsk(seat, tId),
                () => Votes.Likes(seat, tId),
                liked => { if (liked.HasValue) Votes.Vote(seat, tId, liked.Value); else Votes.Skip(seat, tId); });

            return true;
        }

        /// <summary>The open games a place's spots carry that this seat has already starred.</summary>
        public List<string> ChallengeGames(IReadOnlyList<string> spotIds, int seat)
        {
            // Gives an empty list, never null, when spotIds is null.
            var offered = new List<string>();
            if (spotIds == null) return offered;
            foreach (string spotId in spotIds)
            {
                ActivityDefinition definition;
                if (spotId == null || !_catalog.TryGetForSpot(spotId, out definition)) continue;
                if (!_games.Knows(definition.Game)) continue; // only the open games
                if (_progress.Activities.Standing(seat, definition.Id).BestStars <= 0) continue;
                // Duplicates collapse. For example, spots A, B and C that all carry activity X add
                // X once, so they count as one game toward the minimum.
                if (!offered.Contains(definition.Id)) offered.Add(definition.Id);
            }
            return offered;
        }

        /// <summary>True when this seat may run the place's challenge — three open games starred.</summary>
        public bool ChallengeOpen(IReadOnlyList<string> spotIds, int seat)
        {
            // With a minimum of 3, two starred games keep the challenge closed and three open it.
            return ChallengeGames(spotIds, seat).Count >= ChallengeMinimum;
        }

        /// <summary>True when this seat has won the place's cup.</summary>
        public bool ChallengeWon(string place, int seat)
        {
            // The cup is stored as a pass under an id derived from the place, beside ordinary
            // activity passes.
            return _progress.Activities.HasPassed(seat, ChallengeRun.PassId(place));
        }

        /// <summary>Runs the challenge over the seat's starred open games, picked in a scrambled order.</summary>
        public bool StartChallenge(string place, IReadOnlyList<string> spotIds, LocalPlayer player)
        {
            if (player == null) return false;
            // Pick gets fresh tick-seeded randomness, so each start scrambles the order anew. A
            // null result opens nothing and returns false.
            var games = ChallengeRun.Pick(ChallengeGames(spotIds, player.Index), new System.Random(System.Environment.TickCount));
            if (games == null) return false;
            OpenStage(new ChallengeRun(place, games), spotIds, player);
            return true;
        }

        /// <summary>One stage: the adaptive picks the level, exactly as for any game. When the run
        /// is done the challenge starts over; otherwise the next stage opens.</summary>
        void OpenStage(ChallengeRun challenge, IReadOnlyList<string> spotIds, LocalPlayer player)
        {
            ActivityDefinition definition;
            // If the current id is not in the catalog, no stage opens and no continuation is set.
            if (!_catalog.TryGet(challenge.Current, out definition)) return;
            int seat = player.Index;
            double recommended = _engine.Recommend(_progress.LearningFor(seat), ActivitySession.PrimarySkill(definition)).Difficulty;
            ActivityStanding standing = _progress.Activities.Standing(seat, definition.Id);
            // A stage uses the fixed StageSteps length instead of the seat's saved run length, at
            // the seat's stored level and pressure.
            ActivitySession session = new ActivitySession(definition, _games.Create(definition.Game), recommended, System.Environment.TickCount,
                RunPlan.Overrides(StageSteps, standing.Level, standing.Pressure));
            session.RecordBefore = standing.BestStreak; session.StarsBefore = standing.BestStars;
            // A challenge stage has no length chooser, no previous score and no round-start stats
            // hook.
            player.Activity.Open(session, finished => ReportStage(challenge, finished, seat), null, 0, 0, null);
            // This callback is the only way the chain moves on. A finished challenge restarts with
            // a newly scrambled run; otherwise the next stage opens on the same ChallengeRun.
            player.Activity.EnableChallenge(challenge, () =>
            {
                if (challenge.Done) StartChallenge(challenge.Place, spotIds, player);
                else OpenStage(challenge, spotIds, player);
            });
        }

        void ReportStage(ChallengeRun challenge, ActivitySession session, int seat)
        {
            // Every stage result, finished or not, feeds the engine, and one event is published
            // for each skill update it returns.
            foreach (SkillUpdate update in _engine.RecordResult(_progress.LearningFor(seat), session.BuildResult()))
                _events.Publish(new SkillUpdatedEvent(update.Skill, update.Before, update.After));

            // Only a finished stage scores toward the challenge.
            if (!session.IsFinished) return;
            // Step games score their correct steps. Other games score 4 when passed and 0 when
            // not.
            challenge.StageFinished(session.Game is IStepRun step ? step.CorrectSteps : (session.Game.Passed ? StageSteps : 0));
            // Coins are paid only when the run is won and Record returns true for the place's pass
            // id.
            if (!challenge.Won || !_progress.Activities.Record(seat, ChallengeRun.PassId(challenge.Place))) return;
            challenge.CoinsWon = ChallengeReward;
            _progress.Work.Earn(ChallengeReward);
        }

        Dictionary<string, double> Plan(int seat, string activityId, int questions)
        {
            // Persist the length they asked for.
            _progress.Activities.SetRunLength(seat, activityId, questions);
            ActivityStanding standing = _progress.Activities.Standing(seat, activityId);
            // Overrides for the chosen length at the seat's stored level and pressure, handed back
            // to the panel that asked for them.
            return RunPlan.Overrides(questions, standing.Level, standing.Pressure);
        }

        void Report(ActivitySession session, int seat)
        {
            // Built once and reused for the engine, the stats and the debug log.
            ActivityResult result = session.BuildResult();

            // A reflection is no test of a skill, so it cannot raise or lower one — but
            // what the adaptive engine does not count still reaches the player's stats.
            if (!(session.Game is ReflectionGame))
            {
            foreach (SkillUpdate update in _engine.RecordResult(_progress.LearningFor(seat), result))
                _events.Publish(new SkillUpdatedEvent(update.Skill, update.Before, update.After));
            }

            // A pass needs a finished session, so a Passed flag on an abandoned session does not
            // count.
            bool passed = session.IsFinished && session.Game.Passed;
            IStepRun step = session.Game as IStepRun;
            // Level 0 is recorded for games without steps and for step games where no step was
            // answered.
            int level = (step != null && step.StepsAnswered > 0) ? step.Level : 0;
            // Only a Completed outcome counts as a finished round with its pass flag; every other
            // outcome counts as abandoned.
            if (result.Outcome == ActivityOutcome.Completed) _stats.RoundFinished(session.Definition.Id, passed, result.DurationSeconds, level);
            else _stats.RoundAbandoned(session.Definition.Id, result.DurationSeconds, level);

            // Standing, stars and coins change only for step games with at least one answered
            // step.
            if (step != null && step.StepsAnswered > 0)
            {
                // The best streak never drops: it is the largest of the stored best, the best
                // before this run and this run's best.
                int streakBest = Mathf.Max(_progress.Activities.Standing(seat, session.Definition.Id).BestStreak,
                                           Mathf.Max(session.RecordBefore, session.BestStreak));
                int starBest = Mathf.Max(_progress.Activities.Standing(seat, session.Definition.Id).BestStars, session.StarsBefore);
                // Stars never fall below the prior best. Example: with a best of 1, a run worth 3
                // gives 3 stars and 2 × 2 = 4 coins, while a run worth 0 keeps 1 star and pays 0.
                int stars = Mathf.Max(starBest, ActivityStanding.StarsFor(step.CorrectSteps, step.Steps, step.PassCorrect, passed));
                // Coins are paid only for the stars gained over the best so far.
                session.CoinsWon = (stars - starBest) * CoinsPerStar;
                _progress.Work.Earn(session.CoinsWon);
                // The new standing holds this run's level, pressure and scores together with the
                // non-decreasing bests.
                ActivityStanding record = new ActivityStanding(step.Level, step.Pressure, step.CorrectSteps, step.StepsAnswered, streakBest, stars);
                session.StarsBefore = stars; // so a chained second round banks only its NEW stars
                _progress.Activities.SetStanding(seat, session.Definition.Id, record);
                // Replans the session with the same step count, at the level and pressure the game
                // ended on.
                session.Replan(RunPlan.Overrides(step.Steps, step.Level, step.Pressure));
            }
            if (passed)
            {
                // Record runs on every pass, and the event carries the definition's mission
                // signal.
                _progress.Activities.Record(seat, session.Definition.Id);
                _events.Publish(new ActivityPassedEvent(seat, session.Definition.Id, session.Definition.MissionSignal));
            }

            // Only debug builds write this summary.
            if (Debug.isDebugBuild) _log.Info($"Activity {result.ActivityId}: {result.Outcome}, passed {session.Game.Passed}, accuracy {result.Accuracy:0.00}, difficulty {result.Difficulty:0}.");
        }

        /// <summary>Hands the reader a seat's book: a saying is not offered again until the
        /// book runs out, and the book is kept in the seat's activity record.</summary>
        sealed class OfferedHistory : IReflectionHistory
        {
            /// <summary>
            /// Each member forwards to the seat's activity record under this activity id; the class
            /// keeps no offers of its own.
            /// </summary>
            readonly ActivityRecord _record;
            readonly int _seat;
            readonly string _activityId;

            public OfferedHistory(ActivityRecord record, int seat, string activityId)
            {
                _record = record; _seat = seat; _activityId = activityId;
            }

            public bool WasOffered(string key) { return _record.WasOffered(_seat, _activityId, key); }
            public void Offered(string key) { _record.Offer(_seat, _activityId, key); }
            public void StartOver() { _record.ForgetOffered(_seat, _activityId); }
        }
    }
}
