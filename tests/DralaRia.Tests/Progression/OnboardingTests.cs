/*
 * Drives the intro flow and the tutorial against a Soul that holds the player's names, gender and
 * progress. IntroFlow is a step machine: title choices, timed stages advanced by Tick using the
 * flow's own second constants, name entry checked by NameRules, then gender, look and a final
 * confirm that makes the soul descend. NameRules tidies, keys, checks and suggests names using a
 * FirstNameList and the TakenNames set. TutorialFlow takes progress reports for each step, praises
 * for PraiseSeconds between steps, and marks the soul done at the end or when skipped.
 */
using System;
using DralaRia.Progression.Onboarding;
using Xunit;

namespace DralaRia.Tests.Progression
{
    public class OnboardingTests
    {
        /// <summary>
        /// One known first name and one suggestion; the names-later path and Suggest draw from the
        /// suggestion.
        /// </summary>
        static FirstNameList Names()
        {
            var names = new FirstNameList();
            names.Add("Ana");
            names.AddSuggestion("Luna");
            return names;
        }

        [Fact]
        public void TheIntroAsksLanguageNamesGenderAndLookThenComesDown()
        {
            var soul = new Soul();
            // Taken names are compared by key, so "leo_7" collides with "Leo7".
            var flow = new IntroFlow(Names(), new TakenNames(new[] { "Leo7" }), soul, askLanguage: true);

            flow.LanguageChosen();
            flow.ChooseTitle(IntroFlow.TitleChoice.Begin);
            // The timed birth stage has to play out before names are asked for.
            flow.Tick(IntroFlow.BirthPlaySeconds);
            // The real name is tidied: the doubled space collapses and each word is capitalised.
            Assert.Equal(RealNameVerdict.Ok, flow.SubmitRealName("ana  maria"));
            Assert.Equal(CharacterNameVerdict.Taken, flow.SubmitCharacterName("leo_7"));
            Assert.Equal(CharacterNameVerdict.Ok, flow.SubmitCharacterName("Ana9"));
            flow.ChooseGender(CharacterGender.Woman);
            // Choosing a look goes into modeling, which has to be finished before the confirm.
            flow.ChooseLook(true);
            Assert.Equal(IntroFlow.Step.Modeling, flow.Current);
            flow.FinishModeling();
            flow.ConfirmDescent(true);
            // After the confirm, two farewell lines and the forgetting stage each run on their own
            // timer before the descent.
            flow.Tick(IntroFlow.FarewellLineSeconds);
            flow.Tick(IntroFlow.FarewellLineSeconds);
            flow.Tick(IntroFlow.ForgettingSeconds);
            Assert.Equal(IntroFlow.Step.Descent, flow.Current);
            flow.Tick(IntroFlow.DescentSeconds);

            // Only the end of the descent sets IsOver and WentDown, and the soul then records the
            // names and gender.
            Assert.True(flow.IsOver && flow.WentDown);
            Assert.True(soul.Descended);
            Assert.Equal(("Ana Maria", "Ana9", CharacterGender.Woman), (soul.RealName, soul.CharacterName, soul.Gender));
        }

        [Fact]
        public void ACharacterIsPickedOrCarriedOnFromTheTitle()
        {
            var soul = new Soul();
            soul.Load("Ana", "Ana9", true, true);
            // current: 0 marks the character in use; picking a different one ends on that pick.
            var flow = new IntroFlow(Names(), null, soul, characters: new[] { "Ana9", "Leo7" }, current: 0);
            flow.ChooseTitle(IntroFlow.TitleChoice.Continue);
            Assert.Equal(IntroFlow.Step.Characters, flow.Current);
            flow.ChooseCharacter(1);
            Assert.Equal(1, flow.Picked);

            var again = new IntroFlow(Names(), null, soul, characters: new[] { "Ana9", "Leo7" }, current: 0);
            again.ChooseTitle(IntroFlow.TitleChoice.Continue);
            again.ChooseCharacter(0);
            // Continuing with the character already in use ends the flow without going down.
            Assert.True(again.Continued && again.IsOver && !again.WentDown);

            var fresh = new IntroFlow(Names(), null, soul, characters: new[] { "Ana9" });
            fresh.ChooseTitle(IntroFlow.TitleChoice.NewCharacter);
            // NewCharacter ends the flow with a request for a new character instead of starting
            // the birth.
            Assert.True(fresh.WantsNewCharacter);
        }

        [Fact]
        public void IntroRulesForDoubtsBackingOutAndNamesLater()
        {
            var flow = new IntroFlow(Names(), null, new Soul(), namesLater: true);
            flow.ChooseTitle(IntroFlow.TitleChoice.Continue);
            // Continue with no characters stays on the title.
            Assert.Equal(IntroFlow.Step.Title, flow.Current);
            flow.ChooseTitle(IntroFlow.TitleChoice.Begin);
            // Skip passes the birth stage without any ticking.
            flow.Skip();
            Assert.Equal(RealNameVerdict.Unusual, flow.SubmitRealName("Xyz"));
            Assert.Equal(IntroFlow.Step.RealNameDoubt, flow.Current);
            flow.Back();
            // Submitting the same unusual name again after Back is accepted, and with namesLater
            // the character-name step is passed over and a name starting with the suggestion is
            // filled in.
            flow.SubmitRealName("xyz");
            Assert.Equal(IntroFlow.Step.Gender, flow.Current);
            Assert.StartsWith("Luna", flow.CharacterName);
            // Unset gender is refused and the flow stays on that step.
            flow.ChooseGender(CharacterGender.Unset);
            Assert.Equal(IntroFlow.Step.Gender, flow.Current);
            flow.ChooseGender(CharacterGender.Man);
            Assert.Equal(IntroFlow.Step.Confirm, flow.Current);
            // Declining the confirm returns to the gender step.
            flow.ConfirmDescent(false);
            Assert.Equal(IntroFlow.Step.Gender, flow.Current);

            var joining = new IntroFlow(Names(), null, new Soul(), characters: new[] { "Ana9" });
            joining.Join();
            // Back from the first step of a join cancels the whole flow.
            joining.Back();
            Assert.True(joining.Cancelled && joining.IsOver);
        }

        [Fact]
        public void NamesAreTidiedCheckedKeyedAndSuggested()
        {
            var names = Names();
            var spanish = new FirstNameList();
            spanish.Add("Zoë");
            spanish.AddSuggestion(" Sol ");
            names.Merge(spanish);
            var taken = new TakenNames(new[] { "Sol7" });

            // The curly apostrophe becomes straight, spaces are trimmed and collapsed, and each
            // part after a space, apostrophe or hyphen is capitalised.
            Assert.Equal("O'Brien Mary-Jo", NameRules.TidyRealName("  o’brien   mary-jo "));
            Assert.Equal(RealNameVerdict.Ok, NameRules.CheckRealName("zoe", names));
            // Key drops the underscore and the diaeresis and lowercases, but keeps the ñ in
            // "niño".
            Assert.Equal("zoe7", NameRules.Key("Zoë_7"));
            Assert.Equal("niño", NameRules.Key("Niño"));
            // The merged suggestion " Sol " is trimmed, and Suggest extends it into a name that
            // passes the character check and avoids the taken Sol7.
            string suggested = NameRules.Suggest(names.Suggestions, new Random(3), taken);
            Assert.StartsWith("Sol", suggested);
            Assert.Equal(CharacterNameVerdict.Ok, NameRules.CheckCharacterName(suggested, taken));
            // A suggestion containing a space cannot become a valid name, so Suggest returns none.
            Assert.Null(NameRules.Suggest(new[] { "a b" }, new Random(3)));
        }

        [Fact]
        public void EveryWayANameCanFail()
        {
            var names = Names();
            Assert.Equal(RealNameVerdict.Empty, NameRules.CheckRealName("  ", names));
            // Digits are reported before signs when a name has both.
            Assert.Equal(RealNameVerdict.HasDigits, NameRules.CheckRealName("Ann2!", names));
            Assert.Equal(RealNameVerdict.HasSigns, NameRules.CheckRealName("Ann!", names));
            // A leading hyphen counts as a sign, though the inner hyphen in "mary-jo" is allowed.
            Assert.Equal(RealNameVerdict.HasSigns, NameRules.CheckRealName("-Ana", names));
            Assert.Equal(RealNameVerdict.TooShort, NameRules.CheckRealName("A", names));
            Assert.Equal(RealNameVerdict.TooLong, NameRules.CheckRealName("Ana " + new string('b', 30), names));
            // "Annna" is not in the list, and with a null list even "Ana" is Unusual.
            Assert.Equal(RealNameVerdict.Unusual, NameRules.CheckRealName("Annna", names));
            Assert.Equal(RealNameVerdict.Unusual, NameRules.CheckRealName("Ana", null));

            Assert.Equal(CharacterNameVerdict.Empty, NameRules.CheckCharacterName(null, null));
            Assert.Equal(CharacterNameVerdict.HasSpaces, NameRules.CheckCharacterName("a b", null));
            Assert.Equal(CharacterNameVerdict.HasSigns, NameRules.CheckCharacterName("ab.7", null));
            // Two characters is too short and seventeen is too long; a name needs a digit, and one
            // letter with two digits is too few letters.
            Assert.Equal(CharacterNameVerdict.TooShort, NameRules.CheckCharacterName("a7", null));
            Assert.Equal(CharacterNameVerdict.TooLong, NameRules.CheckCharacterName("abcdefghijklmnop7", null));
            Assert.Equal(CharacterNameVerdict.NoDigit, NameRules.CheckCharacterName("abc", null));
            Assert.Equal(CharacterNameVerdict.TooFewLetters, NameRules.CheckCharacterName("a77", null));
        }

        [Fact]
        public void TheSoulComesDownIsNamedAndFinishesTheTutorialOnce()
        {
            var soul = new Soul();
            int changes = 0;
            soul.Changed += () => changes++;
            // Load raises no Changed; the descent, the naming and the first FinishTutorial make
            // the three changes counted.
            soul.Load("Ana", null, false, false, CharacterGender.Woman);
            // Descending with Unset gender keeps the Woman loaded earlier, and unnamed holds until
            // Name is called.
            soul.Descend("Ana", "Ana9", CharacterGender.Unset, unnamed: true);
            Assert.True(soul.Unnamed);
            soul.Name("Luna4");
            soul.FinishTutorial();
            // The second finish changes nothing and raises no event.
            soul.FinishTutorial();

            Assert.Equal(3, changes);
            Assert.Equal(("Luna4", CharacterGender.Woman, false), (soul.CharacterName, soul.Gender, soul.Unnamed));
            Assert.True(soul.Descended && soul.TutorialDone);
        }

        [Fact]
        public void TheTutorialRunsStepByStepAndTellsTheSoul()
        {
            var soul = new Soul();
            var tutorial = new TutorialFlow(soul);
            tutorial.Report(TutorialFlow.Step.Walk, 4f);
            tutorial.Report(TutorialFlow.Step.Jump);
            // A report for a step other than the current one is ignored; walking 4 and then 2
            // completes the walk and starts the praise.
            tutorial.Report(TutorialFlow.Step.Walk, 2f);
            Assert.True(tutorial.Praising);
            // A report made during the praise is not carried into the next step, which starts at 0
            // progress.
            tutorial.Report(TutorialFlow.Step.Walk, 2f);
            tutorial.Tick(TutorialFlow.PraiseSeconds);
            Assert.Equal((TutorialFlow.Step.Jump, 2, 0f), (tutorial.Current, tutorial.Number, tutorial.Progress));

            // The loop ends only if every remaining step completes on a report of 2.
            while (!tutorial.IsOver)
            {
                tutorial.Report(tutorial.Current, 2f);
                tutorial.Tick(TutorialFlow.PraiseSeconds);
            }
            Assert.True(soul.TutorialDone);
            // A new flow over a soul that has already finished starts out over.
            Assert.True(new TutorialFlow(soul).IsOver);
        }

        [Fact]
        public void SkippingTheTutorialFinishesIt()
        {
            var soul = new Soul();
            var tutorial = new TutorialFlow(soul);
            tutorial.Skip();
            Assert.True(tutorial.Skipped && tutorial.IsOver && soul.TutorialDone);
            // Skipping leaves Number on the last step.
            Assert.Equal(TutorialFlow.StepCount, tutorial.Number);
        }
    }
}
