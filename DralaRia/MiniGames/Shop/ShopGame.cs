using System;
using System.Linq;
using System.Collections.Generic;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Shop
{
    /// <summary>
    /// A shopkeeper with a list: I have these things, what do you need? The child reads the
    /// wishes and hands over the one item that meets them all. The level follows the answers
    /// through a limit finder.
    /// </summary>
    public sealed class ShopGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
    {
        public enum Step { Waiting, Serving, Right, Wrong, Done }

        /// <summary>
        /// Seconds the result stays on screen: short after a right pick, longer after a wrong one
        /// so the explanation can be read.
        /// </summary>
        public const double RightPause = 1.2;
        public const double WrongPause = 4.0;

        // The longest a customer waits, before Squeeze shortens it.
        public const double TopClock = 30.0;

        readonly SkillGameContent _content;
        MiniGameSetup _setup;
        Random _random;
        LimitFinder _finder;
        int _passCorrect;
        int _maxLevel;
        double _timer;

        public ShopGame(string kind, SkillGameContent content)
        {
            Kind = kind ?? throw new ArgumentNullException(nameof(kind));
            _content = content ?? throw new ArgumentNullException(nameof(content));
        }

        public string Kind { get; }
        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }

        public Step Current { get; private set; }

        public List<ShopItem> Items { get; } = new List<ShopItem>();
        public List<ShopWish> Wishes { get; private set; } = new List<ShopWish>();
        public ShopKind Thing { get; private set; }
        public int ThingNumber { get; private set; }

        public int Cursor { get; private set; }

        /// <summary>
        /// Index into Items of the one item that fits, or -1 before any customer has been drawn.
        /// </summary>
        public int Target { get; private set; } = -1;
        /// <summary>
        /// Index the child handed over for the current customer, or -1 while none has been given
        /// yet.
        /// </summary>
        public int Given { get; private set; } = -1;
        public int Customers { get; private set; }

        /// <summary>Seconds a customer waits; zero when there is no clock.</summary>
        public double TimeLimit { get; private set; }
        public double TimeLeft { get; private set; }

        /// <summary>True when the clock is why a customer left without buying.</summary>
        public bool TimedOut { get; private set; }

        // The wrong-answer step, held on screen until the pause runs out or is cut short.
        public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;

        public void EndAnswerPause()
        {
            // Only the wrong-answer pause can be cut short; the next Tick then moves on as soon as
            // it runs.
            if (ShowingAnswer) _timer = 0;
        }

        /// <summary>The i18n key that words this wish for the customer speech.</summary>
        public string WishKey(ShopWish wish)
        {
            switch (wish.Kind)
            {
                case ShopWishKind.Color: return "q.needs.color";
                case ShopWishKind.NotColor: return "q.needs.not_color";
                case ShopWishKind.Size: return "q.needs.size";
                case ShopWishKind.NotSize: return "q.needs.not_size";
                default: return "q.needs.budget";
            }
        }

        /// <summary>What a wish says — _red_, _large_, _4_.</summary>
        public string WishWord(ShopWish wish)
        {
            switch (wish.Kind)
            {
                case ShopWishKind.Color:
                case ShopWishKind.NotColor:
                    // Colours and sizes are stored as indexes into the content lists, worded in
                    // the gender of the current kind.
                    return _content.Colors[wish.Value].For(Thing.Feminine);

                case ShopWishKind.Size:
                case ShopWishKind.NotSize:
                    return _content.Sizes[wish.Value].For(Thing.Feminine);

                default:
                    return wish.Value.ToString();
            }
        }

        /// <summary>The words on a shelf box — _red sock, small, two euros_.</summary>
        public string Label(ShopItem item)
        {
            return string.Format(
                _content.ShelfFormat,
                Thing.Name,
                _content.Colors[item.Color].For(Thing.Feminine),
                _content.Sizes[item.Size].For(Thing.Feminine),
                item.Price);
        }

        /// <summary>The key that words why a wrong pick misses — ending in the number of wishes.</summary>
        public string WhyKey
        {
            get
            {
                if (Current != Step.Wrong || Target < 0) return null;

                // The key ends in the wish count, for example "q.why.customer_needs.3", so each
                // count has its own sentence.
                return "q.why.customer_needs." + Wishes.Count;
            }
        }

        public string[] WhyArgs
        {
            get
            {
                // Before any customer has been drawn there is nothing to explain, so no arguments
                // are returned.
                if (Target < 0 || Target >= Items.Count) return Array.Empty<string>();

                // The arguments are the target's label followed by one pair per wish, a phrase key
                // and then its value.
                var args = new List<string> { Label(Items[Target]) };
                foreach (var wish in Wishes)
                {
                    var not = wish.Kind == ShopWishKind.NotColor || wish.Kind == ShopWishKind.NotSize;

                    args.Add(wish.Kind == ShopWishKind.Budget
                        ? "q.why.customer_needs.costs"
                        : not ? "q.why.customer_needs.is_not" : "q.why.customer_needs.is");

                    args.Add(wish.Kind == ShopWishKind.Budget
                        ? Items[Target].Price.ToString() + " €"
                        : WishWord(wish));
                }
                return args.ToArray();
            }
        }

        /// <summary>
        /// Capped at the total, so the counter does not show one past the last step once every step
        /// is answered.
        /// </summary>
        public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);
        public int Steps => _finder.TotalSteps;
        public int StepsAnswered => _finder.Step;
        public int CorrectSteps => _finder.Correct;
        public int PassCorrect => _passCorrect;
        public int Level => _finder.Level;
        public int Pressure => _finder.Pressure;

        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new ArgumentNullException(nameof(setup));
            _random = new Random(setup.Seed);

            _maxLevel = setup.GetInt("maxLevel", ShopMaker.Levels, 1, ShopMaker.Levels);
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");

            var steps = _setup.GetInt("steps", 10, 1, 100);
            // The pass mark can never exceed the number of steps, otherwise the game could not be
            // passed.
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));

            _finder = LimitFinder.FromSetup(
                _setup, 1, _maxLevel,
                Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
                steps,
                _setup.GetInt("searchSteps", 5, 0, 100),
                _setup.GetInt("pushEvery", 2, 2, 100),
                _setup.GetInt("searchStep", 1, 1, 10));

            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Waiting;
            Items.Clear();
            Thing = null;
            Customers = 0;

            // The first customer is already drawn while the game is still Ready, so the shelf can
            // be shown before StartGame.
            NewCustomer();
        }

        public void StartGame()
        {
            if (State != MiniGameState.Ready) return;

            State = MiniGameState.Playing;
            Current = Step.Serving;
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

        bool Serving => State == MiniGameState.Playing && Current == Step.Serving;

        /// <summary>Give the customer the item at this place on the shelf.</summary>
        public bool Give(int item)
        {
            if (!Serving || item < 0 || item >= Items.Count) return false;

            Given = item;
            Cursor = item;
            Record(item == Target);
            return true;
        }

        /// <summary>Move the arrow along the shelf, stopping at either end.</summary>
        public bool MoveCursor(int step)
        {
            if (!Serving || step == 0 || Items.Count == 0) return false;

            var moved = Math.Max(0, Math.Min(Items.Count - 1, Cursor + step));
            if (moved == Cursor) return false;

            Cursor = moved;
            return true;
        }

        public bool GiveCursor()
        {
            return Give(Cursor);
        }

        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing) return;

            switch (Current)
            {
                case Step.Serving:
                    // No clock on this level.
                    if (TimeLimit <= 0) return;

                    TimeLeft = Math.Max(0, TimeLeft - seconds);
                    // When the clock reaches zero it counts as a wrong answer, and TimedOut lets
                    // the screen say why.
                    if (TimeLeft > 0) return;

                    TimedOut = true;
                    Record(false);
                    break;

                case Step.Right:
                case Step.Wrong:
                    _timer -= seconds;
                    if (_timer > 0) return;

                    if (_finder.IsDone)
                    {
                        // The game is passed only when the number of correct answers reaches the
                        // pass mark, counted after all steps.
                        Finish(_finder.Correct >= _passCorrect);
                    }
                    else
                    {
                        NewCustomer();
                        Current = Step.Serving;
                    }
                    break;
            }
        }

        public MiniGameScore GetScore()
        {
            var asked = _finder.Step;

            return new MiniGameScore(
                asked == 0 ? 0 : (double)_finder.Correct / asked,
                asked - _finder.Correct,
                0,
                0,
                null,
                asked > 0 ? _finder.LimitShare : -1);
        }

        void Record(bool right)
        {
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            _timer = right ? RightPause : WrongPause;
        }

        void NewCustomer()
        {
            // Only a correct pick removes the item; after a wrong pick or a timeout the item stays
            // on the shelf.
            if (Given >= 0 && Given == Target && Given < Items.Count)
            {
                // A customer gets what they asked for — the item leaves the shelf with them.
                Items.RemoveAt(Given);
            }

            // Every second customer gets a new shelf.
            if (Thing == null || Customers % 2 == 0) NewShelf();

            var target = _finder.Level;

            // A lower level wants a shorter shelf: random items go until it fits.
            while (Items.Count > ShopMaker.ShelfOf(target))
            {
                Items.RemoveAt(_random.Next(Items.Count));
            }

            // A copy of the surviving items, so a failed restock can start again from them rather
            // than from an empty shelf.
            var kept = new List<ShopItem>(Items);

            ShopMaker.Stock(Items, Thing, target, _content.Colors.Count, _content.Sizes.Count, _random);

            int picked;
            List<ShopWish> wishes;
            var desperate = 0;

            // Restock from the kept items until a customer can be served.
            while (!ShopMaker.Customer(Items, target, _random, out picked, out wishes))
            {
                // After 80 failed restocks the game throws rather than hang; the first 30 retry
                // from the kept items, the rest from new shelves.
                if (desperate >= 80) throw new InvalidOperationException("No shelf found.");

                Items.Clear();
                if (desperate < 30)
                {
                    Items.AddRange(kept);
                }
                else
                {
                    // The kept items keep failing — start over with a new shelf.
                    NewShelf();
                    kept.Clear();
                }

                ShopMaker.Stock(Items, Thing, target, _content.Colors.Count, _content.Sizes.Count, _random);
                desperate++;
            }

            Target = picked;
            Wishes = wishes;
            Given = -1;
            // A shorter shelf could leave the cursor past its end. Since Customer succeeded the
            // shelf is not empty, so this index is at least 0.
            Cursor = Math.Min(Cursor, Items.Count - 1);
            Customers++;

            TimedOut = false;

            // Only clocked where Squeeze says so, and shorter under pressure.
            TimeLimit = Squeeze.Clocked(target, _maxLevel) ? Squeeze.Answer(TopClock, _finder.Pressure) : 0;
            TimeLeft = TimeLimit;
        }

        void NewShelf()
        {
            Items.Clear();

            // Not the kind the last shelf had — swapping socks for socks is the same shelf again.
            var number = _random.Next(_content.ShopKinds.Count);
            // Only a shelf that replaces another one avoids the previous kind; with a single kind
            // the repeat is allowed.
            if (Thing != null && _content.ShopKinds.Count > 1 && number == ThingNumber)
            {
                number = (number + 1) % _content.ShopKinds.Count;
            }

            ThingNumber = number;
            Thing = _content.ShopKinds[number];
            Cursor = 0;
        }

        void Finish(bool passed)
        {
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Step.Done;
        }
    }
}
