using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Spell;

/// <summary>
/// Words to spell, picked from the bank by level, holding back the words picked last.
/// </summary>
public sealed class SpellMaker
{
    /// <summary>
    /// Per-level tables, all as long as each other: Levels is taken from Extra.
    /// </summary>
    private static readonly int[] Extra = { 3, 4, 5, 6, 7, 8, 9, 10 };
    private static readonly int[] ExtraMixed = { 0, 0, 1, 1, 2, 2, 3, 4 };
    private static readonly int[] LivesAt = { 3, 3, 3, 3, 3, 2, 2, 2 };

    private readonly List<BankItem> _items;
    private readonly Queue<BankItem> _recent = new();
    private readonly string _language;
    private readonly char[] _alphabet;
    private readonly int _setLevels;
    private readonly bool _ordered;

    public SpellMaker(BankSet set, string language, bool ordered)
    {
        ArgumentNullException.ThrowIfNull(set);
        _language = language;
        _ordered = ordered;
        _items = new List<BankItem>();
        var letters = new List<char>();
        foreach (var item in set.Items)
        {
            var word = Words(item.Answer);
            if (word == null)
                continue;

            _items.Add(item);
            letters.AddRange(word.Where(char.IsLetter));
        }

        // The set's own letters, as often as they occur, are where the extra tray letters come from.
        _alphabet = letters.ToArray();
        _setLevels = _items.Count > 0 ? _items.Max(i => i.Level) : 0;
    }

    /// <summary>The last level.</summary>
    public int Levels => Extra.Length;

    /// <summary>
    /// Whether there are enough words to play: at least 20 in the bank, at least 12
    /// distinct letters in the alphabet and at least 4 words on the first level.
    /// </summary>
    public bool Usable => _items.Count >= 20
                          && _alphabet.Distinct().Count() >= 12
                          && _items.Count(i => i.Level == 1) >= 4;

    /// <summary>
    /// The answer upper-cased for the language, or null unless it is up to three words of
    /// at most ten characters each, starting and ending with a letter, with 3 to 14 letters.
    /// </summary>
    public string? Words(string answer)
    {
        if (string.IsNullOrWhiteSpace(answer))
            return null;

        // FormC joins letters and accents into single characters so each counts as one letter.
        var parts = answer.Trim().Normalize(NormalizationForm.FormC).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        if (parts.Length > 3)
            return null;

        var upper = Search.SearchMaker.Upper(string.Join(" ", parts), _language);
        var letters = 0;

        foreach (var word in upper.Split(' '))
        {
            // Each word must start and end with a letter, so signs may sit only inside a word.
            if (word.Length > 10 || !char.IsLetter(word[0]) || !char.IsLetter(word[^1]))
                return null;

            foreach (var c in word)
            {
                if (SpellRound.Signs.IndexOf(c) >= 0)
                    continue;

                // Surrogates are refused, so every letter is a single char.
                if (!char.IsLetter(c) || char.IsSurrogate(c))
                    return null;

                letters++;
            }
        }

        // "ROCK-N-ROLL" counts 9 letters; the signs are not counted.
        return letters is >= 3 and <= 14 ? upper : null;
    }

    /// <summary>One word at the given level.</summary>
    public SpellRound Make(int level, Random random)
    {
        level = Math.Max(1, Math.Min(Levels, level));
        // The bank level in proportion to the spelling level, rounded up, as the word search does.
        var bank = Pick(Math.Max(1, (level * _setLevels + Levels - 1) / Levels), random);
        var answer = Words(bank.Answer)!;
        var round = new SpellRound
        {
            Prompt = bank.Prompt, Show = bank.Show, Stripes = bank.Stripes, Answer = answer,
            Ordered = _ordered, Lives = LivesAt[level - 1], Why = bank.Why,
        };
        if (bank.Colors != null)
            round.Colors.AddRange(bank.Colors);

        // In order every letter has a tile of its own; in any order one tile fills every place
        // that letter has.
        var tray = _ordered ? round.Letters.ToList() : round.Letters.Distinct().ToList();
        // Extra letters the answer does not have, drawn by how often the set uses them.
        var extra = (_ordered ? ExtraMixed : Extra)[level - 1];
        for (var tries = 0; tries < 400 && extra > 0; tries++)
        {
            var letter = _alphabet[random.Next(_alphabet.Length)];
            if (answer.IndexOf(letter) >= 0 || tray.Contains(letter))
                continue;

            tray.Add(letter);
            extra--;
        }

        for (var i = tray.Count - 1; i > 0; i--)
        {
            var j = random.Next(i + 1);
            (tray[i], tray[j]) = (tray[j], tray[i]);
        }

        round.Tray = tray.ToArray();
        return round;
    }

    private BankItem Pick(int level, Random random)
    {
        // The nearest level at or below this one that has words; the whole bank if none has.
        var pool = new List<BankItem>();

        // Levels above the bank's top level fall back to that top level.
        for (var l = Math.Min(level, _setLevels); pool.Count == 0 && l >= 1; l--)
            pool = _items.FindAll(i => i.Level == l);

        if (pool.Count == 0)
            pool = _items;

        var fresh = pool.FindAll(i => !_recent.Contains(i));
        var chosen = fresh.Count > 0 ? fresh : pool;
        var picked = chosen[random.Next(chosen.Count)];

        // Recent picks are held back: at most eight, and fewer than the pool holds.
        _recent.Enqueue(picked);
        // A pool of 3 words holds back 2, so one is always fresh; a pool of 1 still keeps one in
        // the queue.
        while (_recent.Count > Math.Max(1, Math.Min(8, pool.Count - 1)))
            _recent.Dequeue();

        return picked;
    }
}
