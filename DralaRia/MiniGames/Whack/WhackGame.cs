using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Catch;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Whack
{
    /// <summary>
    /// Whack-a-mole over catch rounds. The level comes from <see cref="LimitFinder"/>, and prompts
    /// pop up in a nine-hole grid. The player hits the right ones and leaves the rest.
    ///
    /// A mole comes up every <see cref="GapSeconds"/> and stays up for <see cref="UpSeconds"/>.
    /// Hitting a wrong one ends the round, and <see cref="Mistake"/> keeps that hole on screen.
    ///
    /// The game gets faster after each right round and slower after each miss (<see cref="Pace"/>).
    /// At the top levels a round also runs on a clock.
    /// </summary>
    public sealed class WhackGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
    {
        public enum Step { Waiting, Hitting, Right, Wrong, Done }

        public const int Holes = 9;
        public const int Columns = 3;

        /// <summary>How long a right round shows every hole it cleared, before the next comes.</summary>
        public const double RightPause = 0.9;
        /// <summary>How long a wrong round stays up to be studied - the holes still full when it ends.</summary>
        public const double WrongPause = 2.6;

        /// <summary>How much longer a mole stays up when the round's prompts are wide.</summary>
        public const double WideStay = 2.2;

        public const double FirstPace = 1.4;
        public const double QuickestPace = 0.8;
        public const double SlowestPace = 2.0;

        /// <summary>The clock's base time for a round at the top levels.</summary>
        private const double TopClock = 25.0;

        private readonly CatchMaker _maker;

        private MiniGameSetup _setup;
        private Random _random;
        private LimitFinder _finder;
        private int _passCorrect;
        private int _maxLevel;
        private double _timer;
        private double _spawn;

        /// <summary>The nine holes: which prompt each is holding and how long that hole has been up.</summary>
        public Mole[] Moles { get; } = new Mole[Holes];
        public List<bool> Hit { get; } = new List<bool>();

        /// <summary>The hole the cursor is on, left to right, top to bottom.</summary>
        public int Selected { get; private set; } = 4;

        /// <summary>The hole that was hit with a wrong answer; -1 otherwise.</summary>
        public int Mistake { get; private set; } = -1;

        /// <summary>The current rhythm, a multiplier on every gap and stay: smaller after a right
        /// round, larger after a miss.</summary>
        public double Pace { get; private set; } = FirstPace;

        public WhackGame(string kind, CatchMaker maker)
        {
            Kind = kind ?? throw new ArgumentNullException(nameof(kind));
            _maker = maker ?? throw new ArgumentNullException(nameof(maker));
        }

        public string Kind { get; }
        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }
        public Step Current { get; private set; }

        /// <summary>The round in play: its prompt, counter and every hole's prompt and fact.</summary>
        public CatchRound Round { get; private set; }

        /// <summary>Shown on the counter, top left.</summary>
        public string PromptKey
        {
            get
            {
                // Only keys under "catch." are renamed; a key like "catch.count" is shown as
                // "whack.count", and any other key passes through unchanged.
                if (Round?.PromptKey == null || !Round.PromptKey.StartsWith("catch.", StringComparison.Ordinal))
                    return Round?.PromptKey;
                return "whack." + Round.PromptKey.Substring("catch.".Length);
            }
        }

        /// <summary>Seconds spent hitting in the current round.</summary>
        public double Elapsed { get; private set; }

        public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;

        public void EndAnswerPause()
        {
            // Zeroing the timer lets the next Tick move on at once instead of waiting out the rest
            // of the wrong pause.
            if (ShowingAnswer) _timer = 0;
        }

        /// <summary>The miss's fact, shown by the board - which hole it was is <see cref="Mistake"/>.</summary>
        public string WhyKey => Current == Step.Wrong ? Round?.WhyKey : null;

        /// <inheritdoc cref="CatchRound.WhyArgs"/>
        public string[] WhyArgs => Round?.WhyArgs ?? Array.Empty<string>();

        /// <summary>A round's full clock and what is left on it; 0 off the game's top levels.
        /// See <see cref="Squeeze"/>.</summary>
        public double TimeLimit { get; private set; }
        public double TimeLeft { get; private set; }

        /// <summary>The round being answered, 1..<see cref="Steps"/>.</summary>
        public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);
        /// <summary>How many rounds the run has.</summary>
        public int Steps => _finder.TotalSteps;
        public int StepsAnswered => _finder.Step;

        /// <summary>Rounds passed so far.</summary>
        public int CorrectSteps => _finder.Correct;

        /// <summary>How many passed rounds pass the game.</summary>
        public int PassCorrect => _passCorrect;
        public int Level => _finder.Level;
        public int Pressure => _finder.Pressure;

        /// <summary>How many hits the round still needs: right items that have not been hit.</summary>
        public int Left
        {
            get
            {
                var n = 0;
                for (var i = 0; i < Round.Fish.Count; i++)
                    if (Round.Fish[i].Good && !Hit[i]) n++;
                return n;
            }
        }

        /// <summary>A mole's full stay at a level and pace.</summary>
        public static double UpSeconds(int level, double pace)
            => Math.Max(1.0, (WrongPause - 0.15 * (Math.Max(1, level) - 1)) * pace);

        /// <summary>The pause between one mole going up and the next.</summary>
        public static double GapSeconds(int level, double pace)
            => Math.Max(0.35, (RightPause - 0.05 * (Math.Max(1, level) - 1)) * pace);

        /// <summary>How many moles may be up at once: two up to level 3, three above.</summary>
        public static int MostUp(int level)
            => level <= 3 ? 2 : 3;

        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new ArgumentNullException(nameof(setup));
            _random = new Random(setup.Seed);
            _maxLevel = setup.GetInt("maxLevel", _maker.Levels, 1, _maker.Levels);
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");

            var steps = _setup.GetInt("steps", 10, 1, 100);
            // The pass mark is capped at the step count, so a run can always pass with every round
            // right.
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
            _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel,
                Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
                steps, _setup.GetInt("searchSteps", 5, 0, 100),
                _setup.GetInt("pushEvery", 3, 2, 100),
                _setup.GetInt("searchStep", 1, 1, 10));

            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Waiting;
            // Pace goes back to its start on every reset, so a new run never inherits a previous
            // run's speed.
            Pace = FirstPace;
            NewRound();
        }

        public void StartGame()
        {
            if (State != MiniGameState.Ready) return;
            State = MiniGameState.Playing;
            Begin();
        }

        public void PauseGame() { if (State == MiniGameState.Playing) State = MiniGameState.Paused; }
        public void ResumeGame() { if (State == MiniGameState.Paused) State = MiniGameState.Playing; }

        public void Abandon()
        {
            if (State != MiniGameState.Finished) Finish(false);
        }

        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing) return;

            switch (Current)
            {
                case Step.Hitting:
                    Elapsed += seconds;

                    // Moles go down once their stay is over.
                    for (var i = 0; i < Holes; i++)
                    {
                        var mole = Moles[i];
                        if (mole == null) continue;
                        mole.Age += seconds;
                        // A mole whose stay runs out simply goes down; leaving a right one unhit
                        // costs nothing but time.
                        if (mole.Age >= mole.Up) Moles[i] = null;
                    }

                    _spawn -= seconds;
                    // The next spawn is timed with the pace at that moment, so a pace change shows
                    // from the following mole on.
                    if (_spawn <= 0) { Spawn(); _spawn = GapSeconds(_finder.Level, Pace); }

                    // Rounds without a clock never end by time; they end only by a hit.
                    if (TimeLimit <= 0) return;

                    TimeLeft = Math.Max(0, TimeLeft - seconds);
                    // Running out of time counts as a miss, without setting Mistake, so no hole is
                    // marked.
                    if (TimeLeft <= 0) { Record(false); return; }
                    break;

                case Step.Right:
                case Step.Wrong:
                    _timer -= seconds;
                    // Only once the pause runs out does the run either end or draw the next round,
                    // so the last round's colours stay up for its full pause before the game
                    // finishes.
                    if (_timer <= 0) { if (_finder.IsDone) Finish(_finder.Correct >= _passCorrect); else { NewRound(); Begin(); } }
                    break;
            }
        }

        /// <summary>Move the cursor between holes. Holds at each edge.</summary>
        public void Move(int dx, int dy)
        {
            if (State != MiniGameState.Playing || Current != Step.Hitting) return;
            // Math.Sign keeps a move to one hole per call, however large dx or dy is, and each
            // axis is clamped to 0..2 rather than wrapping.
            var column = Math.Max(0, Math.Min(Columns - 1, Selected % Columns + Math.Sign(dx)));
            var row = Math.Max(0, Math.Min(Columns - 1, Selected / Columns + Math.Sign(dy)));
            Selected = row * Columns + column;
        }

        /// <summary>Hit the hole under the cursor; null if nothing is up there (or in any state but Hitting).</summary>
        public bool? WhackSelected() => Whack(Selected);

        /// <summary>True if the last right one was hit; false if a wrong one was hit - either way
        /// the round is over. Null if the round goes on or the hit changed nothing.</summary>
        public bool? Whack(int hole)
        {
            if (State != MiniGameState.Playing || Current != Step.Hitting || hole < 0 || hole >= Holes) return null;

            var mole = Moles[hole];
            if (mole == null) return null;

            // A wrong hit leaves that mole in its hole, so the board still shows what was hit
            // during the wrong pause.
            if (!Round.Fish[mole.Item].Good)
            {
                Mistake = hole;
                Record(false);
                return false;
            }

            Hit[mole.Item] = true;
            Moles[hole] = null;
            // The round is won only when every right item has been hit once; hitting the last one
            // ends it even with wrong moles still up.
            if (Left > 0) return null;
            Record(true);
            return true;
        }

        public MiniGameScore GetScore()
        {
            var steps = _finder.Step;
            return new MiniGameScore(
                steps == 0 ? 0 : (double)_finder.Correct / steps, steps - _finder.Correct,
                0, 0, null, steps > 0 ? _finder.LimitShare : -1);
        }

        private void Spawn()
        {
            var empty = new List<int>();
            var up = new HashSet<int>();
            for (var i = 0; i < Holes; i++)
                if (Moles[i] == null) empty.Add(i); else up.Add(Moles[i].Item);
            // Nothing spawns when the grid is full or the level's cap of moles is already up; the
            // timer still restarts.
            if (empty.Count == 0 || up.Count >= MostUp(_finder.Level)) return;

            // Items already in a hole and items already hit are not offered again.
            var right = new List<int>();
            var wrong = new List<int>();
            for (var i = 0; i < Round.Fish.Count; i++)
            {
                // Skipping items already up means one prompt is never in two holes at once.
                if (up.Contains(i) || Hit[i]) continue;
                (Round.Fish[i].Good ? right : wrong).Add(i);
            }
            if (right.Count == 0 && wrong.Count == 0) return;

            // A coin toss between right and wrong items, while both are left.
            var pool = wrong.Count == 0 || (right.Count > 0 && _random.Next(2) == 0) ? right : wrong;
            var mole = empty[_random.Next(empty.Count)];
            Moles[mole] = new Mole
            {
                Item = pool[_random.Next(pool.Count)],
                Up = UpSeconds(_finder.Level, Pace) * (Round.Wide ? WideStay : 1),
            };
        }

        private void Record(bool right)
        {
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            _timer = right ? RightPause : WrongPause;

            // A good run makes the game quicker, a miss gives the player room back.
            Pace = right ? Math.Max(QuickestPace, Pace * 0.88) : Math.Min(SlowestPace, Pace * 1.2);
        }

        private void NewRound()
        {
            Round = _maker.Make(_finder.Level, _random);
            // A round must hold at least two items with one right one, or it could never be won.
            if (Round.Fish.Count < 2 || !Round.Fish.Exists(f => f.Good))
                throw new InvalidOperationException("A round needs something to hit and something to leave.");

            Hit.Clear();
            // Hit runs parallel to Round.Fish, one flag per item, and must be rebuilt for each
            // round.
            for (var i = 0; i < Round.Fish.Count; i++) Hit.Add(false);
            Array.Clear(Moles, 0, Holes);
            Mistake = -1;
            Elapsed = 0;
        }

        private void Begin()
        {
            Current = Step.Hitting;
            // The first mole of a round comes 1.2 seconds in, whatever the pace.
            _spawn = 1.2;
            // The clock is worked out once at the start of each round from the pressure at that
            // moment.
            TimeLimit = Squeeze.Clocked(_finder.Level, _maxLevel) ? Squeeze.Answer(TopClock, _finder.Pressure) : 0;
            TimeLeft = TimeLimit;
        }

        private void Finish(bool passed)
        {
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Step.Done;
        }
    }
}
