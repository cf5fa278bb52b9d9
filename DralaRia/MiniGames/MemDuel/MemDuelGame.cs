using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Link;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.MemDuel
{
    // Memory Duel - pairs played solo, against a computer that sometimes remembers.
    // The cards come from a Link round, up to six pairs, and a step is won by claiming
    // at least as many pairs as the computer.
    //
    // What makes it memory is that the computer remembers the cards it has seen only
    // at a rate that rises with the level and with its pace. There is no clock: the
    // child who plays slowly and remembers wins.
    public sealed class MemDuelGame : IMiniGame, IStepRun
    {
        public enum Step { Waiting, Mine, Fox, Showing, Right, Wrong, Done }
        public const int Columns = 4;
        public const double MatchPause = 0.8, MissPause = 1.7, FoxPause = 0.9, EndPause = 1.6;

        // How likely the computer is to remember: rising with the level, divided by
        // its pace, and kept between 0.1 and 0.85.
        public static double FoxMemory(int level, double pace) =>
            Math.Max(0.1, Math.Min(0.85, (0.3 + 0.07 * (Math.Max(1, level) - 1)) / pace));

        // The pace quickens after a won step and slows after a lost one.
        public const double FirstPace = 1.4, QuickestPace = 0.8, SlowestPace = 2.0;
        public double Pace { get; private set; } = FirstPace;
        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }
        public string Kind { get; }

        readonly LinkMaker _maker;
        readonly HashSet<int> _seen = new HashSet<int>();
        MiniGameSetup _setup;
        System.Random _random;
        LimitFinder _finder;
        int _passCorrect, _maxLevel;
        double _timer;
        bool _foxPlays;

        public Step Current { get; private set; }
        public List<string> Cards { get; } = new List<string>();
        public List<int> PairOf { get; } = new List<int>();
        public List<int> Owner { get; } = new List<int>();
        public List<int> Open { get; } = new List<int>();
        public int Mine { get; private set; }
        public int Foxs { get; private set; }
        public bool FoxTurn => Current == Step.Fox || (Current == Step.Showing && _foxPlays);
        public int Selected { get; private set; }
        // No clock.
        public double TimeLimit => 0;
        public double TimeLeft => 0;
        public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);
        public int Steps => _finder.TotalSteps;
        public int StepsAnswered => _finder.Step;
        public int CorrectSteps => _finder.Correct;
        public int PassCorrect => _passCorrect;
        public int Level => _finder.Level;
        public int Pressure => _finder.Pressure;

        public MemDuelGame(string kind, LinkMaker maker)
        {
            Kind = kind ?? throw new ArgumentNullException(nameof(kind));
            _maker = maker ?? throw new ArgumentNullException(nameof(maker));
        }

        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new ArgumentNullException(nameof(setup));
            _random = new System.Random(setup.Seed);
            _maxLevel = setup.GetInt("maxLevel", _maker.Levels, 1, _maker.Levels);
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
            var steps = _setup.GetInt("steps", 5, 1, 100);
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 3, 1, 100));
            _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel, Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
                steps, _setup.GetInt("searchSteps", 2, 0, 100), _setup.GetInt("pushEvery", 2, 2, 100), _setup.GetInt("searchStep", 1, 1, 10));
            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Waiting;
            Pace = FirstPace;
            NewRound();
        }

        public void StartGame()
        {
            if (State != MiniGameState.Ready) return;
            State = MiniGameState.Playing;
            Current = Step.Mine;
        }

        // There's no clock to stop - the two turns each wait as long as the child wants - so
        // pausing just holds both of them.
        public void PauseGame() { if (State == MiniGameState.Playing) State = MiniGameState.Paused; }
        public void ResumeGame() { if (State == MiniGameState.Paused) State = MiniGameState.Playing; }
        public void Abandon() { if (State != MiniGameState.Finished) Finish(false); }

        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing) return;
            switch (Current)
            {
                case Step.Fox:
                    _timer -= seconds;
                    if (_timer > 0) return;
                    Turn(FoxPick());
                    // Once it has turned its second card the pair is showing, and the
                    // showing pause has already been set.
                    if (Current == Step.Fox) _timer = FoxPause;
                    break;
                case Step.Showing:
                    _timer -= seconds;
                    if (_timer > 0) return;
                    Settle();
                    break;
                case Step.Right:
                case Step.Wrong:
                    _timer -= seconds;
                    if (_timer > 0) return;
                    if (_finder.IsDone) Finish(_finder.Correct >= _passCorrect);
                    else { NewRound(); Current = Step.Mine; }
                    break;
            }
        }

        public void Move(int dx, int dy)
        {
            if (State != MiniGameState.Playing || Cards.Count == 0) return;
            var rows = (Cards.Count + Columns - 1) / Columns;
            int column = Math.Max(0, Math.Min(Columns - 1, Selected % Columns + Math.Sign(dx)));
            int row = Math.Max(0, Math.Min(rows - 1, Selected / Columns + Math.Sign(dy)));
            Selected = Math.Min(Cards.Count - 1, row * Columns + column);
        }

        public bool FlipSelected() => Flip(Selected);

        public bool Flip(int card)
        {
            if (State != MiniGameState.Playing || Current != Step.Mine) return false;
            // A card already owned, or already face up this turn, cannot be flipped, so the two
            // open cards are always different.
            if (card < 0 || card >= Cards.Count || Owner[card] != 0 || Open.Contains(card)) return false;
            // Flipping is allowed only on the child's turn, so every flip made here belongs to the
            // child.
            _foxPlays = false;
            Turn(card);
            return true;
        }

        void Turn(int card)
        {
            Open.Add(card);
            // Every turned card is remembered for the computer, whoever turned it.
            _seen.Add(card);
            if (Open.Count < 2) return;
            Current = Step.Showing;
            // A miss is shown longer than a match so there is time to see both cards.
            _timer = PairOf[Open[0]] == PairOf[Open[1]] ? MatchPause : MissPause;
        }

        void Settle()
        {
            bool match = PairOf[Open[0]] == PairOf[Open[1]];
            if (match)
            {
                foreach (var card in Open) Owner[card] = _foxPlays ? 2 : 1;
                if (_foxPlays) Foxs++; else Mine++;
            }
            else _foxPlays = !_foxPlays;
            Open.Clear();
            // A step ends once all pairs are claimed, and a tie counts as a win for the child.
            if (Mine + Foxs >= Cards.Count / 2)
            {
                bool won = Mine >= Foxs;
                _finder.Record(won);
                Current = won ? Step.Right : Step.Wrong;
                _timer = EndPause;
                // A win quickens the computer, a loss slows it.
                Pace = won ? Math.Max(QuickestPace, Pace * 0.88) : Math.Min(SlowestPace, Pace * 1.2);
            }
            else
            {
                Current = _foxPlays ? Step.Fox : Step.Mine;
                // The same pause is used before either player's next turn, so the computer does
                // not play at once.
                _timer = FoxPause;
            }
        }

        // The computer's turn: if it remembers, it finds a card that pairs with one already
        // seen; otherwise it picks at random among the ones nobody has turned yet.
        int FoxPick()
        {
            var free = new List<int>();
            for (int i = 0; i < Cards.Count; i++) if (Owner[i] == 0 && !Open.Contains(i)) free.Add(i);
            bool remembers = _random.NextDouble() < FoxMemory(_finder.Level, Pace);
            // With one card open and memory working, it looks for the seen partner of that card.
            // With none open, it looks for two seen cards that match.
            if (remembers && Open.Count == 1)
            {
                foreach (var card in free) if (_seen.Contains(card) && PairOf[card] == PairOf[Open[0]]) return card;
            }
            else if (remembers)
            {
                foreach (var first in free)
                    foreach (var second in free)
                        if (first != second && _seen.Contains(first) && _seen.Contains(second) && PairOf[first] == PairOf[second])
                            return first;
            }
            var fresh = free.FindAll(i => !_seen.Contains(i));
            // When it forgets, it prefers unseen cards, and picks from any free card only when all
            // have been seen.
            var pool = fresh.Count > 0 ? fresh : free;
            return pool[_random.Next(pool.Count)];
        }

        void NewRound()
        {
            var round = _maker.Make(_finder.Level, _random);
            var placements = new List<(string card, int pair)>();
            // At most six pairs are taken from the Link round, so there are never more than 12
            // cards.
            for (int i = 0; i < round.Left.Count && i < 6; i++)
            {
                placements.Add((round.Left[i], i));
                placements.Add((round.Right[round.Partner[i]], i));
            }
            // Fewer than two pairs would make the duel trivial, so such a round is refused.
            if (placements.Count < 4)
                throw new InvalidOperationException("A round needs two pairs at least.");
            // This is a Fisher–Yates shuffle driven by the seeded random, so a seed always gives
            // the same layout.
            for (int i = placements.Count - 1; i > 0; i--)
            {
                int j = _random.Next(i + 1);
                (placements[i], placements[j]) = (placements[j], placements[i]);
            }
            Cards.Clear(); PairOf.Clear(); Owner.Clear();
            foreach (var (card, pair) in placements) { Cards.Add(card); PairOf.Add(pair); Owner.Add(0); }
            Open.Clear(); _seen.Clear();
            Mine = Foxs = 0;
            Selected = 0;
            _foxPlays = false;
        }

        void Finish(bool passed)
        {
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Step.Done;
        }

        public MiniGameScore GetScore()
        {
            var asked = _finder.Step;
            return new MiniGameScore(asked == 0 ? 0 : (double)_finder.Correct / asked, asked - _finder.Correct, 0, 0, null, asked > 0 ? _finder.LimitShare : -1);
        }
    }
}
