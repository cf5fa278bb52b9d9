/*
 * Checks the online pieces against a live in-process server. It covers guest sign-in and resuming
 * from stored tokens, refresh on expiry and on 401, the parent's-email account request, behaviour
 * with nothing listening, stats install, upload and ping, and the email rules and reminder timing.
 * A folder reused by a new Device models a later start on that device. A second server models one
 * that never issued the stored tokens.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DralaRia.Online.Account;
using DralaRia.Online.Contracts;
using DralaRia.Stats;
using Xunit;
using ZenvovanBackend;

namespace DralaRia.Tests.Online
{
    public class OnlineSessionTests
    {
        [Fact]
        public async Task GuestSignInTakesAVariantOfATakenNameAndTheNextStartResumes()
        {
            using var server = new BackendServer();
            string folder = BackendServer.NewFolder();
            var first = new Device(server.Uri, folder);
            // The nickname is trimmed before it is sent.
            Assert.Equal((SignInOutcome.StartedAsGuest, "Mia"), await GuestSignIn.EnsureAsync(first.Client, " Mia "));

            var other = new Device(server.Uri, BackendServer.NewFolder());
            // The name is taken in another case, so sign-in takes a variant. Seeding both calls
            // with Random(7) makes the expected variant equal the chosen one.
            Assert.Equal((SignInOutcome.StartedAsGuest, GuestSignIn.Variant("mia", new Random(7))),
                await GuestSignIn.EnsureAsync(other.Client, "mia", new Random(7)));

            var again = new Device(server.Uri, folder);
            // A new Device on the first folder finds the stored tokens and resumes the same child
            // and nickname.
            Assert.Equal(SignInOutcome.AlreadySignedIn, (await GuestSignIn.EnsureAsync(again.Client, "Mia")).Outcome);
            var me = await again.Client.GetMeAsync();
            Assert.True(me.Value.Guest);
            Assert.Equal((first.Client.ChildId, "Mia"), (me.Value.ChildId, me.Value.Nickname));
        }

        [Fact]
        public async Task AccessTokenIsRefreshedBeforeItExpires()
        {
            // Twenty-second tokens are always inside the client's thirty-second margin.
            using var server = new BackendServer(accessTokenSeconds: 20);
            string folder = BackendServer.NewFolder();
            var device = new Device(server.Uri, folder);
            await GuestSignIn.EnsureAsync(device.Client, "Ana");
            // This is the refresh token stored after sign-in. The 20-second lifetime falls within
            // the client's margin, so GetMe refreshes first and the stored token changes.
            string refresh = File.ReadAllText(Path.Combine(folder, FileDeviceTokenStore.FileName));

            Assert.True((await device.Client.GetMeAsync()).Ok);
            Assert.NotEqual(refresh, File.ReadAllText(Path.Combine(folder, FileDeviceTokenStore.FileName)));
        }

        [Fact]
        public async Task A401RefreshesAndRetriesAndAnUnknownRefreshTokenIsForgotten()
        {
            using var server = new BackendServer();
            string folder = BackendServer.NewFolder();
            var one = new Device(server.Uri, folder);
            await GuestSignIn.EnsureAsync(one.Client, "Ana");
            // A second start on the same device refreshes, which ends the first one's access token.
            Assert.True((await new Device(server.Uri, folder).Client.GetMeAsync()).Ok);
            Assert.True((await one.Client.GetMeAsync()).Ok);

            using var other = new BackendServer();
            var lost = new Device(other.Uri, folder);
            // A server that never issued the stored refresh token rejects it, and the client then
            // drops the link.
            Assert.Equal(401, (await lost.Client.GetMeAsync()).Status);
            Assert.False(lost.Client.IsLinked);
        }

        [Fact]
        public async Task ParentsEmailRequestIsRecordedAndATakenOrBadAddressRefused()
        {
            using var server = new BackendServer();
            var mia = new Device(server.Uri, BackendServer.NewFolder());
            await GuestSignIn.EnsureAsync(mia.Client, "Mia");
            // The address is stored lower-cased, as both SentTo and PendingEmail show.
            var sent = await mia.Client.RequestAccountAsync("Mum@Example.org", over14: false);
            Assert.Equal("mum@example.org", sent.Value.SentTo);
            Assert.Equal("mum@example.org", (await mia.Client.GetMeAsync()).Value.PendingEmail);

            var leo = new Device(server.Uri, BackendServer.NewFolder());
            await GuestSignIn.EnsureAsync(leo.Client, "Leo");
            // A second child asking for the same address gets EmailTaken, and a malformed address
            // gets status 400.
            Assert.Equal(ApiErrorCodes.EmailTaken, (await leo.Client.RequestAccountAsync("mum@example.org", false)).ErrorCode);
            Assert.Equal(400, (await leo.Client.RequestAccountAsync("mum.example.org", true)).Status);
        }

        [Fact]
        public async Task NothingListeningIsOfflineWithStatusZero()
        {
            string folder = BackendServer.NewFolder();
            Uri gone;
            using (var server = new BackendServer())
            {
                gone = server.Uri;
                await GuestSignIn.EnsureAsync(new Device(gone, folder).Client, "Mia");
            }

            var signedIn = new Device(gone, folder);
            // Status 0 means no connection at all. Unlike a 401, it keeps the stored tokens, so
            // IsLinked stays true.
            Assert.Equal(0, (await signedIn.Client.GetMeAsync()).Status);
            Assert.True(signedIn.Client.IsLinked);
            var fresh = new Device(gone, BackendServer.NewFolder());
            // With no stored tokens and no server, sign-in reports Offline and a ping returns
            // false.
            Assert.Equal(SignInOutcome.Offline, (await GuestSignIn.EnsureAsync(fresh.Client, "Mia")).Outcome);
            Assert.False(await fresh.Stats.PingAsync("linux", "1.0", 5));
        }

        [Fact]
        public async Task StatsInstallUploadAndPingAndANewInstallWhenTheTokenIsRefused()
        {
            using var server = new BackendServer();
            string folder = BackendServer.NewFolder();
            var device = new Device(server.Uri, folder);
            var recorder = new MinigameStatsRecorder("1.0");
            recorder.RoundStarted("activity.sums");
            recorder.RoundFinished("activity.sums", passed: true, seconds: 42);

            Assert.True(await device.Stats.UploadAsync(recorder.Snapshot().ToJson()));
            Assert.True(await device.Stats.PingAsync("linux", "1.0", 7));
            // The install id is kept in the folder under StatsUploader.FileName and keys the
            // server's Installs.
            Install install = server.State.Installs[File.ReadAllText(Path.Combine(folder, StatsUploader.FileName))];
            Assert.Equal(1, install.Snapshot.Activities.Single().Passed);
            Assert.Equal(7, install.PlayedMinutes);

            using var other = new BackendServer();
            // The new server refuses the stored install, so the uploader registers a new one. The
            // ping still succeeds and records 3 minutes.
            Assert.True(await new Device(other.Uri, folder).Stats.PingAsync("linux", "1.0", 3));
            Assert.Equal(3, other.State.Installs.Values.Single().PlayedMinutes);
        }

        [Fact]
        public void EmailRulesAndWhenTheReminderAsks()
        {
            Assert.True(EmailRules.LooksValid(" Mum@Example.org "));
            // Each bad address is passed as the assertion message, so a failure names it.
            foreach (string bad in new[] { "", "mum@", "@example.org", "mum@a@b.org", "mum@example", "mum@.org", "mum@example.org.", "m um@x.org" })
                Assert.False(EmailRules.LooksValid(bad), bad);

            var settings = new OnlineSettings { AskEmailAfterMinutes = 1, AskAgainAfterMinutes = 2 };
            string folder = BackendServer.NewFolder();
            var reminder = new AccountReminder(settings, folder);
            // Tick counts seconds. With AskEmailAfterMinutes 1, 59 seconds is not due and 60 is.
            reminder.Tick(59);
            Assert.False(reminder.Due);
            reminder.Tick(1);
            Assert.True(reminder.Due);
            reminder.Sent("mum@example.org");
            // After Sent, the wait becomes AskAgainAfterMinutes: 119 seconds is not due and 120
            // is.
            reminder.Tick(119);
            Assert.False(reminder.Due);
            reminder.Tick(1);
            Assert.True(reminder.Due);
            reminder.Save();

            // The next run is past the mark, but asks only after a minute of its own.
            var next = new AccountReminder(settings, folder);
            Assert.Equal("mum@example.org", next.State.SentTo);
            Assert.False(next.Due);
            next.Tick(60);
            Assert.True(next.Due);
            next.MarkClaimed();
            Assert.False(new AccountReminder(settings, folder).Due);
        }
    }
}
