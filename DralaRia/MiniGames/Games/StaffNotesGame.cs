using System;
using System.Collections.Generic;
using System.Globalization;
using DralaRia.MiniGames.Runtime;
namespace DralaRia.MiniGames.Games;
/// <summary>
/// Staff notes. A note sits on the treble or bass staff, on a line or in a
/// space, and the player names it. The game also exposes the octave, the MIDI
/// note number, the sound frequency in hertz, and the ledger-line count the
/// drawing needs above or below the staff.
/// </summary>
public sealed class StaffNotesGame : IMiniGame, IStepRun, IStepClock, IAnswerPause, IExplainsMistake
{
    public const string Kind = "staff_notes";

    /// <summary>
    /// The highest level. From <see cref="BassFromLevel"/> on, a question may be
    /// on the bass clef.
    /// </summary>
    public const int MaxLevel = 20;
    /// <summary>
    /// Questions use only the treble clef below this level.
    /// </summary>
    public const int BassFromLevel = 11;
    /// <summary>
    /// Level 5 is the first whose range reaches position -2, the first that needs a ledger line.
    /// </summary>
    public const int LedgerFromLevel = 5;

    /// <summary>
    /// From this level every question has a clock; below it a clock only appears
    /// under pressure.
    /// </summary>
    public const int ClockFromLevel = 12;
    private DralaRia.MiniGames.Runtime.MiniGameSetup _setup;
    private System.Random _random;
    private DralaRia.MiniGames.Runtime.LimitFinder _finder;
    private int _passCorrect;
    private int _maxLevel;
    private double _timer;

    /// <summary>
    /// The clock in seconds for levels below ClockFromLevel once pressure turns it on, before
    /// Squeeze tightens it.
    /// </summary>
    private const double PressureStart = 20.0;
    private const double RightPause = 0.7;
    private const double WrongPause = 2.2;
    public int StaffPosition { get; private set; }
    public bool Bass { get; private set; }

    public string ClefKey => Bass ? BassKey : TrebleKey;

    public int NoteIndex => NoteIndexAt(StaffPosition, Bass);
    public int Octave => OctaveAt(StaffPosition, Bass);

    /// <summary>The <c>music.note.*</c> key of this note; the options use the same keys.</summary>
    public string NoteKey => NoteKeys[NoteIndex];

    public int Midi => MidiAt(StaffPosition, Bass);

    /// <summary>Concert pitch for this note, computed in equal temperament from A4 = 440 Hz.</summary>
    public double Frequency => FrequencyAt(StaffPosition, Bass);
    public int LedgerLines => LedgerLinesAt(StaffPosition);
    public const string TrebleKey = "music.clef.treble";
    public const string BassKey = "music.clef.bass";

    public MiniGameState State { get; private set; }
    public bool Passed { get; private set; }
    public Step Current { get; private set; }
    public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;
    /// <summary>
    /// Zeroing the timer lets the next Tick end the pause at once.
    /// </summary>
    public void EndAnswerPause() { if (ShowingAnswer) _timer = 0; }

    /// <summary>The reason key for the note on screen, only while a wrong answer is shown.</summary>
    public string WhyKey => Current == Step.Wrong ? WhyKeyAt(StaffPosition) : null;

    /// <summary>The arguments for the reason text: the clef first, then the notes counted
    /// to reach this one.</summary>
    public string[] WhyArgs => WhyArgsAt(StaffPosition, Bass);

    /// <summary>The reason key for a staff position: 0 is the bottom line and 8 the top
    /// line; beyond them the key names how far below or above the staff the note is.</summary>
    public static string WhyKeyAt(int position)
    {
        if (position < 0) return "q.why.staff_notes.below" + (-position).ToString(CultureInfo.InvariantCulture);
        if (position > 8) return "q.why.staff_notes.above" + (position - 8).ToString(CultureInfo.InvariantCulture);
        return position % 2 == 0 ? "q.why.staff_notes.line" : "q.why.staff_notes.space";
    }

    /// <summary>The arguments for a mistaken note: the clef key, then the note names counted
    /// from the staff edge to the note off the staff, or the names of all lines (or spaces)
    /// followed by which line (or space) from the bottom it is and its own name.</summary>
    public static string[] WhyArgsAt(int position, bool bass)
    {
        // The "@" prefix marks each argument as a key to look up, not as literal text.
        string Name(int p) => "@" + NoteKeys[NoteIndexAt(p, bass)];
        var c = CultureInfo.InvariantCulture;
        var args = new List<string> { bass ? "@q.why.staff_notes.bass" : "@q.why.staff_notes.treble" };
        if (position < 0)
        {
            // Counts down from the bottom line, so for position -2 the list is mi, re, do, and the
            // edge note comes first.
            for (int p = 0; p >= position; p--) args.Add(Name(p));
        }
        else if (position > 8)
        {
            for (int p = 8; p <= position; p++) args.Add(Name(p));
        }
        else if (position % 2 == 0)
        {
            for (int p = 0; p <= 8; p += 2) args.Add(Name(p));
            // Line number from the bottom, 1 to 5. Position 4 is the third line.
            args.Add((position / 2 + 1).ToString(c));
            args.Add(Name(position));
        }
        else
        {
            for (int p = 1; p <= 7; p += 2) args.Add(Name(p));
            // Space number from the bottom, 1 to 4. Position 5 is the third space.
            args.Add(((position + 1) / 2).ToString(c));
            args.Add(Name(position));
        }
        return args.ToArray();
    } 
    public IReadOnlyList<string> Options => _options;
    public int Answer { get; private set; }
    public int Selected { get; private set; }

    /// <summary>The answer given, whether it was right, and which index it was — Selected
    /// moves as the key does, so the row cannot be read back from it afterwards. -1 while
    /// there is nothing to mark, which is every time except the pause.</summary>
    public int Chosen { get; private set; } = -1;
    public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);
    public int Steps => _finder.TotalSteps;
    public int StepsAnswered => _finder.Step;
    public int CorrectSteps => _finder.Correct;
    public int PassCorrect => _passCorrect;
    public int Level => _finder.Level;
    public int Pressure => _finder.Pressure;

    /// <summary>The clock over the question. The full budget and what is left of it — a bar
    /// draws off left/full. Both zero when there is none, so the field reads the same for
    /// every game; this one's arrives at ClockFromLevel, or earlier under pressure.</summary>
    public double StepClock { get; private set; }
    public double StepClockLeft { get; private set; }
    /// <summary>The lowest and highest staff position this level draws from.</summary>
    public static (int, int) RangeFor(int level)
    {
        // Out-of-range levels are clamped to 1..MaxLevel, so a bad level never indexes past
        // Ranges.
        level = Math.Max(1, Math.Min(MaxLevel, level));
        return (Ranges[level - 1, 0], Ranges[level - 1, 1]);
    }

    public static IReadOnlyList<int> PositionsFor(int level)
    {
        var (low, high) = RangeFor(level);
        var pool = new List<int>();
        for (int p = low; p <= high; p++)
            if (level > 1 || p != 1) pool.Add(p);
        return pool;
    }

    /// <summary>Diatonic steps above middle C (C4): the treble bottom line is E4, the bass
    /// bottom line G2.</summary>
    private static int StepsAboveDo(int position, bool bass) => position + (bass ? -10 : 2);
    /// <summary>
    /// Wraps the step count into 0..6 even when it is negative: bass position 0 is -10 steps, and
    /// (-10 % 7 + 7) % 7 = 4, which is sol (G2).
    /// </summary>
    public static int NoteIndexAt(int position, bool bass = false) => (StepsAboveDo(position, bass) % 7 + 7) % 7;
    /// <summary>The octave number after the note name, changing at each C.</summary>
    public static int OctaveAt(int position, bool bass = false) => 4 + FloorDiv(StepsAboveDo(position, bass), 7);

    /// <summary>The MIDI note number, twelve per octave with C4 at 60, and the frequency
    /// from it: 440 times two to the power of (midi minus 69 over twelve).</summary>
    public static int MidiAt(int position, bool bass = false) => 12 * (OctaveAt(position, bass) + 1) + Semitones[NoteIndexAt(position, bass)];
    /// <summary>
    /// Example: treble position 3 is la4, which is MIDI 69, so 440 Hz. Position 0 (MIDI 64) comes
    /// to about 329.63 Hz.
    /// </summary>
    public static double FrequencyAt(int position, bool bass = false) => 440.0 * Math.Pow(2.0, (MidiAt(position, bass) - 69) / 12.0);

    /// <summary>Floor division, because C# truncates toward zero and that would put the
    /// octave wrong below middle C.</summary>
    private static int FloorDiv(int a, int b) => (int)Math.Floor((double)a / b);

    /// <summary>Ledger lines the note needs: negative below the staff, positive above,
    /// zero on it.</summary>
    public static int LedgerLinesAt(int position)
    {
        // Every second step past the staff adds a ledger line, so a space just outside needs none.
        // Position -1 gives 0, -2 and -3 give -1, and -8 gives -4.
        if (position <= -2) return -(-position / 2);
        // Example: 9 gives 0, 10 and 11 give 1, and 16 gives 4.
        if (position >= 10) return (position - 8) / 2;
        return 0;
    }

    public void Initialize(MiniGameSetup setup)
    {
        _setup = setup ?? throw new ArgumentNullException(nameof(setup));
        _random = new System.Random(setup.Seed);
        _maxLevel = setup.GetInt("maxLevel", MaxLevel, 1, MaxLevel);
        ResetGame();
    }

    public void ResetGame()
    {
        if (_setup is null) throw new InvalidOperationException("Initialize the game first.");
        int steps = _setup.GetInt("steps", 10, 1, 100);
        // The pass mark is capped at the step count so a pass is still reachable. With steps 3 and
        // passCorrect 5, it becomes 3.
        _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
        _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel, _setup.GetInt("startLevel", 1, 1, _maxLevel), steps,
            _setup.GetInt("searchSteps", 5, 0, 100), _setup.GetInt("pushEvery", 3, 2, 100), _setup.GetInt("searchStep", 1, 1, 10));
        State = MiniGameState.Ready;
        Passed = false;
        Current = Step.Waiting;
        // Cleared so the first question of a new run can land on any position.
        _lastPosition = int.MinValue;
        // A question is drawn while the game is still Ready, so options are on screen before
        // StartGame.
        NewQuestion();
    }

    public void StartGame()
    {
        if (State != MiniGameState.Ready) return;
        State = MiniGameState.Playing;
        Current = Step.Asking;
    }

    public void PauseGame() { if (State == MiniGameState.Playing) State = MiniGameState.Paused; }
    public void ResumeGame() { if (State == MiniGameState.Paused) State = MiniGameState.Playing; }
    public void Abandon() { if (State != MiniGameState.Finished) Finish(false); }

    public void Tick(double seconds)
    {
        if (State != MiniGameState.Playing) return;

        // The clock only moves while the question is open; when it runs out the
        // note counts as missed and the game moves on the way an answer would.
        if (Current == Step.Asking)
        {
            // With no clock, the question waits for an answer for as long as it takes.
            if (StepClock <= 0) return;
            StepClockLeft = Math.Max(0, StepClockLeft - seconds);
            // A timeout records index -1, which never equals Answer, so it counts as wrong and
            // starts the wrong-answer pause.
            if (StepClockLeft <= 0) Record(-1);
            return;
        }
        if (Current != Step.Right && Current != Step.Wrong) return;

        _timer -= seconds;
        if (_timer > 0) return;
        // The game ends only after the last pause runs out, so the final answer is still shown
        // first.
        if (_finder.IsDone) Finish(_finder.Correct >= _passCorrect);
        else { NewQuestion(); Current = Step.Asking; }
    }

    public void MoveSelection(int step)
    {
        if (State != MiniGameState.Playing || Current != Step.Asking || step == 0) return;
        int n = _options.Count;
        // Wraps in both directions: from 0, a step of -1 with four options goes to 3.
        Selected = ((Selected + step) % n + n) % n;
    }

    public bool? ChooseSelected() => Choose(Selected);
    public bool? Choose(int index)
    {
        if (State != MiniGameState.Playing || Current != Step.Asking || index < 0 || index >= _options.Count) return null;
        Selected = index;
        return Record(index);
    }

    private bool Record(int index)
    {
        Chosen = index;
        bool right = index == Answer;
        _finder.Record(right);
        // Separate states for the two pauses, so the app can put the answer up
        // beside a wrong one.
        Current = right ? Step.Right : Step.Wrong;
        // The wrong pause is longer so the explanation has time to be read.
        _timer = right ? RightPause : WrongPause;
        return right;
    }

    public MiniGameScore GetScore()
    {
        int total = _finder.Step;
        // With no steps answered, the accuracy is 0 and the limit share is -1, so nothing is
        // divided by zero.
        return new MiniGameScore(total == 0 ? 0.0 : (double)_finder.Correct / total,
            total - _finder.Correct, 0, 0, null, total > 0 ? _finder.LimitShare : -1.0);
    }

    private readonly List<string> _options = new List<string>();
    private int _lastPosition = int.MinValue;

    private void NewQuestion()
    {
        int level = _finder.Level;
        var pool = new List<int>(PositionsFor(level));
        // Positions new at this level are drawn half the time.
        var fresh = new List<int>();
        if (level > 1)
        {
            var older = new HashSet<int>(PositionsFor(level - 1));
            foreach (int p in pool) if (!older.Contains(p)) fresh.Add(p);
        }
        // The last position is not drawn again unless it is the only one left.
        var same = fresh.Count > 0 && _random.Next(2) == 0 ? fresh : pool;
        // When only one position is left it stays, so the draw below always has something to pick.
        // The first question removes nothing, because _lastPosition starts at int.MinValue.
        if (same.Count > 1) same.Remove(_lastPosition);
        StaffPosition = same[_random.Next(same.Count)];
        _lastPosition = StaffPosition;
        // From BassFromLevel on, half the questions are on the bass clef.
        Bass = level >= BassFromLevel && _random.Next(2) == 0;
        // Read only after Bass is set, because the note index depends on the clef.
        int answer = NoteIndex;
        // Distractors are the other notes on this level's positions.
        var distractors = new List<int>();
        // Distractors come from the whole pool, even when the position came from the fresh list.
        // Duplicate note names are skipped, so every option is distinct.
        foreach (int position in pool)
        {
            int n = NoteIndexAt(position, Bass);
            if (n != answer && !distractors.Contains(n)) distractors.Add(n);
        }
        // The shuffle runs before a stable sort, so notes the same distance from the answer come
        // out in random order.
        Shuffle(distractors);
        // The nearest notes first, by distance around the scale.
        distractors.Sort((a, b) => ScaleDistance(a, answer).CompareTo(ScaleDistance(b, answer)));
        var idx = new List<int> { answer };
        foreach (int d in distractors)
            if (idx.Count < OptionsFor(level)) idx.Add(d);
        // Too few distinct notes: fill up with the answer's scale neighbours.
        for (int d = 1; idx.Count < OptionsFor(level) && d <= 3; d++)
            foreach (int n in new[] { (answer + d) % 7, (answer + 7 - d) % 7 })
                if (idx.Count < OptionsFor(level) && !idx.Contains(n)) idx.Add(n);

        Shuffle(idx);
        _options.Clear();
        foreach (int n in idx) _options.Add(NoteKeys[n]);
        // Answer is found after the shuffle, so it holds the answer's index in the shuffled
        // options.
        Answer = idx.IndexOf(answer);
        // Selected goes back to the first option on every question, and Chosen goes to -1 until
        // the next answer.
        Selected = 0;
        Chosen = -1;

        // The clock is set per question from the level and pressure, so a change in pressure takes
        // effect on the next note.
        StepClock = ClockFor(level, _finder.Pressure);
        StepClockLeft = StepClock;
    }

    /// <summary>How many notes the question offers: three at the first levels, four
    /// after that, five at level 9 and six from level 10.</summary>
    public static int OptionsFor(int level)
    {
        if (level >= 10) return 6;
        return level == 9 ? 5 : level >= 3 ? 4 : 3;
    }

    /// <summary>The seconds a question allows: none below ClockFromLevel unless under
    /// pressure, otherwise a ramp over the levels tightened by pressure.</summary>
    public static double ClockFor(int level, int pressure)
    {
        if (level >= ClockFromLevel) return Squeeze.Answer(Squeeze.Ramp(level, ClockFromLevel, MaxLevel), pressure);
        return pressure <= 0 ? 0 : Squeeze.Answer(PressureStart, pressure);
    }

    /// <summary>How many steps apart two notes are around the seven-note scale, up or down.</summary>
    private static int ScaleDistance(int a, int b)
    {
        int d = Math.Abs(a - b);
        return Math.Min(d, 7 - d);
    }
    private void Shuffle<T>(List<T> list)
    {
        // Fisher-Yates with the game's own seeded random, so the option order is
        // reproducible.
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = _random.Next(i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
    }

    private void Finish(bool passed)
    {
        Passed = passed;
        State = MiniGameState.Finished;
        Current = Step.Done;
    }

    /// <summary>The seven note names in solfege, do to si.</summary>
    public static readonly IReadOnlyList<string> NoteKeys = new[]
    {
        "music.note.do",  // C
        "music.note.re",  // D
        "music.note.mi",  // E
        "music.note.fa",  // F
        "music.note.sol", // G
        "music.note.la",  // A
        "music.note.si",  // B
    };

    /// <summary>Semitones above do for each <see cref="NoteIndex"/>; the half steps are
    /// mi to fa and si to do.</summary>
    private static readonly int[] Semitones = { 0, 2, 4, 5, 7, 9, 11 };

    /// <summary>Inclusive staff positions per level, from the lines and spaces of the staff
    /// out to ledger lines both ways.</summary>
    private static readonly int[,] Ranges = {
        { 0, 3 }, { 0, 4 }, { 0, 6 }, { 0, 8 }, { -2, 8 }, { -2, 10 }, { -2, 11 }, { -4, 12 }, { -6, 14 }, { -8, 16 },
        { -8, 16 }, { -8, 16 }, { -8, 16 }, { -8, 16 }, { -8, 16 }, { -8, 16 }, { -8, 16 }, { -8, 16 }, { -8, 16 }, { -8, 16 },
    };

    /// <summary>
    /// Waiting lasts until StartGame. Right and Wrong are the answer pauses, and Done follows
    /// Finish.
    /// </summary>
    public enum Step
    {
        Waiting,
        Asking,
        Right,
        Wrong,
        Done,
    }
}
