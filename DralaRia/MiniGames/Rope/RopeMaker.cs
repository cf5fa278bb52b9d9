using System;

namespace DralaRia.MiniGames.Rope
{
    /// <summary>
    /// One round of the rope swing: the nails the ropes hang from, where
    /// the ball starts, and the mouth it must fly into.
    /// </summary>
    public sealed class RopeRound
    {
        /// <summary>One nail per rope, in screen units of 0..1.</summary>
        public double[] NailX;
        public double[] NailY;
        public double StartX;
        public double StartY;
        /// <summary>One rope per nail.</summary>
        public int Ropes
        {
            // NailX and NailY must have the same length; Ropes counts only NailX.
            get { return NailX.Length; }
        }
        public double MouthX;
        public double MouthY;
        /// <summary>The mouth's radius: the ball must come within it.</summary>
        public double MouthRadius;
        /// <summary>A guide round (levels 1 and 2).</summary>
        public bool Guide;
        /// <summary>The rope the round was built from.</summary>
        public int Keep;
        /// <summary>The longest run of release times that reach the mouth, in seconds.</summary>
        public double Window;
        /// <summary>The middle of that run, in seconds from the start of the swing.</summary>
        public double Best;
    }

    /// <summary>
    /// The rope swing's physics and rounds: a pendulum stepped 240 times a
    /// second, flight under gravity, and a search for rounds whose release
    /// window is long enough for the level.
    /// </summary>
    public static class RopeMaker
    {
        public const int Levels = 8;
        /// <summary>
        /// Deep is the depth where the aiming path stops drawing, shallower than the 0.85 floor
        /// where flight ends.
        /// </summary>
        public const double Deep = 0.75;
        /// <summary>Gravity, in screen units per second squared.</summary>
        public const double Gravity = 1.0;
        
        /// <summary>The step: a quarter of a 60 hertz frame.</summary>
        public const double StepSeconds = 1 / 240.0;
        /// <summary>Extra clearance around the mouth that a swinging ball must keep.</summary>
        public const double SweetRadius = 0.03;
        
        /// <summary>The mouth's radius per level.</summary>
        static readonly double[] Mouths =
        {
            0.090, 0.085, 0.080, 0.072,
            0.065, 0.078, 0.068, 0.060
        };
        
        /// <summary>The shortest release window per level, in seconds.</summary>
        static readonly double[] Needs =
        {
            0.30, 0.26, 0.24, 0.20, 0.18, 0.22, 0.18, 0.15
        };
        
        public static double Need(int level)
        {
            // Levels outside 1..8 use the nearest end of the table.
            return Needs[Math.Max(1, Math.Min(Levels, level)) - 1];
        }
        
        /// <summary>From level 6 on, a round has two ropes.</summary>
        public static bool TwoRopes(int level)
        {
            return level >= 6;
        }
        
        /// <summary>
        /// One pendulum step; the period is 2·pi·sqrt(length / Gravity).
        /// </summary>
        public static void Swing(ref double angle, ref double turn, double length)
        {
            // The turn is updated before the angle (semi-implicit Euler), which keeps the swing's
            // energy from growing step by step.
            turn -= (Gravity / length) * Math.Sin(angle) * StepSeconds;
            angle += turn * StepSeconds;
        }
        
        /// <summary>One step in the air; false once the ball is below the floor or off screen.</summary>
        public static bool Fly(ref double x, ref double y, ref double vx, ref double vy)
        {
            vy += Gravity * StepSeconds;
            x += vx * StepSeconds;
            y += vy * StepSeconds;
            // The ball is lost below 0.85 or beyond 0.2 past either side edge; y grows downward.
            return y < 0.85 && x > -0.2 && x < 1.2;
        }
        
        /// <summary>Whether a point lies inside the mouth.</summary>
        public static bool InMouth(RopeRound round, double x, double y)
        {
            var dx = x - round.MouthX;
            var dy = y - round.MouthY;
            return dx * dx + dy * dy <= round.MouthRadius * round.MouthRadius;
        }
        
        /// <summary>
        /// Whether a flight from this point and velocity enters the mouth
        /// within four seconds.
        /// </summary>
        public static bool Reaches(RopeRound round, double x, double y, double vx, double vy)
        {
            // 960 steps at 240 per second is four seconds; a ball still flying then counts as a
            // miss.
            for (var i = 0; i < 4 * 240; i++) // four seconds of flight
            {
                if (InMouth(round, x, y))
                {
                    return true;
                }
                
                if (!Fly(ref x, ref y, ref vx, ref vy))
                {
                    return false;
                }
            }
            
            return false;
        }
        
        /// <summary>A rope's length and angle from its nail to the start point.</summary>
        public static void Hang(RopeRound round, int rope, out double length, out double angle)
        {
            var dx = round.StartX - round.NailX[rope];
            var dy = round.StartY - round.NailY[rope];
            length = Math.Sqrt(dx * dx + dy * dy);
            // Atan2(dx, dy) measures the angle from straight down, with y downward, matching x =
            // nail + L·sin, y = nail + L·cos.
            angle = Math.Atan2(dx, dy);
        }
        
        /// <summary>
        /// Swings a rope for one and a quarter periods and returns the
        /// longest run of release times that reach the mouth, in seconds;
        /// <paramref name="best"/> is that run's middle. <paramref name="clear"/>
        /// turns false when the swing leaves the screen's margins or passes
        /// close to the mouth.
        /// </summary>
        public static double Window(RopeRound round, int rope, out double best, out bool clear)
        {
            double length, angle;
            Hang(round, rope, out length, out angle);
            var turn = 0.0;
            // Example: length 0.25 gives a period of about 3.14 s; ×1.25 at 240 per second is
            // about 942 steps.
            var swingSteps = (int)(2 * Math.PI * Math.Sqrt(length / Gravity) * 1.25 / StepSeconds);
            var run = 0;
            var fastest = 0;
            var fastRun = 0;
            clear = true;
            
            // The swing must keep two sweet radii beyond the mouth, so it cannot pass through or
            // graze the target.
            var limit = round.MouthRadius + SweetRadius + SweetRadius;
            for (var i = 0; i < swingSteps; i++)
            {
                Swing(ref angle, ref turn, length);
                var x = round.NailX[rope] + length * Math.Sin(angle);
                var y = round.NailY[rope] + length * Math.Cos(angle);
                
                // The swing must stay on screen and clear of the mouth.
                if (x < 0.04 || x > 0.96 || y > 0.7)
                {
                    clear = false;
                }

                if ((x - round.MouthX) * (x - round.MouthX) + (y - round.MouthY) * (y - round.MouthY) < limit * limit)
                {
                    clear = false;
                }
                
                // Only every fourth step is tested, and a hit counts for four steps, so windows
                // are measured in steps of 1/60 s.
                if (i % 4 == 0) // every fourth step is enough
                {
                    // Velocity is the tangent of the swing: length × angular speed, turned to x
                    // and y.
                    run = Reaches(round, x, y, length * turn * Math.Cos(angle), -length * turn * Math.Sin(angle))
                        ? run + 4
                        : 0;
                    if (run > fastRun)
                    {
                        fastRun = run;
                        fastest = i;
                    }
                }
            }
            
            // fastest is the run's last tested step, so the middle lies half the run before it.
            best = (fastest - fastRun / 2.0) * StepSeconds;
            return fastRun * StepSeconds;
        }
        
        /// <summary>
        /// A round for a level: up to 400 random tries, then a fixed course.
        /// </summary>
        public static RopeRound Make(int level, Random random)
        {
            // Levels are clamped to 1..8 so the Mouths table is always in range.
            level = Math.Max(1, Math.Min(Levels, level));

            for (var tries = 0; tries < 400; tries++)
            {
                var round = Try(level, random);
                if (round != null)
                {
                    return round;
                }
            }

            // A fixed course when no random one was found.
            var guide = new RopeRound
            {
                NailX = new[] { 0.5 },
                NailY = new[] { 0.04 },
                StartX = 0.5 - 0.26 * Math.Sin(0.9),
                StartY = 0.04 + 0.26 * Math.Cos(0.9),
                MouthX = 0.83,
                MouthY = 0.62,
                MouthRadius = Mouths[level - 1],
                Guide = level <= 2
            };
            // The fixed course's clear flag is ignored; its window is used as computed.
            bool clear;
            guide.Window = Window(guide, 0, out guide.Best, out clear);
            return guide;
        }

        static RopeRound Try(int level, Random random)
        {
            var round = new RopeRound
            {
                MouthRadius = Mouths[level - 1],
                Guide = level <= 2
            };

            if (TwoRopes(level))
            {
                // Two nails near the top edge.

                round.NailX = new[]
                {
                    0.28 + 0.08 * random.NextDouble(),
                    0.64 + 0.08 * random.NextDouble()
                };
                round.NailY = new[] { 0.04, 0.04 };
                round.StartX = 0.42 + 0.16 * random.NextDouble();
                round.StartY = 0.30 + 0.08 * random.NextDouble();
                // With two ropes, Keep picks the rope whose swing builds the mouth; the game hangs
                // from rope 0 first.
                round.Keep = random.Next(2);
            }
            else
            {
                // One nail, the start leaning to a random side; steeper from level 5.
                var reach = 0.22 + 0.08 * random.NextDouble();
                var turn = level >= 5
                    ? 0.95 + 0.35 * random.NextDouble()
                    : 0.70 + 0.40 * random.NextDouble();
                var side = random.Next(2) == 0 ? -1 : 1;
                round.NailX = new[] { 0.36 + 0.28 * random.NextDouble() };
                round.NailY = new[] { 0.04 };
                round.StartX = round.NailX[0] + side * reach * Math.Sin(turn);
                round.StartY = 0.04 + reach * Math.Cos(turn);
            }
            
            double length, angle;
            Hang(round, round.Keep, out length, out angle);
            
            // Mid-swing, so neither end of the search wins by position.
            var turnRate = 0.0;
            var quarter = 2 * Math.PI * Math.Sqrt(length / Gravity);
            // The random start lies between 12 % and 88 % of a period, away from the swing's still
            // ends.
            var steps = (int)(quarter * (0.12 + 0.76 * random.NextDouble()) / StepSeconds);
            for (var i = 0; i < steps; i++)
            {
                Swing(ref angle, ref turnRate, length);
            }
            
            var x = round.NailX[round.Keep] + length * Math.Sin(angle);
            var y = round.NailY[round.Keep] + length * Math.Cos(angle);
            var vx = length * turnRate * Math.Cos(angle);
            var vy = -length * turnRate * Math.Sin(angle);
            // A nearly vertical release flies too short to place a mouth usefully, so the try is
            // dropped.
            if (Math.Abs(vx) < 0.12)
            {
                return null;
            }
            
            // Fly on until below a random depth and falling; the mouth goes there.
            var below = 0.56 + 0.10 * random.NextDouble();
            // The mouth goes where the ball is falling below the chosen depth, so the built
            // release always reaches it.
            for (var i = 0; i < 4 * 240 && (y < below || vy < 0); i++)
            {
                if (!Fly(ref x, ref y, ref vx, ref vy))
                {
                    return null;
                }
            }
            
            if (x < 0.1 || x > 0.9)
            {
                return null;
            }
            
            round.MouthX = x;
            round.MouthY = y;
            
            // The release window must be clear, long enough and not too long.
            bool clear;
            round.Window = Window(round, round.Keep, out round.Best, out clear);
            // Windows longer than 45 % of the period are dropped as too easy; shorter than the
            // level's need, as too hard.
            if (!clear || round.Window < Need(level) || round.Window > quarter * 0.45)
            {
                return null;
            }
            
            return round;
        }
    }
}
