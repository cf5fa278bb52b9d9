/*
 * Builds fact-or-opinion questions from the content's statements, each tagged with a level and
 * with whether it is a fact. Levels 1 to 3 show one statement of that level to classify. Levels 4
 * to 6 reuse the level 1 to 3 pools and ask which of several statements is the fact, or which is
 * the opinion.
 */
using System;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Questions.Makers
{
    /// <summary>Fact or opinion — read a statement, then land it: what we know, or the judgement people add to it.</summary>
    public sealed class FactOpinionMaker : QuestionMaker
    {
        private readonly SkillGameContent _content;

        public FactOpinionMaker(SkillGameContent content) => _content = content ?? throw new ArgumentNullException(nameof(content));

        public override int Levels => 6;

        public override Question Make(int level, Random random)
        {
            if (level <= 3)
            {
                var item = Ask.Pick(_content.FactsOpinions.FindAll(i => i.Level == level), random);
                // Answer 0 means fact and 1 means opinion; the trailing full stop is trimmed so
                // the text fits inside the explanation.
                return Ask.WithFixedTexts(new Question
                {
                    PromptKey = "q.fact.ask", Picture = Picture.TextOf(item.Text), ChooseOnly = true
                }.Because(item.Fact ? "q.why.fact.fact" : "q.why.fact.opinion", item.Text.TrimEnd('.')),
                    item.Fact ? 0 : 1, new[] { "q.fact.fact", "q.fact.opinion" });
            }
            var looking = level - 3;
            var findFact = random.Next(2) == 0;
            var answer = Ask.Pick(_content.FactsOpinions.FindAll(i => i.Level == looking && i.Fact == findFact), random);
            // Statements of the other kind at the same level are the distractors; level 4 shows
            // three choices, levels 5 and 6 show four, and only level 6 sets a limit of 16.
            var other = _content.FactsOpinions.FindAll(i => i.Level == looking && i.Fact != findFact).ConvertAll(i => i.Text);
            Ask.Shuffle(other, random);
            return Ask.WithTexts(new Question
            {
                PromptKey = findFact ? "q.fact.which_fact" : "q.fact.which_opinion",
                ChooseOnly = true, TimeLimit = level == 6 ? 16 : 0
            }.Because(findFact ? "q.why.fact.fact" : "q.why.fact.opinion", answer.Text.TrimEnd('.')),
                answer.Text, other, level == 4 ? 3 : 4, random);
        }
    }
}
