/*
 * Makes a grid memory question. A board with some cells lit in one colour is studied first, then
 * picked out among six boards in which one lit cell has moved to an unlit cell. Board fills the
 * grid values, and Ask.WithPictures receives the boards.
 */
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Questions.Makers;
using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Questions.Makers;

public sealed class MemoryMatrixMaker : QuestionMaker
{
    public override int Levels => 20;

    public override Question Make(int level, Random random)
    {
        // The side is 3 at levels 1 and 2 and grows to 6 by level 8, then reaches 7 at levels 11
        // and 12 and 11 at level 20. The count always leaves at least two cells dark.
        int side = level <= 2 ? 3 : level <= 4 ? 4 : level <= 7 ? 5 : level <= 10 ? 6 : 6 + (level - 9) / 2;
        int count = Math.Min(side * side - 2, 2 + level);
        int shown = 1 + Ask.Pick(new[] { 1, 2, 4, 5 }, random);
        List<int> cells = Ask.Distinct(random, side * side, count);
        Picture board = Board(side, cells, shown);
        List<Picture> others = new List<Picture>();
        for (int tries = 0; others.Count < 6 && tries++ < 12; )
        {
            List<int> changed = new List<int>(cells);
            int moved = Ask.Distinct(random, side * side, side * side).Find(cell => !cells.Contains(cell));
            changed[random.Next(changed.Count)] = moved;
            others.Add(Board(side, changed, shown));
        }
        // Study time falls from about 3 seconds at level 1 to 1.2 at level 10, then to 0.3 by
        // level 20.
        Question question = new Question { PromptKey = "q.memory_matrix.ask", StudyKey = "q.memory_matrix.look", StudySeconds = level <= 10 ? Math.Max(1.2, 3.2 - 0.22 * level) : Math.Max(0.3, 1.2 - 0.09 * (level - 10)), StudyPicture = board };
        return Ask.WithPictures(question.Because("q.why.memory_matrix", count), board, others, 4, random);
    }

    private static Picture Board(int side, List<int> lit, int color)
    {
        int[] values = new int[side * side];
        foreach (int cell in lit) values[cell] = color;
        return Picture.GridOf(side, values, GridMode.Colors);
    }
}
