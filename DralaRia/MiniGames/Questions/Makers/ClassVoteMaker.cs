/*
 * Builds one class-vote reading question per call. It picks a vote topic, shuffles that topic's
 * options so each contender gets a random name, and turns the level into an archetype that decides
 * what is asked. Tally draws random distinct counts, Order finds the leader and runner-up, and Sum
 * adds the counts. Each branch lays its lines under the topic line and attaches an explanation
 * through Because. It then hands the right answer and its distractors to an Ask helper, which
 * builds the choices.
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Questions.Makers
{
    /// <summary>Class Vote — read a tally: the winner, the total, the margin, counts from ballots, majorities, second rounds and percents.</summary>
    public sealed class ClassVoteMaker : QuestionMaker
    {
        /// <summary>
        /// Source of vote topics: a topic's Options give the contender names and its Question gives
        /// the topic line.
        /// </summary>
        private readonly SkillGameContent _content;

        public ClassVoteMaker(SkillGameContent content) => _content = content ?? throw new ArgumentNullException(nameof(content));

        /// <summary>
        /// Levels 1 to 7 each map to one archetype, and level 8 mixes the second-round and percent
        /// questions.
        /// </summary>
        public override int Levels => 8;

        /// <summary>Distinct vote counts in a range — every contender gets a tally.</summary>
        private static List<int> Tally(int choices, int low, int high, Random random)
            => Ask.Distinct(random, high - low + 1, choices).ConvertAll(i => i + low);

        public override Question Make(int level, Random random)
        {
            var topic = Ask.Pick(_content.VoteTopics, random);
            // Only the second-round and percent questions use this limit; the other branches leave
            // TimeLimit unset.
            var seconds = Facts.Clock(level, 7, 45, 10);
            // Level 8 draws archetype 7 or 8, and 8 falls through to the default percent branch.
            var archetype = level == 8 ? Ask.Pick(new[] { 7, 8 }, random) : level;
            var choices = new List<string>(topic.Options);
            // Shuffling this copy, not topic.Options, gives random names to positions 0, 1, 2 and
            // so on, so votes[i] always belongs to choices[i].
            Ask.Shuffle(choices, random);
            var lines = new List<Picture> { Facts.Line("q.vote.line.topic", topic.Question) };
            switch (archetype)
            {
                case 1: case 2: case 3:
                {
                    // Winner questions always show three names; total and margin questions show
                    // three or four.
                    var contenders = archetype == 1 ? 3 : Ask.Between(random, 3, 4);
                    // The counts are distinct, so Order finds one clear leader and the margin is
                    // never zero.
                    var votes = Tally(contenders, 2, 12, random);
                    for (var i = 0; i < contenders; i++) lines.Add(Facts.Line("q.vote.line.votes", choices[i], votes[i].ToString()));
                    // order[0] is the position with the most votes and order[1] the position with
                    // the second most.
                    var order = Order(votes);
                    var total = Sum(votes);
                    // The wrong answers are the other names on show; with three contenders there
                    // are exactly two.
                    if (archetype == 1)
                        return Ask.WithTexts(new Question
                        {
                            PromptKey = "q.vote.ask.winner",
                            Picture = Facts.Of(lines)
                        }.Because("q.why.vote.winner", choices[order[0]], votes[order[0]], choices[order[1]], votes[order[1]]),
                            choices[order[0]], choices.GetRange(0, contenders).FindAll(c => c != choices[order[0]]), 3, random);
                    // Distractors are the off-by-one sums, a tens slip and the total without the
                    // first listed count: counts 5, 8 and 11 give 24 against 25, 23, 34 and 19.
                    if (archetype == 2)
                        return Ask.WithNumbers(new Question
                        {
                            PromptKey = "q.vote.ask.total",
                            Picture = Facts.Of(lines)
                        }.Because("q.why.vote.total", string.Join(" + ", votes), total),
                            total, new[] { total + 1, total - 1, total + 10, total - votes[0] }, 4, random);
                    // The difference is always positive because the top count is unique: 11 and 7
                    // give 4.
                    var by = votes[order[0]] - votes[order[1]];
                    // Distractors include each finalist's raw count, which catches a reader who
                    // names a tally instead of the difference.
                    return Ask.WithNumbers(new Question
                    {
                        PromptKey = "q.vote.ask.by", PromptArgs = new[] { choices[order[0]], choices[order[1]] },
                        Picture = Facts.Of(lines)
                    }.Because("q.why.vote.by", choices[order[0]], votes[order[0]], choices[order[1]], votes[order[1]], by),
                        by, new[] { by + 1, by - 1, votes[order[0]], votes[order[1]] }, 4, random);
                }
                case 4:
                {
                    // "How many voted X?" — the class took a secret ballot, one name tallied per voter.
                    var contenders = 3;
                    // Three distinct counts from 2 to 5 give between 2+3+4 = 9 and 3+4+5 = 12
                    // ballots.
                    var votes = Tally(contenders, 2, 5, random);
                    var ballots = new List<string>();
                    for (var i = 0; i < contenders; i++) for (var v = 0; v < votes[i]; v++) ballots.Add(choices[i]);
                    // Shuffling mixes the names up, so each count has to be read from the whole
                    // list rather than from runs of one name.
                    Ask.Shuffle(ballots, random);
                    var ask = random.Next(contenders);
                    lines.Add(Facts.Line("q.vote.line.ballots", string.Join(", ", ballots)));
                    // Distractors are the off-by-ones, the whole ballot count and the next
                    // contender's count, wrapping from the last name to the first.
                    return Ask.WithNumbers(new Question
                    {
                        PromptKey = "q.vote.ask.count", PromptArgs = new[] { choices[ask] },
                        Picture = Facts.Of(lines)
                    }.Because("q.why.vote.count", choices[ask], votes[ask]),
                        votes[ask], new[] { votes[ask] + 1, votes[ask] - 1, ballots.Count, votes[(ask + 1) % contenders] }, 4, random);
                }
                case 5:
                {
                    // Is one name more than half of ALL the votes?
                    var contenders = 3;
                    var votes = Tally(contenders, 2, 14, random);
                    // Half the time the leader is asked about; otherwise any of the three is
                    // asked, which may again be the leader.
                    var top = Order(votes)[random.Next(2) == 0 ? 0 : random.Next(contenders)];
                    if (random.Next(3) == 0) votes[top] = Sum(votes) - votes[top];   // sometimes floor it: a tie, not more
                    // The total is taken after any change: for 3, 5 and 6 with the 6 replaced by
                    // 8, the total is 16 and twice 8 is 16, a tie.
                    var total = Sum(votes);
                    for (var i = 0; i < contenders; i++) lines.Add(Facts.Line("q.vote.line.votes", choices[i], votes[i].ToString()));
                    // Doubling avoids dividing, since a majority means twice the count exceeds the
                    // total: 7 of 13 gives 14 > 13, while 7 of 14 is only half.
                    var twice = votes[top] * 2;
                    // Answer 0 is yes and answer 1 is no; an exact half counts as no but has its
                    // own explanation key.
                    return Ask.WithFixedTexts(new Question
                    {
                        PromptKey = "q.vote.ask.majority", PromptArgs = new[] { choices[top] },
                        Picture = Facts.Of(lines), ChooseOnly = true
                    }.Because(twice > total ? "q.why.vote.majority.yes" : twice == total ? "q.why.vote.majority.half" : "q.why.vote.majority.no",
                        choices[top], votes[top], total, twice),
                        votes[top] * 2 > total ? 0 : 1, new[] { "q.vote.yes", "q.vote.no" });
                }
                case 6:
                {
                    // More than half of the VOTERS — how many votes make a majority.
                    var voters = Ask.Between(random, 9, 31);
                    lines.Add(Facts.Line("q.vote.line.voters", voters.ToString()));
                    // Integer division covers both parities: 10 voters give 5 + 1 = 6, and 11
                    // voters also give 5 + 1 = 6.
                    var majority = voters / 2 + 1;
                    // Distractors include half the voters and half rounded up plus one, which
                    // gives 7 for 11 voters.
                    return Ask.WithNumbers(new Question
                    {
                        PromptKey = "q.vote.ask.half", Picture = Facts.Of(lines)
                    }.Because(voters % 2 == 0 ? "q.why.vote.half.even" : "q.why.vote.half.odd", voters, voters / 2, majority),
                        majority, new[] { voters / 2, (voters + 1) / 2 + 1, majority + 1, majority - 1 }, 4, random);
                }
                case 7:
                {
                    // "If the votes for X move to Y, who wins?" — the two smallest tallies join the top two in a second round.
                    for (var group = 0; ; group++)
                    {
                        var ballots = Tally(4, 2, 12, random);
                        // ranked[0] and ranked[1] are the finalists; ranked[2] and ranked[3] are
                        // the two names whose votes move.
                        var ranked = Order(ballots);
                        var plurality = Sum(ballots);
                        if (ballots[ranked[0]] * 2 > plurality) continue;   // already a winner — another count
                        var firstIndex = ranked[0];
                        var secondIndex = ranked[1];
                        // scenario[0] holds the leader's second-round total and scenario[1] the
                        // runner-up's, both starting from their first-round counts.
                        var scenario = new[] { ballots[firstIndex], ballots[secondIndex] };
                        var moveLines = new List<Picture>();
                        // swap picks which finalist takes the third-place votes, and the
                        // fourth-place votes go to the other: with 9, 8, 6 and 5, swap 0 gives 15
                        // to 13 and swap 1 gives 14 to 14, which is redrawn.
                        var swap = random.Next(2);
                        foreach (var loser in new[] { ranked[2], ranked[3] })
                        {
                            var to = loser == ranked[2] ? swap : 1 - swap;
                            scenario[to] += ballots[loser];
                            moveLines.Add(Facts.Line("q.vote.line.moves", choices[loser], to == 0 ? choices[firstIndex] : choices[secondIndex]));
                        }
                        if (scenario[0] == scenario[1]) continue;   // a tie has no winner — another count
                        // for the first twenty counts, favour a second round that changes the leader
                        if (group < 20 && scenario[0] > scenario[1] && random.Next(2) == 0) continue;
                        for (var i = 0; i < 4; i++) lines.Add(Facts.Line("q.vote.line.votes", choices[i], ballots[i].ToString()));
                        lines.Add(Facts.Line("q.vote.line.second_round"));
                        lines.AddRange(moveLines);
                        var winner = scenario[0] > scenario[1] ? choices[firstIndex] : choices[secondIndex];
                        // leaned holds the votes each finalist gained, in the same order as
                        // scenario, for the explanation.
                        var leaned = new[] { 0, 0 };
                        leaned[swap] = ballots[ranked[2]];
                        leaned[1 - swap] = ballots[ranked[3]];
                        // The wrong answers are the beaten finalist and the two eliminated names.
                        var texts = new List<string> { choices[scenario[0] > scenario[1] ? secondIndex : firstIndex], choices[ranked[2]], choices[ranked[3]] };
                        return Ask.WithTexts(new Question
                        {
                            PromptKey = "q.vote.ask.second", Picture = Facts.Of(lines), TimeLimit = seconds
                        }.Because("q.why.vote.second", choices[firstIndex], ballots[firstIndex], leaned[0], scenario[0],
                            choices[secondIndex], ballots[secondIndex], leaned[1], scenario[1], winner), winner, texts, 4, random);
                    }
                }
                default:
                {
                    // A PERCENT of the whole vote.
                    var whole = Ask.Pick(new[] { 10, 20, 25, 50 }, random);
                    // part is the percent one vote is worth: with 10 votes each is 10%, and with
                    // 25 votes each is 4%.
                    var part = 100 / whole;
                    var contenders = 3;
                    List<int> values;
                    do
                    {
                        values = Tally(contenders - 1, 2, whole / 2, random);
                        values.Add(whole - Sum(values));
                    } while (values[contenders - 1] < 2 || new System.Collections.Generic.HashSet<int>(values).Count < contenders);
                    for (var i = 0; i < contenders; i++) lines.Add(Facts.Line("q.vote.line.votes", choices[i], values[i].ToString()));
                    var ask = random.Next(contenders);
                    // For example, 7 of 20 votes at 5% each is 35%.
                    var answer = values[ask] * part;
                    // Distractors are the raw vote count, ten points either way and one vote too
                    // many.
                    return Ask.WithNumbers(new Question
                    {
                        PromptKey = "q.vote.ask.percent", PromptArgs = new[] { choices[ask] },
                        Picture = Facts.Of(lines), TimeLimit = seconds
                    }.Because("q.why.vote.percent", whole, part, choices[ask], values[ask], answer),
                        answer, new[] { values[ask], answer + 10, answer - 10, answer + part }, 4, random);
                }
            }
        }

        /// <summary>
        /// Plain total of the counts; an empty list gives 0.
        /// </summary>
        private static int Sum(List<int> values)
        {
            var sum = 0;
            foreach (var value in values) sum += value;
            return sum;
        }

        /// <summary>Positions, most votes first. The top count is unique — the maker never draws a tie for gold.</summary>
        private static List<int> Order(List<int> votes)
        {
            // Sorting positions rather than counts keeps each result tied to both choices and
            // votes.
            var positions = new List<int>();
            for (var i = 0; i < votes.Count; i++) positions.Add(i);
            // Comparing y against x gives descending order.
            positions.Sort((x, y) => votes[y].CompareTo(votes[x]));
            return positions;
        }
    }
}
