namespace DralaRia.MiniGames.Mines
{
    public sealed partial class MinesGame
    {
        /// <summary>
        /// A board counts as solvable only if the clues alone settle every square, starting from the
        /// opened area: a clue whose traps are all marked leaves its other neighbours safe, and a clue
        /// with just as many closed neighbours as traps marks them all. Safe squares found that way
        /// are opened as the learner would open them, so their clues join in.
        /// </summary>
        public static bool Solvable(int size, bool[] trap, bool[] opened)
        {
            var open = (bool[])opened.Clone();
            var marked = new bool[trap.Length];
            var changed = true;
            while (changed)
            {
                changed = false;
                for (var s = 0; s < trap.Length; s++)
                {
                    if (!open[s])
                        continue;

                    var closed = 0;
                    var traps = 0;
                    foreach (var neighbor in Around(size, s))
                        if (marked[neighbor])
                            traps++;
                        else if (!open[neighbor])
                            closed++;
                    if (closed == 0)
                        continue;

                    var clue = Clue(size, trap, s);
                    if (traps != clue && traps + closed != clue)
                        continue;

                    foreach (var neighbor in Around(size, s))
                    {
                        if (marked[neighbor] || open[neighbor])
                            continue;

                        // Every closed neighbour is safe when the clue is used up, else a trap.
                        if (traps == clue)
                            Flood(size, trap, open, neighbor);
                        else
                            marked[neighbor] = true;
                    }

                    changed = true;
                }
            }

            for (var s = 0; s < trap.Length; s++)
                if (!trap[s] && !open[s])
                    return false;
            return true;
        }
    }
}
