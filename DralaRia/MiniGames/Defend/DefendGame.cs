using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Catch;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Defend
{
    /// <summary>
    /// One of the things coming down a lane, with the lane and how far down it is.
    /// </summary>
    public sealed class DefendThing
    {
        public string Label { get; set; }
        public bool Good { get; set; }
        public int Lane { get; set; }
        public double Y { get; set; }
    }

    /// <summary>
    /// Protect the cave. Three lanes, things come down them, you move to the lane
    /// a thing is coming down and shoot it. Shoot a bad one and something is saved,
    /// shoot a good one and there is a mistake to correct. Four good shots in a
    /// round and it is proved.
    /// 
    /// Anything that should have been shot and reaches the bottom of its lane is a
    /// miss, which is also a mistake. Because the things fall instead of waiting,
    /// there is a pressure to answer.
    ///
    /// In answer mode, shooting a good item is right and shooting a bad one is the
    /// mistake; each item of the round comes down once, in turn.
    /// </summary>
    public sealed class DefendGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
    {
        /// <summary>Three lanes.</summary>
        public const int Lanes = 3;
        /// <summary>Good shots to prove a round.</summary>
        public const int ToShoot = 4;
        /// <summary>How far down a thing gets before it has reached the cave.</summary>
        public const double Ground = 0.84;
        /// <summary>How long the shot stays on the screen.</summary>
        public const double BeamSeconds = 0.2;

        public const double RightPause = 1.0;
        public const double WrongPause = 2.8;

        public const double FirstPace = 1.4;
        public const double QuickestPace = 0.8;
        public const double SlowestPace = 2.0;

        private const double TopClock = 90.0;

        public enum Step
        {
            Waiting,
            Guarding,
            Right,
            Wrong,
            Done
        }

        private readonly CatchMaker _maker;
        private MiniGameSetup _setup;
        private Random _random;
        private LimitFinder _finder;
        private int _passCorrect;
        private int _maxLevel;

        private double _timer;
        private double _untilNext;
        private int _next;
        private readonly List<CatchFish> _queue = new();
        private readonly List<DefendThing> _things = new();

        public List<DefendThing> Things => _things;
        public int Lane { get; private set; } = Lanes / 2;
        public double Pace { get; private set; } = FirstPace;

        public DefendGame(string kind, CatchMaker maker, bool answer = false)
        {
            Kind = kind ?? throw new ArgumentNullException(nameof(kind));
            _maker = maker ?? throw new ArgumentNullException(nameof(maker));
            Answer = answer;
        }

        public bool Answer { get; }

        public string Kind { get; }
        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }
        public Step Current { get; private set; }

        /// <summary>The items of the round.</summary>
        public CatchRound Round { get; private set; }

        /// <summary>Whether the cave has been moved or has shot, which sets things falling.</summary>
        public bool Moving { get; private set; }
        /// <summary>The good things shot down this round.</summary>
        public int Shot { get; private set; }
        /// <summary>The label of the last mistake, or null.</summary>
        public string Mistake { get; private set; }
        /// <summary>Whether the last mistake was a shot, not a miss.</summary>
        public bool MistakeShot { get; private set; }
        /// <summary>The shot just taken, how long it is on the screen and where it
        /// went off, so the beam stops at what it hit instead of going past it.</summary>
        public double Beam { get; private set; }
        public int BeamLane { get; private set; }
        public double BeamTop { get; private set; }

        public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;

        public void EndAnswerPause()
        {
            if (ShowingAnswer) _timer = 0;
        }

        public string WhyKey
        {
            get
            {
                if (Current != Step.Wrong || Mistake == null) return null;
                return Round?.WhyKey;
            }
        }

        public string[] WhyArgs => Round?.WhyArgs ?? Array.Empty<string>();

        public double TimeLimit { get; private set; }
        public double TimeLeft { get; private set; }

        public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);
        public int Steps => _finder.TotalSteps;
        public int StepsAnswered => _finder.Step;
        public int CorrectSteps => _finder.Correct;
        public int PassCorrect => _passCorrect;
        public int Level => _finder.Level;
        public int Pressure => _finder.Pressure;

        /// <summary>How many things can be falling at once at a level.</summary>
        public static int MostThings(int level) => level <= 2 ? 2 : 3;

        /// <summary>How fast things fall, in lanes travelled a second.</summary>
        public static double FallSpeed(int level, double pace)
        {
            // At level 1 and pace 1.4: 0.085 / 1.4, about 0.061 a second, so a thing takes about
            // 14 seconds to reach Ground; a higher pace is slower.
            return (0.085 + 0.007 * (Math.Max(1, level) - 1)) / pace;
        }

        /// <summary>
        /// Answer mode ignores the level's speed factor only in part: the speed is scaled by 0.55
        /// for wide rounds and by QuickestPace otherwise.
        /// </summary>
        private double Speed => FallSpeed(_finder.Level, Pace) * (!Answer ? 1 : Round != null && Round.Wide ? 0.55 : QuickestPace);

        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new ArgumentNullException(nameof(setup));
            _random = new Random(setup.Seed);
            _maxLevel = setup.GetInt("maxLevel", _maker.Levels, 1, _maker.Levels);
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
            var steps = _setup.GetInt("steps", 6, 1, 100);
            // The pass mark never exceeds the number of steps, so a pass stays reachable.
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 3, 1, 100));
            _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel,
                Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
                steps, _setup.GetInt("searchSteps", 3, 0, 100),
                _setup.GetInt("pushEvery", 2, 2, 100), _setup.GetInt("searchStep", 1, 1, 10));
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

        /// <summary>Move the cave to a lane.</summary>
        public void MoveTo(int lane)
        {
            if (State != MiniGameState.Playing || Current != Step.Guarding) return;
            Moving = true;
            Lane = Math.Max(0, Math.Min(Lanes - 1, lane));
        }

        public void Nudge(int lanes) => MoveTo(Lane + lanes);

        /// <summary>Shoot the thing nearest the ground in the lane the cave stands
        /// in. With nothing there the shot hits nothing and false is returned.</summary>
        public bool Shoot()
        {
            if (State != MiniGameState.Playing || Current != Step.Guarding) return false;
            // A shot sets things falling just as a move does.
            Moving = true;
            DefendThing target = null;
            foreach (var thing in _things)
            {
                // Things at or above 0.02 have only just appeared and cannot be hit yet.
                if (thing.Lane != Lane || thing.Y <= 0.02) continue;
                if (target == null || thing.Y > target.Y) target = thing;
            }
            Beam = BeamSeconds;
            BeamLane = Lane;
            // With no target the beam has a top of 0.
            BeamTop = target?.Y ?? 0;
            if (target == null) return false;
            _things.Remove(target);
            if (Answer)
            {
                if (target.Good) { Shot++; Record(true); }
                else { Mistake = target.Label; MistakeShot = true; Record(false); }
                return true;
            }
            // Outside answer mode a round ends on the first wrong shot, or on the fourth right
            // one.
            if (target.Good) { Mistake = target.Label; MistakeShot = true; Record(false); }
            else
            {
                Shot++;
                if (Shot >= ToShoot) Record(true);
            }
            return true;
        }

        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing) return;
            if (Beam > 0) Beam = Math.Max(0, Beam - seconds);
            if (Current == Step.Right || Current == Step.Wrong)
            {
                _timer -= seconds;
                if (_timer <= 0)
                {
                    if (_finder.IsDone) Finish(_finder.Correct >= _passCorrect);
                    else
                    {
                        NewRound();
                        Begin();
                    }
                }
                return;
            }
            if (Current != Step.Guarding || !Moving) return;

            // Things only fall once the cave has been moved or has shot, so the
            // question can be read first.
            seconds = Math.Min(seconds, 0.05);
            double move = Speed * seconds;
            for (int i = _things.Count - 1; i >= 0; i--)
            {
                var thing = _things[i];
                thing.Y += move;
                if (thing.Y < Ground) continue;
                _things.RemoveAt(i);
                // Outside answer mode a bad thing reaching the cave is the miss; in answer mode it
                // is a good one that was let through. Only the first such miss in a tick is
                // recorded.
                if (thing.Good == Answer)
                {
                    Mistake = thing.Label;
                    MistakeShot = false;
                    Record(false);
                    return;
                }
            }

            _untilNext -= seconds;
            // In answer mode no more things fall at once than there are lanes or queued items.
            if (_untilNext <= 0 && _things.Count < (Answer ? Math.Min(Lanes, _queue.Count) : MostThings(_finder.Level))) Send();

            if (TimeLimit > 0)
            {
                TimeLeft = Math.Max(0, TimeLeft - seconds);
                // Running out of time is recorded as wrong; Record moves out of Guarding, so it
                // happens once.
                if (TimeLeft <= 0) Record(false);
            }
        }

        public MiniGameScore GetScore()
        {
            var seen = _finder.Step;
            // Accuracy is 0 and the limit share -1 before any step is answered.
            return new MiniGameScore(seen == 0 ? 0 : (double)_finder.Correct / seen, seen - _finder.Correct,
                0, 0, null, seen > 0 ? _finder.LimitShare : -1);
        }

        private void Send()
        {
            var free = new List<int>();
            for (int lane = 0; lane < Lanes; lane++)
            {
                bool taken = false;
                foreach (var thing in _things) if (thing.Lane == lane) taken = true;
                if (!taken) free.Add(lane);
            }
            if (free.Count == 0 || _queue.Count == 0) return;
            // The next one is taken from the queue in turn.
            var fish = _queue[_next % _queue.Count];
            _next++;
            // In answer mode no label is down two lanes at once: skip on through
            // the queue to one that is not already falling, or send nothing.
            for (int tries = 0; Answer && tries < _queue.Count && _things.Exists(t => t.Label == fish.Label); tries++)
            {
                fish = _queue[_next % _queue.Count];
                _next++;
            }
            // When every queued label is already falling nothing is sent; the wait is not reset,
            // so another try is made next tick.
            if (Answer && _things.Exists(t => t.Label == fish.Label)) return;
            _things.Add(new DefendThing
            {
                Label = fish.Label, Good = fish.Good, Lane = free[_random.Next(free.Count)],
                // It starts at the top of a free lane.
                Y = 0
            });
            // The next one follows once this one has fallen a little way.
            _untilNext = 0.30 / Speed;
        }

        private void Record(bool right)
        {
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            _timer = right ? RightPause : WrongPause;
            // A right answer speeds things up by 12%, a wrong one slows them by 20%, within 0.8 to
            // 2.0 seconds of pace.
            Pace = right ? Math.Max(QuickestPace, Pace * 0.88) : Math.Min(SlowestPace, Pace * 1.2);
        }

        /// <summary>Choose what a round is about and queue its items: all of them in
        /// answer mode, otherwise bad and good ones by turns.</summary>
        private void NewRound()
        {
            List<CatchFish> good = null, bad = null;
            // Up to 30 tries for a round with both good and bad items; if none is found the last
            // try is kept.
            for (int tries = 0; tries < 30; tries++)
            {
                Round = _maker.Make(_finder.Level, _random);
                good = Round.Fish.FindAll(f => f.Good);
                bad = Round.Fish.FindAll(f => !f.Good);
                if (good.Count >= 1 && bad.Count >= 1) break;
            }
            _queue.Clear();
            if (Answer)
            {
                _queue.AddRange(Round.Fish);
            }
            else
            {
                // Bad and good alternate, the shorter side repeating: 3 bad and 1 good give bad,
                // good, bad, good, bad, good.
                for (int i = 0; i < Math.Max(good.Count, bad.Count); i++)
                {
                    if (bad.Count > 0) _queue.Add(bad[i % bad.Count]);
                    if (good.Count > 0) _queue.Add(good[i % good.Count]);
                }
            }
            // Outside answer mode the first item sent is bad or good at random.
            _next = Answer ? 0 : _random.Next(2);
            _things.Clear();
            Shot = 0;
            Mistake = null;
            MistakeShot = false;
            Moving = false;
            Lane = Lanes / 2;
            Beam = 0;
            _untilNext = 0;
        }

        private void Begin()
        {
            Current = Step.Guarding;
            // The clock is set only at levels Squeeze marks as clocked; 0 means no time limit.
            TimeLimit = Squeeze.Clocked(_finder.Level, _maxLevel) ? Squeeze.Answer(TopClock, _finder.Pressure) : 0;
            TimeLeft = TimeLimit;
            // There is already something coming down before anything is pressed.
            if (_things.Count == 0) Send();
            if (Answer)
                // In answer mode several lanes are filled at once, each earlier one
                // set a little further down than the next.
                for (int i = 1; i < Math.Min(Lanes, _queue.Count); i++)
                {
                    Send();
                    foreach (var thing in _things) thing.Y += 0.07;
                    _untilNext = 0;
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
