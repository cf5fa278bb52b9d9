using System;
using System.Collections.Generic;
using DralaRia.Learning.Activities;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Runtime
{
    /// <summary>
    /// Links one catalog activity with one playable mini-game.
    /// </summary>
    public sealed class ActivitySession
    {
        private double _playedSeconds;
        private bool _abandoned;
        private readonly int _seed;
        private IDictionary<string, double> _nextOverrides;
        private int _seenAnswered;
        private int _seenCorrect;
        private int _streak;
        private int _lostInARow;

        /// <summary>
        /// Creates a session for one activity.
        /// </summary>
        /// <param name="definition">Activity definition.</param>
        /// <param name="game">Game to run.</param>
        /// <param name="recommendedDifficulty">Adaptive difficulty.</param>
        /// <param name="seed">Seed for stimulus generation.</param>
        /// <param name="overrides">Tuning taken from the account.</param>
        public ActivitySession(
            ActivityDefinition definition,
            IMiniGame game,
            double recommendedDifficulty,
            int seed,
            IDictionary<string, double> overrides = null)
        {
            Definition = definition ?? throw new ArgumentNullException(nameof(definition));
            Game = game ?? throw new ArgumentNullException(nameof(game));
            var range = definition.Difficulty ?? new DifficultyRange();
            // A missing range falls back to a default DifficultyRange rather than failing.
            Difficulty = Math.Max(range.Min, Math.Min(range.Max, recommendedDifficulty));
            _seed = seed;
            Game.Initialize(Setup(overrides));
        }

        /// <summary>
        /// Takes new limits for the next attempt - a finished run is not changed.
        /// </summary>
        public void Replan(IDictionary<string, double> overrides) => _nextOverrides = overrides;

        /// <summary>
        /// Replans the attempt in progress, right now, instead of waiting for the next attempt.
        /// </summary>
        public void Reconfigure(IDictionary<string, double> overrides)
        {
            Game.Initialize(Setup(overrides));
            _nextOverrides = null;
        }

        /// <summary>
        /// Activity definition.
        /// </summary>
        public ActivityDefinition Definition { get; }

        /// <summary>
        /// Running game.
        /// </summary>
        public IMiniGame Game { get; }

        /// <summary>
        /// Recommended difficulty level.
        /// </summary>
        public double Difficulty { get; }

        /// <summary>
        /// Whether the game has finished.
        /// </summary>
        public bool IsFinished => Game.State == MiniGameState.Finished;

        /// <summary>
        /// The record before this run, as set by the host.
        /// </summary>
        public int RecordBefore { get; set; }
        /// <summary>Stars held before this run.</summary>
        public int StarsBefore { get; set; }
        /// <summary>Coins this run was worth, as it was scored.</summary>
        public int CoinsWon { get; set; }

        /// <summary>Coins paid per star.</summary>
        public const int CoinsPerStar = 2;

        /// <summary>Longest run of steps answered right in this attempt so far.</summary>
        public int BestStreak
        {
            get { Observe(); return _bestStreak; }
        }
        private int _bestStreak;
        /// <summary>
        /// Shortest streak that counts as a record.
        /// </summary>
        public const int MinRecord = 3;

        /// <summary>The record counts when the streak is long enough and beats the one before.</summary>
        public bool IsNewRecord => BestStreak >= MinRecord && BestStreak > RecordBefore;

        /// <summary>
        /// Correct answers the next attempt needs: one answer fewer after every lost run in a row.
        /// </summary>
        public int NextPassCorrect
        {
            get
            {
                if (!(Game is IStepRun timed)) return 0;
                // A run that has just been lost counts ahead of Retry, so the screen can show the
                // eased mark before the next attempt starts.
                int lost = IsFinished && !Game.Passed ? _lostInARow + 1 : _lostInARow;
                return EasedPassMark(timed.Steps, lost);
            }
        }

        /// <summary>
        /// The pass mark for the given steps, lowered by one for each lost run in a row, but never
        /// below a third of the steps.
        /// </summary>
        public static int EasedPassMark(int steps, int lostInARow)
        {
            int actual = RunPlan.PassMark(steps);
            // The floor is a third of the steps rounded up, at least one; for 10 steps it is 4.
            int band = Math.Max(1, (steps + 2) / 3);
            // If the normal mark is already below the floor it stays; so for 10 steps with mark 7
            // and two lost runs the result is 5, and never below 4.
            return Math.Max(Math.Min(actual, band), actual - Math.Max(0, lostInARow));
        }

        /// <summary>
        /// Skill the activity practices.
        /// </summary>
        /// <param name="definition">Activity.</param>
        /// <returns>Primary skill.</returns>
        public static Learning.Skills.SkillId PrimarySkill(ActivityDefinition definition)
        {
            return new Learning.Skills.SkillId(definition.Skills[0].Id);
        }

        /// <summary>
        /// Interpolates the tuning values. <paramref name="difficulty"/> is read on a
        /// 0 to 100 scale.
        /// </summary>
        public static Dictionary<string, double> Tune(ActivityDefinition definition, double difficulty)
        {
            double f = Math.Max(0, Math.Min(1, difficulty / 100.0));
            var result = new Dictionary<string, double>(StringComparer.Ordinal);
            if (definition.Tuning == null) return result;
            // Each tuning pair runs from its easy value at difficulty 0 to its hard value at 100;
            // a 10 to 30 pair at 25 gives 15.
            foreach (var pair in definition.Tuning) result[pair.Key] = pair.Value[0] + (pair.Value[1] - pair.Value[0]) * f;
            return result;
        }

        private MiniGameSetup Setup(IDictionary<string, double> overrides)
        {
            var values = Tune(Definition, Difficulty);
            if (overrides != null) foreach (var pair in overrides) values[pair.Key] = pair.Value;
            // Attempt n uses seed + n - 1, so every retry draws a different code sequence while
            // staying reproducible.
            return new MiniGameSetup(Difficulty, values, _seed + _attempts - 1);
        }

        /// <summary>
        /// Advances the game and reads the stopwatch from it.
        /// </summary>
        public void Tick(double seconds)
        {
            if (Game.State == MiniGameState.Playing) _playedSeconds += seconds;
            // Observing before the tick as well keeps a reset made by the host out of this tick's
            // counts.
            Observe();
            Game.Tick(seconds);
            Observe();
        }

        // Counts the steps answered since the last look. Fewer steps than were already seen
        // means the game restarted, so the counters restart with it.
        private void Observe()
        {
            if (!(Game is IStepRun timed)) return;
            int answered = timed.StepsAnswered, correct = timed.CorrectSteps;
            // Counts that went down mean a reset or re-initialise, so the streak starts over
            // rather than going negative.
            if (answered < _seenAnswered || correct < _seenCorrect) _seenAnswered = _seenCorrect = _streak = 0;
            int done = answered - _seenAnswered;
            int right = correct - _seenCorrect;
            if (done <= 0) return;
            // When several steps arrive in one look and are mixed, their order is unknown; the
            // streak is taken as 1 if any were right.
            _streak = right == done ? _streak + right : right == 0 ? 0 : 1;
            if (_streak > _bestStreak) _bestStreak = _streak;
            _seenAnswered = answered;
            _seenCorrect = correct;
        }

        /// <summary>
        /// Starts another attempt of the same activity with a new
        /// seed: a retry is not the same game played again.
        /// </summary>
        public void Retry()
        {
            Observe();
            RecordBefore = Math.Max(RecordBefore, _bestStreak);
            // The pass mark eases once per lost run, not per call.
            _lostInARow = IsFinished && !Game.Passed ? _lostInARow + 1 : 0;
            _seenAnswered = _seenCorrect = _streak = _bestStreak = 0;
            if (_nextOverrides != null)
            {
                // Only the next attempt is changed; after lost runs its pass mark is eased.
                var next = new Dictionary<string, double>(_nextOverrides, StringComparer.Ordinal);
                // The eased mark is only written when the overrides name a step count, since the
                // mark depends on it.
                if (_lostInARow > 0 && next.TryGetValue("steps", out double planned))
                    next["passCorrect"] = EasedPassMark((int)Math.Round(planned), _lostInARow);
                Game.Initialize(Setup(next));
                _nextOverrides = null;
            }
            else Game.ResetGame();
            _abandoned = false;
            _playedSeconds = 0;
            // The seed for the next Setup uses this count, so it is raised only after the new game
            // has been initialised.
            _attempts++;
        }
        private int _attempts = 1;

        /// <summary>
        /// Marks the current attempt as abandoned without judging it pass or fail.
        /// </summary>
        public void Abandon()
        {
            if (IsFinished) return;
            _abandoned = true;
            Game.Abandon();
        }

        /// <summary>
        /// Builds the activity result from the game score.
        /// </summary>
        public ActivityResult BuildResult()
        {
            MiniGameScore score = Game.GetScore();
            var range = Definition.Difficulty ?? new DifficultyRange();
            var result = new ActivityResult
            {
                ActivityId = Definition.Id,
                // A game that knows its own limit supplies it as a share of the range; otherwise the
                // level the run was played at is reported.
                Difficulty = score.LimitShare >= 0
                    ? range.Min + (range.Max - range.Min) * score.LimitShare : Difficulty,
                Outcome = IsFinished && !_abandoned ? ActivityOutcome.Completed : ActivityOutcome.Abandoned,
                Accuracy = score.Accuracy,
                DurationSeconds = _playedSeconds,
                Errors = score.Errors,
                Attempts = _attempts,
                HintsUsed = score.HintsUsed,
                Repetitions = score.Repetitions,
                ErrorTypes = new List<string>(score.ErrorTypes)
            };
            foreach (var skill in Definition.Skills) result.Skills.Add(new SkillWeight(new Learning.Skills.SkillId(skill.Id), skill.Weight));
            return result;
        }
    }

}
