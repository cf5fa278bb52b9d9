/*
 * Describes quiz questions for the mini-games as plain data. A Picture is a tree of drawable parts
 * whose Kind decides which fields matter. Token packs a shape, a color and a size flag into one
 * int for those pictures. A Question holds the prompt, the options and the answer index, plus an
 * optional study phase, time limits and a typed-answer mode that MakeTyped switches on.
 * QuestionMaker subclasses build questions per level, and both Picture and Question flatten into
 * signature strings.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DralaRia.MiniGames.Questions
{

    /// <summary>
    /// Factories fill only the fields their Kind uses: Values for tokens, grids and Of, Text and
    /// TextArgs for text, and Items for lines and rows, which may nest.
    /// </summary>
    public sealed class Picture
    {
        public PictureKind Kind { get; set; }
        public int[] Values { get; set; } = Array.Empty<int>();
        public string[] TextArgs { get; set; } = Array.Empty<string>();
        public int Columns { get; set; }
        public int Scale { get; set; } = 1;
        public int Highlight { get; set; } = -1;
        public GridMode Mode { get; set; }
        public string Text { get; set; }
        public int Seed { get; set; }
        public List<Picture> Items { get; set; }

        public bool Labels { get; set; }

        /// <summary>
        /// Packs a character and a color into one grid cell as color * 1000 + character code, so
        /// 'A' (65) in color 2 gives 2065; LetterOf returns 'A' and LetterColorOf returns 2. This
        /// only round-trips for character codes below 1000 and non-negative colors.
        /// </summary>
        public static int Letter(char letter, int color) => color * 1000 + letter;
        public static char LetterOf(int cell) => (char)(cell % 1000);
        public static int LetterColorOf(int cell) => cell / 1000;

        public static Picture TextOf(string text, params string[] args) =>
            new Picture { Kind = PictureKind.Text, Text = text, TextArgs = args ?? Array.Empty<string>() };

        public static Picture LinesOf(params Picture[] lines) =>
            new Picture { Kind = PictureKind.Lines, Items = new List<Picture>(lines) };

        public static Picture TokensOf(params int[] tokens) =>
            new Picture { Kind = PictureKind.Tokens, Values = tokens };

        public static Picture GridOf(int columns, int[] cells, GridMode mode) =>
            new Picture { Kind = PictureKind.Grid, Columns = columns, Values = cells, Mode = mode };

        public static Picture RowOf(params Picture[] items) =>
            new Picture { Kind = PictureKind.Row, Items = new List<Picture>(items) };

        public static Picture Of(PictureKind kind, params int[] values) => new Picture { Kind = kind, Values = values };

        /// <summary>
        /// Walks the whole tree recursively. Highlight and Seed are never written, so two pictures
        /// that differ only in those give the same signature.
        /// </summary>
        public string Signature()
        {
            StringBuilder text = new StringBuilder();
            Append(text);
            return text.ToString();
        }

        void Append(StringBuilder text)
        {
            text.Append((int)Kind).Append(Labels ? "L" : "").Append(':');
            text.Append(Columns).Append(':').Append((int)Mode).Append(':').Append(Text).Append(':').Append(Scale).Append(':');
            foreach (string arg in TextArgs) text.Append(arg).Append(',');
            text.Append('[');
            foreach (int value in Values) text.Append(value).Append(',');
            text.Append(']');
            // A null Items writes nothing while an empty list writes "{}", so the signature tells
            // the two apart.
            if (Items != null)
            {
                text.Append('{');
                foreach (Picture item in Items) item.Append(text);
                text.Append('}');
            }
        }
    }

    public static class Token
    {
        public const int Circle = 0;
        public const int Square = 1;
        public const int Triangle = 2;
        public const int Diamond = 3;
        public const int Star = 4;
        public const int Cross = 5;
        public const int Shapes = 6;

        public const int Red = 0;
        public const int Blue = 1;
        public const int Green = 2;
        public const int Yellow = 3;
        public const int Purple = 4;
        public const int Orange = 5;
        public const int Pink = 6;
        public const int Cyan = 7;
        public const int Grey = 8;
        public const int Colors = 8;

        public const int Unknown = -1;
        public const int Empty = -2;
        const int SmallFlag = 128;

        /// <summary>
        /// The shape takes the low three bits, the color is multiplied by 8 and bit 128 marks
        /// small. Star (4), Blue (1), small gives 4 + 8 + 128 = 140. ShapeOf masks to 12 and takes
        /// 12 % 8 = 4; ColorOf takes 12 / 8 = 1.
        /// </summary>
        public static int Make(int shape, int color, bool small = false) => shape + 8 * color + (small ? SmallFlag : 0);
        public static int ShapeOf(int token) => (token & 127) % 8;
        public static int ColorOf(int token) => (token & 127) / 8;
        /// <summary>
        /// Unknown and Empty are negative markers, so they are never small and never real.
        /// </summary>
        public static bool IsSmall(int token) => token >= 0 && (token & SmallFlag) != 0;
        public static bool IsReal(int token) => token >= 0;
        public static string ColorKey(int color) => "q.color." + color;
        public static string ShapeKey(int shape) => "q.shape." + shape;
    }

    public sealed class Question
    {
        public string PromptKey { get; set; }
        public string[] PromptArgs { get; set; } = Array.Empty<string>();
        public Picture Picture { get; set; }
        public List<string> Options { get; set; }
        public List<Picture> OptionPictures { get; set; }
        public int Answer { get; set; }
        public int[] Notes { get; set; } = Array.Empty<int>();
        public double NoteGap { get; set; } = 0.5;
        public double StudySeconds { get; set; }
        public Picture StudyPicture { get; set; }
        public string StudyKey { get; set; }
        public List<Picture> StudyItems { get; set; }
        public double StudyItemSeconds { get; set; }

        /// <summary>
        /// Total study time is the per-item seconds times the item count, so 4 items at 1.5 s give
        /// 6 s. It returns this so it can be chained.
        /// </summary>
        public Question StudyOneByOne(string studyKey, List<Picture> items, double seconds)
        {
            StudyKey = studyKey; StudyItems = items; StudyItemSeconds = seconds;
            StudySeconds = seconds * items.Count;
            return this;
        }
        double _timeLimit;
        public double TimeLimit
        {
            get { return _timeLimit; }
            // Zero or negative means no limit and is stored as 0. Any positive value is raised to
            // at least 10, so 3 becomes 10 and 25 stays 25.
            set { _timeLimit = value <= 0 ? 0 : Math.Max(10, value); }
        }
        public bool WaitIsRight { get; set; }
        public double LightSeconds { get; set; }

        /// <summary>
        /// Picture options take precedence over text options when both are set.
        /// </summary>
        public int OptionCount => OptionPictures?.Count ?? Options?.Count ?? 0;

        public List<string> Accept { get; set; } = new List<string>();
        public bool Typed { get; private set; }
        public string TypedAnswer { get; private set; }
        public bool StrictAccents { get; set; }
        public bool ChooseOnly { get; set; }
        public bool Fact { get; set; }
        public bool ShowChoicesWhenTyped { get; set; }

        /// <summary>
        /// True when the question shows more than a bare "q." prompt key: a literal prompt, prompt
        /// arguments, any picture, study items, notes, or choices shown alongside typing.
        /// </summary>
        public bool CarriesAnswer => ShowChoicesWhenTyped || !IsStringKey(PromptKey)
            || (PromptArgs != null && PromptArgs.Length > 0) || Picture != null || StudyPicture != null
            || (StudyItems != null && StudyItems.Count > 0) || Notes.Length > 0;

        /// <summary>
        /// Typing is offered only for text options with an in-range answer, no wait or light
        /// mechanic, no ChooseOnly flag, and an answer text that Typing.CanType accepts.
        /// </summary>
        public bool CanType => !WaitIsRight && LightSeconds <= 0 && !ChooseOnly && Options != null && OptionPictures == null
            && Answer >= 0 && Answer < Options.Count && Typing.CanType(Options[Answer]) && CarriesAnswer;

        /// <summary>
        /// Returns false and changes nothing when CanType fails. Otherwise it stores the answer
        /// text and, if requested, shows the choices, placing them in a row beside any existing
        /// picture.
        /// </summary>
        public bool MakeTyped()
        {
            if (!CanType) return false;
            Typed = true;
            TypedAnswer = Options[Answer];
            if (ShowChoicesWhenTyped)
                Picture = Picture == null ? ChoicesPicture() : Picture.RowOf(Picture, ChoicesPicture());
            return true;
        }

        Picture ChoicesPicture()
        {
            bool texts = true;
            foreach (string option in Options) if (IsStringKey(option) || option.StartsWith("@", StringComparison.Ordinal)) texts = false;
            if (texts) return Picture.TextOf(string.Join(ChoiceGap, Options));
            Picture[] cards = new Picture[Options.Count];
            for (int i = 0; i < cards.Length; i++) cards[i] = Picture.TextOf(Options[i].TrimStart('@'));
            return Picture.RowOf(cards);
        }

        public const string ChoiceGap = "   ·   ";
        static bool IsStringKey(string text) => text != null && text.StartsWith("q.", StringComparison.Ordinal);

        public string WhyKey { get; set; }
        public string[] WhyArgs { get; set; } = Array.Empty<string>();

        /// <summary>
        /// IFormattable arguments are formatted with the invariant culture, so 1.5 becomes "1.5" in
        /// any locale. Null arguments become empty strings, and a null array yields no arguments.
        /// It returns this for chaining.
        /// </summary>
        public Question Because(string key, params object[] args)
        {
            WhyKey = key;
            WhyArgs = new string[args != null ? args.Length : 0];
            for (int i = 0; i < WhyArgs.Length; i++)
                WhyArgs[i] = args[i] is IFormattable formattable
                    ? formattable.ToString(null, System.Globalization.CultureInfo.InvariantCulture) : args[i]?.ToString() ?? string.Empty;
            return this;
        }

        /// <summary>
        /// Always false until MakeTyped has succeeded.
        /// </summary>
        public bool IsTypedRight(string text) => Typed && Typing.Matches(text, TypedAnswer, Accept, StrictAccents);

        /// <summary>
        /// Combines the prompt, its arguments, both picture signatures, the study items, the notes
        /// and, when Answer is in range, the correct option's signature. Wrong options, timing and
        /// typing settings are left out.
        /// </summary>
        public string Signature()
        {
            StringBuilder text = new StringBuilder(PromptKey ?? string.Empty);
            foreach (string arg in PromptArgs ?? Array.Empty<string>()) text.Append('|').Append(arg);
            text.Append('#').Append(Picture?.Signature()).Append('#').Append(StudyPicture?.Signature());
            if (StudyItems != null) foreach (Picture item in StudyItems) text.Append(';').Append(item.Signature());
            if (Notes.Length > 0) text.Append('♪').Append(string.Join(",", Notes));
            if (Answer >= 0 && Answer < OptionCount) text.Append('=').Append(OptionSignature(Answer));
            return text.ToString();
        }

        public string OptionSignature(int index) => OptionPictures == null ? Options[index] : OptionPictures[index].Signature();
    }

    /// <summary>
    /// Subclasses report their level count in Levels and build a Question for a level using the
    /// supplied Random. Heard defaults to false and Reset does nothing unless overridden.
    /// </summary>
    public abstract class QuestionMaker
    {
        public abstract int Levels { get; }
        public abstract Question Make(int level, Random random);
        public virtual bool Heard => false;
        public virtual void Reset() { }
    }
}
