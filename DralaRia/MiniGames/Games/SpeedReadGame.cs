using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Games
{
    /// <summary>
    /// Speed reading with comprehension checked afterwards.
    /// 
    /// The game shows a short text without stopping - phrase by phrase, the
    /// number of words in a phrase set by the level and the time per phrase set
    /// by the words per minute - and only then asks questions about what was
    /// read. A step counts as right only when every question of its text is
    /// answered right.
    /// </summary>
    public sealed class SpeedReadGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
    {
        public enum Phase { Waiting, Ready, Reading, Asking, Checked, Right, Wrong, Done }

        public const string Kind = "speed_reading";

        /// <summary>
        /// Words per minute per level, from 150 at level 1 up to 2400 at the
        /// top level.
        /// </summary>
        static readonly int[] Paces =
        {
            150, 190, 230, 270, 310, 350, 400, 450, 520, 600, 700,
            850, 1000, 1300, 1700, 2400,
        };

        /// <summary>
        /// Words shown together per level: two at first, more as the level
        /// rises. Adjacent levels move the size by one word at most.
        /// </summary>
        static readonly int[] ChunkSizes =
        {
            2, 2, 3, 3, 3, 3, 4, 4, 4, 5, 5, 5, 6, 6, 7, 8,
        };

        public const int MaxLevel = 16;

        /// <summary>
        /// From this level on the texts are the hardest, in any pack.
        /// </summary>
        public const int HardestTextsFrom = 8;

        /// <summary>Seconds of the get-ready phase before the text starts.</summary>
        public const double ReadySeconds = 1.6;

        /// <summary>Pauses between phases.</summary>
        const double CheckedRightPause = 0.6;
        const double CheckedWrongPause = 2.0;
        const double RightPause = 0.8;
        const double WrongPause = 2.4;

        static readonly HashSet<string> Filler = new HashSet<string>(StringComparer.Ordinal)
        {
            // Common words of a question that carry no content.
            "los", "las", "les", "del", "dels", "una", "uno", "por", "per", "para",
            "con", "amb", "que", "qué", "como", "com", "the", "and", "for", "with",
            "what", "how", "why", "porque", "perque", "cual", "quin", "quina",
            "cuantos", "cuantas", "quants", "quantes", "esta", "este", "està",
            "son", "són", "sus", "seu", "seva", "més", "mas", "hace", "fan", "fa",
            "pot", "puede",
        };

        readonly IReadOnlyList<ReadingText> _texts;
        readonly HashSet<ReadingText> _used = new HashSet<ReadingText>();
        readonly List<string> _chunks = new List<string>();
        readonly List<int> _chunkWords = new List<int>();
        readonly List<double> _chunkSeconds = new List<double>();
        readonly List<string> _options = new List<string>();
        MiniGameSetup _setup;
        Random _random;
        double _paceScale = 1.0;
        LimitFinder _finder;
        int _passCorrect, _maxLevel, _maxDifficulty;
        bool _stepRight;
        string _whyKey;

        /// <summary>How much of the text is on screen right now.</summary>
        public int ChunkIndex { get; private set; } = -1;

        /// <summary>
        /// The clicked option index, -1 when answering is not open.
        /// </summary>
        public int Chosen { get; private set; } = -1;

        /// <summary>
        /// Why, after a wrong answer: the quoted passage, its sentence number
        /// and the answer, or the answer alone when no passage fits.
        /// </summary>
        public string[] WhyArgs { get; private set; } = Array.Empty<string>();

        public SpeedReadGame(IReadOnlyList<ReadingText> texts)
        {
            if (texts == null || texts.Count == 0)
                throw new ArgumentException("The speed-reading game needs some texts.", nameof(texts));

            foreach (var text in texts)
                if (text == null || text.Questions == null || text.Questions.Count == 0)
                    throw new ArgumentException("Every reading text needs questions.", nameof(texts));

            _texts = texts;
            foreach (var text in texts)
                _maxDifficulty = Math.Max(_maxDifficulty, Math.Max(1, text.Difficulty));
        }

        public MiniGameState State { get; private set; }

        public bool Passed { get; private set; }

        public Phase Current { get; private set; }

        /// <summary>Whether the result of an answer is on screen, waiting.</summary>
        public bool ShowingAnswer => State == MiniGameState.Playing
            && (Current == Phase.Wrong || Current == Phase.Checked);

        public void EndAnswerPause()
        {
            // Skipping the pause sets the time to the full phase length; the next Tick then moves
            // on as if it had run out.
            if (ShowingAnswer) PhaseTime = Math.Max(PhaseTime, LengthNow());
        }

        public ReadingText Text { get; private set; }

        /// <summary>The pace of the current text.</summary>
        public int WordsPerMinute { get; private set; }

        public IReadOnlyList<string> Chunks => _chunks;

        /// <summary>The shown chunk, or null before the first chunk appears.</summary>
        public string CurrentChunk => ChunkIndex < 0 || ChunkIndex >= _chunks.Count ? null : _chunks[ChunkIndex];

        public int WordCount { get; private set; }

        /// <summary>
        /// Fraction of the text already on screen (0..1), the fill of the
        /// reading bar.
        /// </summary>
        public double ReadingProgress
        {
            get
            {
                if (Current == Phase.Waiting || Current == Phase.Ready || _chunks.Count == 0) return 0;
                // Every phase after reading shows the bar full.
                if (Current != Phase.Reading) return 1;
                int words = 0;
                for (var i = 0; i < ChunkIndex; i++) words += _chunkWords[i];
                double through = ChunkIndex < _chunkSeconds.Count
                    ? Math.Min(1.0, PhaseTime / _chunkSeconds[ChunkIndex])
                    : 0;
                // The current chunk counts in proportion to its elapsed time, so the bar fills
                // smoothly within a chunk.
                return Math.Min(1.0, (words + through * _chunkWords[Math.Max(0, ChunkIndex)]) / Math.Max(1, WordCount));
            }
        }

        /// <summary>Seconds into the current phase, paused when the game is.</summary>
        public double PhaseTime { get; private set; }

        /// <summary>1..QuestionCount while the question phase runs.</summary>
        public int QuestionNumber { get; private set; }

        public int QuestionCount => Text?.Questions.Count ?? 0;

        public string Question => Text == null || QuestionNumber < 1 || QuestionNumber > QuestionCount
            ? null
            : Text.Questions[QuestionNumber - 1].Question;

        /// <summary>
        /// Answer options of the current question, in their shuffled on-screen
        /// order.
        /// </summary>
        public IReadOnlyList<string> Options => _options;

        /// <summary>Index of the correct option within Options.</summary>
        public int Answer { get; private set; }

        public int Selected { get; private set; }

        /// <summary>Whether the chosen option is the correct one.</summary>
        public bool LastAnswerRight { get; private set; }
        public string WhyKey
        {
            get
            {
                // The reason is shown only while a wrong result is on screen.
                if (Current != Phase.Checked && Current != Phase.Wrong || LastAnswerRight)
                    return null;
                return _whyKey;
            }
        }
        /// <summary>
        /// Capped so that once all steps are answered, the display does not read one past the
        /// total.
        /// </summary>
        public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);
        public int Steps      => _finder.TotalSteps;
        public int StepsAnswered => _finder.Step;
        public int CorrectSteps => _finder.Correct;
        public int PassCorrect => _passCorrect;
        public int Level => _finder.Level;
        public int Pressure => _finder.Pressure;

        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new ArgumentNullException(nameof(setup));
            _random = new Random(setup.Seed);
            _maxLevel = setup.GetInt("maxLevel", MaxLevel, 1, MaxLevel);
            _paceScale = Math.Max(0.5, Math.Min(2.0, setup.Get("paceScale", 1.0)));
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");

            int steps = _setup.GetInt("steps", 10, 1, 100);
            // passCorrect is capped at the number of steps so that passing can always be reached.
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
            _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel,
                _setup.GetInt("startLevel", 1, 1, _maxLevel),
                steps,
                searchSteps: _setup.GetInt("searchSteps", 5, 0, 100),
                pushEvery: _setup.GetInt("pushEvery", 3, 2, 100),
                searchStep: _setup.GetInt("searchStep", 1, 1, 10));

            State = MiniGameState.Ready;
            Passed = false;
            Current = Phase.Waiting;
            PhaseTime = 0;
            _used.Clear();
            NewText();
        }

        /// <summary>
        /// Words per minute at a level.
        /// </summary>
        public static int WordsPerMinuteFor(int level)
            => Paces[Math.Max(1, Math.Min(MaxLevel, level)) - 1];

        /// <summary>
        /// The pace at a level, scaled and slowed by the pressure.
        /// </summary>
        public static int PaceFor(int level, int pressure, double scale = 1.0)
            => (int)Math.Min(1073741823.0, Math.Round(WordsPerMinuteFor(level) * scale / Squeeze.Factor(pressure)));
        public static int ChunkWordsFor(int level)
            => ChunkSizes[Math.Max(1, Math.Min(MaxLevel, level)) - 1];

        /// <summary>
        /// Difficulty a level picks among the loaded texts: the hardest texts
        /// of the pack from HardestTextsFrom on.
        /// </summary>
        public static int DifficultyFor(int level, int maxDifficulty)
        {
            level = Math.Max(1, Math.Min(HardestTextsFrom, level));
            maxDifficulty = Math.Max(1, maxDifficulty);
            // Rounds up: with maxDifficulty 3, level 1 gives (8 + 7) / 8 = 1, level 4 gives (12 +
            // 7) / 8 = 2, and level 8 gives 31 / 8 = 3. Levels past HardestTextsFrom are capped
            // first, so they stay at the top difficulty.
            return Math.Max(1, Math.Min(maxDifficulty, (level * maxDifficulty + HardestTextsFrom - 1) / HardestTextsFrom));
        }

        const string SentenceEnds = ".!?;:…";

        /// <summary>
        /// Groups the text into chunks of at most maxWords words, ending every
        /// chunk at sentence punctuation or a comma. The words of a clause are
        /// shared out evenly among its chunks.
        /// </summary>
        public static List<string> Chunk(string text, int maxWords)
        {
            maxWords = Math.Max(1, maxWords);
            var chunks = new List<string>();
            var clause = new List<string>();
            foreach (var token in (text ?? "").Split(new[] { ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                clause.Add(token);
                char last = token[token.Length - 1];
                // A token closes a clause when it ends in sentence punctuation or a comma, or when
                // a closing quote follows such punctuation, as in «Ya.» or "Go!".
                bool closes = SentenceEnds.IndexOf(last) >= 0
                    || last == ','
                    || ((last == '»' || last == '"') && token.Length > 1 && SentenceEnds.IndexOf(token[token.Length - 2]) >= 0);
                if (closes)
                { Share(clause, maxWords, chunks); clause.Clear(); }
            }
            Share(clause, maxWords, chunks);
            return chunks;
        }

        static void Share(List<string> clause, int maxWords, List<string> chunks)
        {
            if (clause.Count == 0) return;
            // Ceiling division: a clause of 7 words with maxWords 3 makes 3 chunks, sized 3, 2, 2
            // by the remainder spread over the first pieces, so no chunk runs short next to a full
            // one.
            int pieces = (clause.Count + maxWords - 1) / maxWords;
            int at = 0;
            for (var piece = 0; piece < pieces; piece++)
            {
                // The first clause.Count % pieces chunks take one extra word; the sizes always add
                // up to clause.Count, so every word lands in exactly one chunk.
                int size = clause.Count / pieces + (piece < clause.Count % pieces ? 1 : 0);
                chunks.Add(string.Join(" ", clause.GetRange(at, size)));
                at += size;
            }
        }

        public void StartGame()
        {
            if (State != MiniGameState.Ready) return;
            State = MiniGameState.Playing;
            Enter(Phase.Ready);
        }

        public void PauseGame()
        {
            if (State == MiniGameState.Playing) State = MiniGameState.Paused;
        }

        public void ResumeGame()
        {
            if (State == MiniGameState.Paused) State = MiniGameState.Playing;
        }

        public void Abandon()
        {
            if (State == MiniGameState.Finished) return;
            Finish(false);
        }

        /// <summary>
        /// Advances the text and then the questions. Answering the last
        /// question also answers the step and draws the next text.
        /// </summary>
        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing || seconds <= 0) return;
            PhaseTime += seconds;

            // Bounded so that one long tick cannot loop forever.
            for (var pass = 0; pass < 1000 && State == MiniGameState.Playing; pass++)
            {
                double length = LengthNow();
                // A zero length means the phase waits for input (Asking) or has none; the loop
                // stops there rather than spinning.
                if (length <= 0 || PhaseTime < length) break;
                // Time left over from a finished phase carries into the next one, so a long tick
                // moves through several chunks instead of dropping time.
                double carried = PhaseTime - length;

                switch (Current)
                {
                    case Phase.Ready:
                        Enter(Phase.Reading);
                        ChunkIndex = 0;
                        break;
                    case Phase.Reading:
                        if (ChunkIndex + 1 < _chunks.Count) ChunkIndex++;
                        else { AskQuestion(1); return; }
                        // When the text ends, the questions come straight away.
                        break;
                    case Phase.Checked:
                        AskQuestion(QuestionNumber + 1);
                        return;
                    case Phase.Right:
                    case Phase.Wrong:
                        // The finder decides the end; passing compares whole correct steps, not
                        // single answers, with passCorrect.
                        if (_finder.IsDone) { Finish(_finder.Correct >= _passCorrect); return; }
                        NewText();
                        Enter(Phase.Ready);
                        break;
                    default:
                        return; // Asking waits for the pupil.
                }
                PhaseTime = carried;
            }
        }

        public void MoveSelection(int step)
        {
            if (State != MiniGameState.Playing || Current != Phase.Asking || step == 0) return;
            int n = _options.Count;
            // Double modulo keeps the index in range for negative steps: with 4 options, 0 moved
            // by -1 gives 3.
            Selected = ((Selected + step) % n + n) % n;
        }

        public bool? ChooseSelected() => Choose(Selected);

        public bool? Choose(int index)
        {
            if (State != MiniGameState.Playing || Current != Phase.Asking || index < 0 || index >= _options.Count)
                return null;

            Selected = index;
            Chosen = index;
            bool right = index == Answer;
            LastAnswerRight = right;
            // One wrong answer clears the flag for the rest of the text; it is set to true again
            // only when a new text is drawn.
            _stepRight &= right;
            if (!right) Explain(Text.Questions[QuestionNumber - 1]);

            if (QuestionNumber < QuestionCount)
            {
                Enter(Phase.Checked);
                return right;
            }

            // The finder records the step only once, after the last question, so the level changes
            // per text, never per question.
            _finder.Record(_stepRight);
            Enter(_stepRight ? Phase.Right : Phase.Wrong);
            return right;
        }

        public MiniGameScore GetScore()
        {
            var answered = _finder.Step;
            return new MiniGameScore(
                answered == 0 ? 0 : (double)_finder.Correct / answered,
                answered - _finder.Correct,
                0, 0, null,
                answered > 0 ? _finder.LimitShare : -1);
        }

        double LengthNow()
        {
            switch (Current)
            {
                case Phase.Ready: return ReadySeconds;
                case Phase.Reading:
                    // An out-of-range chunk lasts a short nonzero time so that reading still
                    // advances.
                    return ChunkIndex >= 0 && ChunkIndex < _chunkSeconds.Count ? _chunkSeconds[ChunkIndex] : 0.01;
                case Phase.Checked: return LastAnswerRight ? CheckedRightPause : CheckedWrongPause;
                case Phase.Right: return RightPause;
                case Phase.Wrong: return WrongPause;
                default: return 0;
            }
        }

        void Enter(Phase phase)
        {
            Current = phase;
            PhaseTime = 0;
        }

        void NewText()
        {
            int level = _finder.Level;
            Text = PickText(DifficultyFor(level, _maxDifficulty));
            _used.Add(Text);

            WordsPerMinute = PaceFor(level, _finder.Pressure, _paceScale);
            // The pace is floored at 30 words per minute here, so a very high pressure can stretch
            // a word to two seconds at most.
            double seconds = 60.0 / Math.Max(30, WordsPerMinute);

            _chunks.Clear();
            _chunkWords.Clear();
            _chunkSeconds.Clear();
            WordCount = 0;
            foreach (var chunk in Chunk(Text.Text, ChunkWordsFor(level)))
            {
                // Chunks are joined with single spaces, so splitting on one space counts their
                // words exactly.
                int words = chunk.Split(' ').Length;
                char last = chunk[chunk.Length - 1];
                bool sentenceEnd = SentenceEnds.IndexOf(last) >= 0
                    || (chunk.Length > 1 && SentenceEnds.IndexOf(chunk[chunk.Length - 2]) >= 0 && (last == '»' || last == '"'));
                _chunks.Add(chunk);
                _chunkWords.Add(words);
                // A chunk ending a sentence is held one word longer. At 150 words per minute a
                // word lasts 0.4 s, so a three-word chunk ending in a full stop shows for 1.6 s.
                _chunkSeconds.Add((words + (sentenceEnd ? 1 : 0)) * seconds);
                WordCount += words;
            }

            ChunkIndex = -1;
            QuestionNumber = 0;
            _options.Clear();
            _stepRight = true;
            LastAnswerRight = false;
            Selected = 0;
            Chosen = -1;
        }

        void AskQuestion(int number)
        {
            QuestionNumber = number;
            var question = Text.Questions[number - 1];

            _options.Clear();
            _options.AddRange(question.Options);
            Shuffle(_options);
            // The answer is found by string equality after the shuffle; when no option equals it,
            // Answer is -1 and no choice counts as right.
            Answer = _options.IndexOf(question.Answer);

            Selected = 0;
            Chosen = -1;
            Enter(Phase.Asking);
        }

        /// <summary>
        /// Where a wrong answer went wrong: the passage of the text that best
        /// matches the answer and the question, with its sentence number.
        /// When nothing matches, the answer alone.
        /// </summary>
        void Explain(ReadingQuestion question)
        {
            var cited = Where(Text.Text, question);
            if (cited.Quote == null)
            {
                _whyKey = "q.why.speed_reading.answer";
                WhyArgs = new[] { question.Answer };
                return;
            }
            _whyKey = "q.why.speed_reading.quote";
            WhyArgs = new[] { cited.Quote, cited.Sentence.ToString(CultureInfo.InvariantCulture), question.Answer };
        }

        /// <summary>
        /// The sentence of the text that carries the answer, cut down to its
        /// best clause when longer than LongestQuote characters, and its
        /// 1-based sentence number. (null, 0) when no sentence matches.
        /// </summary>
        public static (string Quote, int Sentence) Where(string text, ReadingQuestion question)
        {
            var pieces = Sentences(text);
            var answer = Words(question.Answer);
            var asked = Words(question.Question);

            int best = -1;
            int bestScore = 0;
            for (var piece = 0; piece < pieces.Count; piece++)
            {
                int score = Score(pieces[piece], answer, asked);
                // Ties keep the earliest sentence, and a score of 0 never counts as a match.
                if (score > bestScore) { bestScore = score; best = piece; }
            }
            if (best < 0) return (null, 0);

            string quote = pieces[best];
            if (quote.Length > LongestQuote)
            {
                // A clause is chosen only within sentences longer than LongestQuote; when no
                // clause scores, the whole long sentence is quoted.
                var clauses = quote.Split(new[] { ", ", ": ", "; " }, StringSplitOptions.RemoveEmptyEntries);
                int clause = -1;
                int clauseScore = 0;
                for (var found = 0; found < clauses.Length; found++)
                {
                    int score = Score(clauses[found], answer, asked);
                    if (score > clauseScore) { clauseScore = score; clause = found; }
                }
                if (clause >= 0)
                {
                    string chosen = clauses[clause].Trim();
                    // A cut at the start gets a leading ellipsis; a cut at the
                    // end replaces the closing punctuation with one.
                    if (clause > 0) chosen = "…" + chosen;
                    if (clause < clauses.Length - 1) chosen = chosen.TrimEnd('.', '!', '?', '…') + "…";
                    quote = chosen;
                }
            }
            return (quote, best + 1);
        }

        static int Score(string piece, List<string> answer, List<string> asked)
        {
            var words = Words(piece);
            int score = 0;
            foreach (var word in answer)
                if (words.Exists(w => SameWord(w, word))) score += 3;
                else if (words.Exists(w => string.CompareOrdinal(w, 0, word, 0, 3) == 0))
                    score += 2; // shared three-letter start: a shortened form of the same word
            foreach (var word in asked)
                if (words.Exists(w => SameWord(w, word))) score++;
            return score;
        }

        /// <summary>
        /// Two words count as the same when they are equal or share their
        /// first five letters.
        /// </summary>
        static bool SameWord(string a, string b)
        {
            if (a == b) return true;
            int shared = Math.Min(5, Math.Min(a.Length, b.Length));
            // Words shorter than five letters match only when equal, so short words do not match
            // each other by prefix.
            return shared >= 5 && string.CompareOrdinal(a, 0, b, 0, shared) == 0;
        }

        /// <summary>
        /// Lower-cased words of a text of at least three letters, accents out,
        /// the filler words aside.
        /// </summary>
        static List<string> Words(string text)
        {
            var words = new List<string>();
            var current = new StringBuilder();
            // Decomposition splits accented letters into base letter and mark, and the marks are
            // skipped, so "qué" and "que" fold to the same word. The trailing space flushes the
            // last word.
            string folded = (text ?? string.Empty).ToLowerInvariant().Normalize(NormalizationForm.FormD) + " ";
            for (var i = 0; i < folded.Length; i++)
            {
                char character = folded[i];
                if (CharUnicodeInfo.GetUnicodeCategory(character) == UnicodeCategory.NonSpacingMark) continue;
                if (char.IsLetterOrDigit(character)) { current.Append(character); continue; }
                // Filler holds accented forms too, yet folding strips the accents before the
                // lookup, so only plain forms take effect.
                if (current.Length >= 3 && !Filler.Contains(current.ToString())) words.Add(current.ToString());
                current.Clear();
            }
            return words;
        }

        /// <summary>Longest sentence quoted whole, in characters.</summary>
        const int LongestQuote = 140;

        /// <summary>
        /// The text's sentences, split after sentence-end punctuation and any
        /// closing quotes that follow it.
        /// </summary>
        static List<string> Sentences(string text)
        {
            var sentences = new List<string>();
            int from = 0;
            if (text == null) text = string.Empty;
            for (var i = 0; i < text.Length; i++)
            {
                if (".!?…".IndexOf(text[i]) < 0) continue;
                int end = i + 1;
                while (end < text.Length && (text[end] == '»' || text[end] == '"' || text[end] == '”' || ".!?…".IndexOf(text[end]) >= 0)) end++;
                if (end >= text.Length || char.IsWhiteSpace(text[end]))
                {
                    string piece = text.Substring(from, end - from).Trim();
                    if (piece.Length > 0) sentences.Add(piece);
                    from = end;
                    // The scan resumes after the consumed punctuation, since the loop adds one.
                    i = end - 1;
                }
            }
            string tail = text.Substring(Math.Min(from, text.Length)).Trim();
            if (tail.Length > 0) sentences.Add(tail);
            return sentences;
        }

        /// <summary>
        /// A random unused text as close to the difficulty as possible. Once
        /// every text has been used, the used ones are free again.
        /// </summary>
        ReadingText PickText(int difficulty)
        {
            // Two rounds: the first looks among unused texts, and the second runs after _used is
            // cleared, so a draw is always found while texts exist. The last line is reached only
            // when no difficulty distance matches.
            for (var text = 0; text <= 1; text++)
            {
                for (var distance = 0; distance <= _maxDifficulty; distance++)
                {
                    var candidates = new List<ReadingText>();
                    foreach (var t in _texts)
                        if (!_used.Contains(t) && Math.Abs(Math.Max(1, t.Difficulty) - difficulty) == distance)
                            candidates.Add(t);
                    if (candidates.Count > 0)
                        return candidates[_random.Next(candidates.Count)];
                }
                _used.Clear();
            }
            return _texts[_random.Next(_texts.Count)];
        }

        void Shuffle<T>(List<T> list)
        {
            // Fisher–Yates shuffle driven by the seeded Random, so the same seed gives the same
            // option order.
            for (var i = list.Count - 1; i > 0; i--)
            {
                int j = _random.Next(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        void Finish(bool passed)
        {
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Phase.Done;
        }
    }
}
