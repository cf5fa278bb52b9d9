using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DralaRia.Online;
using DralaRia.Online.Contracts;

namespace DralaRia.Feedback
{
    /// <summary>
    /// The adapter between the sync (pure logic) and the backend. Alone it
    /// knows how to send and ask; what "did not get through" means is
    /// already decided by <see cref="FeedbackSync"/>.
    /// </summary>
    public sealed class BackendFeedbackSender : IFeedbackSender
    {
        private readonly ZenvovanBackendClient _client;

        public BackendFeedbackSender(ZenvovanBackendClient client)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
        }

        /// <summary>
        /// Sends a report. Without a link to the service there is nothing
        /// to do: it stays in the outbox for later. If the service answers
        /// but refuses it for good (4xx outside 401/403/429 and 408),
        /// retrying does not fix it: it is marked off so it does not
        /// accumulate forever.
        /// </summary>
        public async Task<FeedbackSendOutcome> SendAsync(FeedbackReport report, byte[] screenshotPng, CancellationToken ct)
        {
            if (report == null)
            {
                throw new ArgumentNullException(nameof(report));
            }
            // An unlinked client is treated like being offline: the report is not refused, so it
            // stays unsent in the outbox.
            if (!_client.IsLinked)
            {
                return FeedbackSendOutcome.TryLater;
            }

            var request = new FeedbackUploadRequest
            {
                Id = report.Id,
                Kind = FeedbackRules.Wire(report.Kind),
                Text = report.Text,
                CreatedAt = report.CreatedAt,
                GameVersion = report.GameVersion,
                PlayerName = report.PlayerName,
                Location = report.Location,
                ScreenshotPng = screenshotPng != null && screenshotPng.Length > 0
                    ? Convert.ToBase64String(screenshotPng)
                    : null,
            };
            var result = await _client.SendFeedbackAsync(request, ct);

            if (result.Ok)
            {
                return FeedbackSendOutcome.Sent;
            }
            // Offline, the service is down, or it asked to slow down: it comes
            // back alone; the report is safe.
            if (result.Offline || result.Status == 401 || result.Status == 403
                || result.Status == 408 || result.Status == 429 || result.Status >= 500)
            {
                return FeedbackSendOutcome.TryLater;
            }
            // Any other failure, such as 400 or 413, is final: the sync marks it refused and
            // Unsent never yields it again.
            return FeedbackSendOutcome.Refused;
        }

        /// <summary>
        /// Asks the service for the state of the reports already sent.
        /// Without a link (or if it cannot) returns null: the state is
        /// unknown until the next time we are online.
        /// </summary>
        public async Task<IReadOnlyList<FeedbackStatusUpdate>> CheckAsync(CancellationToken ct)
        {
            if (!_client.IsLinked)
            {
                return null;
            }
            var result = await _client.GetMyFeedbackAsync(ct);
            // A failed call and a body without a list both count as unknown, so the sync keeps
            // every state as it is.
            if (!result.Ok || result.Value?.Reports == null)
            {
                return null;
            }
            var updates = new List<FeedbackStatusUpdate>();
            foreach (var dto in result.Value.Reports)
            {
                // Unknown or missing status words are dropped, so an update never carries Saved
                // into the outbox.
                if (dto != null && FeedbackRules.TryParseStatus(dto.Status, out var status))
                {
                    updates.Add(new FeedbackStatusUpdate(dto.Id, status));
                }
            }
            return updates;
        }
    }
}
