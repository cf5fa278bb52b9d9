using System;
using System.Collections.Generic;

using DralaRia.MiniGames.Catch;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Cave
{
    /// <summary>
    /// Collect the gems.
    ///
    /// The party walks a small cave floor to the gem that answers the prompt.
    /// Walking onto the right gem settles the step; walking onto a wrong one stops
    /// the walk and shows the answer. A dragon walks towards the party once they
    /// have moved, now and then wandering instead; each time it catches them they
    /// go back to the start, and the third catch settles the step as wrong.
    /// </summary>
    public sealed class CaveGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
    {
        public const string Prefix = "cave.";

        public const int Columns = 9;
        public const int Rows = 7;

        /// <summary>How many times the dragon may catch the party before the step is lost.</summary>
        public const int Lives = 3;

        /// <summary>How long each square of a WalkTo takes, in seconds.</summary>
        public const double WalkSeconds = 0.16;

        /// <summary>How long a right gem is shown before the next step, in seconds.</summary>
        public const double RightPause = 1.2;

        /// <summary>The reason shown when the dragon has caught the party Lives times.</summary>
        public const string CaughtWhy = "q.why.cave.caught";

        /// <summary>The party's starting place, bottom row and centre column, and the dragon's at the top.</summary>
        public const int StartX = 4, StartY = 6;
        public const int DragonStartX = 4, DragonStartY = 0;

        /// <summary>
        /// Each level takes 0.04 seconds off the dragon's beat, from 0.62 at level one down to a
        /// floor of 0.34; level 5 gives 0.62 - 0.16 = 0.46. Levels below one count as one.
        /// </summary>
        public static double DragonSeconds(int level) { return Math.Max(0.34, 0.62 - 0.04 * (Math.Max(1, level) - 1)); }

        /// <summary>How many out of ten dragon steps wander to a random neighbouring square rather than chase: five at level one, fewer as the level goes up, never below one.</summary>
        public static int Wanders(int level) { return Math.Max(1, 5 - Math.Max(1, level) / 2); }

        private readonly CatchMaker _maker;
        private MiniGameSetup _setup;
        private Random _random;
        private LimitFinder _finder;
        private int _passCorrect, _maxLevel;
        private double _timer, _dragonWait, _walkWait;
        private bool _moved;
        private int _goal = -1;   /* the square WalkTo is stepping towards, -1 when nothing is walking */
        private string[] _cave = Caves[0];

        public CaveGame(string kind, CatchMaker maker)
        {
            Kind = kind ?? throw new ArgumentNullException(nameof(kind));
            _maker = maker ?? throw new ArgumentNullException(nameof(maker));
        }

        public string Kind { get; }
        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }

        public enum Step { Waiting, Walking, Right, Wrong, Done }
        public Step Current { get; private set; }

        public CatchRound Round { get; private set; }

        /// <summary>Whether a square is floor: inside the cave and not a pillar.</summary>
        public bool Open(int x, int y)
        {
            return x >= 0 && y >= 0 && x < Columns && y < Rows && _cave[y][x] != '#';
        }

        public int X { get; private set; }
        public int Y { get; private set; }
        public int DragonX { get; private set; }
        public int DragonY { get; private set; }

        /// <summary>How many times the dragon has got the party so far, out of Lives.</summary>
        public int Caught { get; private set; }

        /// <summary>True when the dragon has caught the party Lives times this step.</summary>
        public bool Eaten { get; private set; }
        public List<int> Gems { get; } = new List<int>();

        /// <summary>The gem a wrong walk ended on, -1 when there is none.</summary>
        public int Mistake { get; private set; } = -1;

        /// <summary>Which fish of the round is the right one, -1 when there is none.</summary>
        public int Good
        {
            get
            {
                for (int i = 0; Round != null && i < Round.Fish.Count; i++) if (Round.Fish[i].Good) return i;
                return -1;
            }
        }

        public bool ShowingAnswer
        {
            get { return State == MiniGameState.Playing && Current == Step.Wrong; }
        }
        public void EndAnswerPause()
        {
            if (ShowingAnswer) _timer = 0;
        }

        public string WhyKey
        {
            get
            {
                if (Current != Step.Wrong) return null;
                return Eaten ? CaughtWhy : Round?.WhyKey;
            }
        }

        public string[] WhyArgs
        {
            // When the dragon has eaten the party, the reason names the right gem's label;
            // otherwise the round's own reason args are used.
            get { return Current != Step.Wrong ? Array.Empty<string>() : Eaten ? new string[] { Good >= 0 ? Round.Fish[Good].Label : string.Empty } : (Round?.WhyArgs ?? Array.Empty<string>()); }
        }

        /// <summary>
        /// While a step shows Right or Wrong, the finder has already counted it, so the +1 is
        /// dropped to keep the shown number on the step just answered.
        /// </summary>
        public int StepNumber { get { return Math.Min(_finder.Step + (Current == Step.Right || Current == Step.Wrong ? 0 : 1), _finder.TotalSteps); } }
        public int Steps { get { return _finder.TotalSteps; } }
        public int StepsAnswered { get { return _finder.Step; } }
        public int CorrectSteps { get { return _finder.Correct; } }
        public int PassCorrect { get { return _passCorrect; } }
        public int Level { get { return _finder.Level; } }
        public int Pressure { get { return _finder.Pressure; } }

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
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
            _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel, Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel), steps, _setup.GetInt("searchSteps", 5, 0, 100), _setup.GetInt("pushEvery", 3, 2, 100), _setup.GetInt("searchStep", 1, 1, 10));
            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Waiting;
            NewRound();
        }

        public void StartGame()
        {
            if (State != MiniGameState.Ready) return;
            State = MiniGameState.Playing;
            Current = Step.Walking;
        }

        public void PauseGame() { if (State == MiniGameState.Playing) State = MiniGameState.Paused; }
        public void ResumeGame() { if (State == MiniGameState.Paused) State = MiniGameState.Playing; }
        public void Abandon() { if (State != MiniGameState.Finished) Finish(false); }

        /// <summary>
        /// One square at a time, cancelling any walk in progress. A square the party
        /// cannot walk onto does nothing. Walking onto a gem answers with it, and
        /// walking onto the dragon is a catch.
        /// </summary>
        public bool Move(int dx, int dy)
        {
            _goal = -1;
            return TakeStep(dx, dy);
        }

        public void WalkTo(int square)
        {
            if (State != MiniGameState.Playing || Current != Step.Walking) return;
            // Squares are numbered x + y * Columns; a pillar or a square outside the cave is
            // ignored.
            if (square < 0 || square >= Columns * Rows || !Open(square % Columns, square / Columns)) return;
            _goal = square;
            // Zero lets the first square land on the very next Tick.
            _walkWait = 0;  /* first step lands on this same Tick, the rest one WalkSeconds later */
        }

        public void WalkToGem(int answer) { if (answer >= 0 && answer < Gems.Count) WalkTo(Gems[answer]); }

        /// <summary>True while a WalkTo has not reached its square yet.</summary>
        public bool Walking { get { return _goal >= 0; } }

        /// <summary>True once the party has moved since it was last put at the start; the dragon stands until then.</summary>
        public bool Moved { get { return _moved; } }

        private bool TakeStep(int dx, int dy)
        {
            if (State != MiniGameState.Playing || Current != Step.Walking) return false;
            // A diagonal press keeps only its sideways part, so the party moves one square and
            // never cuts a corner between pillars.
            if (dx != 0 && dy != 0) dy = 0;
            int nx = X + Math.Sign(dx), ny = Y + Math.Sign(dy);
            if ((nx == X && ny == Y) || !Open(nx, ny)) return false;
            X = nx; Y = ny;
            _moved = true;
            if (X == DragonX && Y == DragonY) { Catch(); return true; }
            int g = Gems.IndexOf(X + Y * Columns);
            if (g < 0) return true;
            _goal = -1;   /* reaching a gem ends the walk whether it was chosen or wandered onto */
            if (Round.Fish[g].Good) Record(true);
            else { Mistake = g; Record(false); }
            return true;
        }

        /// <summary>
        /// Advances a walk one square per WalkSeconds, moves the dragon one square per
        /// beat once the party has moved, and ends a right step's pause.
        /// </summary>
        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing) return;
            // This counts up across all step kinds while playing, so it keeps growing through the
            // Right and Wrong pauses.
            SinceCaught += seconds;
            switch (Current)
            {
                case Step.Walking:
                    if (Walking)
                    {
                        _walkWait -= seconds;
                        // Several squares can land in one Tick when a frame is longer than
                        // WalkSeconds; the loop also stops once a gem or a catch settles the step.
                        while (_walkWait <= 0 && Walking && Current == Step.Walking)
                        {
                            _walkWait += WalkSeconds;
                            int direct = Towards(X + Y * Columns, _goal, roundGems: true), before = Caught;
                            // Without roundGems there is a way, so the walk is only held up for
                            // now; keeping _goal lets a later beat go on once the dragon or the
                            // gem is out of the path.
                            if (direct < 0 && Towards(X + Y * Columns, _goal) >= 0) break;    /* blocked by the dragon or a gem: hold for it to move rather than cancel the walk */
                            // A step that fails, or one that ended in a catch (Caught went up and
                            // the party is back at the start), ends the walk, since the path it
                            // was following no longer holds.
                            if (direct < 0 || !TakeStep(direct % Columns - X, direct / Columns - Y) || Caught != before) _goal = -1;
                            else if (X + Y * Columns == _goal) _goal = -1;
                        }
                    }
                    // Checked again after the walk, because the walk may just have settled the
                    // step or put the party back at the start.
                    if (Current == Step.Walking && _moved)
                    {
                        _dragonWait -= seconds;
                        // The dragon only counts down after the party has moved, and as with the
                        // walk, a long Tick may give it several steps; it stops as soon as a catch
                        // settles the step.
                        while (_dragonWait <= 0 && Current == Step.Walking) { _dragonWait += DragonSeconds(_finder.Level); DragonStep(); }
                    }
                    break;
                case Step.Wrong:
                    // A wrong step waits for EndAnswerPause to set the timer to zero; this case
                    // never counts it down by itself.
                    if (_timer <= 0) Next();
                    break;
                case Step.Right:
                    _timer -= seconds;
                    if (_timer <= 0) Next();
                    break;
            }
        }

        public MiniGameScore GetScore()
        {
            int answered = _finder.Step;
            return new MiniGameScore(answered == 0 ? 0 : (double)_finder.Correct / answered, answered - _finder.Correct, 0, 0, null, answered > 0 ? _finder.LimitShare : -1);
        }

        /// <summary>
        /// The neighbour of <paramref name="from"/> that lies first on a shortest way
        /// to <paramref name="to"/>, found by a breadth-first search back from the
        /// goal; -1 when there is no way.
        /// </summary>
        public int Towards(int from, int to) { return Towards(from, to, false); }

        /// <summary>
        /// With <paramref name="roundGems"/>, other gems and the squares beside the
        /// dragon are not walked through, so the walk goes round them.
        /// </summary>
        public int Towards(int from, int to, bool roundGems)
        {
            if (from == to || from < 0 || to < 0) return -1;
            int[] dist = new int[Columns * Rows];
            for (int i = 0; i < dist.Length; i++) dist[i] = -1;
            Queue<int> queue = new Queue<int>();
            queue.Enqueue(to); dist[to] = 0;
            while (queue.Count > 0)
            {
                int here = queue.Dequeue();
                foreach (int next in Around(here))
                {
                    // The search runs back from the goal, so dist holds each square's distance to
                    // it. With roundGems the start and the goal squares stay walkable even if they
                    // are gems or next to the dragon.
                    if (dist[next] >= 0 || roundGems && (next != from && (next != to && Gems.Contains(next) || NearDragon(next)))) continue;
                    dist[next] = dist[here] + 1;
                    queue.Enqueue(next);
                }
            }
            int best = -1;
            foreach (int next in Around(from))
            {
                // The first step is held to the same rule, so a neighbour that is a gem or is
                // beside the dragon is never taken, except the goal itself.
                if (dist[next] < 0 || roundGems && (next != to && Gems.Contains(next) || NearDragon(next))) continue;
                if (best < 0 || dist[next] < dist[best]) best = next;
            }
            return best;
        }

        private bool NearDragon(int square) { return Math.Abs(square % Columns - DragonX) + Math.Abs(square / Columns - DragonY) <= 1; }

        private List<int> Around(int square)
        {
            int x = square % Columns, y = square / Columns;
            List<int> result = new List<int>(4);
            if (Open(x + 1, y)) result.Add(square + 1);
            if (Open(x - 1, y)) result.Add(square - 1);
            if (Open(x, y + 1)) result.Add(square + Columns);
            if (Open(x, y - 1)) result.Add(square - Columns);
            return result;
        }

        private void DragonStep()
        {
            int square = DragonX + DragonY * Columns, next;
            // With a roll of 0 to 9 against Wanders, level one wanders five steps in ten; level 8
            // or above wanders one in ten.
            if (_random.Next(10) < Wanders(_finder.Level))
            {
                List<int> around = Around(square);
                // The wander step may land on the party, which counts as a catch just like a
                // chase.
                next = around.Count == 0 ? -1 : around[_random.Next(around.Count)];
            }
            else next = Towards(square, X + Y * Columns);
            if (next < 0) return;
            DragonX = next % Columns; DragonY = next / Columns;
            if (DragonX == X && DragonY == Y) Catch();
        }

        /// <summary>Seconds since the dragon last caught the party.</summary>
        public double SinceCaught { get; private set; } = 10;

        private void Catch()
        {
            Caught++; SinceCaught = 0; _goal = -1;
            // The third catch settles the step as wrong and leaves the party where it was caught;
            // earlier catches send both back to the start.
            if (Caught >= Lives) { Eaten = true; Record(false); }
            else Places();
        }

        /// <summary>Puts the party and the dragon back at their starting places; the round and its gems stay.</summary>
        private void Places()
        {
            X = StartX; Y = StartY; DragonX = DragonStartX; DragonY = DragonStartY; _moved = false;
            _dragonWait = DragonSeconds(_finder.Level);
        }

        private void Record(bool right)
        {
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            // A wrong step sets its timer to 1, but only EndAnswerPause ever clears it.
            _timer = right ? RightPause : 1;
        }

        private void Next()
        {
            if (_finder.IsDone) { Finish(_finder.Correct >= _passCorrect); return; }
            NewRound(); Current = Step.Walking;
        }

        /// <summary>The floors a cave can roll, one chosen at random for each step.</summary>
        public static readonly string[][] Caves = new string[][]
        {
            new string[] { ".........", ".##.#.##.", ".#.....#.", "...#.#...", ".#.....#.", ".##.#.##.", "........." },
            new string[] { ".........", ".#.###.#.", ".#.....#.", "...#.#...", ".#.....#.", ".#.###.#.", "........." },
            new string[] { ".........", ".#.#.#.#.", ".........", ".#.#.#.#.", ".........", ".#.#.#.#.", "........." },
        };

        private void NewRound()
        {
            Round = _maker.Make(_finder.Level, _random);
            // The floor is chosen after the round, so a given seed rolls the same rounds and
            // floors in the same order.
            _cave = Caves[_random.Next(Caves.Length)];
            Caught = 0; SinceCaught = 10; Mistake = -1; Eaten = false; _goal = -1;
            Places();
            List<int> floor = new List<int>();   /* open squares away from both starting places */
            // Gems keep a walking distance of at least 3 from the party's start and at least 2
            // from the centre of the top row.
            for (int y = 0; y < Rows; y++) for (int x = 0; x < Columns; x++) if (Open(x, y) && Math.Abs(x - StartX) + Math.Abs(y - StartY) >= 3 && Math.Abs(x - StartX) + Math.Abs(y) >= 2) floor.Add(x + y * Columns);
            const int attempts = 50;
            // After 50 tries the last spread is kept even if the right gem cannot be reached from
            // the start.
            for (int attempt = 0; attempt < attempts; attempt++)
            {
                Gems.Clear();
                // The required gap goes down from 4 to 1 until every fish has its gem; if that
                // still fails, Gems may end up shorter than the round.
                for (int apart = 4; Gems.Count < Round.Fish.Count && apart >= 1; apart--)
                    for (int attempt2 = 0; attempt2 < 200 && Gems.Count < Round.Fish.Count; attempt2++)
                    {
                        int pickIndex = floor[_random.Next(floor.Count)], x = pickIndex % Columns, y = pickIndex / Columns;
                        if (Gems.TrueForAll(g => Math.Abs(g % Columns - x) + Math.Abs(g / Columns - y) >= apart))
                            Gems.Add(pickIndex);
                    }
                /* keep the spread once the right gem can be walked to from the party's start */
                if (Good >= 0 && Good < Gems.Count && Towards(StartX + StartY * Columns, Gems[Good], roundGems: true) >= 0) break;
            }
        }

        private void Finish(bool passed)
        {
            Passed = passed; State = MiniGameState.Finished; Current = Step.Done;
        }
    }
}
