using System;
using System.Collections.Generic;
using System.Linq;

namespace DralaRia.MiniGames.Link;

/// <summary>Word Pairs: study random word pairs, then match them.</summary>
public sealed class WordPairsLinkMaker(IReadOnlyList<string> words) : LinkMaker
{
    /// <summary>
    /// At least 16 words are required; the check runs when the instance is built, and a null list
    /// fails it as well.
    /// </summary>
    private readonly IReadOnlyList<string> _words = words is { Count: >= 16 } ? words : throw new ArgumentException("Word pairs need at least 16 words.", nameof(words));

    // Pairs per round, by level.
    private static readonly int[] Pairs = [2, 3, 3, 4, 4, 5, 5, 6, 6, 6];

    // Study seconds per pair, by level.
    private static readonly double[] Look = [3.0, 3.0, 2.5, 2.5, 2.2, 2.2, 2.0, 2.0, 1.6, 1.3];

    public override int Levels => Pairs.Length;

    public override LinkRound Make(int level, Random random)
    {
        level = Math.Max(1, Math.Min(Levels, level));
        var pairs = Pairs[level - 1];
        // Two distinct words per pair, plus two decoy words on the top level: level 10 needs 6 * 2
        // + 2 = 14.
        var need = pairs * 2 + (level == Levels ? 2 : 0);

        var chosen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var picks = new List<string>();
        // Draws with replacement and skips repeats ignoring case, so a list of many duplicates may
        // end short; the 2000 try cap keeps the loop finite.
        for (var tries = 0; tries < 2000 && picks.Count < need; tries++)
        {
            var word = _words[random.Next(_words.Count)]?.Trim();
            if (!string.IsNullOrEmpty(word) && chosen.Add(word))
            {
                picks.Add(word);
            }
        }

        // A small pool cannot fill the round: keep the guaranteed pairs, lose the
        // distractors rather than play a card missing its partner.
        pairs = Math.Min(pairs, picks.Count / 2);
        var shown = new List<(string Shown, string Answer)>();
        var reasons = new List<(string? Why, string[] Args)>();
        for (var i = 0; i < pairs; i++)
        {
            shown.Add((picks[2 * i], picks[2 * i + 1]));
            reasons.Add(("q.why.word_pairs", [picks[2 * i], picks[2 * i + 1]]));
        }

        var round = LinkRound.Of("link.word_pairs.ask", shown, picks.Skip(pairs * 2).ToList(), random, reasons);
        // Study time scales with the pairs actually kept: level 1 gives 3.0 s * 2 = 6 s.
        round.StudySeconds = Look[level - 1] * pairs;
        round.StudyKey = "q.word_pairs.look";
        return round;
    }
}
