using System;
using System.Text;

namespace DralaRia.Feedback
{
    /// <summary>
    /// The rules for a feedback report before it is allowed to leave the
    /// device: how long the text may be, what counts as "it is not worth
    /// sending it", and how much a screenshot may weigh. Pure logic.
    /// </summary>
    public static class FeedbackRules
    {
        /// <summary>
        /// The longest text the student may write. The service must accept
        /// the same limit, or something typed here would be refused there.
        /// </summary>
        public const int MaxTextLength = 1000;

        /// <summary>
        /// Less than this is not worth sending: just the minimum for there
        /// to be something to read.
        /// </summary>
        public const int MinTextLength = 3;

        /// <summary>The widest screenshot, in pixels.</summary>
        public const int ScreenshotMaxWidth = 1280;

        /// <summary>The longest screenshot we keep, in PNG bytes.</summary>
        public const int MaxScreenshotBytes = 3 * 1024 * 1024;

        /// <summary>
        /// When the outbox grows beyond this, finished reports are discarded.
        /// </summary>
        public const int MaxReports = 200;

        /// <summary>
        /// What someone typed, cleaned: control characters out except
        /// line breaks, spaces at the ends removed and the limit applied.
        /// What reaches the service is already like this.
        /// </summary>
        public static string Clean(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            var builder = new StringBuilder(Math.Min(text.Length, MaxTextLength));
            foreach (var character in text)
            {
                // The limit counts characters that are kept, and it applies before the trim, so
                // the result can be a little shorter than MaxTextLength.
                if (builder.Length >= MaxTextLength)
                {
                    break;
                }
                // Tabs and '\r' are dropped too, so a CRLF line break becomes just '\n'.
                if (character == '\n' || !char.IsControl(character))
                {
                    builder.Append(character);
                }
            }
            return builder.ToString().Trim();
        }

        /// <summary>Whether there is enough worth sending.</summary>
        public static bool IsLongEnough(string text)
        {
            return Clean(text).Length >= MinTextLength;
        }

        /// <summary>
        /// The wire spelling shared with the service (<c>bug</c> |
        /// <c>complaint</c> | <c>suggestion</c>).
        /// </summary>
        public static string Wire(FeedbackKind kind)
        {
            switch (kind)
            {
                case FeedbackKind.Complaint:
                    return "complaint";
                case FeedbackKind.Suggestion:
                    return "suggestion";
                // Any value outside the three named kinds also goes out as "bug".
                default:
                    return "bug";
            }
        }

        /// <summary>From the wire spelling, if it is one of those that exist.</summary>
        public static bool TryParseKind(string wire, out FeedbackKind kind)
        {
            switch (wire)
            {
                case "complaint":
                    kind = FeedbackKind.Complaint;
                    return true;
                case "suggestion":
                    kind = FeedbackKind.Suggestion;
                    return true;
                case "bug":
                    kind = FeedbackKind.Bug;
                    return true;
                default:
                    // Callers must check the return value; the Bug placed here is only a
                    // placeholder.
                    kind = FeedbackKind.Bug;
                    return false;
            }
        }

        /// <summary>From the wire spelling of a status the service returns.</summary>
        public static bool TryParseStatus(string wire, out FeedbackStatus status)
        {
            switch (wire)
            {
                case "received":
                    status = FeedbackStatus.Received;
                    return true;
                case "confirmed":
                    status = FeedbackStatus.Confirmed;
                    return true;
                case "resolved":
                    status = FeedbackStatus.Resolved;
                    return true;
                case "rejected":
                    status = FeedbackStatus.Rejected;
                    return true;
                default:
                    // Saved is the false case on purpose: the service never sends it, and
                    // UpdateStatus ignores it.
                    status = FeedbackStatus.Saved;
                    return false;
            }
        }
    }
}
