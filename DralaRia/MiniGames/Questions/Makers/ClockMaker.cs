/*
 * Makes clock questions: levels 1 to 5 ask the time shown on an analog face, with finer minutes as
 * the level rises, and levels 6 to 10 ask what the time will be some minutes later. Make picks the
 * time and the distractor texts, then attaches an explanation either directly or through Later.
 * Every question then goes through AcceptTimes, which accepts other spellings of the right answer.
 */
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Questions.Makers;
using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Questions.Makers;

public sealed class ClockMaker : QuestionMaker
{
    public override int Levels => 10;

    public override Question Make(int level, Random random)
    {
        int hours = Ask.Between(random, 1, 12);
        // Level 1 gives only o'clock, 2 adds half past, 3 quarters, 4 multiples of five, and
        // higher levels any minute.
        int minutes = level switch { 1 => 0, 2 => random.Next(2) * 30, 3 => random.Next(4) * 15, 4 => random.Next(12) * 5, _ => random.Next(60) };
        Picture face = Picture.Of(PictureKind.Clock, hours, minutes);
        if (level >= 6)
        {
            int later = level == 7 ? Ask.Between(random, 7, 59) : level == 6 ? 5 * Ask.Between(random, 2, 12) : Ask.Between(random, 61, 300);
            // Works on a 720-minute dial: 11:50 plus 20 gives 730 % 720 = 10, so the hour part is
            // 0, shown as 12:10.
            int total = (hours * 60 + minutes + later) % 720;
            int shown = total / 60 == 0 ? 12 : total / 60;
            string right = Time(shown, total % 60);
            // Distractors are the hour carry forgotten, five minutes off, one hour either way, and
            // the unchanged start time.
            string[] wrongLater = { Time(hours, (minutes + later) % 60), Time(shown, (total + 5) % 60), Time(shown == 12 ? 1 : shown + 1, total % 60), Time(shown == 1 ? 12 : shown - 1, total % 60), Time(hours, minutes) };
            // The limit is 0 at level 6, then 20 seconds at level 7, falling to 6 at level 10.
            Question laterQuestion = new Question { PromptKey = "q.clock.later", PromptArgs = new[] { later.ToString() }, Picture = face, TimeLimit = level <= 6 ? 0 : 20 - 14 * (level - 7) / 3.0 };
            return AcceptTimes(Ask.WithTexts(Later(laterQuestion, hours, minutes, later), right, wrongLater, 4, random), right);
        }
        List<string> wrong = new List<string>();
        // For 3:20 this gives 4:15; minute 0 becomes hour 12.
        wrong.Add(Time(minutes / 5 == 0 ? 12 : minutes / 5, hours % 12 * 5)); // the hands swapped
        wrong.Add(Time(hours == 12 ? 1 : hours + 1, minutes));
        wrong.Add(Time(hours == 1 ? 12 : hours - 1, minutes));
        wrong.Add(Time(hours, (minutes + 30) % 60));
        wrong.Add(Time(hours, (minutes + 5) % 60));
        Question read = new Question { PromptKey = "q.clock.ask", Picture = face };
        if (minutes == 0) read.Because("q.why.clock.oclock", hours, Time(hours, minutes));
        else read.Because("q.why.clock.read", hours, minutes, Time(hours, minutes));
        return AcceptTimes(Ask.WithTexts(read, Time(hours, minutes), wrong, level == 1 ? 3 : 4, random), Time(hours, minutes));
    }

    private static string Time(int hours, int minutes) => $"{hours}:{minutes:00}";

    /// <summary>
    /// Wraps any minute count, negatives included, into 0..719, so -10 gives 11:50.
    /// </summary>
    private static string At(int minutes) { minutes = ((minutes % 720) + 720) % 720; return Time(minutes / 60 == 0 ? 12 : minutes / 60, minutes % 60); }

    private static Question Later(Question question, int hours, int minutes, int later)
    {
        int start = hours % 12 * 60 + minutes, end = start + later;
        string endText = At(end);
        if (later >= 60)
        {
            int whole = later / 60, ends = later % 60;
            return ends == 0
                ? question.Because("q.why.clock.hours", At(start), later, whole, endText)
                : question.Because("q.why.clock.hours_minutes", At(start), later, whole, ends, At(start + whole * 60), endText);
        }
        int toHour = 60 - minutes;
        // Under an hour, the explanation lands exactly on the hour, crosses it (3:45 plus 30 goes
        // 15 minutes to 4:00, then 15 more to 4:15), or stays inside it.
        if (minutes > 0 && later == toHour) return question.Because("q.why.clock.to_hour", At(start), later, endText);
        if (minutes > 0 && later > toHour) return question.Because("q.why.clock.next_hour", At(start), later, toHour, At(start + toHour), later - toHour, endText);
        return question.Because("q.why.clock.minutes", At(start), later, minutes, minutes + later, endText);
    }

    private static Question AcceptTimes(Question question, string right)
    {
        string[] parts = right.Split(':');
        int shownHour = int.Parse(parts[0]);
        string minute = parts[1];
        // The hour spellings are as shown, two-digit, 24-hour afternoon (3 gives 15) and two-digit
        // after % 12 (12 gives 00).
        string[] hours = { shownHour.ToString(), shownHour.ToString("00"), (shownHour % 12 + 12).ToString(), (shownHour % 12).ToString("00") };
        foreach (string hour in hours)
        {
            foreach (string sep in new[] { ":", "." })
            {
                string written = hour + sep + minute;
                if (written != right && !question.Accept.Contains(written)) question.Accept.Add(written);
            }
            if (minute == "00" && !question.Accept.Contains(hour)) question.Accept.Add(hour); // "7 o'clock"
        }
        return question;
    }
}
