using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Link;

/// <summary>
/// Builds match rounds from a question bank's answers.
/// Usable only when the set yields at least twelve pairs.
/// </summary>
public sealed class BankLinkMaker : LinkMaker
{
    // Past participles, left out when only past forms are wanted.
    private static readonly HashSet<string> Participles = new(StringComparer.OrdinalIgnoreCase)
    {
        "been", "beaten", "become", "begun", "bitten", "blown", "broken", "chosen",
        "come", "done", "drawn", "driven", "drunk", "eaten", "fallen", "flown",
        "forgotten", "frozen", "given", "gone", "grown", "hidden", "known", "lain",
        "ridden", "rung", "risen", "run", "seen", "shaken", "shown", "sung",
        "sunk", "spoken", "stolen", "swum", "sworn", "taken", "thrown", "torn",
        "woken", "worn", "written", "gotten",
    };

    /// <summary>
    /// Matches a run of text between an opening and a closing quote mark of any of the listed
    /// styles, with surrounding spaces left out of the captured group; the lazy match keeps two
    /// quoted words in one prompt as two matches.
    /// </summary>
    private static readonly Regex Quoted = new(
        "[«„“\"]\\s*([^«»„“”\"]+?)\\s*[»“”\"]",
        RegexOptions.CultureInvariant);

    /// <summary>
    /// A prompt asks for one word in a sentence: the word alone sits in quotes.
    /// Returns that word, or null unless exactly one quoted part is present.
    /// </summary>
    public static string? Term(string prompt)
    {
        if (string.IsNullOrEmpty(prompt))
        {
            return null;
        }

        var quoted = Quoted.Matches(prompt);
        // Two or more quoted parts make the asked word ambiguous, so only a single match yields a
        // term.
        return quoted.Count == 1 ? quoted[0].Groups[1].Value.Trim() : null;
    }

    /// <summary>
    /// The prompt with its quoted word blanked out, so prompts that differ only
    /// in that word share one shape.
    /// </summary>
    private static string? Shape(string prompt) =>
        Term(prompt) is { } ? Quoted.Replace(prompt, "«»") : null;

    public BankLinkMaker(
        BankSet set,
        string promptKey,
        bool shown = false,
        bool pastOnly = false)
    {
        ArgumentNullException.ThrowIfNull(set);
        _promptKey = promptKey;

        // Counts how many prompts share each shape; keys are compared by ordinal, so shapes
        // differing only in case count apart.
        var drills = new Dictionary<string, int>(StringComparer.Ordinal);
        if (!shown)
        {
            foreach (var probe in set.Items)
            {
                var shape = Shape(probe.Prompt);
                if (shape != null)
                {
                    drills[shape] = drills.TryGetValue(shape, out var count) ? count + 1 : 1;
                }
            }
        }

        foreach (var item in set.Items)
        {
            // Without shown words, only prompts whose shape repeats at least
            // three times are used.
            if (!shown && (Shape(item.Prompt) is not { } key || drills[key] < 3))
            {
                continue;
            }

            var term = shown ? item.Show : Term(item.Prompt);
            if (string.IsNullOrWhiteSpace(term) || string.IsNullOrWhiteSpace(item.Answer))
            {
                continue;
            }

            term = term.Trim();
            // A pair whose shown word already equals its answer, ignoring case and outer spaces,
            // would be a trivial card and is dropped.
            if (Same(term, item.Answer))
            {
                continue;
            }

            // Only the answer is checked against the participle list, so a shown word that is a
            // participle still passes.
            if (pastOnly && Participles.Contains(item.Answer.Trim()))
            {
                continue;
            }

            _pairs.Add((item, term));
        }

        // The highest phrase level among kept pairs; zero when nothing was kept, which gives
        // Levels its floor of one.
        _setLevels = _pairs.Count == 0 ? 0 : _pairs.Max(p => p.Item.Level);
    }

    private readonly string _promptKey;
    private readonly int _setLevels;

    private readonly List<(BankItem Item, string Shown)> _pairs = new();
    private readonly Queue<string> _recent = new(); // don't repeat a recent phrase

    /// <summary>False when the set is too thin to make a real match round.</summary>
    public bool Usable => _pairs.Count >= 12;

    /// <summary>Two levels for every phrase level in the set, at least one.</summary>
    public override int Levels => Math.Max(1, _setLevels * 2);

    public override LinkRound Make(int level, Random random)
    {
        // Clamps into 1..Levels, then maps two round levels onto each phrase level: levels 1 and 2
        // give phrase 1, levels 3 and 4 give phrase 2.
        level = Math.Max(1, Math.Min(Levels, level));
        var phraseLevel = (level + 1) / 2;
        // Pairs grow by one every two levels and cap at six: level 1 gives 3, level 4 gives 5,
        // level 6 and up give 6.
        var pairs = Math.Min(6, 3 + level / 2);
        var hardest = level == Levels;

        var candidates = new List<(BankItem Item, string Shown)>();
        // Walks from the current phrase level down to 1, so harder phrases come first and easier
        // ones fill in when the top tier is short.
        for (var phrase = phraseLevel; phrase >= 1; phrase--)
        {
            // Mix each tier up separately, then lead with the ones not seen
            // recently.
            var tier = _pairs.Where(p => p.Item.Level == phrase).ToList();
            LinkRound.Mix(tier, random);
            candidates.AddRange(tier.Where(p => !_recent.Contains(p.Shown)));
            candidates.AddRange(tier.Where(p => _recent.Contains(p.Shown)));
        }

        // Keep only pairs that are apart from every pair chosen before them:
        // no card may share a word (answer, shown phrase, or accepted
        // spelling) with another card.
        var chosen = new List<(BankItem Item, string Shown)>();
        foreach (var candidate in candidates)
        {
            // The hardest level asks for two extra cards beyond the pairs; those become decoys.
            if (chosen.Count == pairs + (hardest ? 2 : 0))
            {
                break;
            }

            if (chosen.All(p => Apart(p, candidate)))
            {
                chosen.Add(candidate);
            }
        }

        // Fewer apart candidates than pairs simply shrinks the round; decoys are only what lies
        // beyond take.
        var take = Math.Min(pairs, chosen.Count);
        var shownPairs = new List<(string Shown, string Answer)>();
        var reasons = new List<(string? Why, string[] Args)>();
        for (var i = 0; i < take; i++)
        {
            shownPairs.Add((chosen[i].Shown, chosen[i].Item.Answer.Trim()));
            reasons.Add((string.IsNullOrWhiteSpace(chosen[i].Item.Why) ? null : chosen[i].Item.Why, []));

            _recent.Enqueue(chosen[i].Shown);
        }

        // The recent list holds at most 18 phrases and fewer on small sets, eight fewer than the
        // pair count: 20 pairs keep 12, 8 or fewer keep none, so a small set is never left with
        // only recent phrases.
        while (_recent.Count > Math.Max(0, Math.Min(18, _pairs.Count - 8)))
        {
            _recent.Dequeue();
        }

        // Decoys carry answers alone; their shown phrases never appear, and they are not added to
        // the recent list.
        var decoys = chosen.Skip(take).Select(p => p.Item.Answer.Trim()).ToList();
        return LinkRound.Of(_promptKey, shownPairs, decoys, random, reasons);
    }

    /// <summary>
    /// The two cards' words (prompt, answer, and any accepted spellings) have no
    /// word in common.
    /// </summary>
    private static bool Apart((BankItem Item, string Shown) a, (BankItem Item, string Shown) b)
    {
        var forA = Words(a);
        var forB = Words(b);
        foreach (var left in forA)
        {
            foreach (var right in forB)
            {
                if (Same(left, right))
                {
                    return false;
                }
            }
        }

        return true;
    }

    private static List<string> Words((BankItem Item, string Shown) pair)
    {
        // Accepted spellings count too, so a decoy cannot match another card through an
        // alternative spelling.
        var words = new List<string> { pair.Shown, pair.Item.Answer };
        if (pair.Item.Accept is { } accept)
        {
            words.AddRange(accept);
        }

        return words;
    }

    private static bool Same(string? a, string? b) =>
        string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
}
