using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Order;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.FoodChain;

/// <summary>One roaming animal: a kind, where it stands, and where it is heading.</summary>
public sealed class Creature
{
    /// <summary>The creature's name key: what it's called by.</summary>
    public string NameKey { get; set; }

    /// <summary>Whether it hunts the child's animal rather than being its food.</summary>
    public bool Hunter { get; set; }

    /// <summary>Place in the pond, 0 to 1 across.</summary>
    public double X { get; set; }

    /// <summary>Place in the pond, 0 to 1 down.</summary>
    public double Y { get; set; }

    /// <summary>Which way it swims: -1 or 1.</summary>
    public int Direction { get; set; }

    /// <summary>Its own speed, multiplied by the level's roaming speed.</summary>
    public double Speed { get; set; }
}

/// <summary>
///     A food-chain game: the child plays an animal in a pond, eats five of its food and
///     keeps away from its hunter. Levels under <see cref="LimitFinder"/> make the pond
///     busier and faster, and the top levels add a clock.
/// </summary>
public sealed class FoodChainGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
{
    /// <summary>The moment a round is in.</summary>
    public enum Step
    {
        /// <summary>Before any round.</summary>
        Waiting,

        /// <summary>Roaming the pond, and gathering: the only state that takes input.</summary>
        Roaming,

        /// <summary>The round's feast found complete.</summary>
        Right,

        /// <summary>The round ended with its question missed.</summary>
        Wrong,

        /// <summary>The game is over.</summary>
        Done
    }

    /// <summary>How many levels there are.</summary>
    public const int LevelCount = 6;

    /// <summary>How many a round collects.</summary>
    public const int Meals = 5;

    /// <summary>How long a finished round's feast stands alone before the next begins.</summary>
    public const double RightPause = 1.0;

    /// <summary>The beat a caught round's question stays on screen before the next begins, so what it showed can be read.</summary>
    public const double WrongPause = 2.8;

    /// <summary>The pace a game starts at; a larger pace is slower.</summary>
    public const double FirstPace = 1.4;

    /// <summary>The quickest the pace gets.</summary>
    public const double QuickestPace = 0.8;

    /// <summary>The slowest a round's catches can push the pace up to.</summary>
    public const double SlowestPace = 2.0;

    /// <summary>How far away a roamer has to be to eat you or be eaten, across.</summary>
    public const double ReachX = 0.075;

    /// <summary>How far away a roamer has to be to eat you or be eaten, down.</summary>
    public const double ReachY = 0.095;

    /// <summary>The clock with no pressure on it, before it is squeezed.</summary>
    private const double TopClock = 60.0;

    private MiniGameSetup _setup;
    private Random _random;
    private LimitFinder _finder;
    private int _passCorrect;
    private int _maxLevel;
    /// <summary>
    /// Counts down the right or wrong pause; EndAnswerPause cuts the wrong one short.
    /// </summary>
    private double _timer;
    /// <summary>
    /// Seconds until the next chance to spawn a roamer; reset to 0.9 times the pace each time it
    /// runs out.
    /// </summary>
    private double _spawn;

    /// <summary>You, 0 to 1 across the pond.</summary>
    public double X { get; private set; } = 0.5;

    /// <summary>You, 0 to 1 down the pond.</summary>
    public double Y { get; private set; } = 0.5;

    /// <summary>Where you're swimming to.</summary>
    private double _targetX;

    /// <summary>Where you're swimming to, down.</summary>
    private double _targetY;

    /// <summary>The animals roaming: the food you eat and the hunters that hunt you.</summary>
    public List<Creature> Creatures { get; } = new List<Creature>();

    /// <summary>How slowly the pond moves now: speeds are divided by it. Gathered rounds bring it down, caught ones put it up.</summary>
    public double Pace { get; private set; } = FirstPace;

    /// <summary>The last round's chain, so the same animal isn't played twice running.</summary>
    private int _lastChain = -1;

    /// <summary>The last round's link in that chain.</summary>
    private int _lastLink = -1;

    public FoodChainGame(string kind)
    {
        Kind = kind ?? throw new ArgumentNullException(nameof(kind));
    }

    public string Kind { get; }

    public MiniGameState State { get; private set; }

    /// <summary>Whether the level reached the pass mark.</summary>
    public bool Passed { get; private set; }

    /// <summary>The moment the game is in.</summary>
    public Step Current { get; private set; }

    /// <summary>The child's animal, its name key: the one in the middle.</summary>
    public string MeKey { get; private set; }

    /// <summary>The animal *it* eats, its name key: what the round gathers.</summary>
    public string FoodKey { get; private set; }

    /// <summary>The animal *that* eats it, its name key: the one that ends the round.</summary>
    public string HunterKey { get; private set; }

    /// <summary>How many the round has gathered.</summary>
    public int Eaten { get; private set; }

    /// <summary>Whether a hunter caught the child this round.</summary>
    public bool Caught { get; private set; }

    /// <summary>
    ///     Whether a missed round is being held on screen so it can be read; no question is
    ///     asked until the pause lets go.
    /// </summary>
    public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;

    /// <summary>Lets go of the answering pause before its timer runs out.</summary>
    public void EndAnswerPause()
    {
        // Only a missed round can be cut short; the pause after a gathered round always runs its
        // full second.
        if (ShowingAnswer) _timer = 0.0;
    }

    /// <summary>Explains a caught round: what the child's animal eats and what eats it.</summary>
    public string WhyKey => Current != Step.Wrong || !Caught ? null : "q.why.order.food.3";

    /// <summary>The food, you, and the hunter.</summary>
    public string[] WhyArgs => new[] { "@" + FoodKey, "@" + MeKey, "@" + HunterKey };

    /// <summary>Seconds to gather the feast; 0 gives no clock.</summary>
    public double TimeLimit { get; private set; }

    /// <summary>Seconds left to gather.</summary>
    public double TimeLeft { get; private set; }

    /// <inheritdoc />
    public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);

    /// <inheritdoc />
    public int Steps => _finder.TotalSteps;

    /// <inheritdoc />
    public int StepsAnswered => _finder.Step;

    /// <inheritdoc />
    public int CorrectSteps => _finder.Correct;

    /// <inheritdoc />
    public int PassCorrect => _passCorrect;

    /// <inheritdoc />
    public int Level => _finder.Level;

    /// <summary>Difficulty from 0 to 100.</summary>
    public int Pressure => _finder.Pressure;

    /// <summary>The most animals a round's pond holds at one level.</summary>
    public static int MostCreatures(int level) => Math.Min(7, 3 + Math.Max(1, level));

    /// <summary>How fast an animal crosses the pond at a level and a pace: faster at higher levels, slower at a higher pace.</summary>
    public static double RoamSpeed(int level, double pace) =>
        (0.1 + 0.014 * (Math.Max(1, level) - 1)) / pace;

    /// <summary>How fast a hunter closes on you, in pond-lengths a second: not at all at the first two levels.</summary>
    public static double HuntDrift(int level, double pace) =>
        Math.Max(0.0, 0.02 * (level - 2)) / pace;

    public void Initialize(MiniGameSetup setup)
    {
        _setup = setup ?? throw new ArgumentNullException(nameof(setup));
        _random = new Random(setup.Seed);
        _maxLevel = setup.GetInt("maxLevel", LevelCount, 1, LevelCount);
        ResetGame();
    }

    public void ResetGame()
    {
        if (_setup == null) throw new InvalidOperationException("Initialize the game first.");

        int steps = _setup.GetInt("steps", LevelCount, 1, 100);
        // Capped at the step count: with 2 steps the default pass mark of 3 becomes 2.
        _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 3, 1, 100));
        _finder = LimitFinder.FromSetup(
            _setup,
            1,
            _maxLevel,
            Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
            steps,
            _setup.GetInt("searchSteps", 3, 0, 100),
            _setup.GetInt("pushEvery", 2, 2, 100),
            _setup.GetInt("searchStep", 1, 1, 10));
        State = MiniGameState.Ready;
        Passed = false;
        Current = Step.Waiting;
        // Pace carries from round to round within a game and only returns to its start here.
        Pace = FirstPace;
        NewRound();
    }

    public void StartGame()
    {
        if (State != MiniGameState.Ready) return;

        State = MiniGameState.Playing;
        Begin();
    }

    public void PauseGame()
    {
        if (State == MiniGameState.Playing) State = MiniGameState.Paused;
    }

    public void ResumeGame()
    {
        if (State == MiniGameState.Paused) State = MiniGameState.Playing;
    }

    public void Abandon()
    {
        if (State != MiniGameState.Finished) Finish(false);
    }

    /// <summary>Swims toward the given spot in the pond, kept inside its edges.</summary>
    public void MoveTo(double x, double y)
    {
        if (State != MiniGameState.Playing || Current != Step.Roaming) return;

        // The goal is kept just inside the pond's edges, so you never swim off it.
        _targetX = Math.Max(0.05, Math.Min(0.95, x));
        _targetY = Math.Max(0.06, Math.Min(0.94, y));
    }

    /// <summary>Moves the swimming goal on by the given amount: for a key or button that is held down.</summary>
    public void Nudge(double dx, double dy) => MoveTo(_targetX + dx, _targetY + dy);

    public void Tick(double seconds)
    {
        if (State != MiniGameState.Playing) return;

        switch (Current)
        {
            case Step.Roaming:
            {
                // You swim; the animals roam on their own: a hunter closes in on where you are.
                double approach = Math.Min(1.0, seconds * 5.0);
                X += (_targetX - X) * approach;
                Y += (_targetY - Y) * approach;
                double speed = RoamSpeed(_finder.Level, Pace);
                double drift = HuntDrift(_finder.Level, Pace);
                // Walked backwards so removing a roamer does not skip the next one.
                for (int i = Creatures.Count - 1; i >= 0; i--)
                {
                    Creature creature = Creatures[i];
                    creature.X += creature.Direction * creature.Speed * speed * seconds;
                    if (creature.Hunter)
                        creature.Y += Math.Sign(Y - creature.Y) *
                                      Math.Min(Math.Abs(Y - creature.Y), drift * seconds);
                    // Roamers are dropped only once well past either edge, so they slide fully out
                    // of view first.
                    if (creature.X > 1.25 || creature.X < -0.25)
                    {
                        Creatures.RemoveAt(i);
                        continue;
                    }

                    if (Math.Abs(creature.X - X) > ReachX || Math.Abs(creature.Y - Y) > ReachY) continue;

                    // Touching a hunter ends the round at once, even if food was touched in the
                    // same tick.
                    if (creature.Hunter)
                    {
                        Caught = true;
                        Record(false);
                        return;
                    }

                    Creatures.RemoveAt(i);
                    Eaten++;
                    if (Eaten >= Meals)
                    {
                        Record(true);
                        return;
                    }
                }

                _spawn -= seconds;
                if (_spawn <= 0.0)
                {
                    if (Creatures.Count < MostCreatures(_finder.Level)) Spawn();
                    // The timer restarts even when the pond is full, so spawns keep the same beat.
                    _spawn = 0.9 * Pace;
                }

                if (TimeLimit <= 0.0) return;

                TimeLeft = Math.Max(0.0, TimeLeft - seconds);
                // Running out of time is a miss but leaves Caught false, so WhyKey gives no
                // explanation for it.
                if (TimeLeft <= 0.0) Record(false);

                break;
            }

            case Step.Right:
            case Step.Wrong:
                _timer -= seconds;
                if (_timer > 0.0) return;

                if (_finder.IsDone)
                    Finish(_finder.Correct >= _passCorrect);
                else
                {
                    NewRound();
                    Begin();
                }

                break;
        }
    }

    /// <summary>Accuracy over the rounds played, with the level reached as a share.</summary>
    public MiniGameScore GetScore()
    {
        int steps = _finder.Step;
        return new MiniGameScore(
            steps == 0 ? 0.0 : (double)_finder.Correct / steps,
            steps - _finder.Correct,
            0,
            0,
            null,
            steps > 0 ? _finder.LimitShare : -1.0);
    }

    /// <summary>Sends out one roamer from the pond's edge: food, or its hunter once there is food about.</summary>
    private void Spawn()
    {
        // Two chances in five of a hunter, but only once there is food about, so the pond never
        // holds hunters alone.
        bool hunter = _random.Next(5) < 2 &&
                      Creatures.Exists(c => !c.Hunter);

        // Keeps the new lane away from where you are and from the lanes already taken,
        // so nothing turns up right on top of you.
        double lane;
        int tries = 0;
        do
        {
            lane = 0.08 + _random.NextDouble() * 0.84;
        } while (tries++ < 20 && (Math.Abs(lane - Y) < 0.1425 ||
                                  Creatures.Exists(c => Math.Abs(c.Y - lane) < 0.1)));

        int direction = _random.Next(2) == 0 ? 1 : -1;
        Creatures.Add(new Creature
        {
            NameKey = hunter ? HunterKey : FoodKey,
            Hunter = hunter,
            Direction = direction,
            X = direction > 0 ? -0.15 : 1.15,
            Y = lane,
            Speed = (hunter ? 1.1 : QuickestPace) + _random.NextDouble() * 0.5
        });
    }

    private void Record(bool right)
    {
        _finder.Record(right);
        Current = right ? Step.Right : Step.Wrong;
        _timer = right ? RightPause : WrongPause;

        // A gathered round speeds the pond up, a missed one slows it down.
        Pace = right
            ? Math.Max(QuickestPace, Pace * 0.88)
            : Math.Min(SlowestPace, Pace * 1.2);
    }

    /// <summary>A round's three parts — the child's animal and what it eats and what eats it — freshly picked.</summary>
    private void NewRound()
    {
        string[][] chains = FoodChainOrderMaker.Chains;
        int chain;
        int link;
        int tried = 0;
        do
        {
            chain = _random.Next(chains.Length);

            // A link with food below it and a hunter above it.
            link = 1 + _random.Next(chains[chain].Length - 2);
        } while (tried++ < 30 && (chain == _lastChain && link == _lastLink ||
                                  "order.food." + chains[chain][link] == MeKey));

        _lastChain = chain;
        _lastLink = link;
        FoodKey = "order.food." + chains[chain][link - 1];
        MeKey = "order.food." + chains[chain][link];
        HunterKey = "order.food." + chains[chain][link + 1];
        Eaten = 0;
        Caught = false;
        Creatures.Clear();
        X = _targetX = 0.5;
        Y = _targetY = 0.5;
    }

    private void Begin()
    {
        Current = Step.Roaming;
        _spawn = 1.2;
        TimeLimit = Squeeze.Clocked(_finder.Level, _maxLevel)
            ? Squeeze.Answer(TopClock, _finder.Pressure)
            : 0.0;
        TimeLeft = TimeLimit;
    }

    private void Finish(bool passed)
    {
        Passed = passed;
        State = MiniGameState.Finished;
        Current = Step.Done;
    }
}
