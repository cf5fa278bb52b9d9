using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Bubbles
{
    /// <summary>One text bubble on the moving rope.</summary>
    public sealed class SpeechBubble
    {
        /// <summary>The word(s) shown in the bubble.</summary>
        public string Text { get; set; }

        /// <summary>True only for a filler — the bubbles that must be popped.</summary>
        public bool Filler { get; set; }

        /// <summary>The rope it sits on — 0 left, 1 middle, 2 right.</summary>
        public int Lane { get; set; }

        /// <summary>When it starts climbing, in game-seconds from the start of the sentence.</summary>
        public double Born { get; set; }

        /// <summary>True once it has been popped.</summary>
        public bool Popped { get; set; }

        /// <summary>True once it slipped off the top of the rope.</summary>
        public bool Gone { get; set; }
    }

    /// <summary>The fillers game: a sentence climbs the screen in bubbles while the player
    /// moves between three ropes and pops only the fillers. How many fillers there are is read from
    /// the screen rather than asked. The screen is queried state, not callbacks.</summary>
    public sealed class BubblesGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
    {
        public enum Step
        {
            /// <summary>Before the start.</summary>
            Waiting,

            /// <summary>A sentence is climbing — the player moves and pops.</summary>
            Talking,

            /// <summary>Short pause after a right answer.</summary>
            Right,

            /// <summary>Held on the answer once the rule is broken.</summary>
            Wrong,

            /// <summary>
            /// Reached only through Finish; no step leaves it.
            /// </summary>
            Done
        }

        /// <summary>The string the games factory registers the game under.</summary>
        public const string GameKind = "bubbles.fillers";

        /// <summary>Three ropes, side by side.</summary>
        public const int Lanes = 3;

        /// <summary>Levels of the game — how many the curriculum would ever choose.</summary>
        public const int Levels = 9;

        /// <summary>Wrong pops allowed in one sentence.</summary>
        public const int MostWrongPops = 1;

        /// <summary>Time on the answer after a right step.</summary>
        public const double RightPause = 1.2;

        /// <summary>The reason-card the booklet shows — what the fillers were.</summary>
        public const string Why = "q.why.fillers";

        /// <summary>Sentences of a talk per bubble strand, by level.</summary>
        private static readonly int[] Sentences = { 1, 1, 2, 2, 2, 3, 3, 3, 3 };

        /// <summary>Fewest fillers dropped in, by level.</summary>
        private static readonly int[] Least = { 1, 2, 2, 3, 3, 4, 4, 5, 5 };

        /// <summary>Most fillers dropped in, by level.</summary>
        private static readonly int[] Most = { 2, 3, 4, 4, 5, 6, 7, 8, 9 };

        private readonly SkillGameContent _content;
        private MiniGameSetup _setup;
        private Random _random;
        private LimitFinder _finder;
        private int _passCorrect;
        private int _maxLevel;
        /// <summary>
        /// Counts down the Right pause; the Wrong pause only ends when EndAnswerPause sets it to
        /// zero.
        /// </summary>
        private double _timer;

        /// <summary>Creates the game over the fillers talks of one community.</summary>
        public BubblesGame(SkillGameContent content)
        {
            _content = content ?? throw new ArgumentNullException(nameof(content));
        }

        /// <summary>The bubbles of the current sentence, in the order they climb.</summary>
        public List<SpeechBubble> Bubbles { get; } = new List<SpeechBubble>();

        /// <summary>The rope the player stands under.</summary>
        public int Lane { get; private set; } = 1;

        /// <summary>Seconds since the last slip — a wrong pop or a lost filler.</summary>
        public double SinceSlip { get; private set; } = 10;

        /// <summary>Seconds since the last pop.</summary>
        public double SincePop { get; private set; } = 10;

        /// <inheritdoc />
        public string Kind { get { return GameKind; } }

        /// <inheritdoc />
        public MiniGameState State { get; private set; } = MiniGameState.Ready;

        /// <inheritdoc />
        public bool Passed { get; private set; }

        /// <summary>What the screen is showing.</summary>
        public Step Current { get; private set; } = Step.Waiting;

        /// <summary>Seconds the current sentence has been climbing.</summary>
        public double Elapsed { get; private set; }

        /// <summary>True once the clock of the current sentence runs.</summary>
        public bool Moving { get; private set; }

        /// <summary>Fillers in the current sentence.</summary>
        public int Fillers { get; private set; }

        /// <summary>Fillers popped in the current sentence.</summary>
        public int PoppedFillers { get; private set; }

        /// <summary>Fillers that slipped off the top in the current sentence.</summary>
        public int Missed { get; private set; }

        /// <summary>Words popped that were not fillers.</summary>
        public int WrongPops { get; private set; }

        /// <summary>Lost fillers allowed — one, once the sentence holds four or more.</summary>
        public int MostMissed => Fillers < 4 ? 0 : 1;

        /// <summary>Seconds between two bubbles leaving the bottom, by level.</summary>
        public static double Gap(int level) => Math.Max(0.75, 1.15 - 0.05 * (Math.Max(1, level) - 1));

        /// <summary>Seconds a bubble takes to climb the whole rope, by level.</summary>
        public static double Rise(int level) => Math.Max(3.2, 4.6 - 0.18 * (Math.Max(1, level) - 1));

        /// <summary>How far up a bubble is — 0 at the bottom, 1 at the top.</summary>
        public double Height(SpeechBubble bubble) => (Elapsed - bubble.Born) / Rise(_finder.Level);

        /// <summary>True while a bubble is on the rope and can be popped.</summary>
        public bool Flying(SpeechBubble bubble) => !bubble.Popped && !bubble.Gone && Elapsed >= bubble.Born;

        /// <summary>The first flying bubble over a rope, or -1.</summary>
        public int Target(int lane)
        {
            // Bubbles are in climbing order, so the first match is the oldest, highest bubble on
            // that rope.
            for (int i = 0; i < Bubbles.Count; i++)
            {
                if (Bubbles[i].Lane == lane && Flying(Bubbles[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <inheritdoc />
        public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;

        /// <inheritdoc />
        public void EndAnswerPause()
        {
            if (ShowingAnswer)
            {
                // Only this ends the Wrong step; Tick never lowers the timer there, so the answer
                // stays until the player moves on.
                _timer = 0;
            }
        }

        /// <inheritdoc />
        public string WhyKey => Current == Step.Wrong ? Why : null;

        /// <inheritdoc />
        public string[] WhyArgs => Current == Step.Wrong
            ? new[] { Fillers.ToString(), string.Join(", ", Bubbles.Where(b => b.Filler).Select(b => "«" + b.Text + "»").Distinct()) }
            : Array.Empty<string>();

        /// <summary>Sentences thrown in the current search.</summary>
        public int StepNumber => Math.Min(_finder.Step + (Current == Step.Right || Current == Step.Wrong ? 0 : 1), _finder.TotalSteps);

        /// <summary>Sentences in a search.</summary>
        public int Steps => _finder.TotalSteps;

        /// <summary>Sentences thrown so far.</summary>
        public int StepsAnswered => _finder.Step;

        /// <summary>Right answers in the current search.</summary>
        public int CorrectSteps => _finder.Correct;

        /// <summary>Right answers needed to pass; fixed for the whole game.</summary>
        public int PassCorrect => _passCorrect;

        /// <summary>The level of the sentences now moving.</summary>
        public int Level => _finder.Level;

        /// <summary>How hard the current level is to read — for a level banner.</summary>
        public int Pressure => _finder.Pressure;

        /// <inheritdoc />
        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new ArgumentNullException(nameof(setup));
            _random = new Random(setup.Seed);
            // Read once per Initialize; ResetGame keeps this ceiling.
            _maxLevel = setup.GetInt("maxLevel", Levels, 1, Levels);
            ResetGame();
        }

        /// <inheritdoc />
        public void ResetGame()
        {
            if (_setup == null)
            {
                throw new InvalidOperationException("Initialize the game first.");
            }
            int steps = _setup.GetInt("steps", 10, 1, 100);
            // Passing can never require more right answers than there are steps.
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
            _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel, Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel), steps,
                _setup.GetInt("searchSteps", 5, 0, 100), _setup.GetInt("pushEvery", 3, 2, 100), _setup.GetInt("searchStep", 1, 1, 10));
            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Waiting;
            // A sentence is built even before the start, so the screen has bubbles while Waiting.
            NewRound();
        }

        /// <inheritdoc />
        public void StartGame()
        {
            if (State != MiniGameState.Ready)
            {
                return;
            }
            State = MiniGameState.Playing;
            Current = Step.Talking;
        }

        /// <inheritdoc />
        public void PauseGame()
        {
            if (State == MiniGameState.Playing)
            {
                State = MiniGameState.Paused;
            }
        }

        /// <inheritdoc />
        public void ResumeGame()
        {
            if (State == MiniGameState.Paused)
            {
                State = MiniGameState.Playing;
            }
        }

        /// <inheritdoc />
        public void Abandon()
        {
            if (State != MiniGameState.Finished)
            {
                Finish(false);
            }
        }

        /// <summary>Starts the clock of the current sentence.</summary>
        public void Go()
        {
            if (State == MiniGameState.Playing && Current == Step.Talking)
            {
                Moving = true;
            }
        }

        /// <summary>Moves between the ropes; the first move starts the clock as well.</summary>
        public void Move(int side)
        {
            if (State != MiniGameState.Playing || Current != Step.Talking)
            {
                return;
            }
            // Only the sign of side counts, so one call moves at most one rope, and the edges
            // hold.
            Lane = Math.Max(0, Math.Min(Lanes - 1, Lane + Math.Sign(side)));
            Moving = true;
        }

        /// <summary>Pops the bubble climbing over this rope, if there is one; the first press only
        /// starts the clock.</summary>
        public void PopHere()
        {
            if (State != MiniGameState.Playing || Current != Step.Talking)
            {
                return;
            }
            if (!Moving)
            {
                // A press before the clock runs never pops anything.
                Moving = true;
                return;
            }
            Pop(Target(Lane));
        }

        /// <summary>Pops one bubble by its place; a click on an empty rope costs nothing.</summary>
        public void Pop(int index)
        {
            if (State != MiniGameState.Playing || Current != Step.Talking)
            {
                return;
            }
            // Any pop call starts the clock, even one on an empty rope.
            Moving = true;
            if (index < 0 || index >= Bubbles.Count || !Flying(Bubbles[index]))
            {
                return;
            }
            SpeechBubble bubble = Bubbles[index];
            bubble.Popped = true;
            SincePop = 0;
            if (bubble.Filler)
            {
                PoppedFillers++;
            }
            else
            {
                WrongPops++;
                // Only a wrong pop or a lost filler resets the slip clock; a right pop leaves it.
                SinceSlip = 0;
            }
            Judge();
        }

        /// <inheritdoc />
        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing)
            {
                return;
            }
            SinceSlip += seconds;
            SincePop += seconds;
            switch (Current)
            {
                case Step.Talking:
                    if (Moving)
                    {
                        // Elapsed only grows once Moving, so bubbles wait at the bottom until the
                        // first input or Go.
                        Elapsed += seconds;
                        // A bubble that climbs to the top unpopped is lost — lost fillers are exactly
                        // what makes a sentence count as missed.
                        foreach (SpeechBubble bubble in Bubbles)
                        {
                            if (!bubble.Popped && !bubble.Gone && Height(bubble) >= 1)
                            {
                                bubble.Gone = true;
                                if (bubble.Filler)
                                {
                                    Missed++;
                                    SinceSlip = 0;
                                }
                            }
                        }
                        // Judged every tick, so the round ends as soon as the last bubble leaves
                        // or a rule breaks.
                        Judge();
                    }
                    break;
                case Step.Wrong:
                    // The timer is not lowered here; it waits for EndAnswerPause.
                    if (_timer <= 0)
                    {
                        Next();
                    }
                    break;
                case Step.Right:
                    _timer -= seconds;
                    if (_timer <= 0)
                    {
                        Next();
                    }
                    break;
            }
        }

        /// <inheritdoc />
        public MiniGameScore GetScore()
        {
            int steps = _finder.Step;
            double accuracy = steps == 0 ? 0 : (double)_finder.Correct / steps;
            // Wrong steps are steps minus correct; with no steps the limit share is reported as
            // -1.
            return new MiniGameScore(accuracy, steps - _finder.Correct, 0, 0, null,
                steps > 0 ? _finder.LimitShare : -1);
        }

        /// <summary>Judges a step once every bubble is settled — popped right, missed, or popped wrong.</summary>
        private void Judge()
        {
            if (Current != Step.Talking)
            {
                return;
            }
            // Fails at the second wrong pop, so one wrong pop is forgiven; a sentence with four or
            // more fillers also forgives one lost filler.
            if (Missed > MostMissed || WrongPops > 1)
            {
                Record(false);
                return;
            }
            // Right only once every bubble is settled, so unpopped plain words must also drift off
            // the top.
            if (Bubbles.All(b => b.Popped || b.Gone))
            {
                Record(true);
            }
        }

        private void Record(bool right)
        {
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            // A wrong answer sets one second, but that value is not counted down.
            _timer = right ? RightPause : 1.0;
        }

        private void Next()
        {
            // The finder decides the end; passing is judged against the fixed count set at reset.
            if (_finder.IsDone)
            {
                Finish(_finder.Correct >= _passCorrect);
                return;
            }
            NewRound();
            Current = Step.Talking;
        }

        /// <summary>Builds the next sentence: some talks in, shuffled, a level's many fillers dropped
        /// among them, each bubble on a lane of its own choosing, clear of the one before.</summary>
        private void NewRound()
        {
            int level = _finder.Level;
            var talk = _content.Talks[_random.Next(_content.Talks.Count)];
            // A talk shorter than the level asks for uses all its sentences.
            int sentences = Math.Min(Sentences[level - 1], talk.Count);
            // A random run of consecutive sentences; talk.Count - sentences + 1 is at least 1, so
            // Next never gets zero.
            int first = _random.Next(talk.Count - sentences + 1);
            var words = new List<string>();
            for (int s = first; s < first + sentences; s++)
            {
                words.AddRange(talk[s].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            }

            // Where the fillers fall in the strand, by word — after any word but the last, and
            // never after one that closes a sentence.
            var places = new List<int>();
            // Stops before the last word, so a filler never ends the strand.
            for (int i = 0; i < words.Count - 1; i++)
            {
                // .?!: and a closing » mark the end of a sentence — a filler never doubles as one.
                if (".?!:;»".IndexOf(words[i][words[i].Length - 1]) < 0)
                {
                    places.Add(i);
                }
            }
            // Fisher–Yates shuffle, so taking the first few places picks them at random without
            // repeats.
            for (int i = places.Count - 1; i > 0; i--)
            {
                int swap = _random.Next(i + 1);
                int copy = places[i];
                places[i] = places[swap];
                places[swap] = copy;
            }
            // Worked example: at level 3 Least is 2 and Most is 4, so 2 + Next(3) gives 2 to 4
            // fillers.
            int fillers = Least[level - 1] + _random.Next(Most[level - 1] - Least[level - 1] + 1);
            // Asks for at least one, but a strand with no usable place gets none; Fillers is
            // counted from the bubbles for that reason.
            var pops = new HashSet<int>(places.Take(Math.Max(1, fillers)));

            Bubbles.Clear();
            double gap = Gap(level);
            int lastLane = -1;
            void Add(string text, bool filler)
            {
                int lane = _random.Next(Lanes);
                if (lane == lastLane)
                {
                    // Adding 1 or 2 modulo three always picks one of the other two ropes, so
                    // neighbours never share a rope.
                    lane = (lane + 1 + _random.Next(2)) % Lanes;
                }
                lastLane = lane;
                // Born follows the bubble's place, so fillers also space out the words after them.
                Bubbles.Add(new SpeechBubble { Text = text, Filler = filler, Lane = lane, Born = Bubbles.Count * gap });
            }
            for (int w = 0; w < words.Count; w++)
            {
                Add(words[w], false);
                if (pops.Contains(w))
                {
                    // A filler follows the word at its place, so it climbs between two words.
                    Add(_content.Fillers[_random.Next(_content.Fillers.Count)], true);
                }
            }
            Fillers = Bubbles.Count(b => b.Filler);
            PoppedFillers = 0;
            Missed = 0;
            WrongPops = 0;
            Elapsed = 0;
            Moving = false;
            // Every sentence starts under the middle rope with a stopped clock.
            Lane = 1;
            SinceSlip = 10;
            SincePop = 10;
        }

        private void Finish(bool passed)
        {
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Step.Done;
        }
    }

}
