using System;
using System.Collections.Generic;
using DralaRia.Content;

namespace DralaRia.Progression.Onboarding
{
    /// <summary>
    /// Who the player becomes before their own world opens: choosing a name, a character
    /// name, a gender and a first look.
    /// </summary>
    public sealed class IntroFlow
    {
        /// <summary>The stages of the intro, in order.</summary>
        public enum Step
        {
            Language,

            Title,

            Characters,

            Birth,

            RealName,

            RealNameDoubt,

            CharacterName,

            Gender,

            Look,

            Modeling,

            Confirm,

            /// <summary>Two lines shown one after the other, then Forgetting.</summary>
            Farewell,

            Forgetting,

            Descent,

            Done,
        }

        /// <summary>The characters already made, to choose from.</summary>
        public IReadOnlyList<string> Characters { get; }

        /// <summary>True when the player asked for a new character of their own.</summary>
        public bool WantsNewCharacter { get; private set; }

        /// <summary>True when the character list opened by Join was backed out of.</summary>
        public bool Cancelled { get; private set; }

        public enum TitleChoice
        {
            Begin,

            Continue,

            NewCharacter,

            Replay,
        }

        private readonly FirstNameList _names;
        private readonly ICharacterNames _taken;
        private readonly Soul _soul;
        /// <summary>
        /// Seeded from the tick count so fallback character names differ between runs.
        /// </summary>
        private readonly Random _random = new Random(Environment.TickCount);
        private string _doubted;

        /// <summary>True when the character name is suggested rather than asked for, and the look step is left out.</summary>
        public bool NamesLater { get; }

        public IntroFlow(FirstNameList names, ICharacterNames taken, Soul soul,
            bool askLanguage = false, IReadOnlyList<string> characters = null,
            int current = -1, bool namesLater = false)
        {
            NamesLater = namesLater;
            _names = names ?? new FirstNameList();
            _taken = taken;
            _soul = soul ?? new Soul();
            Characters = characters ?? Array.Empty<string>();
            _currentCharacter = current;
            // The step order in Step matters: Born and Forgotten compare against it with < and >.
            Current = askLanguage ? Step.Language : Step.Title;
            Gender = _soul.Gender;
        }

        public Step Current { get; private set; }

        /// <summary>The character being played now, or -1.</summary>
        private readonly int _currentCharacter;

        /// <summary>True once Join has opened the character list, so Back knows what it is backing out of.</summary>
        private bool _joining;

        public bool Joining => _joining;

        /// <summary>Which character was picked, for the caller to switch to.</summary>
        public int Picked { get; private set; } = -1;

        /// <summary>Seconds spent on the current step.</summary>
        public float StepTime { get; private set; }

        /// <summary>True once a character has come down and can be carried on.</summary>
        public bool CanContinue => _soul.Descended;

        /// <summary>True when an existing character was carried on.</summary>
        public bool Continued { get; private set; }

        /// <summary>True when this run reached the descent.</summary>
        public bool WentDown { get; private set; }

        /// <summary>The chosen names, meaningful once the descent has begun.</summary>
        public string RealName { get; private set; }

        public string CharacterName { get; private set; }

        public CharacterGender Gender { get; private set; }

        /// <summary>The name the doubt step is holding while it waits for an answer.</summary>
        public string Doubted => _doubted;

        /// <summary>The verdict the last answer got, so the prompt can show what was wrong with it.</summary>
        public RealNameVerdict LastRealVerdict { get; private set; }

        public CharacterNameVerdict LastCharacterVerdict { get; private set; }

        /// <summary>How forgotten everything is, 0 clear to 1 gone.</summary>
        public float Forgotten
        {
            get
            {
                if (Current == Step.Forgetting) return Math.Min(1f, StepTime / ForgettingSeconds);
                // Any step after Forgetting counts as fully forgotten; any step before it counts
                // as not forgotten at all.
                return Current > Step.Forgetting ? 1f : 0f;
            }
        }

        /// <summary>How long the birth is held: long enough to be taken in, not stared at.</summary>
        public const float BirthSeconds = 23f;

        /// <summary>Real seconds the birth takes to play.</summary>
        public const float BirthPlaySeconds = 15f;

        /// <summary>How long each farewell line is held for.</summary>
        public const float FarewellLineSeconds = 3.5f;

        /// <summary>How many farewell lines there are.</summary>
        public const int FarewellLines = 2;

        /// <summary>How long the forgetting takes.</summary>
        public const float ForgettingSeconds = 5f;

        /// <summary>How long the descent takes.</summary>
        public const float DescentSeconds = 1.6f;

        /// <summary>How clear the birth step is, 0 blank to 1 fully shown.</summary>
        public float Born
        {
            get
            {
                if (Current == Step.Birth) return Math.Min(1f, StepTime / BirthSeconds);
                return Current > Step.Birth ? 1f : 0f;
            }
        }

        public bool IsOver => Current == Step.Done;

        /// <summary>Leave the language screen for the title.</summary>
        public void LanguageChosen()
        {
            if (Current == Step.Language) Go(Step.Title);
        }

        /// <summary>Open the language screen from the title.</summary>
        public void AskLanguage()
        {
            if (Current == Step.Title) Go(Step.Language);
        }

        public void ChooseTitle(TitleChoice choice)
        {
            if (Current != Step.Title) return;

            if (choice == TitleChoice.Continue)
            {
                if (!CanContinue) return;

                // With more than one character, carrying on has to ask which.
                if (Characters.Count > 1) Go(Step.Characters);
                else ContinueNow();
                return;
            }
            if (choice == TitleChoice.NewCharacter)
            {
                NewCharacter();
                return;
            }
            // Begin and Replay both start from the birth.
            Go(Step.Birth);
        }

        /// <summary>Carry the last character on rather than coming down again.</summary>
        public void ContinueNow()
        {
            // Sets names from the soul and ends the flow without a descent, so WentDown stays
            // false.
            if (!CanContinue || IsOver) return;

            Continued = true;
            RealName = _soul.RealName;
            CharacterName = _soul.CharacterName;
            Go(Step.Done);
        }

        /// <summary>Start the intro from the birth, unless it is already over.</summary>
        public void BeginNow()
        {
            if (IsOver) return;

            Go(Step.Birth);
        }

        public void Join()
        {
            _joining = true;
            // With no characters to list, Join starts a birth instead. _joining is still set, so a
            // later Back from Characters would cancel.
            Go(Characters.Count > 0 ? Step.Characters : Step.Birth);
        }

        /// <summary>Choosing a character ends this and says which one; the caller switches.</summary>
        public void ChooseCharacter(int index)
        {
            if (Current != Step.Characters) return;
            // An index equal to Count is the "new character" slot after the list.
            if (index < 0 || index > Characters.Count) return;

            if (index == Characters.Count)
            {
                NewCharacter();
                return;
            }

            if (index == _currentCharacter)
            {
                // The character already being played: carry it on.
                ContinueNow();
                return;
            }

            Picked = index;
            Go(Step.Done);
        }

        /// <summary>
        /// Asks for a new character. With none come down yet, this goes through birth instead.
        /// </summary>
        private void NewCharacter()
        {
            // A new character needs a soul that has come down once; before that, the birth is the
            // way in.
            if (!_soul.Descended)
            {
                Go(Step.Birth);
                return;
            }
            WantsNewCharacter = true;
            Go(Step.Done);
        }

        public void Tick(float seconds)
        {
            if (seconds <= 0f) return;
            // Birth time is scaled by 23/15, about 1.53 per real second, so StepTime reaches
            // BirthSeconds after 15 real seconds.
            StepTime += Current == Step.Birth ? seconds * BirthSeconds / BirthPlaySeconds : seconds;

            switch (Current)
            {
                case Step.Birth:
                    if (StepTime >= BirthSeconds) Go(Step.RealName);
                    break;

                case Step.Farewell:
                    if (StepTime >= FarewellLineSeconds) NextFarewellLine();
                    break;

                case Step.Forgetting:
                    if (StepTime >= ForgettingSeconds) Go(Step.Descent);
                    break;

                case Step.Descent:
                    if (StepTime >= DescentSeconds)
                    {
                        // The soul comes down only once the descent has played out, with the names
                        // and gender gathered along the way.
                        _soul.Descend(RealName, CharacterName, Gender, NamesLater);
                        WentDown = true;
                        Go(Step.Done);
                    }
                    break;
            }
        }

        /// <summary>Skip the birth, or the farewell line showing.</summary>
        public void Skip()
        {
            if (Current == Step.Birth) Go(Step.RealName);
            else if (Current == Step.Farewell) NextFarewellLine();
        }

        public RealNameVerdict SubmitRealName(string text)
        {
            // Outside the RealName step nothing changes, and the previous verdict comes back.
            if (Current != Step.RealName) return LastRealVerdict;

            RealNameVerdict verdict = NameRules.CheckRealName(text, _names);
            LastRealVerdict = verdict;
            string tidied = NameRules.TidyRealName(text);

            if (verdict == RealNameVerdict.Ok)
            {
                AcceptRealName(tidied);
            }
            else if (verdict == RealNameVerdict.Unusual)
            {
                // An unusual name entered twice in a row, compared by key, is accepted without
                // asking again.
                if (_doubted != null && NameRules.Key(_doubted) == NameRules.Key(tidied))
                    AcceptRealName(tidied);
                else
                {
                    _doubted = tidied;
                    // Any other verdict leaves the player on RealName, with LastRealVerdict saying
                    // what was wrong.
                    Go(Step.RealNameDoubt);
                }
            }
            return verdict;
        }

        public void AnswerDoubt(bool itIsMyName)
        {
            if (Current != Step.RealNameDoubt) return;

            if (itIsMyName) AcceptRealName(_doubted);
            else Go(Step.RealName);
        }

        public CharacterNameVerdict SubmitCharacterName(string text)
        {
            if (Current != Step.CharacterName) return LastCharacterVerdict;

            CharacterNameVerdict verdict = NameRules.CheckCharacterName(text, _taken);
            LastCharacterVerdict = verdict;
            // A rejected name keeps the step and leaves CharacterName as it was.
            if (verdict != CharacterNameVerdict.Ok) return verdict;

            CharacterName = NameRules.TidyCharacterName(text);
            Go(Step.Gender);
            return verdict;
        }

        public void ChooseGender(CharacterGender gender)
        {
            if (Current != Step.Gender || gender == CharacterGender.Unset) return;

            Gender = gender;
            // With NamesLater the look is skipped and the flow goes straight to Confirm.
            Go(NamesLater ? Step.Confirm : Step.Look);
        }

        /// <summary>Whether to go straight into making a body, or keep the character as they are.</summary>
        public void ChooseLook(bool modelNow)
        {
            if (Current != Step.Look) return;

            ModeledFirst = modelNow;
            Go(modelNow ? Step.Modeling : Step.Confirm);
        }

        /// <summary>True when the player chose to model the body straight away.</summary>
        public bool ModeledFirst { get; private set; }

        /// <summary>Which farewell line is showing.</summary>
        public int FarewellLine { get; private set; }

        public void FinishModeling()
        {
            if (Current == Step.Modeling) Go(Step.Confirm);
        }

        public void ConfirmDescent(bool goDown)
        {
            if (Current != Step.Confirm) return;

            // Resetting the line means another attempt after backing out starts from the first
            // farewell line.
            if (goDown) { FarewellLine = 0; Go(Step.Farewell); }
            else Go(NamesLater ? Step.Gender : Step.Look);
        }

        /// <summary>
        /// Finish the descent immediately with supplied names, skipping every presentation.
        /// </summary>
        public void FinishNow(string realName, string characterName)
        {
            if (IsOver) return;

            RealName = realName;
            CharacterName = characterName;
            // Always descends with Unset gender and namesLater false, whatever was chosen earlier.
            _soul.Descend(realName, characterName, CharacterGender.Unset, false);
            WentDown = true;
            Go(Step.Done);
        }

        /// <summary>Steps back through the choice of characters and the questions, keeping what was said.</summary>
        public void Back()
        {
            switch (Current)
            {
                case Step.Characters:
                    // A list opened by Join ends the flow as cancelled; one opened from the title
                    // goes back to it.
                    if (_joining) { Cancelled = true; Go(Step.Done); }
                    else           Go(Step.Title);
                    break;

                case Step.RealNameDoubt:   Go(Step.RealName); break;
                // With NamesLater, this step is never reached, because AcceptRealName goes
                // straight to Gender.
                case Step.CharacterName:   Go(Step.RealName); break;
                case Step.Gender:          Go(NamesLater ? Step.RealName : Step.CharacterName); break;
                case Step.Look:            Go(Step.Gender); break;
                // Backing out of modeling moves forward to Confirm, the same as finishing it.
                case Step.Modeling:        FinishModeling(); break;
                case Step.Confirm:         Go(NamesLater ? Step.Gender : Step.Look); break;
            }
        }

        private void AcceptRealName(string name)
        {
            RealName = name;
            _doubted = null;
            LastRealVerdict = RealNameVerdict.Ok;

            // Without NamesLater, the character name is asked for next and nothing is suggested.
            if (!NamesLater) { Go(Step.CharacterName); return; }

            // Suggest a character name if there is none yet.
            if (CharacterName == null)
            {
                string suggestion = NameRules.Suggest(_names.Suggestions, _random, _taken);
                // The fallback is "Zenvovan" plus a number from 10 to 99. A name chosen earlier is
                // kept when stepping back through.
                CharacterName = suggestion ?? "Zenvovan" + _random.Next(10, 100);
            }
            Go(Step.Gender);
        }

        private void NextFarewellLine()
        {
            FarewellLine++;
            // Passing the last line moves to Forgetting; Go resets StepTime there too.
            if (FarewellLine >= FarewellLines) Go(Step.Forgetting);
            else StepTime = 0f; // a clean start for the second line's own read
        }

        private void Go(Step step)
        {
            // Every change of step restarts StepTime, which the timed steps in Tick depend on.
            Current = step;
            StepTime = 0f;
        }
    }
}
