using System;
using DralaRia.Content;
using DralaRia.Dialogue.Definitions;
using DralaRia.Dialogue.Runtime;

namespace DralaRia.Game.Story
{
    /// A joke book read from the localization table: numbered questions with
    /// their answers, offered to dialogue as line sources.
    public sealed class JokeBook
    {
        public const string Source = "joke";
        public const string AnswerSource = "joke_answer";

        private readonly LocalizationTable _text;
        private readonly int _count;
        private readonly Random _random = new Random();
        /// <summary>
        /// Zero or less means no question has been asked yet, so the answer source yields null
        /// until the first question is picked.
        /// </summary>
        private int _current = -1;

        public JokeBook(LocalizationTable text)
        {
            _text = text;
            // Count them in order under their keys, so the bank can grow without
            // anyone editing a number here.
            while (_text.Has(Key(_count + 1, "q")) && _text.Has(Key(_count + 1, "a")))
                _count++;
        }

        public int Count => _count;

        public void Register(DialogueLineSources sources)
        {
            sources.Register(Source, node => NextQuestion());
            sources.Register(AnswerSource, node => _current <= 0 ? null : _text.Get(Key(_current, "a")));
        }

        /// The question to tell now, not the one just asked. Null if there are no
        /// jokes at all.
        public string NextQuestion()
        {
            if (_count == 0) return null;
            int pick = _random.Next(1, _count + 1);
            // With more than one joke, a repeat of the last pick moves to the next number,
            // wrapping: with 5 jokes, picking 5 again gives 5 % 5 + 1 = 1.
            if (_count > 1 && pick == _current) pick = pick % _count + 1;
            _current = pick;
            return _text.Get(Key(_current, "q"));
        }

        /// <summary>
        /// For example, the third question is under "joke.3.q" and its answer under "joke.3.a".
        /// </summary>
        private static string Key(int number, string part) => "joke." + number + "." + part;
    }
}
