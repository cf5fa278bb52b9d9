/*
 * Adds to a question's accepted answers every whole number within near of count, not below 1,
 * except right.
 */
using System;

namespace DralaRia.MiniGames.Questions.Makers;

internal static class Estimates
{
    public static Question AcceptAbout(this Question question, int right, int count, int near)
    {
        for (int other = Math.Max(1, count - near); other <= count + near; other++)
            if (other != right) question.Accept.Add($"{other}");
        return question;
    }
}
