using System.Collections.Generic;

namespace DralaRia.MiniGames.Robot
{
    /// <summary>
    /// A course for the Robot minigame on a grid of cells.
    /// </summary>
    public sealed class RobotRound
    {
        public int Columns;
        public int Rows;
        /// <summary>Cell indexes (y * columns + x).</summary>
        public int Start;
        /// <summary>The direction the robot starts facing.</summary>
        public int Facing;
        public int Star;
        public int Places;
        public bool Loops;
        public int Cells
        {
            get { return Columns * Rows; }
        }
        public readonly HashSet<int> Walls = new HashSet<int>();
        public List<int> Solution = new List<int>();
    }
}
