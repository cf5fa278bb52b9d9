/*
 * Drives the whole game through GameRun to check what the title screen keeps between starts. Each
 * test starts on a data folder, runs frames until a named step is reached, taps keys, stops, and
 * starts again on the same folder to see what was kept on disk. The folder returned by the first
 * start is what ties the runs together. Every test also calls GameRun.Stop in a finally block, and
 * restores the UI culture when it changed it, so a failed assertion does not leave the engine
 * running or the culture changed for the next test in the "Engine" collection.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Intro;
using UnityEngine.InputSystem;
using Xunit;
using Object = UnityEngine.Object;

namespace DralaRia.Tests.Game
{
    /// <summary>What the title screen keeps from one start of the player to the next: the language and the characters.</summary>
    [Collection("Engine")]
    public sealed class ProfileTests
    {
        /// <summary>Starts the player on the given data and stops on the title screen.</summary>
        static string ToTitle(string data = null)
        {
            // GameRun.Start returns the folder it used; later calls pass it back to start on the
            // same saved files.
            data = GameRun.Start(data);
            Assert.True(UntilStep("Title"));
            return data;
        }

        static bool UntilStep(string step)
        {
            // Runs single frames until the step matches, giving up after 2000. The two extra
            // frames come before the final check, so a step that is reached and then left again
            // reports false.
            for (int i = 0; i < 2000 && GameRun.Step() != step; i++) GameRun.Frames(1);
            GameRun.Frames(2);
            return GameRun.Step() == step;
        }

        /// <summary>
        /// Takes the last screen line holding "Graphics:"; Last throws if there is none.
        /// </summary>
        static string GraphicsLine() => GameRun.Screen().Split('\n').Last(l => l.Contains("Graphics:"));

        /// <summary>
        /// True while any TutorialGuide exists in the scene.
        /// </summary>
        static bool Tutored => Object.FindAnyObjectByType<TutorialGuide>() != null;

        [Fact]
        public void OnASpanishMachineTheTitleSwitchesToEnglishWhichHoldsOnTheNextStartThenChangesGraphicsAndQuits()
        {
            // Kept so the finally block can put it back for later tests.
            var culture = CultureInfo.CurrentUICulture;
            CultureInfo.CurrentUICulture = new CultureInfo("es-ES");
            try
            {
                // Under es-ES the first start shows the title in Spanish, and the check looks for
                // the Spanish word.
                string data = ToTitle();
                Assert.Contains("Idioma", GameRun.Screen());
                // Down then Enter opens the second title entry, which must lead to the Language
                // step.
                GameRun.Tap(Key.DownArrow);
                GameRun.Tap(Key.Enter);
                Assert.True(UntilStep("Language"));
                // Right moves to another language and Enter confirms it; the title then has to
                // show English text.
                GameRun.Tap(Key.RightArrow);
                GameRun.Tap(Key.Enter);
                GameRun.Frames(2);
                Assert.True(UntilStep("Title"));
                Assert.Contains("Language", GameRun.Screen());
                // Restarting on the same folder under the Spanish culture and still seeing English
                // proves the choice was saved.
                GameRun.Stop();

                ToTitle(data);
                Assert.Contains("Language", GameRun.Screen());
                string graphics = GraphicsLine();
                // Two Downs reach the graphics entry; Enter must change the text of its line.
                GameRun.Tap(Key.DownArrow);
                GameRun.Tap(Key.DownArrow);
                GameRun.Tap(Key.Enter);
                Assert.NotEqual(graphics, GraphicsLine());
                // One more Down reaches the entry whose Enter must set QuitRequested.
                GameRun.Tap(Key.DownArrow);
                GameRun.Tap(Key.Enter);
                Assert.True(UnityStandIn.Engine.QuitRequested);
            }
            finally
            {
                // Runs even when an assertion throws.
                CultureInfo.CurrentUICulture = culture;
                GameRun.Stop();
            }
        }

        [Fact]
        public void TwoCharactersMadeOneAfterTheOtherAreEachPickedWithTheirOwnProgress()
        {
            var culture = CultureInfo.CurrentUICulture;
            // en-US makes the English texts checked below, such as "New character", match.
            CultureInfo.CurrentUICulture = new CultureInfo("en-US");
            try
            {
                // The first one skips the tutorial; the second one, made next, has it still to do.
                GameRun.IntoTheCity();
                string data = UnityStandIn.Settings.PersistentDataPath;
                // Waits up to 400 frames for the tutorial card; the two H presses must then leave
                // no TutorialGuide.
                Assert.True(GameRun.Until(() => TutorialGuide.CardShown, 400));
                GameRun.Tap(Key.H);
                GameRun.Tap(Key.H);
                Assert.False(Tutored);
                GameRun.Stop();

                ToTitle(data);
                // Down then Enter on this title starts the second character, which must reach play
                // with its tutorial guide present.
                GameRun.Tap(Key.DownArrow);
                GameRun.Tap(Key.Enter);
                Assert.True(GameRun.Until(() => GameRun.Step() == null && Tutored));
                GameRun.Stop();

                // The list holds both; the last one played carries on as it was.
                ToTitle(data);
                // Enter on the first entry must open the Characters step, whose screen offers a
                // new character. Down then Enter picks the row that reaches play tutored, which is
                // the second character.
                GameRun.Tap(Key.Enter);
                Assert.True(UntilStep("Characters"));
                Assert.Contains("New character", GameRun.Screen());
                GameRun.Tap(Key.DownArrow);
                GameRun.Tap(Key.Enter);
                Assert.True(GameRun.Until(() => GameRun.Step() == null && Tutored));
                GameRun.Stop();

                // The first one comes back without its tutorial.
                ToTitle(data);
                GameRun.Tap(Key.Enter);
                Assert.True(UntilStep("Characters"));
                // Enter on the first row must bring back a character without the tutorial.
                GameRun.Tap(Key.Enter);
                // Waits up to 600 frames for play and a first player; the 40 frames after give a
                // tutorial guide time to appear before its absence is asserted.
                Assert.True(GameRun.Until(() => GameRun.Step() == null && Object.FindAnyObjectByType<LocalCoop>()?.FirstPlayer != null, 600));
                GameRun.Frames(40);
                Assert.False(Tutored);
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
                GameRun.Stop();
            }
        }

        [Fact]
        public void AListOfCharactersThatCannotBeReadIsNotWrittenOverByCarryingOn()
        {
            try
            {
                // Going into the city once makes the save folder and the roster file.
                GameRun.IntoTheCity();
                string data = UnityStandIn.Settings.PersistentDataPath;
                GameRun.Stop();
                string roster = Path.Combine(data, "saves", "roster.json");
                // Overwrites the roster with text that is not valid JSON.
                File.WriteAllText(roster, "{ broken");

                ToTitle(data);
                // Carries on from the title into play. The final check then compares the file's
                // text with what was written, so any rewrite of the roster fails it.
                GameRun.Tap(Key.Enter);
                Assert.True(GameRun.Until(() => GameRun.Step() == null && Object.FindAnyObjectByType<LocalCoop>()?.FirstPlayer != null, 600));

                Assert.Equal("{ broken", File.ReadAllText(roster));
            }
            finally { GameRun.Stop(); }
        }
    }
}
