/*
 * Builds password questions for eight levels: picking the strongest password, counting or naming
 * the rules a password keeps, picking one that avoids personal details, and counting code
 * combinations. Rules checks a string against four rules in RuleKeys order. The private Make
 * assembles passwords from the content's word list, returns only one whose rules match the wanted
 * pattern exactly, and gives null after 200 tries. Question building loops until every password it
 * needs has been built, then passes the answer and distractors to Ask; the counting levels need no
 * passwords and return on the first pass.
 */
namespace DralaRia.MiniGames.Questions.Makers
{
    using DralaRia.MiniGames.Definitions;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// Questions about passwords: which is safest, how many ways, does it follow every rule.
    /// </summary>
    public sealed class PasswordMaker : QuestionMaker
    {
        private readonly SkillGameContent _content;

        /// <param name="content">The game's text and code vocabulary.</param>
        public PasswordMaker(SkillGameContent content)
        {
            _content = content ?? throw new ArgumentNullException(nameof(content));
        }

        public override int Levels => 8;

        /// <summary>
        /// The rules a password keeps: long enough, upper and lower case, a digit, a sign.
        /// </summary>
        public static bool[] Rules(string password, string symbols)
        {
            // cases records an upper-case letter and lower records a lower-case one; the case rule
            // needs both.
            bool cases = false;
            bool lower = false;
            bool digit = false;
            bool sign = false;

            foreach (char letter in password)
            {
                // Each character counts for one group only, checked in this order. An upper, lower
                // or digit character never counts as a sign even if symbols lists it, and
                // characters in no group are ignored.
                if (char.IsUpper(letter))
                {
                    cases = true;
                }
                else if (char.IsLower(letter))
                {
                    lower = true;
                }
                else if (char.IsDigit(letter))
                {
                    digit = true;
                }
                else if (symbols.IndexOf(letter) >= 0)
                {
                    sign = true;
                }
            }

            // The result order matches RuleKeys: a length of at least 12, both cases, a digit, and
            // a sign. Explain and the missing-rule question read the result by these positions.
            return new[] { password.Length >= 12, cases && lower, digit, sign };
        }

        /// <summary>
        /// Counts the true entries. Explain shows this value as how many rules a password keeps.
        /// </summary>
        public static int Count(bool[] rules)
        {
            int count = 0;

            foreach (bool rule in rules)
            {
                if (rule)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// A password keeping exactly the wanted rules, or null when none was built in time.
        /// </summary>
        public string MakePassword(bool[] want, Random random)
        {
            return Make(want, random);
        }

        /// <summary>
        /// Tries up to 200 random word combinations and returns the first whose four rules equal
        /// want exactly and whose length is at most 20. Unwanted rules must come out false, so a
        /// draw with a stray digit, an unwanted capital or 12 or more characters is thrown away.
        /// When inside is given, it is placed among the words.
        /// </summary>
        private string Make(bool[] want, Random random, string inside = null)
        {
            const int values = 4;

            for (int attempt = 0; attempt < 200; attempt++)
            {
                // Picks 1 to 3 different words from PasswordWords by index.
                List<string> words = Ask.Distinct(random, _content.PasswordWords.Count, Ask.Between(random, 1, 3))
                    .ConvertAll(i => _content.PasswordWords[i]);
                List<string> pieces = new List<string>();

                foreach (string word in words)
                {
                    // The case rule is met by capitalising each word's first letter; without that
                    // rule, words are used as they are.
                    pieces.Add(want[1] ? char.ToUpperInvariant(word[0]) + word.Substring(1) : word);
                }

                if (inside != null)
                {
                    // inside goes into a random slot, which may be either end. It is lowered when
                    // the case rule is not wanted, so it cannot add a capital.
                    pieces.Insert(random.Next(pieces.Count + 1), want[1] ? inside : inside.ToLowerInvariant());
                }

                StringBuilder text = new StringBuilder();

                for (int index = 0; index < pieces.Count; index++)
                {
                    // When the sign rule is wanted, each gap between pieces gets a symbol half the
                    // time. The check below adds one at the end if none landed.
                    if (index > 0 && want[3] && random.Next(2) == 0)
                    {
                        text.Append(_content.Symbols[random.Next(_content.Symbols.Length)]);
                    }

                    text.Append(pieces[index]);
                }

                if (want[2] && !HasDigit(text.ToString()))
                {
                    // A number from 10 to 999 is appended only if the text has no digit yet. For
                    // example, Sun and River with the case and digit rules might become
                    // SunRiver482, which at 11 characters passes only if the length rule is
                    // unwanted.
                    text.Append(random.Next(10, 1000));
                }

                if (want[3] && !Rules(text.ToString(), _content.Symbols)[3])
                {
                    text.Append(_content.Symbols[random.Next(_content.Symbols.Length)]);
                }

                string made = text.ToString();
                bool[] rules = Rules(made, _content.Symbols);
                bool right = true;

                // Compares all four rules with want. values fixes the count at 4, so want needs at
                // least four entries.
                for (int i = 0; i < values; i++)
                {
                    right = right && rules[i] == want[i];
                }

                // A password longer than 20 characters is rejected even when every rule matches.
                if (right && made.Length <= 20)
                {
                    return made;
                }
            }

            // Returns null after 200 failed tries. Make(level) checks for null and builds the
            // whole question again.
            return null;
        }

        private static bool HasDigit(string text)
        {
            foreach (char letter in text)
            {
                if (char.IsDigit(letter))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a want pattern with keep rules chosen at random from a shuffled order. A rule
        /// given as missing is removed from the draw, so it is always false. For example, keep 3
        /// with missing 2 sets rules 0, 1 and 3; a keep larger than the rules left simply sets them
        /// all.
        /// </summary>
        private static bool[] Want(int keep, Random random, int missing = -1)
        {
            bool[] wanted = new bool[RuleKeys.Length];
            List<int> order = Ask.Distinct(random, RuleKeys.Length, RuleKeys.Length);

            if (missing >= 0)
            {
                order.Remove(missing);
            }

            for (int index = 0; index < keep && index < order.Count; index++)
            {
                wanted[order[index]] = true;
            }

            return wanted;
        }

        /// <summary>
        /// The order must match the array from Rules, because case 3's answer index and Explain's
        /// positions are read against it.
        /// </summary>
        public static readonly string[] RuleKeys =
        {
            "q.pass.rule.long", "q.pass.rule.cases", "q.pass.rule.digits", "q.pass.rule.symbols"
        };

        /// <summary>
        /// The panel lines are a heading, each rule in order, and the personal-details rule only
        /// for the personal question.
        /// </summary>
        private static List<Picture> RuleLines(bool personal)
        {
            List<Picture> lines = new List<Picture> { Facts.Line("q.pass.rules") };

            foreach (string rule in RuleKeys)
            {
                lines.Add(Facts.Line(rule));
            }

            if (personal)
            {
                lines.Add(Facts.Line("q.pass.rule.personal"));
            }

            return lines;
        }

        /// <inheritdoc />
        public override Question Make(int level, Random random)
        {
            // Level 8 reuses either the personal question or the letters-and-digits counting
            // question in the default branch. Those branches pick harder settings by checking
            // level == 8.
            int kind = level == 8 ? Ask.Pick(new[] { 4, 6 }, random) : level;
            double clock = Facts.Clock(level, 7, 35, 10);

            // A break out of the switch means a needed password came back null, so the loop draws
            // the whole question again.
            while (true)
            {
                switch (kind)
                {
                    case 1:
                    case 7:
                    {
                        // The answer keeps all four rules. At level 1 the others are a listed weak
                        // password and one that keeps no rule, giving three answers. At level 7
                        // the others are three passwords that each keep exactly three rules,
                        // giving four answers.
                        string safest = Make(new[] { true, true, true, true }, random);
                        List<string> others = new List<string>();

                        if (kind == 1)
                        {
                            others.Add(Ask.Pick(_content.WeakPasswords, random));
                            others.Add(Make(new bool[4], random));
                        }
                        else
                        {
                            for (int i = 0; i < 3; i++)
                            {
                                others.Add(Make(Want(3, random), random));
                            }
                        }

                        if (safest != null && !others.Contains(null))
                        {
                            return Ask.WithTexts(new Question
                            {
                                PromptKey = "q.pass.ask.safest",
                                Picture = Facts.Of(RuleLines(false)),
                                ChooseOnly = true,
                                TimeLimit = clock
                            }.Because("q.why.passwords.safest", safest, safest.Length), safest, others, kind == 1 ? 3 : 4, random);
                        }

                        break;
                    }

                    case 2:
                    {
                        // The answer is keep itself, because Make only returns passwords whose
                        // rules match the pattern, so the number of rules kept equals keep.
                        int keep = Ask.Between(random, 0, 4);
                        string made = Make(Want(keep, random), random);

                        if (made != null)
                        {
                            List<Picture> lines = RuleLines(false);
                            lines.Add(Facts.Line("q.pass.line.password", made));
                            List<string> wrong = new List<string>();

                            // Lists every possible count from 0 to 4 as text; removing the answer
                            // leaves four wrong ones.
                            for (int count = 0; count <= RuleKeys.Length; count++)
                            {
                                wrong.Add(count.ToString());
                            }

                            wrong.Remove(keep.ToString());
                            Ask.Shuffle(wrong, random);
                            return Ask.WithTexts(Explain(new Question
                            {
                                PromptKey = "q.pass.ask.count",
                                Picture = Facts.Of(lines)
                            }, made), keep.ToString(), wrong, RuleKeys.Length, random);
                        }

                        break;
                    }

                    case 3:
                    {
                        int missing = random.Next(RuleKeys.Length);
                        // The password keeps every rule except missing, so that index into
                        // RuleKeys is the answer.
                        string made = Make(Want(3, random, missing), random);

                        if (made != null)
                        {
                            List<Picture> lines = RuleLines(false);
                            lines.Add(Facts.Line("q.pass.line.password", made));
                            return Ask.WithFixedTexts(Explain(new Question
                            {
                                PromptKey = "q.pass.ask.missing",
                                Picture = Facts.Of(lines)
                            }, made), missing, RuleKeys);
                        }

                        break;
                    }

                    case 4:
                    {
                        // Only names without accent marks are used, that is, names equal to their
                        // Plain form.
                        List<string> made = _content.Names.FindAll(n => Plain(n) == n);
                        string name = Ask.Pick(made, random);
                        int year = Ask.Between(random, 2014, 2018);
                        string digits = year.ToString();
                        string pet = Ask.Pick(_content.PetNames, random);
                        string lowerPet = pet.ToLowerInvariant();
                        List<string> wrong;
                        bool[] any = { true, true, true, true };
                        string you;

                        // Redraws the answer until it contains neither the pet nor the name,
                        // ignoring case. A null also ends this loop, and the check below then
                        // restarts the question.
                        do
                        {
                            you = Make(any, random);
                        }
                        while (you != null && (you.ToLowerInvariant().Contains(lowerPet) || you.ToLowerInvariant().Contains(name.ToLowerInvariant())));

                        // Level 8 hides the details better, using the name in lower case, the year
                        // or the pet, and one password that misses a rule. Lower levels simply
                        // insert the name, the year and the pet.
                        wrong = level == 8
                            ? new List<string>(new[]
                            {
                                Make(any, random, name.ToLowerInvariant()),
                                Make(any, random, Ask.Pick(new[] { digits, pet }, random)),
                                Make(Want(3, random), random)
                            })
                            : new List<string>(new[] { Make(any, random, name), Make(any, random, digits), Make(any, random, pet) });

                        if (you != null && !wrong.Contains(null))
                        {
                            List<Picture> lines = RuleLines(true);
                            lines.Add(Facts.Line("q.pass.line.you", name, digits, pet));
                            return Ask.WithTexts(new Question
                            {
                                PromptKey = "q.pass.ask.for_you",
                                Picture = Facts.Of(lines),
                                ChooseOnly = true,
                                TimeLimit = clock
                            }.Because("q.why.passwords.for_you", you, name, digits, pet), you, wrong, RuleKeys.Length, random);
                        }

                        break;
                    }

                    case 5:
                    {
                        int keep = Ask.Between(random, 2, RuleKeys.Length);
                        // With all four positions the lock has 10 values each; otherwise it has 4,
                        // 5, 6 or 10.
                        int cases = keep == RuleKeys.Length ? 10 : Ask.Pick(new[] { 4, 5, 6, 10 }, random);
                        // The number of combinations is cases to the power keep. For example, 5
                        // values on 3 positions give 125, with distractors 15, 243, 124 and 8.
                        // When swapping base and power gives the same number, as with 4 and 2
                        // (both 16), that distractor becomes 17.
                        int count = Power(cases, keep);
                        return Ask.WithNumbers(new Question
                        {
                            PromptKey = "q.pass.ask.combos",
                            Picture = Facts.Of(new List<Picture>
                            {
                                Facts.Line("q.pass.line.lock", keep.ToString(), cases.ToString(), (cases - 1).ToString())
                            })
                        }.Because("q.why.passwords.lock", cases, Product(cases, keep), count), count,
                            new[] { cases * keep, Power(keep, cases) == count ? count + 1 : Power(keep, cases), count - 1, cases + keep },
                            4, random);
                    }

                    default:
                    {
                        // writings is the number of letter positions, each with 26 choices; level
                        // 8 always has 2.
                        int writings = level == 8 ? 2 : Ask.Between(random, 0, 2);
                        // The digit count depends on writings: 5 or 6 for a PIN with no letters, 2
                        // or 3 with one letter, and 1 with two letters. Level 8 has 2 or 3 digits
                        // with two letters.
                        int length = level == 8
                            ? Ask.Between(random, 2, 3)
                            : (writings == 1 ? Ask.Between(random, 2, 3) : writings == 0 ? Ask.Between(random, 5, 6) : 1);
                        // Two letters and three digits give 26 × 26 × 1000 = 676000. The largest
                        // value reached is 1000000, for a six-digit PIN.
                        int count = Power(26, writings) * Power(10, length);
                        // The text key is chosen by letter count and by whether there is one digit
                        // or several, for example q.pass.line.code_2_n.
                        Picture lines = writings == 0
                            ? Facts.Line("q.pass.line.pin", length.ToString())
                            : Facts.Line("q.pass.line.code_" + writings + (length == 1 ? "_1" : "_n"), Ask.Key("q.pass.digits." + length));
                        string formula = writings == 0
                            ? Product(10, length)
                            : Product(26, writings) + " × " + Product(10, length);
                        return Ask.WithNumbers(new Question
                        {
                            PromptKey = "q.pass.ask.combos",
                            Picture = Facts.Of(new List<Picture> { lines }),
                            TimeLimit = clock
                        }.Because(writings == 0 ? "q.why.passwords.pin" : "q.why.passwords.code", formula, count),
                            count, new[] { 26 * writings + 10 * length, count / 10, count * 10, 36 * (writings + length) },
                            4, random);
                    }
                }
            }
        }

        /// <summary>
        /// Writes value repeated times, joined by ×: Product(10, 3) is 10 × 10 × 10, and times 0
        /// gives an empty string.
        /// </summary>
        private static string Product(int value, int times)
        {
            string[] parts = new string[times];

            for (int index = 0; index < times; index++)
            {
                parts[index] = value.ToString();
            }

            return string.Join(" × ", parts);
        }

        private Question Explain(Question question, string password)
        {
            bool[] rules = Rules(password, _content.Symbols);
            // Rule picks the _yes or _no text key for a rule from the password's own checks, for
            // example q.why.passwords.long_no.
            Func<int, string, string> Rule = (i, name) => Ask.Key("q.why.passwords." + name + (rules[i] ? "_yes" : "_no"));

            return question.Because("q.why.passwords.rules", password,
                Rule(0, "long"), password.Length, Rule(1, "cases"), Rule(2, "digits"), Rule(3, "symbols"), Count(rules));
        }

        /// <summary>
        /// Decomposes the name to Unicode form D and drops non-spacing marks, so an accented letter
        /// becomes its base letter and a name with accents differs from its Plain form.
        /// </summary>
        private static string Plain(string name)
        {
            StringBuilder result = new StringBuilder();

            foreach (char letter in name.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(letter) != UnicodeCategory.NonSpacingMark)
                {
                    result.Append(letter);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Repeated multiplication with no overflow check, where times 0 gives 1. The largest call
        /// here is Power(4, 10) = 1048576, from the lock distractors, which is well inside int.
        /// </summary>
        public static int Power(int value, int times)
        {
            int result = 1;

            for (int i = 0; i < times; i++)
            {
                result *= value;
            }

            return result;
        }
    }
}
