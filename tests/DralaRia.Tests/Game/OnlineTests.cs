/*
 * Runs a game in the city against a local backend server and checks what reaches it: the guest's
 * sign-in, uploaded stats and play time, a parent's email sent through the account form, and a
 * feedback report whose resolution earns a prize once. The fixture starts the server before the
 * game so the game finds it listening when it boots. The tests read the server's shared state only
 * under its Gate lock, and push the game clock forward with long frames to reach timed events
 * without waiting for them in real time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using DralaRia.Feedback;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Characters;
using DralaRia.Game.Player;
using DralaRia.Game.Story;
using DralaRia.Game.UI;
using DralaRia.Online.Contracts;
using DralaRia.Tests.Online;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityStandIn;
using Xunit;
using ZenvovanBackend;
using Object = UnityEngine.Object;

namespace DralaRia.Tests.Game
{
    /// <summary>The server stand-in on the address online.json names, then a game in the city.</summary>
    public sealed class OnlineCityFixture : IDisposable
    {
        /// <summary>
        /// Field initializers run in declaration order, so the server is listening on its fixed
        /// address before the game below starts.
        /// </summary>
        internal readonly BackendServer Server = new BackendServer(urls: "http://127.0.0.1:5080");
        public readonly LocalPlayer Player = GameRun.IntoTheCity();

        /// <summary>
        /// The game stops before the server goes away, so it is not left calling a closed port.
        /// </summary>
        public void Dispose()
        {
            GameRun.Stop();
            Server.Dispose();
        }
    }

    [Collection("Engine")]
    public class OnlineTests : IClassFixture<OnlineCityFixture>
    {
        readonly OnlineCityFixture _game;

        public OnlineTests(OnlineCityFixture game) { _game = game; }

        [Fact]
        public void TheGuestSignsInUploadsStatsAndPlayTimeAndTheParentsEmailIsAskedForWhenQuiet()
        {
            var state = _game.Server.State;
            string name = _game.Player.GetComponent<DralaRia.Game.Interaction.Interactor>().Context.Story.Progress.Soul.CharacterName;
            GameRun.Frames(100);
            // The server's state is read under its lock; the 100 frames before give the guest
            // sign-in time to arrive.
            lock (state.Gate) Assert.Contains(state.Children.Values, c => c.Nickname == name && c.Guest);

            // The tutorial is skipped and the name kept, so nothing is left open.
            GameRun.Tap(Key.H);
            GameRun.Tap(Key.H);
            GameRun.Until(() => _game.Player.Naming.IsOpen, 400);
            GameRun.Tap(Key.Escape);
            AccountForm form = _game.Player.Account;
            // Each frame moves the clock 4 seconds, up to 1000 seconds in all, until the form asks
            // for the parent's email; the uploads of the same stretch are checked next.
            for (int seconds = 0; seconds < 1000 && !form.IsOpen; seconds += 4) Engine.RunFrame(4f);
            GameRun.Frames(20);
            lock (state.Gate)
            {
                Assert.Contains(state.Installs.Values, i => i.Snapshot != null);
                Assert.True(state.Installs.Values.Sum(i => i.PlayedMinutes) > 0);
            }

            Assert.True(form.IsOpen);
            GameRun.Tap(Key.Enter);
            Assert.Equal(AccountForm.Step.Email, form.Current);
            InputFeed.Type("mama");
            GameRun.Tap(Key.Enter);
            // The typed half alone is refused with the bad-email message key.
            Assert.Equal("account.form.bad_email", form.MessageKey);
            // A pad is plugged in only to pick a key on the form with three downs and South; it is
            // removed again before the rest is typed on the keyboard.
            InputFeed.Pad(0);
            for (int i = 0; i < 3; i++) Press(GamepadButton.DpadDown);
            Press(GamepadButton.South);
            InputSystem.RemoveDevice(Gamepad.all[0]);
            InputFeed.Type("example.com");
            GameRun.Tap(Key.Enter);
            // Up to 200 frames while the form is sending, then the server must hold the joined
            // address as the child's pending email.
            GameRun.Until(() => form.Current != AccountForm.Step.Sending, 200);
            Assert.Equal(AccountForm.Step.Sent, form.Current);
            lock (state.Gate) Assert.Contains(state.Children.Values, c => c.PendingEmail == "mama@example.com");
        }

        /// <summary>
        /// One frame held, one frame released, on the first pad.
        /// </summary>
        static void Press(GamepadButton button)
        {
            InputFeed.SetPadButton(0, button, true);
            GameRun.Frames(1);
            InputFeed.SetPadButton(0, button, false);
            GameRun.Frames(1);
        }
    }

    /// <summary>A report at the inventor that the team marks resolved with the stand-in's staff call, as curl would.</summary>
    [Collection("Engine")]
    public class OnlineFeedbackTests : IClassFixture<OnlineCityFixture>
    {
        readonly OnlineCityFixture _game;

        public OnlineFeedbackTests(OnlineCityFixture game) { _game = game; }

        [Fact]
        public void AReportTheTeamResolvesEarnsItsPrizeOnce()
        {
            PlayerRig rig = Object.FindAnyObjectByType<LocalCoop>().FirstPlayer;
            NpcCharacter inventor = Object.FindObjectsByType<NpcCharacter>(FindObjectsSortMode.None).First(n => n.InteractableId == "npc.inventor");
            // Talking to the inventor and taking row 1 opens the report form; the four frames let
            // it open before typing.
            GameRun.Reach(inventor);
            GameRun.Tap(Key.E);
            GameRun.Tap(Key.Digit1);
            GameRun.Frames(4);
            InputFeed.Type("The bridge is gone");
            GameRun.Tap(Key.Enter);
            FeedbackOutbox outbox = inventor.GetComponent<FeedbackDesk>().Outbox;
            Assert.True(GameRun.Until(() => outbox.Reports.Count == 1 && outbox.Reports[0].Status == FeedbackStatus.Received, 200), "the report was not taken in");
            FeedbackReport report = outbox.Reports[0];

            // Marks the report resolved with a plain PUT to the server's staff route, as any HTTP
            // client would.
            using (var staff = new HttpClient { BaseAddress = _game.Server.Uri })
                Assert.Equal(HttpStatusCode.OK, staff.PutAsJsonAsync("v1/staff/feedback/" + report.Id, new { status = FeedbackStatuses.Resolved }).GetAwaiter().GetResult().StatusCode);
            // The desk asks again five minutes after its last look: six looks, the prize's news counted each time it shows.
            var text = rig.Interactor.Context.Text;
            // Formatted with an empty second part, so it is the opening shared by every prize
            // toast from the inventor.
            string from = text.Format("feedback.reward.from", text.Get("npc.inventor.name"), "");
            // A set of show times: the same toast seen over many frames shares one ShownAt, so a
            // single entry means the news was shown once.
            var shown = new HashSet<float>();
            for (int frame = 0; frame < 300; frame++)
            {
                // Every 50th frame jumps the clock 301 seconds, just past five minutes, so each
                // one is a new look by the desk; the frames between run at the normal frame
                // length.
                Engine.RunFrame(frame % 50 == 0 ? 301f : GameRun.Frame);
                if (rig.Local.Toasts.Current?.StartsWith(from) == true) shown.Add(rig.Local.Toasts.ShownAt);
            }

            Assert.Equal(FeedbackStatus.Resolved, report.Status);
            Assert.True(report.RewardGranted);
            Assert.True(rig.Interactor.Context.Story.Progress.Wardrobe.Owns(rig.Local.Index, report.RewardItem));
            Assert.Single(shown);
        }
    }
}
