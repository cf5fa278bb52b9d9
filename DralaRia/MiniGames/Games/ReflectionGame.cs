using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Games
{
    /// <summary>
    /// A quiet go through one reflection set: questions with no right or wrong answer, each
    /// answered with its reply, facts to read and breaths to take. Nothing is marked; the go
    /// passes once every card has been through.
    /// </summary>
    public sealed class ReflectionGame : IMiniGame
    {
        public const string Prefix = "reflection.";

        private readonly ReflectionSet _set;
        private readonly int _round;
        private IReflectionHistory _history;
        private Random _random;
        private MiniGameSetup _setup;
        private List<ReflectionCard> _cards = new List<ReflectionCard>();

        /// <summary>Seconds spent on the breathing card on screen.</summary>
        private double _clock;

        /// <summary>The kind a set is registered under.</summary>
        public static string KindFor(string setId) => Prefix + setId;

        /// <param name="round">Which go at the set this is; without a history, the next round
        /// reaches the questions this one skipped.</param>
        public ReflectionGame(ReflectionSet set, int round)
        {
            _set = set ?? throw new ArgumentNullException(nameof(set));
            _round = round;
        }

        /// <summary>
        /// Deals the questions from what the child has not been offered yet, instead of by
        /// round; each question shown is marked as offered.
        /// </summary>
        public void UseHistory(IReflectionHistory history, Random random)
        {
            _history = history;
            _random = random;
        }

        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }
        public Step Current { get; private set; }

        /// <summary>The card on screen, counted from 0.</summary>
        public int Index { get; private set; }
        public int Count => _cards.Count;

        /// <summary>The card on screen; the last one stays once the go is done.</summary>
        public ReflectionCard Card => _cards.Count == 0 ? null : _cards[Math.Min(Index, _cards.Count - 1)];

        /// <summary>The answer under the cursor.</summary>
        public int Selected { get; private set; }

        /// <summary>The answer picked, -1 until one is.</summary>
        public int Chosen { get; private set; } = -1;

        /// <summary>What the card says to the answer picked.</summary>
        public string Reply => Current == Step.Reply ? Card.Options[Chosen].Reply : null;

        /// <summary>Breathing: which part of the breath it is.</summary>
        public BreathPhase Phase
        {
            get
            {
                double into = IntoBreath;
                if (into < Card.Inhale) return BreathPhase.In;
                return into < Card.Inhale + Card.Hold ? BreathPhase.Hold : BreathPhase.Out;
            }
        }

        /// <summary>Breathing: how full the breath is, 0 empty to 1 full.</summary>
        public double Fullness
        {
            get
            {
                double into = IntoBreath;
                if (into < Card.Inhale) return into / Card.Inhale;
                if (into < Card.Inhale + Card.Hold) return 1.0;
                return Math.Max(0.0, 1.0 - (into - Card.Inhale - Card.Hold) / Card.Exhale);
            }
        }

        /// <summary>Breathing: which breath it is, from 1 to the card's cycles.</summary>
        public int Breath => Math.Min(Card.Cycles, (int)(_clock / BreathSeconds) + 1);

        private double BreathSeconds => Card.Inhale + Card.Hold + Card.Exhale;

        /// <summary>Seconds into the breath going on now.</summary>
        private double IntoBreath => Card == null || BreathSeconds <= 0 ? 0.0 : _clock % BreathSeconds;

        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new ArgumentNullException(nameof(setup));
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
            // Each go deals afresh: from the history when there is one, else by round.
            _cards = _history != null
                ? _set.CardsFor(_history, _random ?? new Random(_setup.Seed))
                : _set.CardsFor(_round);
            State = MiniGameState.Ready;
            Passed = false;
            Index = 0;
            Selected = 0;
            Chosen = -1;
            _clock = 0;
            Current = Step.Card;
        }

        public void StartGame()
        {
            if (State != MiniGameState.Ready) return;
            State = MiniGameState.Playing;
            Show(0);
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

        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing || Current != Step.Learning || Card.Kind != ReflectionCard.Breathe) return;
            // A breathing card moves on by itself once its breaths are taken.
            _clock += seconds;
            if (_clock >= Card.Cycles * BreathSeconds) Show(Index + 1);
        }

        public void MoveSelection(int step)
        {
            if (State != MiniGameState.Playing || Current != Step.Card || step == 0) return;
            int n = Card.Options.Count;
            Selected = ((Selected + step) % n + n) % n;
        }

        /// <summary>Picks an answer of the question on screen; false when there is none to pick.</summary>
        public bool Choose(int index)
        {
            if (State != MiniGameState.Playing || Current != Step.Card || index < 0 || index >= Card.Options.Count) return false;
            Selected = index;
            Chosen = index;
            Current = Step.Reply;
            return true;
        }

        /// <summary>
        /// OK: on a question it picks the answer under the cursor; after a reply or a fact it goes
        /// on to the next card. Breathing cannot be hurried.
        /// </summary>
        public void Continue()
        {
            if (State != MiniGameState.Playing) return;
            if (Current == Step.Card) Choose(Selected);
            else if (Current == Step.Reply || (Current == Step.Learning && Card.Kind != ReflectionCard.Breathe)) Show(Index + 1);
        }

        public MiniGameScore GetScore()
        {
            // There are no wrong answers: the accuracy is how much of the go was gone through.
            int seen = Current == Step.Done ? Count : Index;
            return new MiniGameScore(Count == 0 ? 0.0 : (double)seen / Count, 0);
        }

        private void Show(int index)
        {
            if (index >= _cards.Count)
            {
                Finish(true);
                return;
            }
            Index = index;
            Selected = 0;
            Chosen = -1;
            _clock = 0;
            if (Card.Kind == ReflectionCard.Question)
            {
                Current = Step.Card;
                _history?.Offered(Card.Key);
            }
            else Current = Step.Learning;
        }

        private void Finish(bool passed)
        {
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Step.Done;
        }

        public enum Step
        {
            /// <summary>A question waits for an answer.</summary>
            Card,
            /// <summary>A fact to read, or a breathing card.</summary>
            Learning,
            /// <summary>The reply to the answer picked.</summary>
            Reply,
            Done,
        }

        public enum BreathPhase { In, Hold, Out }
    }
}
