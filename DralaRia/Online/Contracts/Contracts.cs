using System.Collections.Generic;

namespace DralaRia.Online.Contracts
{
    // ----- requests -------------------------------------------------------

    /// <summary>
    /// A complaint, a suggestion or a bug report.
    ///
    /// The id is picked on the device, so a retry of the same report can be recognised.
    /// </summary>
    public sealed class FeedbackUploadRequest
    {
        /// <summary>
        /// Picked on the device and sent as is, so a retried upload of the same report carries the
        /// same id.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// One of the FeedbackKinds values.
        /// </summary>
        public string Kind { get; set; }

        /// <summary>The child's own words.</summary>
        public string Text { get; set; }
        public string CreatedAt { get; set; }
        public string GameVersion { get; set; }

        /// <summary>What the child goes by in the game, when they have chosen one.</summary>
        public string PlayerName { get; set; }
        /// <summary>
        /// Where in the game the report was made from.
        /// </summary>
        public string Location { get; set; }

        /// <summary>What was on screen, as a PNG. Omitted when there is none.</summary>
        public string ScreenshotPng { get; set; }
    }

    // ----- responses ------------------------------------------------------

    /// <summary>What we have done with one report.</summary>
    public sealed class FeedbackStatusDto
    {
        public string Id { get; set; }
        public string Kind { get; set; }

        /// <see cref="FeedbackStatuses"/>.
        public string Status { get; set; }
        /// <summary>
        /// True once the report has been confirmed, apart from where it stands in Status.
        /// </summary>
        public bool Confirmed { get; set; }

        /// <summary>A goodie is owed.</summary>
        public bool RewardDue { get; set; }
        public System.DateTime UpdatedAt { get; set; }
    }

    public sealed class FeedbackListResponse
    {
        /// <summary>
        /// Starts as an empty list, so a response with no reports never gives a null list to walk.
        /// </summary>
        public List<FeedbackStatusDto> Reports { get; set; } = new List<FeedbackStatusDto>();
    }

    /// <summary>The kinds of feedback the game offers.</summary>
    public static class FeedbackKinds
    {
        public const string Complaint = "complaint";
        public const string Suggestion = "suggestion";
        public const string Bug = "bug";

        /// <summary>
        /// The kinds in the order the game offers them; the constants above are the wire words.
        /// </summary>
        public static readonly IReadOnlyList<string> All = new[] { Complaint, Suggestion, Bug };
    }

    /// <summary>
    /// Where a report has got to.
    ///
    /// These words are given as they are in the responses, so they are the stable contract.
    /// </summary>
    public static class FeedbackStatuses
    {
        public const string Received = "received";
        public const string Confirmed = "confirmed";
        public const string Resolved = "resolved";
        public const string Rejected = "rejected";

        /// <summary>
        /// Every status a report can have; a word not in this list is not part of the contract.
        /// </summary>
        public static readonly IReadOnlyList<string> All = new[] { Received, Confirmed, Resolved, Rejected };
    }

    /// <summary>
    /// The error body: Code is one of ApiErrorCodes, Message is for people and may change.
    /// </summary>
    public sealed class ApiError
    {
        public string Code { get; set; }
        public string Message { get; set; }
    }

    public static class AgeBands
    {
        /// <summary>
        /// Kept out of All, so a player who gave no age never counts as any band.
        /// </summary>
        public const string Unknown = "unknown";

        public static readonly IReadOnlyList<string> All = new[] { "6-8", "9-11", "12-13", "14-17", "18+" };

        /// <summary>The bands below fourteen.</summary>
        public static readonly IReadOnlyList<string> UnderFourteen = new[] { "6-8", "9-11", "12-13" };
    }

    /// <summary>
    /// Compared by plain string equality, so these must match the server's codes exactly.
    /// </summary>
    public static class ApiErrorCodes
    {
        public const string InvalidRequest = "invalid_request";
        public const string EmailTaken = "email_taken";
        public const string BadCredentials = "bad_credentials";
        public const string ConsentRequired = "consent_required";
        public const string CodeInvalid = "code_invalid";
        public const string SaveConflict = "save_conflict";
        public const string SaveTooLarge = "save_too_large";
        public const string SubscriptionRequired = "subscription_required";
        public const string AiBudgetExhausted = "ai_budget_exhausted";
        public const string AiUnavailable = "ai_unavailable";
        public const string FeedbackTooLarge = "feedback_too_large";
        /// <summary>
        /// GuestSignIn retries with a varied name on this code alone; other codes end the attempt.
        /// </summary>
        public const string NameTaken = "name_taken";
        public const string NameInvalid = "name_invalid";
        public const string AlreadyClaimed = "already_claimed";
        public const string EmailFailed = "email_failed";
    }
}
