using DralaRia.Content;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DralaRia.Game.Bootstrap
{
/// <summary>What the title screen and pause menu can do while the game runs.</summary>
    public sealed class GameSession
    {
        /// <summary>The profile to resume rather than ask for again.</summary>
        readonly string _slot;

        public GameSession(LanguageList languages, string slot)
        {
            // A null list becomes an empty one, so the language menu never has to check for null.
            Languages = languages ?? new LanguageList();
            _slot = slot;
        }

        public LanguageList Languages { get; }

        public void ToTitle()
        {
            // The reload keeps the same slot but opens the title screen instead of resuming play.
            ProfileLaunch.Set(_slot, ProfileLaunch.Mode.Title);
            Reload();
        }

        public void ChangeLanguage(string code)
        {
            // The choice is saved to PlayerPrefs before the reload, because Boot reads
            // LanguageSetting.Code at startup.
            LanguageSetting.Choose(code);
            ProfileLaunch.Set(_slot, ProfileLaunch.Mode.Continue);
            Reload();
        }

        public static void Quit() => Application.Quit();

        static void Reload() => SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    /// <summary>Which language the game is in, decided before anything that might ask for it has loaded.</summary>
    public static class LanguageSetting
    {
        /// <summary>
        /// Renaming this key drops every player's saved choice, and the choice screen appears
        /// again.
        /// </summary>
        const string Key = "zenvovan.language";

        /// <summary>Whether someone has ever picked one; until then the choice screen appears, defaulting to the system's own setting.</summary>
        public static bool Chosen => PlayerPrefs.HasKey(Key);

        /// <summary>The chosen code, or the one matching the system's own setting.</summary>
        public static string Code => PlayerPrefs.GetString(Key, FromSystem(Application.systemLanguage));

        /// <summary>Spanish for everything outside the list below, Spanish being the language the game is written in and the fallback all the others start from.</summary>
        public static string FromSystem(SystemLanguage language)
        {
            switch (language)
            {
                case SystemLanguage.English: return "en";
                case SystemLanguage.Catalan: return "ca";
                case SystemLanguage.French: return "fr";
                case SystemLanguage.German: return "de";
                case SystemLanguage.Italian: return "it";
                case SystemLanguage.Portuguese: return "pt";
                case SystemLanguage.Russian: return "ru";
                case SystemLanguage.Turkish: return "tr";
                case SystemLanguage.Indonesian: return "id";
                case SystemLanguage.Vietnamese: return "vi";
                default: return "es";
            }
        }

        public static void Choose(string code)
        {
            PlayerPrefs.SetString(Key, code);
            // The save is written to disk at once, so the choice survives a crash before a normal
            // quit.
            PlayerPrefs.Save();
        }
    }
}
