using System;

namespace DralaRia.MiniGames.Runtime
{
    /// <summary>
    /// A rival played by chance: for every step the student answers, the
    /// ghost answers one too, right with probability <see cref="Chance"/>.
    /// 
    /// Drive:
    /// 1. <see cref="Start"/> when the run begins,
    /// 2. <see cref="Follow"/> with how many steps the student has answered, and
    /// 3. <see cref="Finish"/> once, when the run ends.
    /// </summary>
    public sealed class RaceGhost
    {
        private readonly Random _random;
        private int _correct;
        private int _answered;
        
        public RaceGhost(Race.Runner runner, double chance, Random random)
        {
            Runner = runner ?? throw new ArgumentNullException(nameof(runner));
            // The chance is clamped to 0.3..0.9 whatever ChanceFor gives, so the ghost is never
            // hopeless or perfect.
            Chance = Math.Max(0.3, Math.Min(0.9, chance));
            _random = random ?? new Random();
        }
        
        public Race.Runner Runner { get; }
        /// <summary>The chance of each of the ghost's answers being right (0.3 to 0.9).</summary>
        public double Chance { get; }
        
        /// <summary>
        /// A ghost's chance for a run: the needed share of the steps less a
        /// tenth, or 0.6 without steps.
        /// </summary>
        public static double ChanceFor(int needed, int steps)
        {
            // Example: 5 needed of 10 steps gives 0.4; 10 of 10 gives 0.9. Below zero or above one
            // is left to the clamp in the constructor.
            return steps > 0 ? (double)needed / steps - 0.1 : 0.6;
        }
        
        /// <summary>A run begins, at the class's number of steps.</summary>
        public void Start(double now, int steps)
        {
            _correct = 0;
            _answered = 0;
            Runner.Start(now, steps);
        }
        
        /// <summary>
        /// How far the student has come: each step she has answered that the
        /// ghost has not is one coin toss for the ghost.
        /// </summary>
        public void Follow(int answered, int steps)
        {
            // The ghost never answers more than the run's steps, and never takes back answers if
            // the student's count drops.
            while (_answered < answered && _answered < steps)
            {
                _answered++;
                if (_random.NextDouble() < Chance)
                {
                    _correct++;
                }
            }
            
            Runner.Update(_correct, _answered, steps);
        }
        
        /// <summary>The run's end: the ghost answers the remaining steps and finishes.</summary>
        public void Finish(double now, int steps)
        {
            // Finishing first answers every remaining step, so the ghost's final count covers the
            // whole run.
            Follow(steps, steps);
            Runner.Finish(now, _correct, _answered, steps);
        }
    }
}
