/*
 * Builds multiple-choice questions about sports scoring (basketball points, league tables,
 * volleyball sets) and about repeating dance-move patterns, tempo and recall, at eight difficulty
 * levels each. Each Make call draws random numbers, builds the picture lines and an explanation
 * with Because, then passes the correct answer and chosen wrong answers to Ask.WithNumbers or
 * Ask.WithTexts. SportsRulesMaker retries a draw inside a loop until it accepts one.
 * RhythmMovesMaker draws its moves from the move list it is given at construction.
 */
using System;
using System.Collections.Generic;
using DralaRia.Learning;

namespace DralaRia.MiniGames.Questions.Makers {
public sealed class SportsRulesMaker : QuestionMaker {
    public const int Teams = 8;
    public override int Levels { get { return 8; } }

    static string Team(int index) { return Ask.Key("q.sport.team." + index); }

    /// <summary>
    /// Points still needed to take a volleyball set played to 25 and won by two: for 23 to 24 this
    /// is max(25 - 23, 24 + 2 - 23) = 3.
    /// </summary>
    public static int VolleyNeeded(int mine, int theirs) { return Math.Max(25 - mine, theirs + 2 - mine); }
    /// <summary>
    /// True while the set is still being played, meaning neither side has reached 25 or the gap is
    /// under two. For example, 25 to 24 is open and 25 to 23 is over.
    /// </summary>
    public static bool VolleyOpen(int a, int b) { return Math.Max(a, b) < 25 || Math.Abs(a - b) < 2; }

    public override Question Make(int level, Random random) {
        // Levels 7 and 8 mix harder kinds at random, and every other level uses its own number as
        // the kind. Kind 6, and any level not handled by a case, falls to the default case.
        var kind = level == 8 ? Ask.Pick(new[] { 4, 5, 6 }, random) : level == 7 ? Ask.Pick(new[] { 3, 5, 6 }, random) : level;
        var limit = level == 8 ? 30 : level == 7 ? 40 : 0;
        // Kinds 3, 4 and 5 can reject a draw and break out of the switch. The loop then draws
        // again with the same kind until one is accepted.
        while (true) {
            switch (kind) {
                case 1: {
                    var twos = Ask.Between(random, 2, 9);
                    var threes = Ask.Between(random, 1, 5);
                    var lines = new List<Picture> { Facts.Line("q.sport.rule.basket"), Facts.Line("q.sport.line.twos", twos.ToString()), Facts.Line("q.sport.line.threes", threes.ToString()) };
                    var ask = 2 * twos + 3 * threes;
                    // Wrong answers model common slips: counting baskets instead of points,
                    // swapping the 2 and 3 weights, or being off by one. For 4 twos and 2 threes
                    // the answer is 14, with wrong answers 6, 16 and 15.
                    return Ask.WithNumbers(new Question { PromptKey = "q.sport.ask.basket", Picture = Facts.Of(lines) }.Because("q.why.sports_rules.basket", twos, 2 * twos, threes, 3 * threes, ask), ask, new[] { twos + threes, 3 * twos + 2 * threes, ask + 1 }, 3, random);
                }
                case 2: {
                    var first = Ask.Between(random, 1, 8);
                    var draws = Ask.Between(random, 1, 5);
                    var second = Ask.Between(random, 0, 5);
                    var lines = LeagueLines(first, draws, second);
                    var answer = 3 * first + draws;
                    // Losses are shown but score nothing, so one wrong answer subtracts them by
                    // mistake. For 5 wins, 2 draws and 3 losses the answer is 17.
                    return Ask.WithNumbers(new Question { PromptKey = "q.sport.ask.league", Picture = Facts.Of(lines) }.Because("q.why.sports_rules.league", first, 3 * first, draws, answer), answer,
                        new[] { first + draws, 3 * first, 3 * (first + draws), 3 * first + draws - second }, 4, random);
                }
                case 3: {
                    var mine = random.Next(Teams);
                    // Adding an offset from 1 to Teams - 1, modulo Teams, makes the opponent
                    // always a different team.
                    var theirs = (mine + 1 + random.Next(Teams - 1)) % Teams;
                    var baskets = Basket(random, level >= 7, out var mineLine, Team(mine), out var mineSum);
                    var others = Basket(random, level >= 7, out var theirsLine, Team(theirs), out var theirsSum);
                    // A tied score is rejected so that the difference asked about is never zero.
                    if (baskets != others) {
                        var lines = new List<Picture> { Facts.Line("q.sport.rule.basket_all"), mineLine, theirsLine };
                        var diff = Math.Abs(baskets - others);
                        return Ask.WithNumbers(new Question { PromptKey = "q.sport.ask.by", Picture = Facts.Of(lines), TimeLimit = limit }.Because("q.why.sports_rules.by", Team(mine), mineSum, baskets, Team(theirs), theirsSum, others, Math.Max(baskets, others), Math.Min(baskets, others), diff), diff, new[] { diff + 1, diff - 1, diff + 2, Math.Max(baskets, others) }, 4, random);
                    }
                    break;
                }
                case 4: {
                    var teams = Ask.Distinct(random, Teams, 4);
                    var points = new List<int>();
                    var lines = new List<Picture> { Facts.Line("q.sport.rule.league") };
                    var wins = new List<int>();
                    var matches = Ask.Between(random, 8, 12);
                    var parts = new List<object>();
                    foreach (var team in teams) {
                        var won = Ask.Between(random, 0, matches);
                        // Draws are capped at half the match count and at the matches left after
                        // wins, so lost can never go negative.
                        var drawn = Ask.Between(random, 0, Math.Min(matches - won, matches / 2));
                        var lost = matches - won - drawn;
                        points.Add(3 * won + drawn);
                        wins.Add(won);
                        parts.Add(Team(team));
                        parts.Add($"{won} × 3 + {drawn} = {3 * won + drawn}");
                        lines.Add(Facts.Line("q.sport.line.table", Team(team), won.ToString(), drawn.ToString(), lost.ToString()));
                    }
                    // IndexOf returns the first team with the top points; the next check rejects
                    // the draw if another team shares that total.
                    var best = points.IndexOf(Max(points));
                    if (points.FindAll(p => p == points[best]).Count <= 1) {
                        var sorted = new List<int>(points);
                        sorted.Sort();
                        // The draw is accepted only when another team has more wins than the
                        // leader and the leader is at most 3 points ahead. This makes counting
                        // wins alone lead to the wrong team.
                        if (wins[best] != Max(wins) && sorted[sorted.Count - 1] - sorted[sorted.Count - 2] <= 3) {
                            var others = new List<string>();
                            foreach (var team in teams) if (team != teams[best]) others.Add(Team(team));
                            // The leader's name goes last, after each team's name and point sum,
                            // as arguments for the explanation.
                            parts.Add(Team(teams[best]));
                            return Ask.WithTexts(new Question { PromptKey = "q.sport.ask.leader", Picture = Facts.Of(lines), ChooseOnly = true, TimeLimit = limit }.Because("q.why.sports_rules.leader", parts.ToArray()), Team(teams[best]), others, 4, random);
                        }
                    }
                    break;
                }
                case 5: {
                    // Tight games start both scores at 22 instead of 14 and allow a gap of only 2
                    // instead of 6.
                    var tight = level >= 7 || random.Next(2) == 0;
                    var mine = Ask.Between(random, tight ? 22 : 14, 26);
                    var theirs = Ask.Between(random, tight ? 22 : 14, 26);
                    // From level 7 the asked team must not be ahead and must need at least two
                    // points, so the win-by-two rule matters.
                    if (VolleyOpen(mine, theirs) && Math.Abs(mine - theirs) <= (tight ? 2 : 6) && (level < 7 || mine <= theirs && VolleyNeeded(mine, theirs) >= 2)) {
                        var mineTeam = random.Next(Teams);
                        var otherTeam = (mineTeam + 1 + random.Next(Teams - 1)) % Teams;
                        var lines = new List<Picture> { Facts.Line("q.sport.rule.volley"), Facts.Line("q.sport.line.score", Team(mineTeam), mine.ToString()), Facts.Line("q.sport.line.score", Team(otherTeam), theirs.ToString()) };
                        var win = VolleyNeeded(mine, theirs);
                        var q = new Question { PromptKey = "q.sport.ask.volley", PromptArgs = new[] { Team(mineTeam) }, Picture = Facts.Of(lines), TimeLimit = limit };
                        // Once the other side has 24 or more, the target moves past 25 to their
                        // score plus two, so a separate explanation names that target.
                        if (theirs + 2 > 25) q.Because("q.why.sports_rules.volley_lead", Team(mineTeam), mine, win, theirs, theirs + 2);
                        else q.Because("q.why.sports_rules.volley", Team(mineTeam), mine, win);
                        // 25 - mine is the answer if the win-by-two rule is forgotten, and theirs
                        // - mine is the answer if the only aim is to draw level.
                        return Ask.WithNumbers(q, win, new[] { 25 - mine, theirs - mine, win + 1, win - 1 }, 4, random);
                    }
                    break;
                }
                default: {
                    var won = Ask.Between(random, 1, 8);
                    var drawn = Ask.Between(random, 1, 5);
                    var lost = Ask.Between(random, 0, 5);
                    var matches = won + drawn + lost;
                    // Draws are not shown directly. They follow from matches minus wins minus
                    // losses, and an unbeaten wording is used when there are no losses.
                    var q = new Question { PromptKey = "q.sport.ask.league", Picture = Facts.Of(new List<Picture> { Facts.Line("q.sport.rule.league"), lost == 0 ? Facts.Line("q.sport.line.played_unbeaten", matches.ToString(), won.ToString()) : Facts.Line("q.sport.line.played", matches.ToString(), won.ToString(), lost.ToString()) }), TimeLimit = limit };
                    var answer = 3 * won + drawn;
                    // For 4 wins, 2 draws and 1 loss, 7 matches are shown and the answer is 14,
                    // with wrong answers 12, 19, 6 and 13.
                    return Ask.WithNumbers(q.Because("q.why.sports_rules.played", matches, won, lost, drawn, answer), answer, new[] { 3 * won, 3 * won + matches, won + drawn, 3 * won + lost }, 4, random);
                }
            }
        }
    }

    static List<Picture> LeagueLines(int won, int drawn, int lost) {
        return new List<Picture> { Facts.Line("q.sport.rule.league"), Facts.Line("q.sport.line.won", won.ToString()), Facts.Line("q.sport.line.drawn", drawn.ToString()), Facts.Line("q.sport.line.lost", lost.ToString()) };
    }

    /// <summary>
    /// Draws one team's basketball scoring and returns its total. Through out parameters it also
    /// gives the picture line and a sum text for the explanation.
    /// </summary>
    static int Basket(Random random, bool more, out Picture line, string team, out string sum) {
        var twos = more ? Ask.Between(random, 12, 22) : Ask.Between(random, 8, 16);
        // Three-pointer and free-throw counts are drawn from sets that leave out 1, and zero
        // selects a line wording that omits that part.
        var threes = Ask.Pick(new[] { 0, 2, 3, 4, 5, 6 }, random);
        var free = Ask.Pick(new[] { 0, 2, 3, 4, 5, 6, 7, 8 }, random);
        var key = threes == 0 && free == 0 ? "q.sport.line.team_twos" : threes == 0 ? "q.sport.line.team_no_threes" : free == 0 ? "q.sport.line.team_no_free" : "q.sport.line.team_basket";
        line = Facts.Line(key, team, twos.ToString(), threes.ToString(), free.ToString());
        // For 10 twos, 2 threes and no free throws, sum is "10 × 2 + 2 × 3" and the method returns
        // 26.
        sum = twos + " × 2" + (threes > 0 ? " + " + threes + " × 3" : string.Empty) + (free > 0 ? " + " + free : string.Empty);
        return 2 * twos + 3 * threes + free;
    }
    /// <summary>
    /// Returns int.MinValue for an empty list; it is only called here on lists of four entries.
    /// </summary>
    static int Max(List<int> values) { var best = int.MinValue; foreach (var v in values) best = Math.Max(best, v); return best; }
}

public sealed class RhythmMovesMaker : QuestionMaker {
    readonly System.Collections.Generic.IReadOnlyList<string> _moves;
    public RhythmMovesMaker(DralaRia.MiniGames.Definitions.SkillGameContent content) { if (content == null) throw new System.ArgumentNullException("content"); _moves = content.Moves; }
    public override int Levels { get { return 8; } }

    /// <summary>
    /// Picks distinct moves by index from the list. With length 4 and repeat set, the third slot
    /// copies the first, giving the pattern A B A D.
    /// </summary>
    List<string> Unit(int length, Random random, bool repeat = false) {
        var chosen = Ask.Distinct(random, _moves.Count, length).ConvertAll(i => _moves[i]);
        if (length == 4 && repeat) chosen[2] = chosen[0];
        return chosen;
    }

    public override Question Make(int level, Random random) {
        switch (level) {
            case 1: case 2: case 5: {
                var size = level == 2 ? 3 : level == 1 ? 2 : 4;
                var unit = Unit(size, random, level == 5);
                // The sequence shows at least two whole units and then a partial one, so the
                // answer is unit[shown % size]. For size 3 and shown 7 it is unit[1].
                var shown = level == 5 ? size * 2 + Ask.Pick(new[] { 1, 3 }, random) : size * 2 + random.Next(size);
                var sequence = new List<string>();
                for (var i = 0; i < shown; i++) sequence.Add(unit[i % size]);
                sequence.Add("?");
                var answer = unit[shown % size];
                var distractors = new List<string>();
                foreach (var m in unit) if (m != answer) distractors.Add(m);
                // After the unit's own other moves, every move is added in shuffled order as
                // further wrong choices.
                foreach (var i in Ask.Distinct(random, _moves.Count, _moves.Count)) distractors.Add(_moves[i]);
                // At level 5 the unit repeats its first move, so one last move is ambiguous (A may
                // be followed by B or D). The explanation therefore cites the last two moves.
                var last = level == 5 ? unit[(shown - 2) % size] + " · " + unit[(shown - 1) % size] : unit[(shown - 1) % size];
                return Ask.WithTexts(new Question { PromptKey = "q.move.ask.next", Picture = Facts.Line("q.move.line.seq", string.Join(" · ", sequence)) }.Because("q.why.move_rhythm.next", string.Join(" · ", unit), last, answer), answer, distractors, level == 1 ? 3 : 4, random);
            }
            case 3: case 7: {
                var unit = Unit(4, random, level == 3 || random.Next(2) == 0);
                // Level 3 always asks about unit[0], which the forced repeat puts in the unit
                // twice.
                var move = level == 3 ? unit[0] : Ask.Pick(unit, random);
                var per = unit.FindAll(m => m == move).Count;
                var lines = new List<Picture> { Facts.Line("q.move.line.seq", string.Join(" · ", unit)) };
                int repeats;
                int bpm = 0, seconds = 0;
                if (level == 3) {
                    repeats = Ask.Between(random, 3, 8);
                    lines.Add(Facts.Line("q.move.line.repeat", repeats.ToString()));
                } else {
                    do {
                        bpm = Ask.Pick(new[] { 90, 120 }, random);
                        seconds = Ask.Pick(new[] { 40, 60, 80 }, random);
                    } while (bpm * seconds / 120 % unit.Count != 0);
                    repeats = (bpm * seconds / 120) / unit.Count;
                    lines.Add(Facts.Line("q.move.line.series"));
                    lines.Add(Facts.Line("q.move.line.tempo", bpm.ToString(), seconds.ToString()));
                }
                var answer = repeats * per;
                var q = new Question { PromptKey = "q.move.ask.count", PromptArgs = new[] { move }, Picture = Facts.Of(lines), TimeLimit = level == 7 ? 40 : 0 };
                if (level == 3) q.Because("q.why.move_rhythm.count", move, per, repeats, answer);
                else q.Because("q.why.move_rhythm.count_song", bpm, seconds, bpm * seconds / 60, bpm * seconds / 120, unit.Count, repeats, move, per, answer);
                // Wrong answers are the repeat count, the total moves, and the answer shifted by
                // one unit's count of the move.
                return Ask.WithNumbers(q, answer, new[] { repeats, repeats * unit.Count, answer + per, answer - per }, 4, random);
            }
            case 4: {
                var bpm = Ask.Pick(new[] { 90, 120 }, random);
                var seconds = Ask.Pick(new[] { 20, 30, 40, 50 }, random);
                // Beats are bpm × seconds / 60, for example 90 × 20 / 60 = 30. Every listed pair
                // gives a whole number.
                var answer = bpm * seconds / 60;
                var lines = new List<Picture> { Facts.Line("q.move.line.beat"), Facts.Line("q.move.line.tempo", bpm.ToString(), seconds.ToString()) };
                return Ask.WithNumbers(new Question { PromptKey = "q.move.ask.moves", Picture = Facts.Of(lines) }.Because("q.why.move_rhythm.beats", bpm, seconds, answer), answer, new[] { bpm, answer * 2, answer / 2, answer + 10 }, 4, random);
            }
            default: {
                var size = level == 6 ? 5 : 7;
                var unit = Ask.Distinct(random, _moves.Count, size).ConvertAll(i => _moves[i]);
                // The target is a zero-based index kept away from both ends, and the prompt shows
                // it counted from one.
                var target = level == 6 ? Ask.Between(random, 1, size - 2) : Ask.Between(random, 2, size - 3);
                var pictures = unit.ConvertAll(m => Picture.TextOf(m));
                var distractors = new List<string>();
                // The neighbours of the target come first as wrong choices, since they are the
                // likeliest confusions after watching the moves one by one.
                if (target > 0) distractors.Add(unit[target - 1]);
                if (target < size - 1) distractors.Add(unit[target + 1]);
                foreach (var m in unit) distractors.Add(m);
                var q = new Question { PromptKey = "q.move.ask.which", PromptArgs = new[] { (target + 1).ToString() }, TimeLimit = level == 8 ? 20 : 0 };
                // The moves are shown one at a time for study, with a longer display value at
                // level 6 (1.5) than at level 8 (1.2).
                return Ask.WithTexts(q.StudyOneByOne("q.move.look", pictures, level == 6 ? 1.5 : 1.2).Because("q.why.move_rhythm.which", string.Join(" · ", unit), target + 1, unit[target]), unit[target], distractors, 4, random);
            }
        }
    }
}
}
