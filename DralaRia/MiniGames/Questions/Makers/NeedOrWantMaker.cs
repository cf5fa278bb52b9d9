using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Questions.Makers
{
    // Needs and wants: telling apart what one needs from what one only wants.
    public sealed class NeedOrWantMaker : QuestionMaker
    {
        private readonly SkillGameContent _content;

        public NeedOrWantMaker(SkillGameContent content)
        {
            _content = content ?? throw new ArgumentNullException(nameof(content));
        }

        public override int Levels
        {
            get { return 6; }
        }

        public override Question Make(int level, Random random)
        {
            if (level <= 3)
            {
                // Which group it belongs to: a need or a want.
                NeedOrWant item = Ask.Pick(_content.NeedsWants.FindAll(i => i.Level == level), random);
                Question question = new Question
                {
                    PromptKey = "q.need.ask", Picture = Picture.TextOf(item.Text), ChooseOnly = true
                }.Because(item.Need ? "q.why.need_or_want.need" : "q.why.need_or_want.want", item.Text);
                // Index 0 means need and 1 means want, matching the order of the fixed texts.
                return Ask.WithFixedTexts(question, item.Need ? 0 : 1, new string[] { "q.need.need", "q.need.want" });
            }
            // From level 4 the pool holds every item up to two levels lower: level 4 up to level
            // 2, level 6 up to level 4.
            int top = level - 2;
            // From level 4 the child picks the one need, or the one want, among
            // things of the other kind.
            bool findNeed = random.Next(2) == 0;
            NeedOrWant shown = Ask.Pick(_content.NeedsWants.FindAll(i => i.Level <= top && i.Need == findNeed), random);
            List <string> others = _content.NeedsWants.FindAll(i => i.Level <= top && i.Need != findNeed)
                .ConvertAll(i => i.Text);
            Ask.Shuffle(others, random);
            Question asked = new Question
            {
                PromptKey = findNeed ? "q.need.which_need" : "q.need.which_want",
                ChooseOnly = true,
                TimeLimit = level == 6 ? 14 : 0
            }.Because(shown.Need ? "q.why.need_or_want.need" : "q.why.need_or_want.want", shown.Text);
            // Level 4 offers three choices, the higher levels four.
            return Ask.WithTexts(asked, shown.Text, others, level == 4 ? 3 : 4, random);
        }
    }
}
