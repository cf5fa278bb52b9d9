using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Link
{
    /// <summary>
    /// A joining game: each round deals terms and their matches, and the player joins every term to its
    /// match. The level follows the limit finder, and the game is passed with enough right rounds.
    /// </summary>
    /// <remarks>A round is joined one pair at a time: a term from one side, then one from the other. The
    /// first wrong join ends the round.</remarks>
    public sealed class LinkGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
    {
        /// <summary>Seconds a right round is held before the next one opens.</summary>
        public const double RightPause = 0.9;
        /// <summary>Seconds a wrong round is held before the next one opens.</summary>
        public const double WrongPause = 2.6;

        /// <summary>Seconds for joining a round before the squeeze shortens them.</summary>
        private const double TopClock = 30;

        /// <summary>Seconds a round must be studied before the study can be cut short.</summary>
        public const double ShortestStudy = 1;

        public LinkGame(string kind, LinkMaker maker, string whyKey)
        {
            Kind = kind ?? throw new ArgumentNullException(nameof(kind));
            _maker = maker ?? throw new ArgumentNullException(nameof(maker));
            _whyKey = whyKey;   // optional: the why used when the maker gives none
        }

        private readonly LinkMaker _maker;
        private readonly string _whyKey;
        private MiniGameSetup _setup;
        private Random _random;
        private LimitFinder _finder;
        private int _passCorrect, _maxLevel;
        private double _timer;

        public string Kind { get; }
        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }

        /// <summary>Where the game is: waiting to start, studying or joining a round, holding a right or
        /// wrong round, or done.</summary>
        public enum Step { Waiting, Joining, Right, Wrong, Done, Studying }

        public Step Current { get; private set; }

        /// <summary>The round the player is working on.</summary>
        public LinkRound Round { get; private set; }

        /// <summary>Which terms on the left side are joined already.</summary>
        public List<bool> LeftDone { get; } = new();
        /// <summary>Which terms on the right side are joined already.</summary>
        public List<bool> RightDone { get; } = new();

        /// <summary>
        /// The left term currently held and waiting for its match, or -1.
        /// </summary>
        public int PickedLeft { get; private set; } = -1;
        /// <summary>The right term currently held and waiting for its match, or -1.</summary>
        public int PickedRight { get; private set; } = -1;
        /// <summary>The left term of the wrong join, or -1.</summary>
        public int MistakeLeft { get; private set; } = -1;
        /// <summary>The right term of the wrong join, or -1.</summary>
        public int MistakeRight { get; private set; } = -1;

        /// <summary>True while a wrong round is being held.</summary>
        public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;

        /// <summary>Cuts the hold of a wrong round short.</summary>
        public void EndAnswerPause()
        {
            if (ShowingAnswer) _timer = 0;
        }

        /// <summary>The why the wrong round rests on - the maker's own reason, else this game's; null
        /// when neither is held (or the round was right).</summary>
        public string WhyKey
        {
            get
            {
                if (Current != Step.Wrong || MistakeLeft < 0) return null;
                // Why is indexed by left term. A maker that gives fewer reasons than terms falls
                // back to the game's key, which can be null.
                return Round.Why.Count > MistakeLeft ? Round.Why[MistakeLeft].Item1 : _whyKey;
            }
        }

        /// <summary>The words the why is said with - the maker's, else the wrongly joined term and its
        /// right match.</summary>
        public string[] WhyArgs =>
            MistakeLeft >= 0
                ? Round.Why.Count > MistakeLeft
                    ? Round.Why[MistakeLeft].Item2
                    : new[] { Round.Left[MistakeLeft], Round.Right[Round.Partner[MistakeLeft]] }
                : Array.Empty<string>();

        /// <summary>Seconds this round's joining is taken in - 0 when it is untimed.</summary>
        public double TimeLimit { get; private set; }
        /// <summary>Seconds left to join this round.</summary>
        public double TimeLeft { get; private set; }

        /// <summary>The step being played, counted from one.</summary>
        public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);
        /// <summary>The steps in a game.</summary>
        public int Steps => _finder.TotalSteps;
        /// <summary>The steps answered so far.</summary>
        public int StepsAnswered => _finder.Step;
        /// <summary>The steps answered right.</summary>
        public int CorrectSteps => _finder.Correct;
        /// <summary>The right steps needed to pass.</summary>
        public int PassCorrect => _passCorrect;
        /// <summary>The level being played.</summary>
        public int Level => _finder.Level;
        /// <summary>How hard the squeeze presses on the clock.</summary>
        public int Pressure => _finder.Pressure;

        /// <summary>How many of the current round's terms are still waiting for their match.</summary>
        public int Left => LeftDone.Count(d => !d);

        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new ArgumentNullException(nameof(setup));
            _random = new Random(setup.Seed);
            // The cap is the maker's own level count.
            _maxLevel = setup.GetInt("maxLevel", _maker.Levels, 1, _maker.Levels);   // a maker with few rounds caps the default
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");

            int steps = _setup.GetInt("steps", 10, 1, 100);
            // Pass never needs more right rounds than the game has steps.
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
            _finder = LimitFinder.FromSetup(_setup,
                1, _maxLevel, Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
                steps,
                _setup.GetInt("searchSteps", 5, 0, 100),
                _setup.GetInt("pushEvery", 3, 2, 100),
                _setup.GetInt("searchStep", 1, 1, 10));
            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Waiting;
            // A round is dealt at reset so the screen has something to show before StartGame.
            NewRound();
        }

        public void StartGame()
        {
            if (State != MiniGameState.Ready) return;
            State = MiniGameState.Playing;
            Begin();
        }

        public void PauseGame()    { if (State == MiniGameState.Playing) State = MiniGameState.Paused; }
        public void ResumeGame()   { if (State == MiniGameState.Paused)  State = MiniGameState.Playing; }
        public void Abandon()      { if (State != MiniGameState.Finished) Finish(false); }

        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing) return;
            switch (Current)
            {
                case Step.Studying:
                    StudyLeft = Math.Max(0, StudyLeft - seconds);
                    // Joining opens on the tick that empties the study time; a large tick is not
                    // carried into the clock.
                    if (StudyLeft <= 0) Join();
                    break;
                case Step.Joining:
                    if (TimeLimit <= 0) break;   // untimed level: the player takes as long as wanted
                    TimeLeft = Math.Max(0, TimeLeft - seconds);
                    // Running out of time counts as a wrong round, but with no mistake marked, so
                    // WhyKey is null.
                    if (TimeLeft <= 0) Record(false);
                    break;
                case Step.Right:
                case Step.Wrong:
                    _timer -= seconds;
                    if (_timer <= 0)
                    {
                        // The game ends only after the hold finishes, so the last answer is still
                        // shown.
                        if (_finder.IsDone) Finish(_finder.Correct >= _passCorrect);
                        else { NewRound(); Begin(); }
                    }
                    break;
            }
        }

        /// <summary>The side the cursor is on - 0 left, 1 right.</summary>
        public int CursorSide { get; private set; }
        /// <summary>The row the cursor is on.</summary>
        public int CursorRow { get; private set; }

        /// <summary>Moves the cursor between the sides and along the rows. Nothing outside Joining - there is
        /// nothing to pick between there.</summary>
        public void Move(int dx, int dy)
        {
            if (State != MiniGameState.Playing || Current != Step.Joining) return;
            if (dx != 0)
            {
                CursorSide = dx > 0 ? 1 : 0;
                // The sides can differ in length, because extra terms sit only on the right, so
                // the row is clamped.
                CursorRow = Math.Min(CursorRow, Rows(CursorSide) - 1);
            }
            if (dy != 0)
                CursorRow = ((CursorRow + Math.Sign(dy)) % Rows(CursorSide) + Rows(CursorSide)) % Rows(CursorSide);
        }

        public bool? PickAtCursor() => Pick(CursorSide, CursorRow);

        /// <summary>
        /// A press on a term (side 0 left, 1 right). A term from each side makes a join; pressing a held
        /// term again lets it go. Returns false on a wrong join, which ends the round, true when the last
        /// pair is joined, and null otherwise.
        /// </summary>
        public bool? Pick(int side, int row)
        {
            if (State != MiniGameState.Playing || Current != Step.Joining || row < 0 || row >= Rows(side)) return null;

            if (side == 0)
            {
                if (LeftDone[row]) return null;   // joined already
                // Pressing the held term again drops it; pressing another term on the same side
                // switches to it.
                PickedLeft = PickedLeft == row ? -1 : row;
            }
            else
            {
                if (RightDone[row]) return null;
                PickedRight = PickedRight == row ? -1 : row;
            }

            if (PickedLeft < 0 || PickedRight < 0) return null;   // a term held, waiting for the other

            // Partner maps each left index to its right index. Right-only extras have no partner,
            // so joining one is always wrong.
            if (Round.Partner[PickedLeft] != PickedRight)
            {
                // Kept so the wrong join can be shown.
                MistakeLeft = PickedLeft;
                MistakeRight = PickedRight;
                Record(false);
                return false;
            }
            LeftDone[PickedLeft] = true;
            RightDone[PickedRight] = true;
            PickedLeft = PickedRight = -1;

            // Only left terms count, so unpartnered right terms never need joining.
            if (Left > 0) return null;   // another pair to go
            Record(true);
            return true;
        }

        public MiniGameScore GetScore()
        {
            int answered = _finder.Step;
            return new MiniGameScore(
                answered == 0 ? 0 : (double)_finder.Correct / answered,
                answered - _finder.Correct,
                0,
                0,
                null,
                answered > 0 ? _finder.LimitShare : -1);
        }

        private int Rows(int side) => side == 0 ? Round.Left.Count : Round.Right.Count;

        private void Record(bool right)
        {
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            _timer = right ? RightPause : WrongPause;
        }

        private void NewRound()
        {
            Round = _maker.Make(_finder.Level, _random);
            // This guards the indexing in Pick and WhyArgs: every left term needs a partner and a
            // slot on the right.
            if (Round.Left.Count < 2 || Round.Left.Count != Round.Partner.Count || Round.Right.Count < Round.Left.Count)
                throw new InvalidOperationException("A round needs two or more things, each with a partner.");
            LeftDone.Clear();
            RightDone.Clear();
            for (int i = 0; i < Round.Left.Count; i++) LeftDone.Add(false);
            for (int i = 0; i < Round.Right.Count; i++) RightDone.Add(false);
            PickedLeft = PickedRight = MistakeLeft = MistakeRight = -1;
            CursorSide = 0;
            CursorRow = 0;
        }

        /// <summary>Seconds of study left before joining opens.</summary>
        public double StudyLeft { get; private set; }

        /// <summary>Opens joining early, once the round has been studied for at least
        /// <see cref="ShortestStudy"/> seconds.</summary>
        public void EndStudy()
        {
            if (State == MiniGameState.Playing && Current == Step.Studying
                && Round.StudySeconds - StudyLeft >= ShortestStudy)
                Join();
        }

        /// <summary>Opens the round: a study time first when the round has one, else joining straight away.</summary>
        private void Begin()
        {
            if (Round.StudySeconds > 0)
            {
                Current = Step.Studying;
                StudyLeft = Round.StudySeconds;
                TimeLimit = TimeLeft = 0;
                return;
            }
            Join();
        }

        /// <summary>Opens joining: timed by the squeeze on clocked levels, untimed otherwise.</summary>
        private void Join()
        {
            Current = Step.Joining;
            // The clock follows the level and the squeeze pressure at the moment joining opens.
            TimeLimit = Squeeze.Clocked(_finder.Level, _maxLevel)
                ? Squeeze.Answer(TopClock, _finder.Pressure) : 0;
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
