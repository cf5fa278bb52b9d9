/*
 * Builds a pool of clauses and distinct lower-case words from the given passages, then runs steps
 * where a group of words is flashed briefly and the player picks it from up to four options. The
 * constructor splits passages and collects vocabulary; Initialize reads the setup and ResetGame
 * builds the level finder and the first question. StartGame and Tick then drive Ready, Flash and
 * Answer; Choose moves to Right or Wrong, and Tick, once that pause ends, either builds the next
 * question or finishes. Options are the shown group, a neighbour swap, look-alike substitutions
 * and scrambled letters, shuffled together. All randomness comes from one Random seeded by the
 * setup.
 */
namespace DralaRia.MiniGames.Games;

using System;
using System.Collections.Generic;
using System.Text;
using DralaRia.MiniGames.Runtime;

/// <summary>Word Flash — see the letters, keep them in order and choose the same group.</summary>
public sealed class WordFlashGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake {
    public const string Kind = "word_flash";
    /// <summary>
    /// Waiting holds until StartGame; Answer and Waiting have zero length, so Tick never leaves
    /// them by itself, and Done is set only by Finish.
    /// </summary>
    public enum Phase { Waiting, Ready, Flash, Answer, Right, Wrong, Done }
    /// <summary>What kind of trap an option is.</summary>
    public enum OptionKind { Shown, SimilarWord, Order }

    /// <summary>
    /// Indexed by level minus one, so level 9 flashes a group of 5 words.
    /// </summary>
    static readonly int[] GroupSizes = { 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 5, 6, 6, 7, 7, 8, 8, 9, 9, 10 };
    /// <summary>
    /// Base flash time per level in milliseconds before scale and pressure; level 9 gives 240 ms.
    /// </summary>
    static readonly int[] FlashMs = { 900, 700, 700, 550, 550, 420, 400, 300, 240, 150, 120, 120, 100, 100, 80, 80, 60, 50, 40, 30 };
    public const int MaxLevel = 20;
    public const int OptionCount = 4;
    public const double ReadySeconds = 0.8;
    const double RightPause = 0.7;
    /// <summary>A wrong group keeps its word-by-word review on screen (2400 ms).</summary>
    const double WrongPause = 2.4;
    /// <summary>
    /// One sixtieth of a second, handed to Squeeze.Seconds as its last argument.
    /// </summary>
    public const double MinFlashSeconds = 1.0 / 60;

    /// <summary>
    /// Trimmed from both ends of each token; ClauseEnds is tested against the token's raw last
    /// character, so "word," closes a clause.
    /// </summary>
    const string Punctuation = "¿¡.,;:!?\"'«»()[]—–-…“”‘’";
    const string ClauseEnds = ".,;:!?…";

    /// <summary>
    /// Null until Initialize; ResetGame refuses to run without it.
    /// </summary>
    MiniGameSetup? _setup;
    /// <summary>
    /// Clauses keep their original case and feed PickRun with runs of neighbouring words.
    /// </summary>
    readonly List<List<string>> _clauses = new();
    /// <summary>
    /// Distinct words in first-seen order; the look-alike search and single-word picks draw from
    /// it.
    /// </summary>
    readonly List<string> _vocabulary = new();
    readonly List<string> _singles = new();
    /// <summary>
    /// Cache keyed by the lower-cased word; the vocabulary never changes after construction, so
    /// entries stay valid across resets.
    /// </summary>
    readonly Dictionary<string, List<string>> _lookAlikes = new(StringComparer.Ordinal);
    /// <summary>
    /// Groups already asked since the last ResetGame, compared without case.
    /// </summary>
    readonly HashSet<string> _used = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// _options and _kinds are parallel: the kind at an index describes the option at the same
    /// index.
    /// </summary>
    readonly List<string> _options = new();
    readonly List<OptionKind> _kinds = new();
    readonly List<string> _errorTypes = new();
    Random _random = new();
    /// <summary>
    /// Placeholder only; ResetGame replaces it with one built from the setup.
    /// </summary>
    LimitFinder _finder = new(1, MaxLevel, 1, 10, 5, 3, 1);
    int _passCorrect;
    int _maxLevel;
    double _flashScale = 1;
    string? _whyKey;

    /// <summary>Localisation arguments for the review key; the group is the first of them.</summary>
    public string[] WhyArgs { get; private set; } = Array.Empty<string>();
    /// <summary>Chosen option index; -1 until one is chosen.</summary>
    public int Chosen { get; private set; } = -1;

    /// <summary>
    /// Fills _clauses and _vocabulary in one pass, then keeps as singles the words fit for the
    /// one-word levels.
    /// </summary>
    public WordFlashGame(IEnumerable<string> passages) {
        if (passages is null) throw new ArgumentNullException(nameof(passages));
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var passage in passages) {
            if (string.IsNullOrWhiteSpace(passage)) continue;
            foreach (var clause in Clauses(passage)) {
                _clauses.Add(clause);
                foreach (var word in clause) {
                    // Only words of two or more characters that are already lower case and all
                    // letters enter the vocabulary, so "rain" is kept but "Rain" and "don't" are
                    // not.
                    if (word.Length < 2 || word != word.ToLowerInvariant() || !AllLetters(word)) continue;
                    if (seen.Add(word)) _vocabulary.Add(word);
                }
            }
        }
        // Fewer than eight distinct words leaves too little to build options from, so construction
        // fails here.
        if (_vocabulary.Count < 8) throw new ArgumentException("The flash game needs texts with at least eight different words.", nameof(passages));
        foreach (var word in _vocabulary) {
            // Each LookAlikes call here also fills the cache that later questions read.
            if (word.Length >= FinderWordMinimum && word.Length <= FinderWordMaximum && LookAlikes(word).Count >= FinderSupply) _singles.Add(word);
        }
    }

    /// <summary>Single words offered to the finder: four to eight letters, each with plenty of similar words to tempt with.</summary>
    const int FinderWordMinimum = 4;
    const int FinderWordMaximum = 8;
    /// <summary>A finder word needs at least this many look-alikes.</summary>
    const int FinderSupply = 3;

    public MiniGameState State { get; private set; } = MiniGameState.Ready;
    public bool Passed { get; private set; }
    public Phase Current { get; private set; } = Phase.Waiting;
    /// <summary>Only the wrong-answer review can be abbreviated.</summary>
    public bool ShowingAnswer => State == MiniGameState.Playing && Current == Phase.Wrong;
    /// <summary>
    /// Does not advance by itself: it raises PhaseTime to the pause length, and the next Tick with
    /// positive seconds moves on.
    /// </summary>
    public void EndAnswerPause() { if (ShowingAnswer) PhaseTime = System.Math.Max(PhaseTime, LengthOf(Current)); }
    public string? WhyKey => Current == Phase.Wrong ? _whyKey : null;
    /// <summary>The group that disappears before the options are shown.</summary>
    public string Group { get; private set; }
    public int GroupSize { get; private set; }
    /// <summary>How long the group stays before it disappears, in seconds.</summary>
    public double FlashSeconds { get; private set; }
    public double PhaseTime { get; private set; }
    public double PhaseLength => LengthOf(Current);
    public IReadOnlyList<string> Options => _options;
    public IReadOnlyList<OptionKind> OptionKinds => _kinds;
    public int Answer { get; private set; }
    public int Selected { get; private set; }
    /// <summary>
    /// One-based for display and capped at the total, so it stays on the last step once the finder
    /// is done.
    /// </summary>
    public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);
    public int Steps => _finder.TotalSteps;
    public int StepsAnswered => _finder.Step;
    public int CorrectSteps => _finder.Correct;
    public int PassCorrect => _passCorrect;
    public int Level => _finder.Level;
    public int Pressure => _finder.Pressure;
    public int VocabularySize => _vocabulary.Count;
    public int SingleWordCount => _singles.Count;

    public void Initialize(MiniGameSetup setup) {
        _setup = setup ?? throw new ArgumentNullException(nameof(setup));
        _random = new Random(setup.Seed);
        // The setup bounds maxLevel between 1 and MaxLevel; flashScale is clamped here to 0.5
        // through 3.
        _maxLevel = setup.GetInt("maxLevel", MaxLevel, 1, MaxLevel);
        _flashScale = Math.Max(0.5, Math.Min(3, setup.Get("flashScale", 1.0)));
        ResetGame();
    }

    public void ResetGame() {
        if (_setup is null) throw new InvalidOperationException("Initialize the game first.");
        int steps = _setup.GetInt("steps", 10, 1, 100);
        // Capped at the step count so a pass stays reachable: 3 steps with passCorrect 5 needs 3.
        _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
        // A fresh finder per reset, with the start level bounded by the configured maximum.
        _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel, _setup.GetInt("startLevel", 1, 1, _maxLevel),
            steps,
            _setup.GetInt("searchSteps", 5, 0, 100), _setup.GetInt("pushEvery", 3, 2, 100), _setup.GetInt("searchStep", 1, 1, 10));
        State = MiniGameState.Ready;
        Passed = false;
        Current = Phase.Waiting;
        PhaseTime = 0;
        _used.Clear();
        _errorTypes.Clear();
        // Builds the first question while still Waiting, so Group and Options exist before
        // StartGame.
        NewQuestion();
    }

    /// <summary>
    /// Clamps the level first, so level 0 reads the first entry and level 25 the last.
    /// </summary>
    public static int GroupSizeFor(int level) => GroupSizes[Math.Max(1, Math.Min(MaxLevel, level)) - 1];
    public static int FlashMillisecondsFor(int level) => FlashMs[Math.Max(1, Math.Min(MaxLevel, level)) - 1];

    /// <summary>
    /// Level 3 with scale 2 gives 700 / 1000 * 2 = 1.4 seconds before the pressure squeeze.
    /// </summary>
    public static double FlashSecondsFor(int level, int pressure, double scale = 1)
        => Squeeze.Seconds(FlashMillisecondsFor(level) / 1000.0 * scale, pressure, MinFlashSeconds);

    /// <summary>
    /// Works only from Ready; after Finish a ResetGame is needed first.
    /// </summary>
    public void StartGame() {
        if (State != MiniGameState.Ready) return;
        State = MiniGameState.Playing;
        Enter(Phase.Ready);
    }
    public void PauseGame() { if (State == MiniGameState.Playing) State = MiniGameState.Paused; }
    public void ResumeGame() { if (State == MiniGameState.Paused) State = MiniGameState.Playing; }

    /// <summary>
    /// Any unfinished game ends as a fail.
    /// </summary>
    public void Abandon() {
        if (State == MiniGameState.Finished) return;
        Finish(passed: false);
    }

    /// <summary>
    /// Leftover time carries into the next phase, and the guard caps transitions per call at eight.
    /// With Ready at 0.8 s and a 1.0 s tick, Flash starts at 0.2 s; if Flash is only 0.15 s the
    /// same tick reaches Answer.
    /// </summary>
    public void Tick(double seconds) {
        if (State != MiniGameState.Playing || seconds <= 0) return;
        PhaseTime += seconds;
        for (int guard = 0; guard < 8 && State == MiniGameState.Playing; guard++) {
            double length = LengthOf(Current);
            if (length <= 0 || PhaseTime < length) return;
            double rest = PhaseTime - length;
            switch (Current) {
                case Phase.Ready: Enter(Phase.Flash); break;
                // Returns at once because Answer waits for Choose; time left over from the flash
                // is dropped.
                case Phase.Flash: Enter(Phase.Answer); return;
                case Phase.Right:
                case Phase.Wrong:
                    // After the last step's pause the game passes when correct answers reach the
                    // pass count.
                    if (_finder.IsDone) { Finish(_finder.Correct >= _passCorrect); return; }
                    NewQuestion();
                    Enter(Phase.Ready);
                    break;
                default: return;
            }
            // Restores the overflow that Enter reset to zero.
            PhaseTime = rest;
        }
    }

    public void MoveSelection(int step) {
        if (State != MiniGameState.Playing || Current != Phase.Answer || step == 0) return;
        int count = _options.Count;
        // Wraps both ways: with 4 options, 0 moved by -1 becomes 3.
        Selected = (((Selected + step) % count) + count) % count;
    }

    /// <summary><c>null</c> if no answer is being taken; otherwise whether the chosen group was the shown one.</summary>
    public bool? ChooseSelected() => Choose(Selected);

    /// <summary>
    /// Returns null outside the answer phase or for a bad index; the move to Right or Wrong stops a
    /// second choice from being recorded.
    /// </summary>
    public bool? Choose(int index) {
        if (State != MiniGameState.Playing || Current != Phase.Answer || index < 0 || index >= _options.Count) return null;
        Selected = index;
        Chosen = index;
        bool correct = index == Answer;
        _finder.Record(correct);
        // Only wrong picks are logged, by the trap's kind, and Explain prepares the review text.
        if (!correct) { _errorTypes.Add(_kinds[index] == OptionKind.Order ? "word_flash.order" : "word_flash.similar_word"); Explain(_options[index]); }
        Enter(correct ? Phase.Right : Phase.Wrong);
        return correct;
    }

    /// <summary>
    /// Accuracy is correct over answered steps, so 7 of 10 gives 0.7 and 3 mistakes; the limit
    /// share is -1 before any step.
    /// </summary>
    public MiniGameScore GetScore() {
        int steps = _finder.Step;
        return new MiniGameScore(steps == 0 ? 0 : (double)_finder.Correct / steps, steps - _finder.Correct, 0, 0,
            _errorTypes.ToArray(), steps > 0 ? _finder.LimitShare : -1);
    }

    /// <summary>Vocabulary words nearest in letters and first letter, one or two edits away.</summary>
    public IReadOnlyList<string> LookAlikes(string word) {
        word = word.ToLowerInvariant();
        if (_lookAlikes.TryGetValue(word, out var cached)) return cached;
        var ranked = new List<(string Word, int Score)>();
        int reach = word.Length <= 4 ? 1 : 2;
        foreach (var other in _vocabulary) {
            if (other == word || Math.Abs(other.Length - word.Length) > 1) continue;
            int distance = Distance(word, other);
            if (distance > reach) continue;
            ranked.Add((other, distance * 2 + (other[0] == word[0] ? 0 : 1)));
        }
        ranked.Sort((a, b) => a.Score != b.Score ? a.Score.CompareTo(b.Score) : string.CompareOrdinal(a.Word, b.Word));
        var result = new List<string>();
        foreach (var item in ranked) result.Add(item.Word);
        _lookAlikes[word] = result;
        return result;
    }

    /// <summary>
    /// Waiting, Answer and Done get zero, which Tick treats as waiting for outside input.
    /// </summary>
    double LengthOf(Phase phase) => phase switch {
        Phase.Ready => ReadySeconds,
        Phase.Flash => FlashSeconds,
        Phase.Right => RightPause,
        Phase.Wrong => WrongPause,
        _ => 0,
    };

    void Enter(Phase phase) { Current = phase; PhaseTime = 0; }

    /// <summary>
    /// Reads level and pressure from the finder, picks an unused group, builds traps around it,
    /// then shuffles.
    /// </summary>
    void NewQuestion() {
        int level = _finder.Level;
        GroupSize = GroupSizeFor(level);
        FlashSeconds = FlashSecondsFor(level, _finder.Pressure, _flashScale);

        _options.Clear();
        _kinds.Clear();
        List<string> group = null!;
        // After 30 tries the last pick is used even if it was asked before.
        for (int attempt = 0; attempt < 30; attempt++) {
            group = GroupSize == 1 ? new List<string> { PickSingle(level) } : PickRun(GroupSize);
            if (!_used.Contains(Join(group))) break;
        }
        Group = Join(group);
        _used.Add(Group);
        // Added first into an empty list, so the shown group is never rejected.
        Add(Group, OptionKind.Shown);

        /// <summary>A single word is shown among its look-alikes.</summary>
        if (group.Count == 1) {
            // Copied because the cached list is shared; the five nearest are kept, and Add's cap
            // of four lets at most three through.
            var others = new List<string>(LookAlikes(group[0]));
            if (others.Count > 5) others.RemoveRange(5, others.Count - 5);
            Shuffle(others);
            foreach (var other in others) Add(MatchCase(group[0], other), OptionKind.SimilarWord);
        } else {
            var swappable = new List<int>();
            // Equal neighbours are skipped because swapping them would give back the shown group.
            for (int i = 0; i + 1 < group.Count; i++) if (!string.Equals(group[i], group[i + 1], StringComparison.OrdinalIgnoreCase)) swappable.Add(i);
            if (swappable.Count > 0) {
                int at = swappable[_random.Next(swappable.Count)];
                var words = new List<string>(group);
                words[at] = group[at + 1];
                words[at + 1] = group[at];
                /// <summary>Losing a capital is a letter slip, not a word order.</summary>
                if (at == 0 && char.IsUpper(group[0][0]) && char.IsLower(group[1][0])) {
                    // "The cat" swapped at the front becomes "Cat the", not "cat The".
                    words[0] = MatchCase(group[0], group[1]);
                    words[1] = char.ToLowerInvariant(group[0][0]) + group[0][1..];
                }
                Add(Join(words), OptionKind.Order);
            }
            var spots = new List<int>();
            for (int i = 0; i < group.Count; i++) spots.Add(i);
            Shuffle(spots);
            // Two passes over shuffled positions, each replacing one word with one of its three
            // nearest look-alikes; Add drops duplicates, and the second pass gives another random
            // pick.
            for (int pass = 0; pass < 2 && _options.Count < OptionCount; pass++) {
                foreach (int at in spots) {
                    if (_options.Count >= OptionCount) break;
                    var alikes = LookAlikes(group[at]);
                    if (alikes.Count == 0) continue;
                    int window = Math.Min(alikes.Count, 3);
                    var words = new List<string>(group);
                    words[at] = MatchCase(group[at], alikes[_random.Next(window)]);
                    Add(Join(words), OptionKind.SimilarWord);
                }
            }
        }
        /// <summary>Single words often have too few similar options; scrambled letters fill the rest.</summary>
        for (int attempt = 0; _options.Count < OptionCount && attempt < 50; attempt++) {
            // One random word is scrambled per try; after 50 tries fewer than four options may
            // remain.
            var words = new List<string>(group);
            int at = _random.Next(words.Count);
            words[at] = Scramble(words[at]);
            Add(Join(words), OptionKind.SimilarWord);
        }

        // Shuffles indices rather than the lists so options and kinds stay aligned.
        var order = new List<int>();
        for (int i = 0; i < _options.Count; i++) order.Add(i);
        Shuffle(order);
        var options = new List<string>(_options);
        var kinds = new List<OptionKind>(_kinds);
        _options.Clear();
        _kinds.Clear();
        foreach (int at in order) { _options.Add(options[at]); _kinds.Add(kinds[at]); }
        // The shown group's new position becomes the correct answer.
        Answer = _kinds.IndexOf(OptionKind.Shown);
        Selected = 0;
        Chosen = -1;
    }

    /// <summary>Say what the chosen group did to the shown one: swapped two words, or mixed up letters.</summary>
    void Explain(string chosen) {
        var shown = Group.Split(' ');
        var found = chosen.Split(' ');
        _whyKey = "q.why.word_flash.shown";
        WhyArgs = new[] { Group };
        if (shown.Length != found.Length) return;
        int first = -1;
        for (int i = 0; i < shown.Length; i++) if (!string.Equals(shown[i], found[i], StringComparison.OrdinalIgnoreCase)) { first = i; break; }
        if (first < 0) return;
        if (first + 1 < shown.Length && string.Equals(shown[first], found[first + 1], StringComparison.OrdinalIgnoreCase)
            && string.Equals(shown[first + 1], found[first], StringComparison.OrdinalIgnoreCase)) {
            _whyKey = "q.why.word_flash.order";
            WhyArgs = new[] { Group, shown[first], shown[first + 1] };
        } else {
            _whyKey = shown.Length == 1 ? "q.why.word_flash.word" : "q.why.word_flash.similar";
            WhyArgs = new[] { Group, shown[first], found[first] };
        }
    }

    /// <summary>
    /// Enforces the cap of four and drops any option equal to an existing one regardless of case.
    /// </summary>
    void Add(string option, OptionKind kind) {
        if (_options.Count >= OptionCount) return;
        foreach (var other in _options) if (string.Equals(other, option, StringComparison.OrdinalIgnoreCase)) return;
        _options.Add(option);
        _kinds.Add(kind);
    }

    /// <summary>
    /// Level 1 prefers words of up to five letters and higher levels six or more; when none is
    /// unused it falls back to any unused word, then to any word.
    /// </summary>
    string PickSingle(int level) {
        var pool = _singles.Count > 0 ? _singles : _vocabulary;
        var fitting = new List<string>();
        foreach (var word in pool) if ((level <= 1 ? word.Length <= 5 : word.Length >= 6) && !_used.Contains(word)) fitting.Add(word);
        if (fitting.Count == 0) foreach (var word in pool) if (!_used.Contains(word)) fitting.Add(word);
        if (fitting.Count == 0) fitting.AddRange(pool);
        return fitting[_random.Next(fitting.Count)];
    }

    /// <summary>
    /// Picks a clause with enough words, else the longest, so a 5-word request from 3-word clauses
    /// gives a 3-word group; the run is a contiguous slice.
    /// </summary>
    List<string> PickRun(int size) {
        var fitting = new List<List<string>>();
        var longest = _clauses[0];
        foreach (var clause in _clauses) {
            if (clause.Count >= size) fitting.Add(clause);
            if (clause.Count > longest.Count) longest = clause;
        }
        var pool = fitting.Count > 0 ? fitting[_random.Next(fitting.Count)] : longest;
        int take = Math.Min(size, pool.Count);
        int start = _random.Next(pool.Count - take + 1);
        return pool.GetRange(start, take);
    }

    /// <summary>Splits a text into clauses of words trimmed of punctuation.</summary>
    static IEnumerable<List<string>> Clauses(string text) {
        var words = new List<string>();
        foreach (var token in text.Split(new[] { ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries)) {
            var word = token.Trim(Punctuation.ToCharArray());
            if (word.Length > 0) words.Add(word);
            char stop = token.Length > 0 ? token[^1] : ' ';
            if (ClauseEnds.IndexOf(stop) >= 0 && words.Count > 0) { yield return words; words = new List<string>(); }
        }
        if (words.Count > 0) yield return words;
    }

    static bool AllLetters(string word) {
        foreach (char ch in word) if (!char.IsLetter(ch)) return false;
        return true;
    }

    static string Join(List<string> words) => string.Join(" ", words);

    /// <summary>A look-alike found in the vocabulary is all lower case; a shown word opens with one.</summary>
    static string MatchCase(string model, string word) {
        if (string.IsNullOrEmpty(model) || string.IsNullOrEmpty(word) || !char.IsUpper(model[0])) return word;
        return char.ToUpperInvariant(word[0]) + word[1..];
    }

    /// <summary>Swap two neighbouring inner letters, else switch a vowel for another.</summary>
    string Scramble(string word) {
        if (word.Length >= 4) {
            var pairs = new List<int>();
            for (int i = 1; i + 2 < word.Length; i++) if (char.ToLowerInvariant(word[i]) != char.ToLowerInvariant(word[i + 1])) pairs.Add(i);
            if (pairs.Count > 0) {
                int i = pairs[_random.Next(pairs.Count)];
                var swapped = word.ToCharArray();
                (swapped[i], swapped[i + 1]) = (swapped[i + 1], swapped[i]);
                return new string(swapped);
            }
        }
        var chars = new StringBuilder(word);
        var vowels = new List<int>();
        for (int i = 0; i < word.Length; i++) if ("aeiou".IndexOf(char.ToLowerInvariant(word[i])) >= 0) vowels.Add(i);
        if (vowels.Count == 0) return word + "s";
        int at = vowels[_random.Next(vowels.Count)];
        int used = "aeiou".IndexOf(char.ToLowerInvariant(word[at]));
        // An offset of 1 to 4 modulo 5 never lands on the vowel already there.
        char other = "aeiou"[(used + 1 + _random.Next("aeiou".Length - 1)) % "aeiou".Length];
        chars[at] = char.IsUpper(word[at]) ? char.ToUpperInvariant(other) : other;
        return chars.ToString();
    }

    /// <summary>Damerau-Levenshtein: a transposed pair is one slip, not two.</summary>
    static int Distance(string a, string b) {
        var table = new int[a.Length + 1, b.Length + 1];
        for (int i = 0; i <= a.Length; i++) table[i, 0] = i;
        for (int j = 0; j <= b.Length; j++) table[0, j] = j;
        for (int i = 1; i <= a.Length; i++) {
            for (int j = 1; j <= b.Length; j++) {
                int cost = a[i - 1] == b[j - 1] ? 0 : 1;
                table[i, j] = Math.Min(Math.Min(table[i - 1, j] + 1, table[i, j - 1] + 1), table[i - 1, j - 1] + cost);
                if (i > 1 && j > 1 && a[i - 1] == b[j - 2] && a[i - 2] == b[j - 1]) table[i, j] = Math.Min(table[i, j], table[i - 2, j - 2] + 1);
            }
        }
        return table[a.Length, b.Length];
    }

    /// <summary>
    /// Fisher-Yates in place, drawing from the game's seeded Random.
    /// </summary>
    void Shuffle<T>(List<T> list) {
        for (int i = list.Count - 1; i > 0; i--) {
            int j = _random.Next(i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
    }

    /// <summary>
    /// Sets the result before Finished so readers seeing Finished also see Passed.
    /// </summary>
    void Finish(bool passed) { Passed = passed; State = MiniGameState.Finished; Current = Phase.Done; }
}
