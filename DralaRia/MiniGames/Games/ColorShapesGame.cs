using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Games;

/// <summary>
/// Circle, Triangle, Star... — watch shapes appear, rebuild them (kind <c>color_shapes</c>).
/// </summary>
public sealed class ColorShapesGame : IMiniGame, IStepRun, IAnswerPause
{
    public const string Kind = "color_shapes";
    // A shape is an index; the host paints the shape an index means.
    public const int Circle = 0, Square = 1, Triangle = 2, Star = 3,
        Rectangle = 4, Diamond = 5, Pentagon = 6, Hexagon = 7, ShapeKinds = 8;
    public const int ColorKinds = 10;
    public enum Picker { Shape, Color }
    public enum Step { Waiting, Showing, Building, Right, Wrong, Done }

    /// <summary>
    /// Row per level, level 1 first: slots in the line, shape kinds, colour kinds, seconds each
    /// shape shows, and whether later shapes show for less.
    /// </summary>
    static readonly (int slots, int shapes, int colors, double show, bool faster)[] Levels =
    {
        (3, 3, 3, 2.5, false), (4, 3, 3, 2.5, false), (4, 4, 4, 2.2, false),
        (5, 4, 4, 2.2, false), (6, 4, 4, 2.0, false), (6, 5, 5, 2.0, false),
        (7, 5, 5, 1.9, false), (8, 6, 6, 1.8, false), (8, 6, 6, 1.75, true),
        (9, 6, 6, 1.75, true), (10, 6, 6, 1.75, true),
        (10, 8, 8, 1.75, true), (11, 8, 8, 1.75, true), (12, 8, 8, 1.75, true),
        (12, 8, 10, 1.75, true), (13, 8, 10, 1.75, true), (14, 8, 10, 1.75, true),
        (15, 8, 10, 1.75, true),
        (15, 8, 10, 1.5, true), (15, 8, 10, 1.3, true), (15, 8, 10, 1.1, true),
        (15, 8, 10, 0.9, true), (15, 8, 10, 0.75, true),
        (18, 8, 10, 0.75, true), (20, 8, 10, 0.6, true),
    };
    const double FloorSeconds = 0.25;
    const double SlowBlank = 0.30;
    const double FastBlank = 0.20;
    public const int MaxLevel = 25;

    MiniGameSetup? _setup;
    Random? _random;
    LimitFinder _finder = null!;
    int _passCorrect;
    int _maxLevel;
    double _timeScale;
    int _allowedMistakes;
    double _timer;
    bool _blank;
    int _shown;

    readonly List<(int shape, int colour)> _line = new();
    (int shape, int colour)[] _built = Array.Empty<(int shape, int colour)>();

    // --- State a host renders -------------------------------------------

    public MiniGameState State { get; private set; }
    public bool Passed { get; private set; }
    public Step Current { get; private set; } = Step.Waiting;
    public IReadOnlyList<(int shape, int colour)> Line => _line;
    public int Count => _line.Count;
    public int ShapesInPlay { get; private set; }
    public int ColorsInPlay { get; private set; }
    public int Showing => Current == Step.Showing && !_blank ? _shown : -1;
    public double ShowTime { get; private set; }

    /// <summary>What slot <paramref name="index"/> holds now while building.</summary>
    public (int shape, int colour) Built(int index) => _built[index];
    /// <summary>Whether built slot <paramref name="index"/> matches the line
    /// in both shape and colour.</summary>
    public bool IsRight(int index) =>
        _built[index].shape == _line[index].shape &&
        _built[index].colour == _line[index].colour;
    /// <summary>How many slots the last send judged right.</summary>
    public int RightPlaces { get; private set; }
    public int AllowedMistakes => _allowedMistakes;
    public int Place { get; private set; }
    public Picker Active { get; private set; }
    public int Choice { get; private set; }

    /// <summary>Whether the wrong answer is being shown.</summary>
    public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;

    /// <summary>Cut the answer-time pause.</summary>
    public void EndAnswerPause()
    {
        if (ShowingAnswer) _timer = 0;
    }

    /// <summary>True once the showing is over and slots can be filled.</summary>
    public bool WantsBuilding => State == MiniGameState.Playing && Current == Step.Building;

    public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);
    public int Steps => _finder.TotalSteps;
    public int StepsAnswered => _finder.Step;
    public int CorrectSteps => _finder.Correct;
    public int PassCorrect => _passCorrect;
    public int Level => _finder.Level;
    public int Pressure => _finder.Pressure;

    // --- Rules -----------------------------------------------------------

    /// <inheritdoc />
    public void Initialize(MiniGameSetup setup)
    {
        _setup = setup ?? throw new ArgumentNullException(nameof(setup));
        _random = new Random(setup.Seed);
        _maxLevel = setup.GetInt("maxLevel", MaxLevel, 1, MaxLevel);
        // The time scale is clamped to FastBlank..5, so showing times can shrink to a fifth of the
        // table at most and grow fivefold.
        _timeScale = Math.Max(FastBlank,
            Math.Min(5, setup.Get("timeScale", 1.0)));
        _allowedMistakes = setup.GetInt("allowedMistakes", 0, 0, 5);
        ResetGame();
    }

    /// <inheritdoc />
    public void ResetGame()
    {
        if (_setup is null)
            throw new InvalidOperationException("Initialize the game first.");
        int steps = _setup.GetInt("steps", ColorKinds, 1, 100);
        _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
        _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel,
            _setup.GetInt("startLevel", 1, 1, _maxLevel),
            steps,
            _setup.GetInt("searchSteps", 5, 0, 100),
            _setup.GetInt("pushEvery", 3, 2, 100),
            _setup.GetInt("searchStep", 1, 1, ColorKinds));
        State = MiniGameState.Ready;
        Passed = false;
        Current = Step.Waiting;
        NewLine();
    }

    /// <summary>Slots, shape kinds, colour kinds, first showing seconds
    /// and whether later shapes show sooner for a level.</summary>
    public static (int slots, int shapes, int colors, double show, bool faster)
        LevelFor(int level) => Levels[Math.Max(1, Math.Min(MaxLevel, level)) - 1];

    /// <summary>Seconds a shape shows: the level's time, or, on faster
    /// levels, a fifth less after every three shapes, never below the
    /// floor.</summary>
    public static double ShowSecondsFor(double first, int index, bool faster)
    {
        if (!faster) return first;
        // Every three shapes take a fifth off: first 1.75 gives 1.75, 1.4, 1.05, 0.7, 0.35; past
        // index 14 the factor turns zero or negative, and the floor of 0.25 takes over.
        int quarter = 5 - index / 3;
        return Math.Max(FloorSeconds, first * quarter / 5.0);
    }

    // --- Transitions ------------------------------------------------------

    /// <inheritdoc />
    public void StartGame()
    {
        if (State != MiniGameState.Ready) return;
        State = MiniGameState.Playing;
        StartShowing();
    }

    /// <inheritdoc />
    public void PauseGame()
    {
        if (State == MiniGameState.Playing) State = MiniGameState.Paused;
    }

    /// <inheritdoc />
    public void ResumeGame()
    {
        if (State == MiniGameState.Paused) State = MiniGameState.Playing;
    }

    /// <inheritdoc />
    public void Abandon()
    {
        if (State == MiniGameState.Finished) return;
        Finish(false);
    }

    /// <inheritdoc />
    public void Tick(double seconds)
    {
        if (State != MiniGameState.Playing || Current == Step.Building ||
            Current == Step.Waiting || Current == Step.Done) return;
        _timer -= seconds;
        if (_timer > 0) return;

        if (Current == Step.Showing)
        {
            // A blank between shapes keeps two of a kind apart; then the next.
            if (!_blank) { _blank = true; _timer = LevelFor(_finder.Level).faster
                ? FastBlank : SlowBlank; return; }
            _shown++;
            // After the last shape's blank, showing ends and building opens.
            if (_shown >= _line.Count) Current = Step.Building;
            else ShowShape();
            return;
        }

        // Only the Right and Wrong pauses reach here; Showing returns above and the other steps
        // are skipped at the top.
        if (_finder.IsDone) Finish(_finder.Correct >= _passCorrect);
        else { NewLine(); StartShowing(); }
    }

    /// <summary>Move the open picker's selection, wrapping.</summary>
    public void MoveChoice(int step)
    {
        if (!WantsBuilding || step == 0) return;
        int options = Active == Picker.Shape ? ShapesInPlay : ColorsInPlay;
        // Wraps within the open picker's range only: ShapesInPlay or ColorsInPlay for this level.
        Choice = ((Choice + step) % options + options) % options;
    }

    /// <summary>Switch which picker is open — the shape or the colour.</summary>
    public void SwitchPicker()
    {
        if (WantsBuilding)
            SetPicker(Active == Picker.Shape ? Picker.Color : Picker.Shape);
    }

    /// <summary>Set the selected unit to the open picker's value — the
    /// current <see cref="Choice"/> (tap or Enter).</summary>
    public void Pick() => Pick(Choice);

    /// <summary>Set the pick to <paramref name="index"/> directly — a tap.</summary>
    public void Pick(int index)
    {
        if (!WantsBuilding) return;
        int limit = Active == Picker.Shape ? ShapesInPlay : ColorsInPlay;
        if (index < 0 || index >= limit) return;
        (int shape, int colour) s = _built[Place];
        if (Active == Picker.Shape) s.shape = index; else s.colour = index;
        _built[Place] = s;
        // After a pick, the picker moves to whichever half of the slot is still empty; once both
        // are set it advances to the next slot, and it stays on the last slot.
        if (s.shape < 0) SetPicker(Picker.Shape);
        else if (s.colour < 0) SetPicker(Picker.Color);
        else if (Place < _built.Length - 1) { Place++; SetPicker(Picker.Shape); }
    }

    /// <summary>Erase: clears a filled slot to both-empty; on an empty
    /// slot, steps back exactly one and clears that.</summary>
    public void Erase()
    {
        if (!WantsBuilding) return;
        var s = _built[Place];
        // On an empty slot, step back one first, so the erase clears the previous slot; on the
        // first slot it just clears in place.
        if (s.shape == -1 && s.colour == -1 && Place > 0) Place--;
        _built[Place] = (-1, -1);
        SetPicker(Picker.Shape);
    }

    /// <summary>Every slot filled with both a shape and a colour.</summary>
    public bool AllBuilt
    {
        get
        {
            foreach (var s in _built)
                if (s.shape < 0 || s.colour < 0) return false;
            return true;
        }
    }

    /// <summary>Check the whole line; <c>null</c> when building is off.</summary>
    public bool? Send()
    {
        if (!WantsBuilding) return null;
        RightPlaces = 0;
        for (int i = 0; i < _line.Count; i++) if (IsRight(i)) RightPlaces++;
        // A line passes when the wrong slots number no more than the allowed mistakes, e.g. 8
        // slots, 7 right, 1 allowed passes.
        var bothRight = _line.Count - RightPlaces <= _allowedMistakes;
        _finder.Record(bothRight);
        Current = bothRight ? Step.Right : Step.Wrong;
        _timer = bothRight ? 1.2 : 3.0;
        return bothRight;
    }

    /// <inheritdoc />
    public MiniGameScore GetScore()
    {
        int steps = _finder.Step;
        return new MiniGameScore(
            accuracy: steps == 0 ? 0 : (double)_finder.Correct / steps,
            errors: steps - _finder.Correct,
            hintsUsed: 0,
            repetitions: 0,
            errorTypes: null,
            limitShare: steps > 0 ? _finder.LimitShare : -1);
    }

    // --- Lines ------------------------------------------------------------

    void SetPicker(Picker picker)
    {
        Active = picker;
        var b = _built[Place];
        int current = picker == Picker.Shape ? b.shape : b.colour;
        // An empty half is -1, so the picker starts at option 0 for it.
        Choice = Math.Max(0, current);
    }

    void StartShowing()
    {
        Current = Step.Showing;
        _shown = 0;
        ShowShape();
    }

    void ShowShape()
    {
        _blank = false;
        var (_, _, _, show, faster) = LevelFor(_finder.Level);
        // The level's time is scaled and shortened for later shapes first, then squeezed by
        // pressure.
        ShowTime = Squeeze.Seconds(ShowSecondsFor(show * _timeScale, _shown, faster),
            _finder.Pressure, 0.1);
        _timer = ShowTime;
    }

    void NewLine()
    {
        var (slots, shapes, colors, _, _) = LevelFor(_finder.Level);
        ShapesInPlay = shapes;
        ColorsInPlay = colors;
        _line.Clear();
        for (int i = 0; i < slots; i++)
        {
            var unit = (_random!.Next(shapes), _random.Next(colors));
            // No two the same in a row — a repeat reads as one shape shown twice.
            if (i > 0 && unit == _line[i - 1]) { i--; continue; }
            _line.Add(unit);
        }
        // Building slots start as (-1, -1), meaning neither shape nor colour picked; AllBuilt and
        // SetPicker rely on this.
        _built = new (int, int)[slots];
        for (int i = 0; i < slots; i++) _built[i] = (-1, -1);
        Place = 0;
        RightPlaces = 0;
        SetPicker(Picker.Shape);
    }

    void Finish(bool passed)
    {
        Passed = passed;
        State = MiniGameState.Finished;
        Current = Step.Done;
    }
}
