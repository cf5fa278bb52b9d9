/*
 * Checks FeedbackSync against a local backend. A report waits in the outbox while no account is
 * signed in, is sent once a guest signs in, and on a later pass picks up a status the server
 * changed, which makes its reward due. A report the server refuses is marked and never offered
 * again. Device supplies the client and the sender over one folder, and the outbox keeps its
 * reports in a subfolder there.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DralaRia.Feedback;
using DralaRia.Online.Account;
using DralaRia.Online.Contracts;
using DralaRia.Tests.Online;
using Xunit;

namespace DralaRia.Tests.Feedback
{
    public class FeedbackSyncTests
    {
        [Fact]
        public async Task ReportKeptUntilSignedInThenSentReadBackAndItsRewardDue()
        {
            using var server = new BackendServer();
            string folder = BackendServer.NewFolder();
            var device = new Device(server.Uri, folder);
            var outbox = new FeedbackOutbox(Path.Combine(folder, "feedback"));
            // The report text contains a tab, and a small byte array is attached.
            FeedbackReport report = outbox.Add(FeedbackReport.Create(FeedbackKind.Bug, "The bridge\tis gone", DateTimeOffset.Now),
                new byte[] { 137, 80, 78, 71 });
            var sync = new FeedbackSync(outbox, device.Sender);

            // No one is signed in, so the pass keeps the report waiting and sends nothing.
            Assert.Equal(1, (await sync.RunAsync()).Waiting);
            Assert.False(report.IsSent);

            // Signing in the guest 'Mia' gives the sender an account, so the next pass can send.
            await GuestSignIn.EnsureAsync(device.Client, "Mia");
            Assert.Equal(1, (await sync.RunAsync()).Sent);
            Assert.Equal(FeedbackStatus.Received, report.Status);

            // The team marks it resolved; the next pass reads that back.
            server.State.Children["Mia"].Reports.Single().Status = FeedbackStatuses.Resolved;
            // The server-side change is read back and counted once.
            Assert.Equal(1, (await sync.RunAsync()).StatusChanges);
            // A new outbox over the same folder shows the new status and the due reward were
            // written to disk.
            var reopened = new FeedbackOutbox(outbox.Folder);
            reopened.Load();
            Assert.Equal(report.Id, reopened.DueRewards().Single().Id);
            // Maps the report kind 'bug' to an item and a toast key.
            var rewards = FeedbackRewards.FromJson("{\"rewards\":[{\"kind\":\"bug\",\"item\":\"hat.bug\",\"toastKey\":\"feedback.reward.bug\"}]}");
            Assert.Equal("hat.bug", rewards.For(report.Kind).Item);
        }

        [Fact]
        public async Task ReportTheServerRefusesIsNotSentAgain()
        {
            using var server = new BackendServer();
            string folder = BackendServer.NewFolder();
            var device = new Device(server.Uri, folder);
            await GuestSignIn.EnsureAsync(device.Client, "Mia");
            var outbox = new FeedbackOutbox(Path.Combine(folder, "feedback"));
            // Text of only spaces and a tab, with no attachment.
            FeedbackReport blank = outbox.Add(FeedbackReport.Create(FeedbackKind.Suggestion, " \t ", DateTimeOffset.Now), null);

            // The server refuses the blank report, and the pass counts it as refused.
            Assert.Equal(1, (await new FeedbackSync(outbox, device.Sender).RunAsync()).Refused);
            Assert.True(blank.SendRefused);
            // Marked SendRefused, it is no longer listed as unsent, so later passes skip it.
            Assert.Empty(outbox.Unsent());
        }
    }
}
