using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DralaRia.Feedback
{
    /// <summary>How one attempt to send a report ended.</summary>
    public enum FeedbackSendOutcome
    {
        Sent,
        TryLater,
        Refused,
    }

    /// <summary>What sends reports and asks for their state.</summary>
    public interface IFeedbackSender
    {
        Task<FeedbackSendOutcome> SendAsync(FeedbackReport report, byte[] screenshotPng, CancellationToken ct);

        /// <summary>The states of the reports sent, or null when unknown.</summary>
        Task<IReadOnlyList<FeedbackStatusUpdate>> CheckAsync(CancellationToken ct);
    }

    /// <summary>
    /// The state of a report as the service knows it, passed from the
    /// sender (<see cref="IFeedbackSender"/>) to the outbox.
    /// </summary>
    public readonly struct FeedbackStatusUpdate
    {
        public FeedbackStatusUpdate(string id, FeedbackStatus status)
        {
            Id = id;
            Status = status;
        }

        public string Id { get; }

        /// <summary>Never <see cref="FeedbackStatus.Saved"/>.</summary>
        public FeedbackStatus Status { get; }
    }

    /// <summary>What one pass did.</summary>
    public sealed class FeedbackSyncResult
    {
        /// <summary>How many reports were sent this pass.</summary>
        public int Sent { get; set; }

        /// <summary>How many are left waiting to be sent later.</summary>
        public int Waiting { get; set; }

        /// <summary>How many the service has refused for good.</summary>
        public int Refused { get; set; }

        /// <summary>How many arrived with a new state.</summary>
        public int StatusChanges { get; set; }

        /// <summary>
        /// The states could not be read: sent ones stay as they are until
        /// the next pass.
        /// </summary>
        public bool StatusUnknown { get; set; }
    }

    /// <summary>
    /// The logic that decides how a pass of feedback sending plays out,
    /// separated from the client so it can be tested without a connection:
    ///
    ///   - sends in order: the first one that has to wait stops the pass,
    ///     there is no point in knocking on the closed door again;
    ///   - reads the states only when some report has been sent;
    ///   - what arrives is recorded through the outbox.
    /// </summary>
    public sealed class FeedbackSync
    {
        private readonly FeedbackOutbox _outbox;
        private readonly IFeedbackSender _sender;
        private readonly Func<DateTimeOffset> _now;

        public FeedbackSync(FeedbackOutbox outbox, IFeedbackSender sender, Func<DateTimeOffset> now = null)
        {
            _outbox = outbox ?? throw new ArgumentNullException(nameof(outbox));
            _sender = sender ?? throw new ArgumentNullException(nameof(sender));
            _now = now ?? (() => DateTimeOffset.Now);
        }

        /// <summary>
        /// One pass: sends, and then, if any report has been sent, asks for
        /// the states and applies them.
        /// </summary>
        public async Task<FeedbackSyncResult> RunAsync(CancellationToken ct = default)
        {
            var result = new FeedbackSyncResult();

            // A copy, because MarkSent and MarkRefused run Save and change the state that Unsent
            // enumerates.
            foreach (var report in new List<FeedbackReport>(_outbox.Unsent()))
            {
                ct.ThrowIfCancellationRequested();
                // A screenshot missing on disk is sent as null, so the report goes without it.
                var outcome = await _sender.SendAsync(report, _outbox.ReadScreenshot(report), ct);
                switch (outcome)
                {
                    case FeedbackSendOutcome.Sent:
                        _outbox.MarkSent(report.Id, _now());
                        result.Sent++;
                        break;
                    case FeedbackSendOutcome.Refused:
                        _outbox.MarkRefused(report.Id);
                        result.Refused++;
                        break;
                    default:
                        result.Waiting++;
                        break;
                }
                // The first one that has to wait stops the pass.
                if (outcome == FeedbackSendOutcome.TryLater)
                {
                    break;
                }
            }

            // This also counts reports sent in earlier passes, so states are read again even when
            // nothing new went out.
            var anyArrived = false;
            foreach (var report in _outbox.Reports)
            {
                if (report.IsSent)
                {
                    anyArrived = true;
                }
            }
            if (!anyArrived)
            {
                return result;
            }

            var updates = await _sender.CheckAsync(ct);
            if (updates == null)
            {
                result.StatusUnknown = true;
                return result;
            }
            foreach (var update in updates)
            {
                // Ids the outbox does not know, and repeated states, are not counted.
                if (_outbox.UpdateStatus(update.Id, update.Status))
                {
                    result.StatusChanges++;
                }
            }
            return result;
        }
    }
}
