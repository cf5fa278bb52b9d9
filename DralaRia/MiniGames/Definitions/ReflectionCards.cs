/*
 * Describes reflection sets of question, info and breathing cards, and picks which questions one
 * go shows. Questions are told apart by Key: the Id, or the prompt when the Id is blank.
 * CardsFor(round) rotates through the questions in a fixed order. CardsFor(history, random)
 * prefers questions the history has not offered and resets the history when too few remain. Both
 * hand their picks to Layout, which keeps every non-question card in its place and fills the
 * question slots in turn. ReflectionBank.Add checks each set's cards before keeping it.
 */
using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Definitions
{
    public sealed class ReflectionOption
    {
        public string Text { get; set; }

        /// <summary>What the card answers with once this option is picked.</summary>
        public string Reply { get; set; }
    }

    public sealed class ReflectionCard
    {
        /// <summary>
        /// Kind is compared to these constants with exact, case-sensitive string matching.
        /// </summary>
        public const string Question = "question";
        public const string Info = "info";

        /// <summary>A breathing exercise, timed by its cycles and seconds.</summary>
        public const string Breathe = "breathe";

        /// <summary>What the card is: <see cref="Question"/>, <see cref="Info"/> or <see cref="Breathe"/>.</summary>
        public string Kind { get; set; } = Question;

        /// <summary>
        /// What a question is known by; when missing, the prompt is used instead.
        /// </summary>
        public string Id { get; set; }
        public string Prompt { get; set; }
        /// <summary>
        /// Add needs 2 to 6 options on a question card, each with text and a reply; other kinds are
        /// not checked for options.
        /// </summary>
        public List<ReflectionOption> Options { get; set; } = new List<ReflectionOption>();

        /// <summary>Breathing: how many times round.</summary>
        public int Cycles { get; set; } = 3;

        /// <summary>Breathing: how many seconds each part of the breath takes.</summary>
        public double Inhale { get; set; } = 4;
        /// <summary>
        /// Add accepts 0 here, while Inhale and Exhale must be above 0; the defaults 3, 4, 2 and 5
        /// all pass.
        /// </summary>
        public double Hold { get; set; } = 2;
        public double Exhale { get; set; } = 5;
        /// <summary>
        /// Add requires question Keys to be unique within a set, and the history-based CardsFor
        /// asks the history about each question by this key.
        /// </summary>
        public string Key => string.IsNullOrWhiteSpace(Id) ? Prompt : Id;
    }

    public sealed class ReflectionSet
    {
        public string Id { get; set; }

        /// <summary>How many questions a go at the set asks; 0 asks them all.</summary>
        public int Show { get; set; }
        public List<ReflectionCard> Cards { get; set; } = new List<ReflectionCard>();

        /// <summary>
        /// Question cards in set order, rebuilt from Cards on each call, so every method here sees
        /// the current list.
        /// </summary>
        public List<ReflectionCard> Questions()
        {
            List<ReflectionCard> all = new List<ReflectionCard>();
            foreach (ReflectionCard card in Cards)
            {
                if (card.Kind == ReflectionCard.Question)
                {
                    all.Add(card);
                }
            }
            return all;
        }

        /// <summary>How many questions a go at it asks.</summary>
        public int QuestionsPerGo
        {
            get
            {
                int all = Questions().Count;
                // Show 0, or a Show at or above the number of questions, means all of them. With 5
                // questions, Show 3 gives 3 and Show 8 gives 5.
                return Show > 0 && Show < all ? Show : all;
            }
        }

        /// <summary>
        /// The cards the set gives one go, rotating through it so the next round reaches questions
        /// this one skipped. Non-question cards keep their place in the set.
        /// </summary>
        public List<ReflectionCard> CardsFor(int round)
        {
            List<ReflectionCard> questions = Questions();
            int show = QuestionsPerGo;
            List<ReflectionCard> chosen = new List<ReflectionCard>();
            // With no questions nothing is chosen, which also keeps the modulo below from dividing
            // by zero; Layout then returns only the other cards.
            if (questions.Count != 0)
            {
                // The start moves on by show each round and wraps. With 5 questions and show 2,
                // round 0 starts at 0, round 1 at 2, round 2 at 4 (cards 4 and 0) and round 3 at
                // 1. Negative rounds count as 0. The long product keeps a large round times show
                // from overflowing before the modulo.
                int start = (int)((long)Math.Max(0, round) * show % questions.Count);
                for (int i = 0; i < show; i++)
                {
                    chosen.Add(questions[(start + i) % questions.Count]);
                }
            }
            return Layout(chosen);
        }

        /// <summary>
        /// The cards for a go, in a random order, taken from the questions not offered yet; when
        /// too few are left, the history starts over and the rest are filled from the other
        /// questions. Asking for a go does not mark any of them as offered.
        /// </summary>
        public List<ReflectionCard> CardsFor(IReflectionHistory history, Random random)
        {
            if (history == null)
            {
                // Without a history the go is the same as round 0.
                return CardsFor(0);
            }
            random = random ?? new Random();
            List<ReflectionCard> questions = Questions();
            int show = QuestionsPerGo;
            List<ReflectionCard> fresh = new List<ReflectionCard>();
            foreach (ReflectionCard card in questions)
            {
                if (!history.WasOffered(card.Key))
                {
                    fresh.Add(card);
                }
            }
            Shuffle(fresh, random);
            // Takes at most show questions from the front of the shuffled fresh list.
            List<ReflectionCard> chosen = fresh.GetRange(0, Math.Min(show, fresh.Count));
            // Too few unoffered questions: only here is the history told to start over. The fresh
            // picks stay first and the gap is filled from the rest. For example, with 5 questions,
            // show 3 and 1 unoffered, 1 fresh card is kept and 2 of the other 4 are added.
            if (chosen.Count < show)
            {
                history.StartOver();
                List<ReflectionCard> again = new List<ReflectionCard>();
                foreach (ReflectionCard card in questions)
                {
                    // Contains compares references, so only the cards already picked are left out.
                    if (!chosen.Contains(card))
                    {
                        again.Add(card);
                    }
                }
                Shuffle(again, random);
                for (int i = 0; i < again.Count && chosen.Count < show; i++)
                {
                    chosen.Add(again[i]);
                }
            }
            return Layout(chosen);
        }

        private List<ReflectionCard> Layout(List<ReflectionCard> chosen)
        {
            List<ReflectionCard> cards = new List<ReflectionCard>();
            // Index into chosen. Question slots past its count are dropped: Cards [info, q, q, q,
            // breathe] with two chosen lay out as [info, c0, c1, breathe].
            int next = 0;
            foreach (ReflectionCard card in Cards)
            {
                if (card.Kind != ReflectionCard.Question)
                {
                    cards.Add(card);
                }
                else if (next < chosen.Count)
                {
                    cards.Add(chosen[next++]);
                }
            }
            return cards;
        }

        private static void Shuffle(List<ReflectionCard> cards, Random random)
        {
            // Fisher–Yates: each position from the end swaps with a random one at or before it.
            for (int i = cards.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                ReflectionCard moved = cards[i];
                cards[i] = cards[j];
                cards[j] = moved;
            }
        }
    }

    public sealed class ReflectionBank
    {
        /// <summary>
        /// Order of adding is kept, and duplicate ids are found by a linear, ordinal scan in Add.
        /// </summary>
        private readonly List<ReflectionSet> _sets = new List<ReflectionSet>();

        public IReadOnlyList<ReflectionSet> Sets => _sets;

        public void Add(ReflectionSet set)
        {
            if (set == null || string.IsNullOrWhiteSpace(set.Id))
            {
                throw new FormatException("A reflection set needs an id.");
            }
            if (set.Cards == null || set.Cards.Count == 0)
            {
                throw new FormatException("Reflection set '" + set.Id + "' has no cards.");
            }
            // Negative values are refused; 0 asks every question.
            if (set.Show < 0)
            {
                throw new FormatException("Reflection set '" + set.Id + "': show is how many questions a go asks (0 for all).");
            }
            foreach (ReflectionSet existing in _sets)
            {
                if (string.Equals(existing.Id, set.Id, StringComparison.Ordinal))
                {
                    throw new FormatException("Reflection set '" + set.Id + "' is listed twice.");
                }
            }
            HashSet<string> keys = new HashSet<string>(StringComparer.Ordinal);
            foreach (ReflectionCard card in set.Cards)
            {
                // Only question cards with a prompt enter the key set, so info and breathing cards
                // may share ids. The null guard keeps this line from failing on a null card, which
                // the next check then refuses.
                if (card != null && card.Kind == ReflectionCard.Question
                    && !string.IsNullOrWhiteSpace(card.Prompt) && !keys.Add(card.Key))
                {
                    throw new FormatException("Reflection set '" + set.Id + "': the question id '" + card.Key
                        + "' is used twice.");
                }
                if (card == null || string.IsNullOrWhiteSpace(card.Prompt))
                {
                    throw new FormatException("Reflection set '" + set.Id + "' has a card without a prompt.");
                }
                switch (card.Kind)
                {
                    case ReflectionCard.Question:
                        // Between 2 and 6 options, each checked below for both text and reply.
                        if (card.Options == null || card.Options.Count < 2 || card.Options.Count > 6)
                        {
                            throw new FormatException("Reflection set '" + set.Id + "': a question needs 2 to 6 answers ('"
                                + card.Prompt + "').");
                        }
                        foreach (ReflectionOption option in card.Options)
                        {
                            if (option == null || string.IsNullOrWhiteSpace(option.Text) || string.IsNullOrWhiteSpace(option.Reply))
                            {
                                throw new FormatException("Reflection set '" + set.Id + "': every answer needs its text and a reply ('"
                                    + card.Prompt + "').");
                            }
                        }
                        break;
                    // Breathing cards need at least one cycle, inhale and exhale above zero, and a
                    // hold of zero or more.
                    case ReflectionCard.Breathe:
                        if (card.Cycles < 1 || card.Inhale <= 0 || card.Exhale <= 0 || card.Hold < 0)
                        {
                            throw new FormatException("Reflection set '" + set.Id + "': breathing needs cycles and times ('"
                                + card.Prompt + "').");
                        }
                        break;
                    // An info card needs only the prompt checked above.
                    case ReflectionCard.Info:
                        break;
                    default:
                        // Any other Kind, including null or "Question" with a capital, is refused
                        // because the match is case-sensitive.
                        throw new FormatException("Reflection set '" + set.Id + "': unknown card kind '" + card.Kind + "'.");
                }
            }
            // Stored only after every card passed, so a refused set leaves the bank unchanged.
            _sets.Add(set);
        }
    }
}
