using System;
using System.Globalization;

namespace DralaRia.Feedback
{
    /// <summary>
    /// The three things someone can be talking about: something that
    /// went badly, an idea, or an error in the product. Their wire
    /// spelling (<c>bug</c>, <c>complaint</c>, <c>suggestion</c>) is given
    /// by <see cref="FeedbackRules.Wire"/>.
    /// </summary>
    public enum FeedbackKind
    {
        /// <summary>Something that went badly.</summary>
        Complaint,

        /// <summary>An idea.</summary>
        Suggestion,

        /// <summary>A problem with the product.</summary>
        Bug,
    }

    /// <summary>
    /// The state of a report. <see cref="Saved"/> is a report that is still
    /// only on the device, not yet taken in by the service.
    /// </summary>
    public enum FeedbackStatus
    {
        /// <summary>Not yet sent: it waits on the device.</summary>
        Saved,

        Received,
        Confirmed,
        Resolved,
        Rejected,
    }

    /// <summary>
    /// What one report remembers about itself. <see cref="Id"/> is chosen
    /// on the device and does not change on the way, and the service
    /// reports the state by the same identifier.
    /// </summary>
    public sealed class FeedbackReport
    {
        /// <summary>32 hexadecimal digits, without dashes.</summary>
        public string Id { get; set; }

        public FeedbackKind Kind { get; set; }

        /// <summary>Never longer than <see cref="FeedbackRules.MaxTextLength"/>.</summary>
        public string Text { get; set; }

        /// <summary>
        /// Creation date with offset, in the student's time (<see cref="Stamp"/>).
        /// </summary>
        public string CreatedAt { get; set; }

        /// <summary>The software version, so that errors are read through it.</summary>
        public string GameVersion { get; set; }

        public string PlayerName { get; set; }

        /// <summary>The player's seat.</summary>
        public int Seat { get; set; }

        /// <summary>Where in the game they are.</summary>
        public string Location { get; set; }

        /// <summary>
        /// File name of the screenshot within the outbox folder, or nothing
        /// if there is none or it was too large to keep.
        /// </summary>
        public string Screenshot { get; set; }

        /// <summary>
        /// When the service took it in; while there is none it has not
        /// been sent yet and stays in the outbox.
        /// </summary>
        public string SentAt { get; set; }

        /// <summary>
        /// The service has refused it for good. We do not keep sending it:
        /// it would remain for ever.
        /// </summary>
        public bool SendRefused { get; set; }

        /// <summary>The state as the service reports it.</summary>
        public FeedbackStatus Status { get; set; }

        /// <summary>
        /// The reward has already been granted: there is only one reward
        /// per report, however many times it is seen as resolved.
        /// </summary>
        public bool RewardGranted { get; set; }

        /// <summary>What was granted.</summary>
        public string RewardItem { get; set; }

        public bool IsSent => SentAt != null;

        public bool RewardDue => Status == FeedbackStatus.Resolved && !RewardGranted;

        /// <summary>
        /// A new, unsent report, stamped with the given time (<see cref="Stamp"/>).
        /// </summary>
        public static FeedbackReport Create(FeedbackKind kind, string text, DateTimeOffset when)
        {
            return new FeedbackReport
            {
                Id = Guid.NewGuid().ToString("N"),
                Kind = kind,
                Text = FeedbackRules.Clean(text),
                CreatedAt = Stamp(when),
                Status = FeedbackStatus.Saved,
            };
        }

        /// <summary>The date stamp with offset the service accepts.</summary>
        public static string Stamp(DateTimeOffset when)
        {
            // A stamp like "2024-03-05T14:07:09+01:00": 24-hour clock, the offset with a colon,
            // and no fractional seconds.
            return when.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
        }
    }
}
