using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Questions.Makers;

/// <summary>Splits Spanish words into syllables by the rules every schooling learns: weak
/// vowels with strong ones make one, accented weak vowels make two, inseparable clusters stay.</summary>
public static class SpanishSyllables
{
    /// <summary>
    /// í and ú stand with the strong vowels because an accent on a weak vowel breaks it away as a
    /// hiatus.
    /// </summary>
    const string Strong = "aeoáéóíú";
    const string Weak = "iuüy";
    const string Accented = "áéíóú";

    public static List<string> Split(string word)
    {
        // Lower case changes no letter count, so AsWritten can cut the original word by the same
        // lengths.
        string text = word.ToLowerInvariant();
        var units = Units(text);
        int prefixBoundary = PrefixBoundary(text, units);
        // Runs of vowels make one group unless they form a hiatus or a prefix ends between them.
        var groups = new List<(int from, int to)>();
        for (int i = 0; i < units.Count; i++)
        {
            if (!units[i].vowel) continue;
            int start = i;
            while (true)
            {
                // A group never grows across a prefix boundary, so sub·ur·bio keeps the b with
                // sub.
                while (i + 1 < units.Count && i + 1 != prefixBoundary && units[i + 1].vowel
                    && !Hiatus(units[i].text[0], units[i + 1].text[0])) i++;
                // A silent h inside a diphthong does not break it; the group goes on past it.
                if (!SilentHInDiphthong(units, i) || i + 1 == prefixBoundary || i + 2 == prefixBoundary) break;
                // Skips the h and the vowel after it, so the group goes on from that vowel.
                i += 2;
            }
            groups.Add((start, i));
        }
        // Without a vowel the word comes back whole as its single syllable.
        if (groups.Count == 0) return [word];                       // no vowel at all: psst
        // What stands between two vowel groups decides where the break falls.
        var pieces = new List<string>();
        int taken = 0;
        for (int g = 0; g < groups.Count - 1; g++)
        {
            int gap = groups[g + 1].from - groups[g].to - 1;
            int left = groups[g].to + 1;
            int cut = gap switch
            {
                0 => groups[g + 1].from,                                    // two vowels: syllable division
                1 => left,
                2 => Inseparable(units[left].text, units[left + 1].text) ? left : left + 1,   // bl, pr, cl, dr, gr…
                3 => Inseparable(units[left + 1].text, units[left + 2].text) ? left + 1 : left + 2,
                _ => left + 2,
            };
            // A prefix boundary between two groups overrides the consonant rule.
            if (prefixBoundary > groups[g].to && prefixBoundary <= groups[g + 1].from) cut = prefixBoundary;
            pieces.Add(Join(units, taken, cut));
            taken = cut;
        }
        pieces.Add(Join(units, taken, units.Count));
        return AsWritten(word, pieces);
    }

    /// <summary>The syllable that takes the stress, 0 based, read off the written word.</summary>
    public static int Stressed(IReadOnlyList<string> syllables)
    {
        for (int i = 0; i < syllables.Count; i++)
        {
            string syllable = syllables[i];
            foreach (char c in syllable)
                if (Accented.IndexOf(char.ToLowerInvariant(c)) >= 0) return i;
        }
        if (syllables.Count == 1) return 0;
        // No written accent: words ending in a vowel, n or s stress the next to last syllable,
        // others the last.
        char last = char.ToLowerInvariant(syllables[^1][^1]);
        return "aeiouns".IndexOf(last) >= 0 ? syllables.Count - 2 : syllables.Count - 1;
    }

    /// <summary>The letters, with ch, ll, rr, qu and gu read as the single sound they are,
    /// and y counted as a vowel when no vowel follows it, never at the start of the word.</summary>
    static List<(string text, bool vowel)> Units(string text)
    {
        var units = new List<(string, bool)>();
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            char next = i + 1 < text.Length ? text[i + 1] : '\0';
            char after = i + 2 < text.Length ? text[i + 2] : '\0';
            if (c == 'c' && next == 'h' || c == 'l' && next == 'l' || c == 'r' && next == 'r')
            { units.Add((text.Substring(i, 2), false)); i++; continue; }
            if ((c == 'q' || c == 'g') && next == 'u' && "eiéí".IndexOf(after) >= 0)   // que, gui: the u is silent
            { units.Add((text.Substring(i, 2), false)); i++; continue; }
            if (c == 'y')
            {
                // A y before no vowel, and never first in the word, counts as a vowel: rey, but yo
                // keeps it a consonant.
                bool vowel = next == 0 || !IsVowelLetter(next);                        // rey: y closes as a vowel
                units.Add(("y", vowel && i > 0));
            }
            else units.Add((c.ToString(), IsVowelLetter(c)));
        }
        return units;
    }

    /// <summary>A silent h between a vowel and an i or u that joins it in one group,
    /// as long as no further vowel follows.</summary>
    static bool SilentHInDiphthong(List<(string text, bool vowel)> units, int i)
    {
        if (i + 2 >= units.Count || units[i + 1].text != "h" || !units[i + 2].vowel) return false;
        char first = units[i].text[0], second = units[i + 2].text[0];
        return (second is 'i' or 'u') && !(i + 3 < units.Count && units[i + 3].vowel) && !Hiatus(first, second);
    }

    /// <summary>Where a known prefix ends, so the break falls after it: sub·ra·yar, not
    /// su·bra·yar. The split counts letters; -1 when no prefix matches.</summary>
    static int PrefixBoundary(string text, List<(string text, bool vowel)> units)
    {
        foreach (var (prefix, split) in Prefixed)
        {
            if (!text.StartsWith(prefix, StringComparison.Ordinal)) continue;
            int count = 0;
            for (int boundary = 0; boundary < units.Count; boundary++)
            {
                // Turns a letter count into a unit index, since ch, ll, rr, qu and gu take one
                // unit for two letters.
                if (count == split) return boundary;
                count += units[boundary].text.Length;
            }
        }
        return -1;
    }

    static readonly (string prefix, int split)[] Prefixed =
    [
        ("subray", 3), ("subrog", 3), ("subreg", 3), ("suburb", 3), ("subacu", 3), ("subest", 3),
        ("inút" , 2), ("inutil", 2), ("inexact", 2),
        ("desampar", 3), ("desarm", 3), ("desorden", 3),
        ("transatl", 5), ("superestr", 5)
    ];

    /// <summary>The pieces in the word's own letters, capitals included, since they were
    /// found on the word in lower case.</summary>
    static List<string> AsWritten(string word, List<string> syllables)
    {
        var written = new List<string>(syllables.Count);
        int at = 0;
        foreach (string syllable in syllables)
        {
            written.Add(word.Substring(at, syllable.Length));
            at += syllable.Length;
        }
        return written;
    }

    static bool IsVowelLetter(char c) => Strong.IndexOf(c) >= 0 || "iuü".IndexOf(c) >= 0;
    static bool Hiatus(char a, char b)
    {
        bool strongA = Strong.IndexOf(a) >= 0, strongB = Strong.IndexOf(b) >= 0;
        if (strongA && strongB) return true;
        if ((a is 'í' or 'ú') || (b is 'í' or 'ú')) return true;
        return false;
    }

    static bool Inseparable(string first, string second)
        => second is "l" or "r" && first is "p" or "b" or "c" or "g" or "f" or "d" or "t" or "k"
           && !(first == "t" && second == "l") && !(first == "d" && second == "l");

    static string Join(List<(string text, bool vowel)> units, int from, int to)
    {
        var text = new System.Text.StringBuilder();
        for (int i = from; i < to; i++) text.Append(units[i].text);
        return text.ToString();
    }
}
