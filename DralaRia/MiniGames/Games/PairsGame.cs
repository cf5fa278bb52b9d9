/*
 * Runs a card-matching memory game: each board shows shuffled pairs of symbols face up for a
 * preview, then hides them and lets the person turn two at a time within a budget of tries.
 * Initialize and ResetGame read the setup and build the level search and the first board, and
 * StartGame starts its preview. Flip turns cards and ends the board when all pairs are found or
 * the tries run out, recording the outcome with the search. Tick ends the preview, hides a
 * mismatched pair after its pause, and after the board's feedback pause either finishes or deals
 * the next board at the search's current level.
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Games
{
    public sealed class PairsGame : IMiniGame, IStepRun
    {
        public const string Kind = "pairs";
        /// <summary>
        /// Ids 0 to 71 make the full set; boards of up to ClassicSymbols pairs draw only from the
        /// first twelve.
        /// </summary>
        public const int Symbols = 72;
        public const int ClassicSymbols = 12;
        /// <summary>
        /// Level 47 gives 48 pairs, 96 cards, which fill the twelve-by-eight grid exactly.
        /// </summary>
        public const int MaxLevel = 47;
        /// <summary>
        /// Boards of this many cards or fewer get the smaller grid limits in Layout.
        /// </summary>
        private const int SmallBoard = 24;
        private const double MismatchPause = 0.7;
        private const double FeedbackPause = 0.9;

        public enum Step
        {
            Waiting, Preview, Choosing, Mismatch, Solved, OutOfTries, Done
        }
        public enum FlipResult { Ignored, First, Match, Mismatch, BoardSolved, BoardFailed }

        private MiniGameSetup _setup;
        private Random _random;
        private LimitFinder _finder;
        private int _passCorrect;
        private int _maxLevel;
        private double _previewPerCard;
        /// <summary>
        /// Pressure taken when the board was dealt, so its preview time stays fixed after answers
        /// move the search.
        /// </summary>
        private int _previewPressure;

        /// <summary>
        /// Symbol id at each position; each id on the board appears exactly twice.
        /// </summary>
        private readonly List<int> _cards = new List<int>();
        private bool[] _matched = Array.Empty<bool>();
        /// <summary>
        /// Index of the first card of the current try, -1 when none is up; _second likewise.
        /// </summary>
        private int _first = -1;
        private int _second = -1;
        private double _timer;
        /// <summary>
        /// Summed over finished boards only, for the guessing flag in GetScore.
        /// </summary>
        private int _totalTries;
        private int _totalPairs;

        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }
        public Step Current { get; private set; }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public int CardCount => _cards.Count;
        public int Pairs => _cards.Count / 2;
        public int Cursor { get; private set; }

        public int TryBudget { get; private set; }
        /// <summary>
        /// Counts tries, one for each second card turned; reset with each board.
        /// </summary>
        public int Tries { get; private set; }
        public int TriesLeft => Math.Max(0, TryBudget - Tries);
        public int PairsFound { get; private set; }

        public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);
        public int Steps => _finder.TotalSteps;
        public int StepsAnswered => _finder.Step;
        public int CorrectSteps => _finder.Correct;
        public int PassCorrect => _passCorrect;
        public int Level => _finder.Level;
        public int Pressure => _finder.Pressure;

        public int Symbol(int index) => _cards[index];
        public bool IsMatched(int index) => _matched[index];
        /// <summary>
        /// During the preview and once a board ends every card shows; otherwise only matched cards
        /// and the current try.
        /// </summary>
        public bool IsFaceUp(int index) =>
            Current == Step.Preview || Current == Step.Solved || Current == Step.OutOfTries
            || _matched[index] || index == _first || index == _second;

        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new ArgumentNullException(nameof(setup));
            _random = new Random(setup.Seed);
            _maxLevel = setup.GetInt("maxLevel", MaxLevel, 1, MaxLevel);
            // At least 0.1 s per card.
            _previewPerCard = Math.Max(0.1, setup.Get("previewSeconds", 0.35));
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
            int steps = _setup.GetInt("steps", 10, 1, 100);
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
            _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel, _setup.GetInt("startLevel", 2, 1, MaxLevel),
                steps, _setup.GetInt("searchSteps", 5, 0, 100),
                _setup.GetInt("pushEvery", 3, 2, 100), _setup.GetInt("searchStep", 1, 1, 10));
            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Waiting;
            _totalTries = 0;
            _totalPairs = 0;
            NewBoard();
        }

        // About one and a half tries per pair, and one more.
        public static int BudgetFor(int pairs) => (pairs * 3 + 1) / 2 + 1;

        // The look at the board grows with the number of cards, and the gauge's
        // pressure squeezes it against the person's own pace.
        public static double PreviewSecondsFor(int cards, double perCard, int pressure) =>
            Squeeze.Seconds(0.6 + perCard * cards, pressure, 0.25);

        /// <summary>
        /// Uses the pressure taken in NewBoard; with the default 0.35 s per card, six cards give
        /// 0.6 + 2.1 = 2.7 s before Squeeze.
        /// </summary>
        public double PreviewSeconds => PreviewSecondsFor(CardCount, _previewPerCard, _previewPressure);

        // The columns-by-rows that fits with the fewest empty places, somewhat wider
        // than tall.
        public static (int columns, int rows) Layout(int cards)
        {
            // One row of all cards is kept when no column count fits the limits.
            var best = (cards, 1);
            double bestScore = double.MaxValue;
            // Small boards stay within six columns and four rows, larger ones within
            // twelve columns and eight rows.
            bool small = cards <= SmallBoard;
            int most = small ? 6 : ClassicSymbols;
            int most_rows = small ? 4 : 8;
            for (int columns = 2; columns <= most; columns++)
            {
                // Rows rounded up, so the last row may be partly empty.
                int rows = (cards + columns - 1) / columns;
                if (rows > most_rows) continue;
                // Each empty place costs 2, plus the distance from 1.4 columns per row. Six cards:
                // 3 × 2 scores 0.2, 2 × 3 scores 2.2, 6 × 1 scores 4.6, 4 × 2 scores 5.2, so 3 × 2
                // wins; the strict comparison keeps fewer columns on a tie.
                double score = (columns * rows - cards) * 2.0 + Math.Abs(columns - rows * 1.4);
                if (score < bestScore) { bestScore = score; best = (columns, rows); }
            }
            return best;
        }

        public void StartGame()
        {
            if (State != MiniGameState.Ready) return;
            State = MiniGameState.Playing;
            StartPreview();
        }

        public void PauseGame() { if (State == MiniGameState.Playing) State = MiniGameState.Paused; }
        public void ResumeGame() { if (State == MiniGameState.Paused) State = MiniGameState.Playing; }

        public void Abandon()
        {
            if (State == MiniGameState.Finished) return;
            Finish(false);
        }

        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing) return;
            // Only the preview and the three pauses run on time; Choosing waits for flips.
            if (Current != Step.Preview && Current != Step.Mismatch && Current != Step.Solved && Current != Step.OutOfTries) return;
            _timer -= seconds;
            if (_timer > 0) return;

            switch (Current)
            {
                case Step.Preview:
                    Current = Step.Choosing;
                    break;
                case Step.Mismatch:
                    // The mismatched pair turns back only now, after its pause.
                    _first = _second = -1;
                    Current = Step.Choosing;
                    break;
                default:
                    // Solved or OutOfTries: EndBoard has already recorded the board, so the search
                    // can tell whether the run is over.
                    if (_finder.IsDone) { Finish(_finder.Correct >= _passCorrect); return; }
                    NewBoard();
                    StartPreview();
                    break;
            }
        }

        // Arrows move around the grid, stopping at its edges.
        public void MoveCursor(int dx, int dy)
        {
            if (State != MiniGameState.Playing || CardCount == 0) return;
            int column = (Cursor % Width + dx);
            int row = Cursor / Width + dy;
            int rows = Height;
            column = Math.Max(0, Math.Min(Width - 1, column));
            row = Math.Max(0, Math.Min(rows - 1, row));
            // Each axis is clamped on its own; with 14 cards in a 5 × 3 grid, moving down from
            // index 9 lands on 14, past the last card, so the cursor stays.
            int next = row * Width + column;
            // The last row may not be full.
            if (next < CardCount) Cursor = next;
        }

        public FlipResult FlipAtCursor() => Flip(Cursor);

        public FlipResult Flip(int index)
        {
            // Flips are refused during the preview and the mismatch pause, so no third card turns
            // while two are up.
            if (State != MiniGameState.Playing || Current != Step.Choosing) return FlipResult.Ignored;
            // Matched cards and the card already up are ignored and cost no try.
            if (index < 0 || index >= CardCount || _matched[index] || index == _first) return FlipResult.Ignored;
            Cursor = index;

            if (_first < 0)
            {
                _first = index;
                return FlipResult.First;
            }
            _second = index;
            Tries++;

            if (_cards[_first] == _cards[_second])
            {
                _matched[_first] = _matched[_second] = true;
                _first = _second = -1;
                PairsFound++;
                // Solving is checked before the budget, so a match on the last try still wins the
                // board.
                if (PairsFound == Pairs)
                {
                    EndBoard(true);
                    Current = Step.Solved;
                    return FlipResult.BoardSolved;
                }
                // A match that uses the last try with pairs left still loses the board.
                return TriesLeft == 0 ? OutOfTries() : FlipResult.Match;
            }

            // A mismatch on the last try loses at once, with no mismatch pause.
            if (TriesLeft == 0) return OutOfTries();
            Current = Step.Mismatch;
            _timer = MismatchPause;
            return FlipResult.Mismatch;
        }

        // Running out of tries loses the board.
        private FlipResult OutOfTries()
        {
            _first = _second = -1;
            EndBoard(false);
            Current = Step.OutOfTries;
            return FlipResult.BoardFailed;
        }

        private void EndBoard(bool right)
        {
            _totalTries += Tries;
            _totalPairs += Pairs;
            _finder.Record(right);
            // Both outcomes wait the same pause, board face up, before Tick moves on.
            _timer = FeedbackPause;
        }

        public MiniGameScore GetScore()
        {
            int done = _finder.Step;
            double value = done == 0 ? 0 : (double)_finder.Correct / done;
            // Tries beyond one per pair, over all boards, count as guessing.
            int extraTries = _totalTries - _totalPairs;
            // Example: three boards of 3 pairs taking 6 tries each give 18 − 9 = 9 extra, one
            // short of the flag. The last argument is the search's limit share, or -1 before any
            // board ends.
            return new MiniGameScore(value, done - _finder.Correct, 0, 0, extraTries >= 10 ? new[] { "guessing" } : null, done > 0 ? _finder.LimitShare : -1);
        }

        private void StartPreview()
        {
            Current = Step.Preview;
            _timer = PreviewSeconds;
        }

        private void NewBoard()
        {
            // Level plus one pairs, capped at the symbol count: level 2 gives 3 pairs and 6 cards.
            int pairs = Math.Min(Symbols, _finder.Level + 1);
            _previewPressure = _finder.Pressure;
            var symbols = new List<int>();
            // Boards of up to twelve pairs shuffle only the first twelve ids, so each board takes
            // a random set from them.
            for (int i = 0; i < (pairs <= ClassicSymbols ? ClassicSymbols : Symbols); i++) symbols.Add(i);
            Shuffle(symbols);
            _cards.Clear();
            for (int i = 0; i < pairs; i++) { _cards.Add(symbols[i]); _cards.Add(symbols[i]); }
            Shuffle(_cards);
            // The matched flags and the grid are sized from the new cards, so IsMatched and
            // MoveCursor line up with them.
            _matched = new bool[_cards.Count];
            (Width, Height) = Layout(_cards.Count);
            TryBudget = BudgetFor(pairs);
            Tries = 0;
            PairsFound = 0;
            _first = _second = -1;
            Cursor = 0;
        }

        private void Shuffle(List<int> list)
        {
            // Fisher–Yates shuffle on the seeded random source, so each call also moves the game's
            // random sequence on.
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = _random.Next(i + 1);
                int t = list[i];
                list[i] = list[j];
                list[j] = t;
            }
        }

        private void Finish(bool passed)
        {
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Step.Done;
        }
    }
}
