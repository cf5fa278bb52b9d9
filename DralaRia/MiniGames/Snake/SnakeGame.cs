using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Order;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Snake
{
    /// <summary>A snake on a small board that has to eat the puzzle's items in order. Eating the next
    /// item in order moves the step on, and eating all of them answers it right; running into an item
    /// out of order answers it wrong. The snake stops where it runs into a wall or itself, and turns
    /// around when its head is shut in. Right answers make the snake quicker, wrong ones slower.</summary>
    public sealed class SnakeGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
    {
        public const int Columns = 9, Rows = 7;
        public const int FirstLength = 3;
        /// <summary>Seconds a right answer shows before the next board.</summary>
        public const double RightPause = 0.9;
        /// <summary>Seconds a wrong answer shows before the next board.</summary>
        public const double WrongPause = 2.6;
        /// <summary>The pace the snake starts at, and its bounds: every right answer makes the steps 12%
        /// shorter, every wrong one 20% longer.</summary>
        public const double FirstPace = 1.4, QuickestPace = 0.8, SlowestPace = 2.0;
        private const double TopClock = 60.0;

        public SnakeGame(string kind, OrderMaker maker)
        {
            Kind = kind ?? throw new ArgumentNullException(nameof(kind));
            _maker = maker ?? throw new ArgumentNullException(nameof(maker));
        }

        public string Kind { get; }
        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }

        /// <summary>What the board is doing right now - steering, a right answer, a wrong one, or the
        /// whole run behind it.</summary>
        public Step Current { get; private set; }
        /// <summary>The things to go for, in order.</summary>
        public OrderPuzzle? Puzzle { get; private set; }
        /// <summary>The snake's squares, head first.</summary>
        public List<int> Body { get; } = new List<int>();
        /// <summary>The squares the puzzle's items sit on, in order; an eaten one becomes -1.</summary>
        public List<int> Food { get; } = new List<int>();
        /// <summary>How many items the snake has eaten, which is how far along the order it is.</summary>
        public int Eaten { get; private set; }
        /// <summary>The item eaten out of order, or -1.</summary>
        public int Mistake { get; private set; } = -1;
        /// <summary>Multiplier on the seconds one step takes.</summary>
        public double Pace { get; private set; } = FirstPace;
        /// <summary>Whether the snake is heading anywhere right now.</summary>
        public bool Moving { get; private set; }
        /// <summary>How far the snake has come from the start of its current step, 0 to 1.</summary>
        public double Glide => Moving ? 1.0 - Math.Max(0.0, Math.Min(1.0, _move / StepSeconds(_finder.Level, Pace))) : 1.0;
        /// <summary>Whether the board is played rotated: turns then swap their axes.</summary>
        public bool Sideways { get; set; }
        /// <summary>Whether the board is showing a wrong answer right now.</summary>
        public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;

        public void EndAnswerPause() { if (ShowingAnswer) _timer = 0.0; }

        // Only set while a wrong answer shows (IExplainsMistake).
        public string? WhyKey => Current == Step.Wrong ? Puzzle?.WhyKey : null;
        public string[] WhyArgs => Puzzle?.WhyArgs ?? Array.Empty<string>();
        /// <summary>Seconds the current step has in all, 0 when it has no timer.</summary>
        public double TimeLimit { get; private set; }
        /// <summary>Seconds the current step still has, 0 once it's over.</summary>
        public double TimeLeft { get; private set; }
        public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);
        public int Steps => _finder.TotalSteps;
        public int StepsAnswered => _finder.Step;
        public int CorrectSteps => _finder.Correct;
        public int PassCorrect => _passCorrect;
        public int Level => _finder.Level;
        public int Pressure => _finder.Pressure;

        /// <summary>Seconds one step takes at a level and a pace - faster as the level goes up, with a
        /// floor so the snake never gets too quick to steer.</summary>
        public static double StepSeconds(int level, double pace) =>
            Math.Max(0.16, (0.34 - 0.01 * (Math.Max(1, level) - 1)) * pace);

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
            int steps = _setup.GetInt("steps", 10, 1, 100);
            // The pass mark can never exceed the number of steps, so a run can always be passed.
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
            _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel,
                Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel), steps,
                _setup.GetInt("searchSteps", 5, 0, 100), _setup.GetInt("pushEvery", 3, 2, 100),
                _setup.GetInt("searchStep", 1, 1, 10));
            State = MiniGameState.Ready; Passed = false; Current = Step.Waiting; Pace = FirstPace;
            NewBoard();
        }

        public void StartGame()
        {
            if (State != MiniGameState.Ready) return;
            State = MiniGameState.Playing; Begin();
        }

        public void PauseGame() { if (State == MiniGameState.Playing) State = MiniGameState.Paused; }
        public void ResumeGame() { if (State == MiniGameState.Paused) State = MiniGameState.Playing; }
        public void Abandon() { if (State != MiniGameState.Finished) Finish(false); }

        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing) return;
            switch (Current)
            {
                case Step.Steering:
                    // When the clock runs out the step is lost even if the snake is standing
                    // still.
                    if (TimeLimit > 0.0) { TimeLeft = Math.Max(0.0, TimeLeft - seconds); if (TimeLeft <= 0.0) { Record(false); return; } }
                    if (!Moving) return;
                    _move -= seconds;
                    // A frame can hold more than one step: up to three are taken, for as long as the
                    // snake is still moving and steering.
                    for (int extra = 0; extra < 3 && _move <= 0.0 && Moving && Current == Step.Steering; extra++)
                    { Advance(); _move += StepSeconds(_finder.Level, Pace); }
                    // Leftover debt beyond three steps is dropped, so a long frame never piles up
                    // moves for later.
                    if (_move < 0.0) _move = 0.0;
                    return;
                case Step.Right:
                case Step.Wrong:
                    // While an answer shows, nothing moves; then comes the next board or the end.
                    _timer -= seconds;
                    // After the last step the run finishes; it is passed when the right answers
                    // reach the pass mark.
                    if (_timer <= 0.0) { if (_finder.IsDone) Finish(_finder.Correct >= _passCorrect); else { NewBoard(); Begin(); } }
                    return;
            }
        }

        /// <summary>Turns the snake by a direction; on a rotated board the axes are swapped first.</summary>
        public void Turn(int dx, int dy)
        {
            // On a rotated board the axes are swapped before the sign is taken, so (2, 0) becomes
            // a move along y.
            if (Sideways) (dx, dy) = (dy, dx);
            TurnOnBoard(Math.Sign(dx), Math.Sign(dy));
        }

        /// <summary>Turns the snake toward a square along the axis it's further along; if that turn
        /// isn't taken, the other axis gets its turn.</summary>
        public void TurnTo(int square)
        {
            if (square < 0 || square >= Columns * Rows || Body.Count == 0) return;
            int dx = square % Columns - Body[0] % Columns, dy = square / Columns - Body[0] / Columns;
            if (dx == 0 && dy == 0) return;
            // A tie goes to the x axis.
            bool longerX = Math.Abs(dx) >= Math.Abs(dy);
            if (TurnOnBoard(longerX ? Math.Sign(dx) : 0, longerX ? 0 : Math.Sign(dy))) return;
            TurnOnBoard(longerX ? 0 : Math.Sign(dx), longerX ? Math.Sign(dy) : 0);
        }

        public MiniGameScore GetScore()
        {
            int steps = _finder.Step;
            return new MiniGameScore(steps == 0 ? 0.0 : (double)_finder.Correct / steps, steps - _finder.Correct, 0, 0,
                null, steps > 0 ? _finder.LimitShare : -1);
        }

        private bool TurnOnBoard(int dx, int dy)
        {
            if (State != MiniGameState.Playing || Current != Step.Steering) return false;
            // This rejects diagonals and (0, 0): exactly one of dx and dy must be non-zero.
            if ((dx == 0) == (dy == 0)) return false;                      // one axis, one way
            int ahead = Next(Body[0], dx, dy);
            // A reversal straight back onto the neck is refused; the head is never turned back
            // over the body.
            if (Body.Count > 1 && ahead == Body[1]) return false;          // never straight onto the square just left
            _nextDx = dx; _nextDy = dy;
            // A standing snake starts only when the square ahead is on the board and free;
            // otherwise it may turn around.
            if (!Moving && ahead >= 0 && !Blocked(ahead)) { Moving = true; _move = 0.0; }
            else if (!Moving) Unstick();
            return true;
        }

        private static int Next(int square, int dx, int dy)
        {
            int x = square % Columns + dx, y = square / Columns + dy;
            // A move off any edge gives -1 instead of wrapping to the next row.
            return x >= 0 && y >= 0 && x < Columns && y < Rows ? y * Columns + x : -1;
        }

        private bool Blocked(int square)
        {
            // The tail is skipped because it moves away on the same step, so the head may move
            // into it.
            for (int i = 0; i < Body.Count - 1; i++) if (Body[i] == square) return true;
            return false;
        }

        private void Advance()
        {
            _dx = _nextDx; _dy = _nextDy;
            int square = Next(Body[0], _dx, _dy);
            // Hitting a wall or the body stops the snake without a wrong answer, and the player
            // turns it to go on.
            if (square < 0 || Blocked(square)) { Moving = false; Unstick(); return; }
            int ate = Food.IndexOf(square);
            Body.Insert(0, square);
            // A move onto an empty square keeps the length: the head is added and the tail
            // dropped. Eating an item grows the snake by one.
            if (ate < 0) { Body.RemoveAt(Body.Count - 1); return; }
            // A wrong item takes the square but isn't eaten, and the body keeps its length.
            if (ate != Eaten) { Body.RemoveAt(Body.Count - 1); Mistake = ate; Record(false); return; }   // out of order
            Food[ate] = -1;                                                                              // eaten
            Eaten++;
            if (Eaten >= Puzzle!.Items.Count) Record(true);
        }

        /// <summary>With the head shut in and the tail not, the snake turns around.</summary>
        private void Unstick()
        {
            // The body is reversed so that the old tail becomes the head; if both ends are shut
            // in, the snake stays as it is.
            if (ShutIn(Body[0]) && !ShutIn(Body[Body.Count - 1])) Body.Reverse();
        }

        /// <summary>Whether no way out of a square is free: every neighbour is off the board, the body,
        /// or an item that isn't the next one to eat.</summary>
        private bool ShutIn(int from)
        {
            foreach (var (dx, dy) in new[] { (1, 0), (-1, 0), (0, 1), (0, -1) })
            {
                int square = Next(from, dx, dy);
                // The next item in order counts as a way out, because moving onto it is allowed.
                if (square >= 0 && !Body.Contains(square) && Food.IndexOf(square) is var ate && (ate < 0 || ate == Eaten)) return false;
            }
            return true;
        }

        private void Record(bool right)
        {
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            _timer = right ? RightPause : WrongPause;
            Moving = false;
            // Example: from 1.4, a right answer gives 1.232 and a wrong one gives 1.68, clamped to
            // 0.8–2.0.
            Pace = right ? Math.Max(QuickestPace, Pace * 0.88) : Math.Min(SlowestPace, Pace * 1.2);
        }

        private void NewBoard()
        {
            Puzzle = _maker.Make(_finder.Level, _random);
            // Items are limited to the column count: nine at most, one per column's worth of free
            // squares.
            if (Puzzle.Items.Count < 2 || Puzzle.Items.Count > Columns) throw new InvalidOperationException("A board takes two to nine things.");
            Body.Clear();
            int middle = Rows / 2;
            // The snake starts on the middle row at columns 3, 2 and 1, head first, facing right.
            for (int i = 0; i < FirstLength; i++) Body.Add(middle * Columns + (FirstLength - i));
            _dx = _nextDx = 1; _dy = _nextDy = 0;
            Moving = false; Eaten = 0; Mistake = -1;
            Food.Clear();
            var taken = new HashSet<int>();
            // Never in a corner, on the snake or on another item. For the first 300 tries also off the
            // snake's row and not next to another item; if 400 tries find nothing, the first free square.
            foreach (var _ in Puzzle.Items)
            {
                int found = -1;
                for (int len = 0; len < 400; len++)
                {
                    int x = _random.Next(Columns), y = _random.Next(Rows);
                    // After 300 tries the snake's row is allowed, so a crowded board still fills.
                    if (y == middle && len < 300) continue;                 // off the snake's own row
                    if ((x == 0 || x == Columns - 1) && (y == 0 || y == Rows - 1)) continue;   // not in a corner
                    int square = y * Columns + x;
                    if (Body.Contains(square) || taken.Contains(square)) continue;
                    // The x checks keep squares at the other end of the row from counting as
                    // neighbours; the ±Columns checks simply miss off the board.
                    if (len < 300 && ((taken.Contains(square - 1) && x > 0)
                        || (taken.Contains(square + 1) && x < Columns - 1)
                        || taken.Contains(square - Columns) || taken.Contains(square + Columns))) continue;
                    found = square; break;
                }
                // The fallback scan ignores corners and spacing and takes the first free square,
                // corners included.
                if (found < 0) for (int square = 0; square < Columns * Rows && found < 0; square++)
                        if (!Body.Contains(square) && !taken.Contains(square)) found = square;
                taken.Add(found);
                Food.Add(found);
            }
        }

        private void Begin()
        {
            Current = Step.Steering;
            // Only some levels get a clock, which is squeezed from 60 seconds by the current
            // pressure.
            TimeLimit = Squeeze.Clocked(_finder.Level, _maxLevel) ? Squeeze.Answer(TopClock, _finder.Pressure) : 0.0;
            TimeLeft = TimeLimit;
        }

        private void Finish(bool passed)
        {
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Step.Done;
        }

        private readonly OrderMaker _maker;
        private MiniGameSetup? _setup;
        private Random _random = null!;
        private LimitFinder _finder = null!;
        private int _passCorrect;
        private int _maxLevel;
        private double _timer;
        private double _move;
        private int _dx, _dy, _nextDx, _nextDy;

        public enum Step { Waiting, Steering, Right, Wrong, Done }
    }
}
