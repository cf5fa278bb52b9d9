using System;

namespace DralaRia.Progression.Onboarding
{
    /// <summary>
    /// Who this character is: their real name, their character name and their gender. It
    /// also records whether they have come down into the world and whether they have
    /// finished the tutorial.
    /// </summary>
    public sealed class Soul
    {
        public string RealName { get; private set; }
        public string CharacterName { get; private set; }
        public bool Descended { get; private set; }
        public bool TutorialDone { get; private set; }
        public bool Unnamed { get; private set; }
        public CharacterGender Gender { get; private set; }

        /// <summary>
        /// Raised when the names, the gender or the tutorial change. Loading does not raise it.
        /// </summary>
        public event Action Changed;

        /// <summary>
        /// Load sets the state directly and raises no Changed, so a listener does not take saved
        /// data for a new change.
        /// </summary>
        public void Load(string realName, string characterName, bool descended, bool tutorialDone, CharacterGender gender = CharacterGender.Unset, bool unnamed = false)
        {
            Unnamed = unnamed;
            RealName = realName;
            CharacterName = characterName;
            Descended = descended;
            TutorialDone = tutorialDone;
            Gender = gender;
        }

        /// <summary>
        /// An Unset gender leaves the gender already held rather than clearing it.
        /// </summary>
        public void Descend(string realName, string characterName, CharacterGender gender = CharacterGender.Unset, bool unnamed = false)
        {
            Unnamed = unnamed;
            RealName = realName;
            CharacterName = characterName;
            if (gender != CharacterGender.Unset) Gender = gender;
            Descended = true;
            Changed?.Invoke();
        }

        /// <summary>
        /// Naming always clears Unnamed, whatever its value was.
        /// </summary>
        public void Name(string characterName, CharacterGender gender = CharacterGender.Unset)
        {
            CharacterName = characterName;
            if (gender != CharacterGender.Unset) Gender = gender;
            Unnamed = false;
            Changed?.Invoke();
        }

        public void FinishTutorial()
        {
            // A second call is ignored, so Changed is raised once even when both Skip and the last
            // step finish it.
            if (TutorialDone) return;
            TutorialDone = true;
            Changed?.Invoke();
        }
    }
}
