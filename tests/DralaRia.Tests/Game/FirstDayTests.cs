/*
 * Plays a new player's first day once per test class and records what each screen showed, so the
 * tests only read results. Under an English UI culture it starts the game and keeps every loading
 * percentage until the first interview step appears. It then opens the interview from the title
 * and skips the birth cutscene. An empty name and one with digits are each refused. Finally it
 * lets the interview run down to the city, keeping each new step name, until the first player
 * stands on the ground.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Characters;
using DralaRia.Game.Intro;
using DralaRia.Game.Player;
using DralaRia.Game.World;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityStandIn;
using Xunit;
using Object = UnityEngine.Object;

namespace DralaRia.Tests.Game
{
    /// <summary>
    /// A new player on an English machine, from the loading screen through the soul's interview
    /// (refused names and the skipped cutscene on the way) down to the city; what each screen
    /// showed is kept for the tests.
    /// </summary>
    public sealed class FirstDay : IDisposable
    {
        /// <summary>
        /// Each percentage read from a loading line, in the order the frames showed them.
        /// </summary>
        public readonly List<int> LoadingPercents = new List<int>();
        public readonly List<string> Steps = new List<string>();
        public readonly string Title, EmptyName, NameWithDigits;
        public readonly bool BirthSkipped;

        public FirstDay()
        {
            var culture = CultureInfo.CurrentUICulture;
            // Loading lines are read in English, because the parse below looks for the text
            // "Loading...". The old culture is restored in finally even if starting fails.
            CultureInfo.CurrentUICulture = new CultureInfo("en-US");
            try
            {
                GameRun.Start();
                // Step is null while the game is still loading, so this loop covers exactly the
                // loading screen.
                while (GameRun.Step() == null)
                {
                    GameRun.Frames(1);
                    // The last word of the line is the percentage: for "Loading... 42%" the text
                    // after the last space is "42%", and trimming the sign gives 42.
                    foreach (var line in Gui.LastFrame.Select(d => d.ToString()).Where(l => l.Contains("Loading...")))
                        LoadingPercents.Add(int.Parse(line.Substring(line.LastIndexOf(' ') + 1).TrimEnd('%')));
                }
            }
            finally { CultureInfo.CurrentUICulture = culture; }
            GameRun.Frames(2);
            Title = GameRun.Screen();
            // Enter on the title opens the interview, and its first step is recorded.
            GameRun.Tap(Key.Enter);
            Steps.Add(GameRun.Step());
            GameRun.Tap(Key.Escape);
            // Escape during the cutscene should jump straight to the name question.
            BirthSkipped = GameRun.Step() == "RealName";
            GameRun.Tap(Key.Enter);
            // Enter with no name typed shows the refusal, and a name with digits shows another.
            EmptyName = GameRun.Screen();
            InputFeed.Type("M4rc");
            GameRun.Tap(Key.Enter);
            NameWithDigits = GameRun.Screen();
            // Four backspaces clear the four letters of the refused name.
            for (int i = 0; i < 4; i++) GameRun.Tap(Key.Backspace);
            GameRun.Until(() =>
            {
                string step = GameRun.Step();
                // Only new step names are kept: null, Done and a repeat of the last one are
                // skipped, so a step shown for many frames is listed once.
                if (step != null && step != "Done" && step != Steps[Steps.Count - 1]) Steps.Add(step);
                // The run ends when no interview step remains and the first player is grounded in
                // the city.
                return step == null && First != null && First.Motor.IsGrounded;
            }, realName: "Xq");
        }

        /// <summary>
        /// Null until the co-op object exists, so it is safe to poll while loading.
        /// </summary>
        public PlayerRig First => Object.FindAnyObjectByType<LocalCoop>()?.FirstPlayer;

        public void Dispose() => GameRun.Stop();
    }

    [Collection("Engine")]
    public sealed class FirstDayTests : IClassFixture<FirstDay>
    {
        readonly FirstDay _day;

        public FirstDayTests(FirstDay day) { _day = day; }

        [Fact]
        public void TheLoadingBarFillsAndGivesWayToTheTitle()
        {
            Assert.NotEmpty(_day.LoadingPercents);
            Assert.All(_day.LoadingPercents, p => Assert.InRange(p, 0, 100));
            // Comparing with a sorted copy checks that the bar never moves backwards.
            Assert.Equal(_day.LoadingPercents.OrderBy(p => p), _day.LoadingPercents);
            Assert.True(_day.LoadingPercents.Last() > 0);
            foreach (var option in new[] { "Start", "Language", "Graphics", "Quit" })
                Assert.Contains(option, _day.Title);
            // A new player has no save, so the title offers no Continue.
            Assert.DoesNotContain("Continue", _day.Title);
        }

        [Fact]
        public void TheInterviewAsksAgainForARefusedNameAndGoesDownStepByStep()
        {
            Assert.True(_day.BirthSkipped);
            Assert.Contains("Write your name.", _day.EmptyName);
            Assert.Contains("A name has no numbers.", _day.NameWithDigits);
            // The full order of interview steps after the skipped birth scene.
            Assert.Equal(new[] { "Birth", "RealName", "RealNameDoubt", "Gender", "Confirm", "Farewell", "Forgetting", "Descent" }, _day.Steps);
        }

        [Fact]
        public void TheTutorialCardsFollowThePlayerToTheTalkWithTheInventorAndTheNameFormNamesTheCharacter()
        {
            PlayerRig rig = _day.First;
            Assert.True(GameRun.Until(() => GameRun.Screen().Contains("Step 1 of 8"), 200));
            // Each tutorial card advances on its own action: a click, walking back, a jump, a run,
            // a crouch, grabbing, a throw and then the slide.
            InputFeed.MoveMouse(640, 360);
            InputFeed.SetMouseButton(0, true);
            GameRun.Frames(1);
            InputFeed.SetMouseButton(0, false);
            GameRun.Hold(Key.S, 90);
            Assert.True(GameRun.Until(() => GameRun.Screen().Contains("Step 2 of 8"), 60));
            GameRun.Tap(Key.Space);
            Assert.True(GameRun.Until(() => GameRun.Screen().Contains("Step 3 of 8"), 60));
            InputFeed.SetKey(Key.LeftShift, true);
            GameRun.Hold(Key.S, 40);
            InputFeed.SetKey(Key.LeftShift, false);
            Assert.True(GameRun.Until(() => GameRun.Screen().Contains("Step 4 of 8"), 60));
            GameRun.Hold(Key.C, 30);
            Assert.True(GameRun.Until(() => GameRun.Screen().Contains("Step 5 of 8"), 60));
            GameRun.Frames(10);
            InputFeed.SetMouseButton(0, true);
            Assert.True(GameRun.Until(() => GameRun.Screen().Contains("Step 6 of 8"), 60));
            // A ball let go of in mid-air is thrown.
            InputFeed.SetKey(Key.Space, true);
            GameRun.Frames(2);
            InputFeed.SetMouseButton(0, false);
            GameRun.Tap(Key.Space);
            Assert.True(GameRun.Until(() => GameRun.Screen().Contains("Step 7 of 8"), 60));
            Bounds chute = Object.FindAnyObjectByType<SlideSurface>().GetComponent<Collider>().bounds;
            Vector3 standing = rig.Root.transform.position;
            // Both the Rigidbody and the transform are moved, 0.3 above the chute's top, so
            // physics does not pull the player back. The standing place is restored afterwards.
            rig.Root.GetComponent<Rigidbody>().position = rig.Root.transform.position = chute.center + Vector3.up * (chute.extents.y + 0.3f);
            Assert.True(GameRun.Until(() => GameRun.Screen().Contains("Step 8 of 8"), 60));
            rig.Root.GetComponent<Rigidbody>().position = rig.Root.transform.position = standing;
            GameRun.Beside(Object.FindObjectsByType<NpcCharacter>(FindObjectsSortMode.None).First(n => n.InteractableId == "npc.inventor").transform.position);
            GameRun.Tap(Key.E);
            Assert.True(GameRun.Until(() => GameRun.Screen().Contains("Tutorial complete!"), 100));
            // Finishing the tutorial removes its guide from the player.
            Assert.Null(rig.Root.GetComponent<TutorialGuide>());
            GameRun.Tap(Key.Escape);

            Assert.True(GameRun.Until(() => rig.Local.Naming.IsOpen, 200));
            // Sixteen backspaces clear any proposed name before typing.
            for (int i = 0; i < 16; i++) GameRun.Tap(Key.Backspace);
            InputFeed.Type("Nube Azul");
            GameRun.Tap(Key.Enter);
            Assert.True(rig.Local.Naming.IsOpen);
            Assert.Contains("No spaces, please.", GameRun.Screen());
            // Nine backspaces remove "Nube Azul" exactly, nine characters with the space.
            for (int i = 0; i < 9; i++) GameRun.Tap(Key.Backspace);
            InputFeed.Type("Nube7");
            GameRun.Tap(Key.Enter);
            // A name with a digit but no space is accepted, and the form closes.
            Assert.False(rig.Local.Naming.IsOpen);
            Assert.True(GameRun.Until(() => GameRun.Screen().Contains("Now your name is Nube7!"), 200));
        }
    }
}
