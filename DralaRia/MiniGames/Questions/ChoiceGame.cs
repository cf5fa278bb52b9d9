using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Questions
{
    /// <summary>
    /// A game of asked questions: picking the right answer from options, or typing
    /// it. The trial follows a limit finder: a passed step asks harder questions, a
    /// failed one easier ones, and the level reached is the result.
    /// </summary>
    public sealed class ChoiceGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
    {
        /// <summary>The shape a question is shown in.</summary>
        public enum Format
        {
            /// <summary>A card with the options to pick from.</summary>
            Card,

            /// <summary>Options drifting along a moving belt past a window.</summary>
            Belt,

            /// <summary>Bins, and a ball falling into the one selected.</summary>
            Bins,

            /// <summary>Letter tiles that spell the typed answer.</summary>
            Tiles,

            /// <summary>Gates a runner is steered toward.</summary>
            Gates,

            /// <summary>Options that are spoken.</summary>
            Talk,
        }

        /// <summary>The phase of the current step.</summary>
        public enum Step
        {
            Waiting,
            Study,
            Asking,
            Right,
            Wrong,
            Done,
        }

        /// <summary>The pause after a right answer.</summary>
        public const double RightPause = 0.9;

        /// <summary>The pause after a wrong one — long enough to read the correct answer.</summary>
        public const double WrongPause = 2.0;

        /// <summary>The pause after a right answer of a flash question.</summary>
        public const double ReactRightPause = 0.3;

        /// <summary>The pause after a wrong answer of a flash question.</summary>
        public const double ReactWrongPause = 1.1;

        /// <summary>No light of a flash question is shorter.</summary>
        public const double ShortestLight = 0.45;

        /// <summary>The clock a question without its own limit gets under pressure.</summary>
        private const double PressureStart = 20;

        /// <summary>A typed question gets this many times the clock of the same question picked.</summary>
        private const double TypedClockFactor = 2;

        /// <summary>And no clock of a typed question is shorter, whatever the pressure.</summary>
        private const double ShortestTypedClock = 10;

        /// <summary>The tries a new question gets to be one not asked lately.</summary>
        private const int FreshTries = 12;

        /// <summary>The most letters a typed answer may hold.</summary>
        private const int MaxTyped = 30;

        /// <summary>The most letters one gate's text may have.</summary>
        public const int MaxGateText = 46;

        /// <summary>Gates one question runs toward.</summary>
        public const int MaxGates = 4;

        /// <summary>Right answers a calm question needs before pressure comes back.</summary>
        public const int CalmRights = 2;

        /// <summary>How many times the options pass the window in one question.</summary>
        public const int BeltLoops = 2;

        /// <summary>Where the belt starts, before the first option reaches the window.</summary>
        public const double BeltStart = -0.8;

        /// <summary>Letters of one answer a question may still be written in tiles.</summary>
        public const int MaxTiles = 14;

        private readonly QuestionMaker _maker;
        private readonly QuestionHistory _history;

        /// <summary>
        /// Whether this game's questions are asked by typing on the upper half of
        /// its levels — chosen once when the game is set up.
        /// </summary>
        private bool _typing;

        private MiniGameSetup _setup;
        private Random _random;
        private LimitFinder _finder;
        private int _passCorrect;

        /// <summary>The hardest level this game runs at, with typing doubled in.</summary>
        private int _maxLevel;

        /// <summary>The first level at which the maker's questions carry a clock.</summary>
        private int _firstTimed;

        /// <summary>Whether the maker has questions where waiting is the right answer.</summary>
        private bool _reacts;

        /// <summary>The countdown of the study phase and of the pause after an answer.</summary>
        private double _timer;

        /// <summary>How long the question on screen has been up.</summary>
        private double _asked;

        /// <summary>Right answers given since the game turned calm.</summary>
        private int _calmRights;

        /// <summary>Whether the player steered the runner on this question.</summary>
        private bool _steered;

        private readonly List<int> _picked = new List<int>();
        private readonly List<string> _typedBefore = new List<string>();

        /// <summary>
        /// Whether the screen is a narrow one — gate texts must then be shorter.
        /// </summary>
        public static bool NarrowScreen { get; set; }

        /// <summary>
        /// The shuffled tiles the player is offered — the answer's letters and some others.
        /// </summary>
        public List<string> Tiles { get; } = new List<string>();
        public List<bool> TileUsed { get; } = new List<bool>();

        /// <summary>The letters the player has written.</summary>
        public string Typed { get; private set; } = string.Empty;

        /// <summary>The option the player chose, or -1 when none.</summary>
        public int Chosen { get; private set; } = -1;

        /// <summary>The kind of game the questions are wrapped for.</summary>
        public string Kind { get; }

        /// <summary>Makes the game over a question maker and the history of asked questions.</summary>
        public ChoiceGame(string kind, QuestionMaker maker, QuestionHistory history = null)
        {
            Kind = kind ?? throw new ArgumentNullException(nameof(kind));
            _maker = maker ?? throw new ArgumentNullException(nameof(maker));
            // The default history holds 400 signatures.
            _history = history ?? new QuestionHistory(400);
        }

        /// <summary>The shape set up for this game's questions.</summary>
        public Format Shape { get; private set; }

        /// <summary>The shape the current question is shown in.</summary>
        public Format QuestionFormat { get; private set; }

        /// <summary>The options the belt moves past the window each second.</summary>
        public double BeltSpeed { get; private set; }

        /// <summary>The position of the belt now: one per option passed.</summary>
        public double BeltPosition => BeltStart + (_asked * BeltSpeed);

        /// <summary>The option in the window now, or -1 when none.</summary>
        public int WindowOption
        {
            get
            {
                if (Question == null || QuestionFormat != Format.Belt)
                {
                    return -1;
                }

                // Rounding the position picks the option whose centre is nearest the window; the
                // belt starts at -0.8, so nothing is in the window until the position reaches
                // -0.5. At position 5.6 with three options, the window holds option 0 again,
                // because the belt wraps round the options.
                int at = (int)Math.Floor(BeltPosition + 0.5);
                return at < 0 ? -1 : at % Question.OptionCount;
            }
        }

        /// <summary>How far the ball has fallen, 0–1, in a bins question.</summary>
        public double Fall => QuestionFormat != Format.Bins ? 0 : Math.Min(1, _asked / FallSecondsFor(_finder.Level));

        /// <summary>Seconds the question has been up.</summary>
        public double Asked => _asked;

        /// <summary>How far the runner has come, 0–1, in a gates question.</summary>
        public double Run => QuestionFormat != Format.Gates ? 0 : Math.Min(1, _asked / RunSecondsFor(_finder.Level));

        /// <summary>How many passes the tiles have travelled, in a tiles question.</summary>
        public double TileTravel => QuestionFormat != Format.Tiles ? 0 : _asked / TileLoopSecondsFor(_finder.Level);

        /// <summary>The seconds one pass of the tiles takes at a level, never below fourteen.</summary>
        public static double TileLoopSecondsFor(int level) =>
            Math.Max(14, 30 - (1.5 * (Math.Max(1, level) - 1)));

        /// <summary>The tile focus is on, in a tiles question.</summary>
        public int TileSelected { get; private set; }

        /// <summary>Whether the game asks some of its questions by typing.</summary>
        public bool HasTyping => _typing;

        /// <summary>The row the keyboard focus is on, 0-based from the top.</summary>
        public int KeyRow { get; private set; }

        /// <summary>The key on that row the keyboard focus is on.</summary>
        public int KeyColumn { get; private set; }

        /// <summary>The keys of the on-screen keyboard, one row per string.</summary>
        public string[] Keys => Typing.RowsFor(Question?.TypedAnswer);

        /// <summary>Whether the current question wants a typed answer.</summary>
        public bool WantsText => State == MiniGameState.Playing && Current == Step.Asking
            && Question != null && Question.Typed;

        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }
        public Step Current { get; private set; }

        /// <summary>Whether a wrong answer's correct answer is shown, waiting for a press.</summary>
        public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong && !GoesOnItsOwn;

        /// <summary>Whether the pause after a wrong answer ends on its own.</summary>
        private bool GoesOnItsOwn => Flash;

        /// <summary>Whether the question is only shown for a limited time.</summary>
        public bool Flash => Question != null && Question.LightSeconds > 0;

        /// <summary>Ends the pause a wrong answer showed.</summary>
        public void EndAnswerPause()
        {
            if (ShowingAnswer)
            {
                // Zeroing the timer lets the next Tick finish the pause.
                _timer = 0;
            }
        }

        /// <summary>The question now.</summary>
        public Question Question { get; private set; }

        /// <summary>The key of the note explaining a wrong answer; none while the answer is not wrong.</summary>
        public string WhyKey =>
            Current != Step.Wrong ? null : Question?.WhyKey;

        /// <summary>Values for the note's own marks; nothing when it has none.</summary>
        public string[] WhyArgs => Question?.WhyArgs ?? Array.Empty<string>();

        /// <summary>The option the focus is on.</summary>
        public int Selected { get; private set; }

        /// <summary>Seconds the question on screen gets; zero when it has no clock.</summary>
        public double TimeLimit { get; private set; }

        /// <summary>
        /// Whether the game is calm after a mistake in a belt, bins or gates game:
        /// questions are shown as cards without a clock until enough right answers follow.
        /// </summary>
        public bool Calm { get; private set; }

        /// <summary>Seconds left on the question's clock.</summary>
        public double TimeLeft { get; private set; }

        /// <summary>Seconds left of the study phase.</summary>
        public double StudyLeft => Current != Step.Study ? 0 : _timer;

        /// <summary>The study item shown now, or -1 between items and outside the study phase.</summary>
        public int StudyItem
        {
            get
            {
                List<Picture> items = Question?.StudyItems;
                if (Current != Step.Study || items == null || items.Count == 0 || Question.StudyItemSeconds <= 0)
                {
                    return -1;
                }

                // The study timer counts down from StudySeconds, so the time already spent is the
                // difference.
                double elapsed = Question.StudySeconds - _timer;
                int item = (int)(elapsed / Question.StudyItemSeconds);
                if (item >= items.Count)
                {
                    return -1;
                }

                // An item is lit for the first 82% of its slot and dark for the rest, so
                // consecutive items are visibly apart. With 1 s slots and 2.3 s elapsed, item 2 is
                // shown; at 2.9 s the gap shows -1.
                return elapsed - (item * Question.StudyItemSeconds) < Question.StudyItemSeconds * 0.82 ? item : -1;
            }
        }

        /// <summary>Counts up each time the question's notes should be played.</summary>
        public int SoundSerial { get; private set; }

        /// <summary>The number of the step on screen, 1-based.</summary>
        public int StepNumber => Math.Max(1, Math.Min(
            Current == Step.Right || Current == Step.Wrong ? _finder.Step : _finder.Step + 1,
            _finder.TotalSteps));

        public int Steps => _finder.TotalSteps;

        public int StepsAnswered => _finder.Step;

        public int CorrectSteps => _finder.Correct;

        public int PassCorrect => _passCorrect;

        public int Level => _finder.Level;

        public int Pressure => _finder.Pressure;

        /// <summary>Whether the question's clock is shown.</summary>
        public bool ShowsClock => TimeLimit > 0 && !_reacts && !Flash
            && Squeeze.Clocked(_finder.Level, _maxLevel);

        /// <summary>Whether the maker has questions where waiting is the right answer.</summary>
        public bool Reacts => _reacts;

        /// <summary>The fraction (0–1) of a flash question's light already gone.</summary>
        public double LightGone
        {
            get
            {
                if (!Flash || Current != Step.Asking || !(TimeLimit > 0))
                {
                    return 0;
                }

                // This goes from 0 when the light comes on to 1 when it goes out.
                return 1 - (TimeLeft / TimeLimit);
            }
        }

        /// <summary>Seconds a flash question stays up at a pressure —
        /// never shorter than <see cref="ShortestLight"/>.</summary>
        public static double LightFor(double seconds, int pressure) =>
            Math.Max(ShortestLight, seconds * Squeeze.Factor(pressure));

        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new ArgumentNullException(nameof(setup));
            _random = new Random(setup.Seed);
            // The format is clamped to the six known shapes, 0 to 5.
            Shape = (Format)setup.GetInt("format", (int)Format.Card, 0, 5);
            // Typing is only possible on a card game; other shapes never type, apart from tiles,
            // which types through its own path.
            _typing = Shape == Format.Card
                && setup.GetInt("typing", 1, 0, 1) == 1
                && MostlyTypable(_maker);
            int declared = setup.GetInt("maxLevel", _maker.Levels, 1, _maker.Levels);
            // The doubled range puts typed questions above all picked ones in the limit finder's
            // search.
            _maxLevel = _typing ? declared * 2 : declared;
            _firstTimed = FirstTimedLevel(_maker);
            _reacts = HasWaitQuestions(_maker);
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
            int steps = _setup.GetInt("steps", 10, 1, 100);
            // The pass mark is capped at the step count, so the game can always still be passed.
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
            int startLevel = _setup.GetInt("startLevel", 1, 1, _maker.Levels);
            // The start level is capped by the maximum level, which can sit below the maker's top
            // level when maxLevel is set lower.
            _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel, Math.Min(startLevel, _maxLevel), steps,
                _setup.GetInt("searchSteps", 5, 0, 100), _setup.GetInt("pushEvery", 3, 2, 100),
                _setup.GetInt("searchStep", 1, 1, 10));
            // The maker is reset after the probe methods in Initialize have drawn from it, so the
            // game's questions do not depend on that sampling.
            _maker.Reset();
            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Waiting;
            Calm = false;
            _calmRights = 0;
            // The first question is made while the game is still Ready, so its shape and options
            // can be shown before it starts.
            NewQuestion();
        }

        public void StartGame() { if (State == MiniGameState.Ready) { State = MiniGameState.Playing; Begin(); } }
        public void PauseGame() { if (State == MiniGameState.Playing) State = MiniGameState.Paused; }
        public void ResumeGame() { if (State == MiniGameState.Paused) State = MiniGameState.Playing; }
        public void Abandon() { if (State != MiniGameState.Finished) Finish(false); }

        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing) return;
            switch (Current)
            {
                case Step.Study:
                    _timer -= seconds;
                    if (_timer <= 0) Ask();
                    break;
                case Step.Asking:
                    _asked += seconds;
                    // The belt focus is updated before the clock check, so a belt without a clock
                    // still follows the window.
                    if (QuestionFormat == Format.Belt && WindowOption >= 0)
                    {
                        // The focus follows whichever option is in the window.
                        Selected = WindowOption;
                    }

                    if (TimeLimit <= 0)
                    {
                        // Without a clock, a steered runner reaching the gate is the answer.
                        if (QuestionFormat == Format.Gates && _steered && Selected >= 0 && Run >= 1)
                        {
                            Choose(Selected);
                        }

                        break;
                    }

                    TimeLeft = Math.Max(0, TimeLeft - seconds);
                    if (QuestionFormat == Format.Belt && WindowOption >= 0)
                    {
                        Selected = WindowOption;
                    }

                    if (TimeLeft <= 0) TimeUp();
                    break;
                case Step.Right:
                case Step.Wrong:
                    _timer -= seconds;
                    if (_timer > 0) break;
                    // The finder is asked whether it is done only after the pause, so the last
                    // answer's feedback is still shown.
                    if (_finder.IsDone) Finish(_finder.Correct >= _passCorrect);
                    else { NewQuestion(); Begin(); }
                    break;
            }
        }

        /// <summary>
        /// Move the focus: round the options of a card, one gate or bin at a time
        /// in a gates or bins question; a belt question's focus follows the window.
        /// </summary>
        public void MoveSelection(int step)
        {
            if (State != MiniGameState.Playing || Current != Step.Asking || step == 0 || Question.Typed)
            {
                return;
            }

            int count = Question.OptionCount;
            switch (QuestionFormat)
            {
                case Format.Belt:
                    return;
                case Format.Gates:
                    _steered = true;
                    // Gates clamp at the ends rather than wrapping, and any move counts as
                    // steering.
                    Selected = Math.Max(0, Math.Min(count - 1, Selected + Math.Sign(step)));
                    return;
                case Format.Bins:
                    if (Selected < 0)
                    {
                        // With four bins the middle is 1.5: a move right holds bin 2 and a move
                        // left holds bin 1. With three bins it is bin 2 or bin 0, stepping over
                        // the middle bin.
                        double middle = (count - 1) / 2d;
                        Selected = step > 0 ? (int)Math.Floor(middle) + 1 : (int)Math.Ceiling(middle) - 1;
                    }
                    else
                    {
                        Selected += Math.Sign(step);
                    }

                    Selected = Math.Max(0, Math.Min(count - 1, Selected));
                    return;
                default:
                    // The focus wraps round in both directions; the double modulo keeps the result
                    // non-negative when the step is negative.
                    Selected = (((Selected + step) % count) + count) % count;
                    break;
            }
        }

        /// <summary>
        /// Choose the option in the window of a belt question, the middle bin of a
        /// bins question nothing was selected in, or the focused option otherwise.
        /// </summary>
        public bool? ChooseSelected()
        {
            if (QuestionFormat == Format.Belt)
            {
                return WindowOption >= 0 ? Choose(WindowOption) : default;
            }

            if (QuestionFormat == Format.Bins && Selected < 0 && Question != null)
            {
                // With an odd number of bins the ball falls into the middle one.
                return Question.OptionCount % 2 == 1 ? Choose(Question.OptionCount / 2) : default;
            }

            return Choose(Selected);
        }

        /// <summary>The index of the option with the given text, or -1 when none or the question is typed.</summary>
        public int OptionWithText(string text)
        {
            if (Question?.Options == null || Question.Typed)
            {
                return -1;
            }

            return Question.Options.IndexOf(text);
        }

        /// <summary>Choose an option by its index; null when the choice is not taken.</summary>
        public bool? Choose(int index)
        {
            if (State != MiniGameState.Playing || Current != Step.Asking
                || Question.Typed || index < 0 || index >= Question.OptionCount)
            {
                return default;
            }

            // The check runs again here because Choose can be called directly as well as through
            // ChooseSelected.
            if (QuestionFormat == Format.Belt && index != WindowOption)
            {
                return default; // only the option in the window can be chosen
            }

            Selected = index;
            Chosen = index;
            // A wait question is wrong whatever option is picked.
            return Record(!Question.WaitIsRight && index == Question.Answer);
        }

        /// <summary>
        /// Type the given text into a written question's box: letters, digits, a
        /// space or a little punctuation, at most <see cref="MaxTyped"/> letters;
        /// a backspace erases and enter sends the answer.
        /// </summary>
        public void Type(string text)
        {
            if (!WantsText || string.IsNullOrEmpty(text))
            {
                return;
            }

            foreach (char ch in text)
            {
                switch (ch)
                {
                    case '\b':
                        Erase();
                        break;
                    case '\r':
                    case '\n':
                        SendTyped();
                        return;
                    default:
                        if (Typed.Length >= MaxTyped)
                        {
                            break;
                        }

                        // Letters, digits, and the punctuation a word or a number carries.
                        if (!char.IsLetterOrDigit(ch) && " '-.,:".IndexOf(ch) < 0)
                        {
                            break;
                        }

                        // A leading space and a repeated space are dropped.
                        if (ch == ' ' && (Typed.Length == 0 || (Typed[Typed.Length - 1] == ' ')))
                        {
                            break;
                        }

                        // Before a letter, the gaps of the answer up to it are filled in.
                        if (Typing.IsBox(ch))
                        {
                            // Typing a letter first brings in the answer's fixed characters up to
                            // the next hole, so the player types only the hole letters.
                            Typed = Typing.WithGaps(Typed, Question.TypedAnswer);
                        }

                        Typed += char.ToLowerInvariant(ch);
                        break;
                }
            }
        }

        /// <summary>Erase the last typed letter.</summary>
        public void Erase()
        {
            if (WantsText && Typed.Length > 0)
            {
                Typed = Typed.Substring(0, Typed.Length - 1);
            }
        }

        /// <summary>Send the typed text as the answer — right or wrong straight away.</summary>
        public bool? SendTyped()
        {
            // Text that normalizes to nothing is not sent, so an empty or blank box never counts
            // as a wrong answer.
            if (!WantsText || Typing.Normalize(Typed, false).Length == 0)
            {
                return default;
            }

            return Record(Question.IsTypedRight(Typed));
        }

        /// <summary>
        /// Move the keyboard focus: left and right across the keys of a row, up and
        /// down between the rows, wrapping round at the ends.
        /// </summary>
        public void MoveKey(int dx, int dy)
        {
            if (!WantsText)
            {
                return;
            }

            string[] rows = Keys;
            int rowCount = rows.Length;
            // The row and column are clamped first because the keyboard rows depend on the current
            // answer and can be shorter than before.
            KeyRow = Math.Min(KeyRow, rowCount - 1);
            if (dy != 0)
            {
                KeyRow = (((KeyRow + dy) % rowCount) + rowCount) % rowCount;
            }

            int rowLength = rows[KeyRow].Length;
            KeyColumn = Math.Min(KeyColumn, rowLength - 1);
            if (dx != 0)
            {
                KeyColumn = (((KeyColumn + dx) % rowLength) + rowLength) % rowLength;
            }
        }

        /// <summary>
        /// Press the key under the focus: a key is typed and enter sends the answer.
        /// Null when nothing was sent.
        /// </summary>
        public bool? PressKey()
        {
            if (!WantsText)
            {
                return default;
            }

            string[] rows = Keys;
            string keyRow = rows[Math.Min(KeyRow, rows.Length - 1)];
            char ch = keyRow[Math.Min(KeyColumn, keyRow.Length - 1)];
            if (ch == '\n')
            {
                return SendTyped();
            }

            Type(ch.ToString());
            return default;
        }

        /// <summary>Move the tile focus in a tiles question.</summary>
        public void MoveTile(int step)
        {
            if (!WantsTiles || step == 0 || Tiles.Count == 0)
            {
                return;
            }

            TileSelected = (((TileSelected + step) % Tiles.Count) + Tiles.Count) % Tiles.Count;
        }

        /// <summary>Whether the next answer is picked from the tiles.</summary>
        public bool WantsTiles => WantsText && QuestionFormat == Format.Tiles;

        /// <summary>Pick the tile the focus is on.</summary>
        public bool? PickSelectedTile() => PickTile(TileSelected);

        /// <summary>The index of an unused tile with the given letter, or -1 when none.</summary>
        public int TileWith(char c)
        {
            string letter = char.ToLowerInvariant(c).ToString();
            for (int i = 0; i < Tiles.Count; i++)
            {
                if (!TileUsed[i] && Tiles[i] == letter)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Pick a tile — its letter goes into the next open hole of the answer.
        /// Once every hole is filled the answer is sent.
        /// </summary>
        public bool? PickTile(int index)
        {
            if (!WantsTiles || index < 0 || index >= Tiles.Count || TileUsed[index])
            {
                return default;
            }

            // The text before this pick is saved, so an undo restores the fixed characters that
            // came with the tile.
            _typedBefore.Add(Typed);
            _picked.Add(index);
            TileUsed[index] = true;
            TileSelected = index;

            // Find the spot after the holes already filled.
            string answer = Question.TypedAnswer;
            int hole = 0;
            int spot = 0;
            // Walking stops once the number of holes passed equals the tiles already placed before
            // this one, so the spot lands at the next open hole.
            for (; spot < answer.Length && hole < _picked.Count - 1; spot++)
            {
                if (Typing.IsBox(answer[spot]))
                {
                    hole++;
                }
            }

            // The characters of the answer before the next hole come along with the tile.
            string fill = string.Empty;
            // Fixed characters such as spaces or punctuation are copied from the answer, so the
            // typed text lines up with the holes.
            for (; spot < answer.Length && !Typing.IsBox(answer[spot]); spot++)
            {
                fill += answer[spot];
            }

            Typed += fill.ToLowerInvariant() + Tiles[index];
            // The answer is sent automatically once as many tiles have been picked as the answer
            // has holes.
            return _picked.Count >= BoxCount(answer) ? SendTyped() : default;
        }

        /// <summary>Take the last picked tile back.</summary>
        public void UndoTile()
        {
            if (!WantsTiles || _picked.Count == 0)
            {
                return;
            }

            int undone = _picked.Count - 1;
            TileUsed[_picked[undone]] = false;
            TileSelected = _picked[undone];
            Typed = _typedBefore[undone];
            _picked.RemoveAt(undone);
            _typedBefore.RemoveAt(undone);
        }

        /// <summary>The holes a text has.</summary>
        private static int BoxCount(string text)
        {
            int boxes = 0;
            foreach (char ch in text)
            {
                if (Typing.IsBox(ch))
                {
                    boxes++;
                }
            }

            return boxes;
        }

        /// <summary>
        /// Ask again for the current question's notes to be played — the room plays
        /// them whenever <see cref="SoundSerial"/> moves.
        /// </summary>
        public void Replay()
        {
            if (State == MiniGameState.Playing && Current == Step.Asking && Question.Notes.Length > 0)
            {
                SoundSerial++;
            }
        }

        /// <summary>Whether the current question has notes the player can ask to hear.</summary>
        public bool HasNotes => Question != null && Question.Notes.Length > 0;

        /// <summary>Whether the maker reports its notes as heard.</summary>
        public bool Heard => _maker.Heard;

        public MiniGameScore GetScore()
        {
            int total = _finder.Step;
            // The accuracy is correct answers over steps answered, or 0 before any step; the last
            // value is -1 until a step is answered.
            return new MiniGameScore(
                total == 0 ? 0 : (double)_finder.Correct / total,
                total - _finder.Correct, 0, 0, null,
                total > 0 ? _finder.LimitShare : -1);
        }

        private void TimeUp()
        {
            // A held bin, or a gate the player steered to, is the question's answer.
            if (QuestionFormat == Format.Bins || (QuestionFormat == Format.Gates && _steered))
            {
                // Without a held bin or a steered gate, running out of time falls through to a
                // wait answer.
                if (Selected >= 0)
                {
                    Choose(Selected);
                    return;
                }
            }

            Chosen = -1;
            // Running out of time is right only when waiting is the right answer.
            Record(Question.WaitIsRight);
        }

        private bool Record(bool right)
        {
            _finder.Record(right);
            if (!right)
            {
                // After a mistake a belt, bins or gates game turns calm until enough
                // right answers follow.
                Calm = Shape == Format.Belt || Shape == Format.Bins || Shape == Format.Gates;
                _calmRights = 0;
            }
            else if (Calm && ++_calmRights >= CalmRights)
            {
                Calm = false;
            }

            Current = right ? Step.Right : Step.Wrong;
            // The pause is chosen after Current changes, but Flash depends only on the question,
            // so the choice is unaffected.
            _timer = Flash ? (right ? ReactRightPause : ReactWrongPause) : (right ? RightPause : WrongPause);
            return right;
        }

        /// <summary>
        /// A fresh question for the level — on the upper half of a typing game's
        /// levels a typed one — and the shape it is shown in.
        /// </summary>
        private void NewQuestion()
        {
            int level = _finder.Level;
            // With typing on, the level range is doubled: the lower half asks picked questions and
            // the upper half asks the same maker levels again, typed. With 8 maker levels, level
            // 11 asks a typed level-3 question.
            int typingFrom = _typing ? _maxLevel / 2 : _maxLevel;
            bool typed = _typing && level > typingFrom;
            int spell = typed ? level - typingFrom : level;
            Question = Fresh(spell);
            if (typed)
            {
                Question.MakeTyped();
            }

            // The question is remembered before its shape is chosen, so later calls to Fresh avoid
            // it no matter how it is shown.
            _history.Remember(Question.Signature());
            Selected = 0;
            Chosen = -1;
            _steered = false;
            Typed = string.Empty;
            KeyRow = 0;
            KeyColumn = 0;
            Tiles.Clear();
            TileUsed.Clear();
            _picked.Clear();
            _typedBefore.Clear();
            TileSelected = 0;
            QuestionFormat = FormatFor(Question);
            switch (QuestionFormat)
            {
                case Format.Bins:
                    SortBins(Question);
                    // No bin is held at first; the first move goes to one side of the middle, or
                    // the choice falls into the middle bin.
                    Selected = -1;
                    break;
                case Format.Tiles:
                    // Tiles always work on the typed answer, even when the level is in the picked
                    // half.
                    Question.MakeTyped();
                    MakeTiles(spell);
                    break;
                case Format.Gates:
                    // The runner starts on a random middle gate: with four gates that is gate 1 or
                    // 2, and with two gates either one.
                    Selected = Question.OptionCount <= 2
                        ? _random.Next(Question.OptionCount)
                        : (Question.OptionCount - 1) / 2 + _random.Next(2);
                    break;
            }
        }

        /// <summary>
        /// The shape a question is shown in: the game's own shape where the question
        /// fits it, a card otherwise and while the game is calm.
        /// </summary>
        private Format FormatFor(Question question)
        {
            if (Calm)
            {
                return Format.Card;
            }

            int options = question.OptionCount;
            switch (Shape)
            {
                case Format.Belt:
                    return question.WaitIsRight || options < 2 ? Format.Card : Format.Belt;
                case Format.Bins:
                    return question.WaitIsRight || options < 2 || options > 4 ? Format.Card : Format.Bins;
                case Format.Tiles:
                    return question.CanType
                        && BoxCount(question.Options[question.Answer]) <= MaxTiles
                        ? Format.Tiles
                        : Format.Card;
                case Format.Talk:
                    // A fact question of a talk game runs as gates.
                    if (question.Fact)
                    {
                        // Fact questions in a talk game become gates, so they need the same gate
                        // limits.
                        return question.WaitIsRight || question.Typed || options < 2 || options > 4
                            || !GateTextsFit(question)
                            ? Format.Card
                            : Format.Gates;
                    }

                    // Spoken options cannot carry pictures, so a question with option pictures
                    // goes to a card.
                    return question.WaitIsRight || question.Typed || options < 2 || options > 4
                        || question.OptionPictures != null
                        ? Format.Card
                        : Format.Talk;
                case Format.Gates:
                    return question.WaitIsRight || question.Typed || options < 2 || options > 4
                        || !GateTextsFit(question)
                        ? Format.Card
                        : Format.Gates;
                default:
                    return Format.Card;
            }
        }

        /// <summary>Whether the option texts are short enough for gates.</summary>
        private static bool GateTextsFit(Question question)
        {
            if (question.OptionPictures != null)
            {
                return true; // pictures always fit
            }

            if (question.Options == null)
            {
                return false;
            }

            int optionCount = question.Options.Count;
            // Narrow screens allow fewer letters per option and per word as the gate count grows:
            // four gates allow 16 letters and 8 per word.
            int maxText = NarrowScreen
                ? (optionCount >= 4 ? 16 : optionCount == 3 ? 24 : 36)
                : MaxGateText;
            int maxWord = NarrowScreen ? (optionCount >= 4 ? 8 : optionCount == 3 ? 10 : MaxTiles) : int.MaxValue;
            foreach (string text in question.Options)
            {
                if (text == null || text.Length > maxText)
                {
                    return false;
                }

                if (maxWord != int.MaxValue)
                {
                    foreach (string word in text.Split(' '))
                    {
                        if (word.Length > maxWord)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>Sort a bins question's options so their order carries no clue.</summary>
        private static void SortBins(Question question)
        {
            if (question.OptionPictures != null || question.Options == null)
            {
                return;
            }

            // The answer's index is found again after sorting, by its text; this works as long as
            // the options hold no duplicates.
            string answer = question.Options[question.Answer];
            question.Options.Sort(StringComparer.Ordinal);
            question.Answer = question.Options.IndexOf(answer);
        }

        /// <summary>
        /// A tiles question's tiles: the answer's own letters and a few more taken
        /// from the wrong options — or, when those have none, from digits or common
        /// letters — more of them on higher levels, all shuffled.
        /// </summary>
        private void MakeTiles(int level)
        {
            foreach (char ch in Question.TypedAnswer)
            {
                if (Typing.IsBox(ch))
                {
                    Tiles.Add(char.ToLowerInvariant(ch).ToString());
                }
            }

            var others = new List<string>();
            for (int i = 0; i < Question.Options.Count; i++)
            {
                if (i == Question.Answer)
                {
                    continue;
                }

                foreach (char ch in Question.Options[i])
                {
                    if (Typing.IsBox(ch))
                    {
                        others.Add(char.ToLowerInvariant(ch).ToString());
                    }
                }
            }

            // With all answer tiles being digits, the filler pool is digits, so letters never give
            // the answer away. An answer with no tiles also counts as numbered.
            bool numbered = Tiles.TrueForAll(t => char.IsDigit(t[0]));
            if (others.Count == 0)
            {
                string pool = numbered ? "0123456789" : "aeioulnrst";
                foreach (char fill in pool)
                {
                    others.Add(fill.ToString());
                }
            }

            DralaRia.MiniGames.Questions.Ask.Shuffle(others, _random);
            // Extra tiles grow with the level, one at level 1 up to six at level 10, and never
            // more than the pool holds.
            int extra = Math.Min(others.Count, Math.Min(6, 1 + (level / 2)));
            for (int i = 0; i < extra; i++)
            {
                Tiles.Add(others[i]);
            }

            DralaRia.MiniGames.Questions.Ask.Shuffle(Tiles, _random);
            for (int i = 0; i < Tiles.Count; i++)
            {
                TileUsed.Add(false);
            }
        }

        private Question Fresh(int level)
        {
            // The first of a few tries that was never asked, else the least recently asked.
            Question chosen = null;
            long chosenAsked = long.MaxValue;
            for (int i = 0; i < FreshTries; i++)
            {
                Question trial = _maker.Make(level, _random);
                // A negative value means the signature is not in the history.
                long asked = _history.LastAsked(trial.Signature());
                if (asked < 0)
                {
                    return trial;
                }

                // When every try has been asked before, the one asked longest ago wins. This
                // relies on LastAsked growing with recency.
                if (asked < chosenAsked)
                {
                    chosen = trial;
                    chosenAsked = asked;
                }
            }

            // This is never null: FreshTries is positive, and every try either returns or has a
            // value below long.MaxValue.
            return chosen;
        }

        /// <summary>
        /// The lowest level at which the maker's questions carry clocks — found by
        /// sampling the maker at every level; past the top level when none do.
        /// </summary>
        private static int FirstTimedLevel(QuestionMaker maker)
        {
            // A fixed seed keeps the probe repeatable, and it does not touch the game's own seeded
            // random. Six samples per level means a level that only rarely times its questions can
            // be missed.
            var probe = new Random(2929);
            int first = maker.Levels + 1;
            // The outer loop stops at the first level that has a clock; if none does, the result
            // stays at Levels + 1.
            for (int level = 1; level <= maker.Levels && first > maker.Levels; level++)
            {
                for (int i = 0; i < 6; i++)
                {
                    if (maker.Make(level, probe).TimeLimit > 0)
                    {
                        first = level;
                        break;
                    }
                }
            }

            // The probing leaves the maker in a changed state, which the reset clears.
            maker.Reset();
            return first;
        }

        /// <summary>
        /// Whether the maker makes questions where waiting is the right answer —
        /// found by sampling the maker at every level.
        /// </summary>
        private static bool HasWaitQuestions(QuestionMaker maker)
        {
            var probe = new Random(5151);
            bool waits = false;
            for (int level = 1; level <= maker.Levels && !waits; level++)
            {
                for (int i = 0; i < 6 && !waits; i++)
                {
                    waits = maker.Make(level, probe).WaitIsRight;
                }
            }

            maker.Reset();
            return waits;
        }

        /// <summary>
        /// Whether at least half of the maker's sampled questions can be typed.
        /// </summary>
        private static bool MostlyTypable(QuestionMaker maker)
        {
            var probe = new Random(4242);
            int typable = 0;
            int tried = 0;
            for (int level = 1; level <= maker.Levels; level++)
            {
                for (int i = 0; i < 6; i++)
                {
                    tried++;
                    if (maker.Make(level, probe).CanType)
                    {
                        typable++;
                    }
                }
            }

            maker.Reset();
            // Ties count as typable: 12 of 24 samples is enough.
            return typable * 2 >= tried;
        }

        private void Begin()
        {
            // The study phase runs only for questions that have study time; the rest go straight
            // to asking.
            if (Question.StudySeconds > 0)
            {
                Current = Step.Study;
                _timer = Question.StudySeconds;
            }
            else
            {
                Ask();
            }
        }

        private void Ask()
        {
            Current = Step.Asking;
            _asked = 0;
            // A flash question's clock is the time its light is on.
            if (Flash)
            {
                // The light shrinks with pressure but never below ShortestLight, and it replaces
                // any other clock for this question.
                TimeLimit = LightFor(Question.LightSeconds, _finder.Pressure);
                TimeLeft = TimeLimit;
                return;
            }

            bool clocked = Squeeze.Clocked(_finder.Level, _maxLevel);
            double ramp = _reacts
                ? Squeeze.ReactionRamp(_finder.Level, _firstTimed, _maxLevel)
                : Squeeze.Ramp(_finder.Level, _firstTimed, _maxLevel);
            // A maker with wait questions gets a clock even below the clocked levels, since
            // waiting out the clock is how such a question is answered.
            TimeLimit = clocked || _reacts ? ClockFor(Question, _finder.Pressure, ramp) : 0;
            // The belt, bins and gates shapes use the pressure clock instead of the question's own
            // limit.
            double least = Squeeze.Answer(PressureStart, _finder.Pressure);
            if (QuestionFormat == Format.Belt)
            {
                // The speed is the inverse of the seconds one option takes, squeezed by pressure;
                // the 0.25 passed along is used by Squeeze.Seconds and is kept as it stands.
                BeltSpeed = 1 / Squeeze.Seconds(BeltSecondsFor(_finder.Level), _finder.Pressure, 0.25);
                // The clock lasts at least until two full loops plus the start offset have passed:
                // with three options and a speed of 0.5 per second, (6 + 0.8) / 0.5 = 13.6 s,
                // unless the pressure clock is longer.
                TimeLimit = clocked ? Math.Max(least, (2 * Question.OptionCount - BeltStart) / BeltSpeed) : 0;
            }
            else if (QuestionFormat == Format.Bins)
            {
                TimeLimit = clocked ? least : 0;
            }
            else if (QuestionFormat == Format.Gates)
            {
                TimeLimit = clocked ? least : 0;
            }

            // A calm question runs no clock.
            if (Calm && !Question.WaitIsRight)
            {
                TimeLimit = 0;
            }

            TimeLeft = TimeLimit;
            if (Question.Notes.Length > 0)
            {
                // The notes are played once per question: the replay button asks again.
                SoundSerial++;
            }
        }

        /// <summary>
        /// The seconds one option takes to pass the window at a level, never below 0.7.
        /// </summary>
        public static double BeltSecondsFor(int level) => Math.Max(0.7, 1.8 - (0.08 * (Math.Max(1, level) - 1)));

        /// <summary>The seconds the ball takes to fall at a level, never below 1.5.</summary>
        public static double FallSecondsFor(int level) =>
            Math.Max(1.5, 4 - (0.25 * (Math.Max(1, level) - 1)));

        /// <summary>
        /// How long a gates run takes at a level, never below three seconds.
        /// </summary>
        public static double RunSecondsFor(int level) =>
            Math.Max(3, 7 - (0.35 * (Math.Max(1, level) - 1)));

        /// <summary>The clock a question works under at a pressure: its own limit, at least
        /// <paramref name="least"/>, or a pressure clock when it has none; a typed question
        /// gets double, and never less than the shortest typed clock.</summary>
        public static double ClockFor(Question question, int pressure, double least = 0)
        {
            // The question's own limit is stretched up to the ramp value before pressure squeezes
            // it; without its own limit a clock appears only under pressure.
            double seconds = question.TimeLimit > 0
                ? Squeeze.Answer(Math.Max(question.TimeLimit, least), pressure)
                : (pressure > 0 ? Squeeze.Answer(PressureStart, pressure) : 0.0);
            // Doubling applies only to a clock that exists, so a typed question with no clock
            // stays unclocked. A 6 s picked clock becomes 12 s, and a 3 s one is raised to the
            // squeezed ShortestTypedClock.
            return question.Typed && seconds > 0
                ? Math.Max(Squeeze.Answer(ShortestTypedClock, pressure), seconds * TypedClockFactor)
                : seconds;
        }

        private void Finish(bool passed)
        {
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Step.Done;
        }
    }
}
