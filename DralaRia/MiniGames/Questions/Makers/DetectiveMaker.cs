using System;
using System.Collections.Generic;
using DralaRia.Learning;

namespace DralaRia.MiniGames.Questions.Makers
{
    /// <summary>
    /// "Detective puzzle" — given a row of clues ("Alice has a cat", "Bob does
    /// not have a hat", ...), work out who owns a named thing. Every person
    /// owns exactly one thing; <see cref="Why"/> explains the answer from
    /// what the clues rule out.
    /// </summary>
    public sealed class DetectiveMaker : QuestionMaker
    {
        // The number of things a round can draw from.
        public const int Items = 8;

        // 1: two people; 2-3: three; 4-5: four; 6-7: five; 8: six. Levels 3, 5
        // and 7 give no clue that says who has something, only who has not.
        // From level 6 on there is a time limit.
        public override int Levels
        {
            get
            {
                return 8;
            }
        }

        public override Question Make(int level, Random random)
        {
            // Two people on level 1, then one more for every two levels, up to six on level 8.
            int n = level == 1 ? 2 : level <= 3 ? 3 : level <= 5 ? 4 : level <= 7 ? 5 : 6;
            // On these levels the pool holds no true clue, only clues about who does not have
            // something.
            bool repeat = level == 3 || level == 5 || level == 7;
            // Twelve names to draw from; the people, things and owners are picked apart, so none
            // repeats within a round.
            List<int> people = Ask.Distinct(random, 12, n);
            List<int> items = Ask.Distinct(random, Items, n);
            // owners[item] is the person index holding that item; a permutation of 0..n-1, so each
            // person holds exactly one thing.
            List<int> owners = Ask.Distinct(random, n, n);
            // Index into items and owners, not into the shared list of twelve names.
            int asked = random.Next(n);

            // Every possible clue, negations included, in random order.
            var pool = new List<(bool Has, int Person, int Item)>();

            for (int person = 0; person < n; person++)
            {
                for (int item = 0; item < n; item++)
                {
                    bool has = owners[item] == person;

                    // A true line about the asked thing would give the answer
                    // away; on the levels without true lines none is offered.
                    if (!has || !(item == asked || repeat))
                    {
                        pool.Add((has, person, item));
                    }
                }
            }

            Ask.Shuffle(pool, random);

            // Clues are added until they leave a single owner for the asked
            // thing, then every clue that is not needed for that is dropped.
            List<(bool Has, int Person, int Item)> clues = new List<(bool, int, int)>();
            // n! layouts, at most 720 for six people, so checking each against the clues stays
            // cheap.
            List<int[]> layouts = Permutations(n);

            foreach (var candidate in pool)
            {
                // Checked before adding, so the loop stops as soon as the clues decide the owner;
                // if the pool runs out first, every clue is kept.
                if (OwnersOf(asked, clues, layouts).Count == 1)
                {
                    break;
                }

                clues.Add(candidate);
            }

            // Going from the back removes each redundant clue at most once, and every removal is
            // tested against the clues still left, so what remains still decides the owner.
            for (int i = clues.Count - 1; i >= 0; i--)
            {
                var trimmed = new List<(bool Has, int Person, int Item)>(clues);
                trimmed.RemoveAt(i);

                if (OwnersOf(asked, trimmed, layouts).Count == 1)
                {
                    clues.RemoveAt(i);
                }
            }

            // Shuffled, so the line that finally narrows it down is not always
            // the last one read.
            Ask.Shuffle(clues, random);

            List<Picture> lines = new List<Picture>();

            lines.Add(Picture.TextOf("q.detective.rule"));

            // The things in play: the first few on one line, the rest on a
            // second one.
            int rows = n <= 3 ? n : n == 4 ? 2 : 3;

            lines.Add(Picture.TextOf("q.detective.things." + rows, Things(items, 0, rows)));

            if (n > rows)
            {
                lines.Add(Picture.TextOf("q.detective.also." + (n - rows), Things(items, rows, n - rows)));
            }

            foreach (var clue in clues)
            {
                lines.Add(Picture.TextOf(clue.Has ? "q.detective.has" : "q.detective.not", new string[] { Name(people[clue.Person]), Thing(items[clue.Item]) }));
            }

            List<string> options = new List<string>();

            for (int i = 0; i < n; i++)
            {
                options.Add(Name(people[i]));
            }

            // Options are listed in person order, so the answer index equals the owner's person
            // index.
            Question question = new Question
            {
                PromptKey = "q.detective.who",
                PromptArgs = new string[] { Thing(items[asked]) },
                Picture = Picture.LinesOf(lines.ToArray()),
                TimeLimit = level <= 5 ? 0 : 45 - 5 * (level - 6),
                Options = options,
                Answer = owners[asked]
            };

            var why = Why(n, clues, asked, owners[asked], people, items);

            return question.Because(why.Key, why.Args);
        }

        /// <summary>
        /// The explanation: who can still have what after the clues and the
        /// pairs they force. Either the asked thing is left with the owner
        /// alone, and every other person is said to have something else or
        /// not to have it, or the owner is left with the asked thing alone,
        /// and every other thing is said to be elsewhere.
        /// </summary>
        private static (string Key, object[] Args) Why(
            int n,
            List<(bool Has, int Person, int Item)> clues,
            int asked,
            int owner,
            List<int> people,
            List<int> items)
        {
            // can[person, item] stays true while the clues still allow that person to hold that
            // item.
            bool[,] can = new bool[n, n];

            int OnlyItem(int person)
            {
                int onlyItem = -1;
                int runs = 0;

                for (int item = 0; item < n; item++)
                {
                    if (can[person, item])
                    {
                        onlyItem = item;
                        runs++;
                    }
                }

                // -1 means two or more choices are left, or none.
                return runs == 1 ? onlyItem : -1;
            }

            int OnlyPerson(int item)
            {
                int onlyPerson = -1;
                int runs = 0;

                for (int person = 0; person < n; person++)
                {
                    if (can[person, item])
                    {
                        onlyPerson = person;
                        runs++;
                    }
                }

                return runs == 1 ? onlyPerson : -1;
            }

            string Has(int item)
            {
                return Ask.Key("q.why.detective.has." + items[item]);
            }

            string HasNot(int item)
            {
                return Ask.Key("q.why.detective.not." + items[item]);
            }

            for (int person = 0; person < n; person++)
            {
                for (int item = 0; item < n; item++)
                {
                    can[person, item] = true;
                }
            }

            foreach (var clue in clues)
            {
                if (!clue.Has)
                {
                    can[clue.Person, clue.Item] = false;
                    continue;
                }

                // The holder has nothing else, and nobody else has the thing.
                for (int other = 0; other < n; other++)
                {
                    if (other != clue.Item)
                    {
                        can[clue.Person, other] = false;
                    }

                    if (other != clue.Person)
                    {
                        can[other, clue.Item] = false;
                    }
                }
            }

            // Apply the pairs that are forced, one at a time, until the asked
            // thing or its owner is settled.
            while (OnlyPerson(asked) < 0 && OnlyItem(owner) < 0)
            {
                bool applied = false;

                // A person with one thing left is the only one who can hold it, so that thing is
                // struck from everyone else.
                for (int person = 0; person < n && !applied; person++)
                {
                    int item = OnlyItem(person);

                    if (item >= 0)
                    {
                        for (int other = 0; other < n; other++)
                        {
                            if (other != person && can[other, item])
                            {
                                can[other, item] = false;
                                applied = true;
                            }
                        }
                    }
                }

                // A thing with one holder left is the only thing that person can have, so the
                // person's other things are struck.
                for (int item = 0; item < n && !applied; item++)
                {
                    int person = OnlyPerson(item);

                    if (person >= 0)
                    {
                        for (int other = 0; other < n; other++)
                        {
                            if (other != item && can[person, other])
                            {
                                can[person, other] = false;
                                applied = true;
                            }
                        }
                    }
                }

                if (!applied)
                {
                    break;
                }
            }

            List<object> args = new List<object>();
            string impossible;

            // Falls to the second explanation whenever the owner is not the sole holder left for
            // the asked thing, including when neither side was settled.
            if (OnlyPerson(asked) == owner)
            {
                impossible = "q.why.detective.others.";

                for (int person = 0; person < n; person++)
                {
                    if (person == owner)
                    {
                        continue;
                    }

                    args.Add(Name(people[person]));

                    int held = OnlyItem(person);

                    // A clue that says this person lacks the asked thing, or no
                    // known thing of their own, is told as not having it.
                    args.Add(clues.Contains((false, person, asked)) || held < 0 ? HasNot(asked) : Has(held));
                }
            }
            else
            {
                impossible = "q.why.detective.only.";

                for (int item = 0; item < n; item++)
                {
                    if (item == asked)
                    {
                        continue;
                    }

                    int holder = OnlyPerson(item);

                    // Where no one else is known to hold it, the owner is said
                    // not to have it instead.
                    if (clues.Contains((false, owner, item)) || holder < 0 || holder == owner)
                    {
                        args.Add(Name(people[owner]));
                        args.Add(HasNot(item));
                    }
                    else
                    {
                        args.Add(Name(people[holder]));
                        args.Add(Has(item));
                    }
                }
            }

            args.Add(Name(people[owner]));
            args.Add(Thing(items[asked]));

            // The key ends in n - 1, the number of name and thing pairs that come before the final
            // owner and thing.
            return (impossible + (n - 1), args.ToArray());
        }

        private static string Name(int index)
        {
            return Ask.Key("q.name." + index);
        }

        private static string Thing(int index)
        {
            return Ask.Key("q.detective.item." + index);
        }

        private static string[] Things(IReadOnlyList<int> items, int from, int count)
        {
            string[] keys = new string[count];

            for (int i = 0; i < count; i++)
            {
                keys[i] = Thing(items[from + i]);
            }

            return keys;
        }

        /// <summary>
        /// The owners of the asked thing over every layout the clues allow.
        /// <see cref="Permutations"/> is fixed for a round, hence computed
        /// once rather than per inspected clue.
        /// </summary>
        private static HashSet<int> OwnersOf(
            int asked,
            List<(bool Has, int Person, int Item)> clues,
            List<int[]> all)
        {
            HashSet<int> owners = new HashSet<int>();

            foreach (int[] layout in all)
            {
                bool consistent = true;

                foreach (var clue in clues)
                {
                    // A clue fits a layout when "this person holds this item" in the layout
                    // matches the clue's Has.
                    if ((layout[clue.Item] == clue.Person) != clue.Has)
                    {
                        consistent = false;
                        break;
                    }
                }

                if (consistent)
                {
                    // The set's size says how many people can still own the asked thing; a count
                    // of one means the clues decide it.
                    owners.Add(layout[asked]);
                }
            }

            return owners;
        }

        /// <summary>Every way of giving each person one thing, an owner per thing.</summary>
        private static List<int[]> Permutations(int n)
        {
            List<int[]> all = new List<int[]>();
            Permute(new int[n], new bool[n], 0, all);
            return all;
        }

        private static void Permute(int[] current, bool[] used, int index, List<int[]> result)
        {
            if (index == current.Length)
            {
                // Cloned, because the same array is filled in again for every later permutation.
                result.Add((int[])current.Clone());
                return;
            }

            for (int i = 0; i < current.Length; i++)
            {
                if (used[i])
                {
                    continue;
                }

                used[i] = true;
                current[index] = i;
                Permute(current, used, index + 1, result);
                // Frees the index on the way back so later branches can use it.
                used[i] = false;
            }
        }
    }
}
