using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace DralaRia.Feedback
{
    /// <summary>
    /// The feedback outbox. A player's note lives here until it has been
    /// sent and answered, and a refusal must not lose what was written.
    ///
    /// Pure domain: the folder is injectable, and writes are atomic so
    /// that nobody who saves a report ever leaves it half-built.
    /// </summary>
    public sealed class FeedbackOutbox
    {
        /// <summary>The list of reports, separate from the screenshots.</summary>
        public const string IndexFile = "outbox.json";

        private const int FileVersion = 1;

        private static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            Converters = { new StringEnumConverter(new CamelCaseNamingStrategy()) },
            NullValueHandling = NullValueHandling.Ignore,
            Formatting = Formatting.Indented,
        };

        private readonly string _folder;
        private readonly List<FeedbackReport> _reports = new List<FeedbackReport>();

        public FeedbackOutbox(string folder)
        {
            if (string.IsNullOrEmpty(folder))
            {
                throw new ArgumentException("A folder is needed.", nameof(folder));
            }
            _folder = folder;
        }

        /// <summary>The outbox folder.</summary>
        public string Folder => _folder;

        /// <summary>All of them, oldest to newest.</summary>
        public IReadOnlyList<FeedbackReport> Reports => _reports;

        /// <summary>Raised after every successful save.</summary>
        public event Action Changed;

        /// <summary>Everything the <see cref="FeedbackSync"/> has to send and has not sent yet.</summary>
        public IEnumerable<FeedbackReport> Unsent()
        {
            foreach (var report in _reports)
            {
                if (!report.IsSent && !report.SendRefused)
                {
                    yield return report;
                }
            }
        }

        /// <summary>Answered but without their reward yet.</summary>
        public IEnumerable<FeedbackReport> DueRewards()
        {
            foreach (var report in _reports)
            {
                if (report.RewardDue)
                {
                    yield return report;
                }
            }
        }

        public FeedbackReport Find(string id)
        {
            foreach (var report in _reports)
            {
                if (report.Id == id)
                {
                    return report;
                }
            }
            return null;
        }

        /// <summary>
        /// Read back from disk. A corrupt index is set aside as .broken
        /// and the outbox starts empty. Without an index there is nothing
        /// to read. Reading back does not save.
        /// </summary>
        public bool Load()
        {
            // The list is cleared first, so a failed or missing read leaves an empty outbox rather
            // than a stale one.
            _reports.Clear();
            var indexPath = Path.Combine(_folder, IndexFile);
            if (!File.Exists(indexPath))
            {
                return true;
            }
            try
            {
                var file = JsonConvert.DeserializeObject<OutboxFile>(File.ReadAllText(indexPath), Json);
                if (file?.Reports != null)
                {
                    foreach (var report in file.Reports)
                    {
                        // Entries without an id, and later entries with an id already seen, are
                        // ignored: Find and the status updates rely on unique ids.
                        if (report != null && !string.IsNullOrEmpty(report.Id) && Find(report.Id) == null)
                        {
                            _reports.Add(report);
                        }
                    }
                }
                return true;
            }
            catch (JsonException)
            {
                var brokenPath = indexPath + ".broken";
                // Only one broken copy is kept; File.Move throws if the target exists, so the
                // older copy is deleted first.
                if (File.Exists(brokenPath))
                {
                    File.Delete(brokenPath);
                }
                File.Move(indexPath, brokenPath);
                return false;
            }
        }

        /// <summary>
        /// Saves a report with its screenshot. Oversized PNGs are left out
        /// (<see cref="FeedbackRules"/>): the report is still more valuable
        /// than the image.
        /// </summary>
        public FeedbackReport Add(FeedbackReport report, byte[] screenshotPng)
        {
            if (report == null)
            {
                throw new ArgumentNullException(nameof(report));
            }
            if (string.IsNullOrEmpty(report.Id))
            {
                throw new ArgumentException("The report has no id.", nameof(report));
            }
            if (Find(report.Id) != null)
            {
                throw new InvalidOperationException($"Report {report.Id} is already in the outbox.");
            }

            // The folder must exist before WriteAtomic writes the screenshot's temporary file.
            Directory.CreateDirectory(_folder);

            report.Text = FeedbackRules.Clean(report.Text);
            // Any screenshot name the caller set is discarded; only a file written here is ever
            // referenced.
            report.Screenshot = null;
            if (screenshotPng != null && screenshotPng.Length > 0
                && screenshotPng.Length <= FeedbackRules.MaxScreenshotBytes)
            {
                var name = report.Id + ".png";
                // The screenshot is written before the index, so a saved index never points at a
                // file that does not exist yet.
                WriteAtomic(Path.Combine(_folder, name), screenshotPng);
                report.Screenshot = name;
            }

            _reports.Add(report);
            // Trim runs before Save, so the saved index already has the new report and no
            // discarded ones.
            Trim();
            Save();
            return report;
        }

        /// <summary>The report's screenshot bytes, or nothing.</summary>
        public byte[] ReadScreenshot(FeedbackReport report)
        {
            if (report?.Screenshot == null)
            {
                return null;
            }
            var path = Path.Combine(_folder, report.Screenshot);
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        /// <summary>Marks the report as sent. Only the first time counts.</summary>
        public void MarkSent(string id, DateTimeOffset when)
        {
            var report = Find(id);
            if (report == null || report.IsSent)
            {
                return;
            }
            report.SentAt = FeedbackReport.Stamp(when);
            // Only Saved moves to Received; a status the service has already reported is kept.
            if (report.Status == FeedbackStatus.Saved)
            {
                report.Status = FeedbackStatus.Received;
            }
            Save();
        }

        /// <summary>For good: it is not sent again.</summary>
        public void MarkRefused(string id)
        {
            var report = Find(id);
            if (report == null || report.SendRefused)
            {
                return;
            }
            report.SendRefused = true;
            Save();
        }

        /// <summary>
        /// Applies a status that arrived from the service. <see cref="FeedbackStatus.Saved"/>
        /// and a status the report already has change nothing.
        /// </summary>
        public bool UpdateStatus(string id, FeedbackStatus status)
        {
            var report = Find(id);
            // Saved is never applied from outside, so a report cannot go back to looking unsent.
            if (report == null || status == FeedbackStatus.Saved || report.Status == status)
            {
                return false;
            }
            report.Status = status;
            // A report with a status but no SentAt would otherwise count as unsent and be sent
            // again.
            if (report.SentAt == null)
            {
                // Never registered as sent but it comes marked: we put
                // the creation date on it as its sending date.
                report.SentAt = report.CreatedAt;
            }
            Save();
            return true;
        }

        /// <summary>Records that the report's reward has been granted, only once.</summary>
        public void MarkRewardGranted(string id, string itemId)
        {
            var report = Find(id);
            // The first grant wins; a second call cannot change the recorded item or fire Changed
            // again.
            if (report == null || report.RewardGranted)
            {
                return;
            }
            report.RewardGranted = true;
            report.RewardItem = itemId;
            Save();
        }

        /// <summary>
        /// Keeps the outbox within <see cref="FeedbackRules.MaxReports"/>,
        /// oldest first, dropping only what is finished: refused by the
        /// service, rejected, or resolved with its reward granted.
        /// Resolved ones are only discarded once their reward has been
        /// granted, or it would be lost.
        /// </summary>
        private void Trim()
        {
            var i = 0;
            // Stops once the count is back to MaxReports or the scan has passed every report; if
            // none are discardable, the outbox stays over the limit.
            while (i < _reports.Count && _reports.Count > FeedbackRules.MaxReports)
            {
                var report = _reports[i];
                var discardable = report.SendRefused
                    || report.Status == FeedbackStatus.Rejected
                    || (report.Status == FeedbackStatus.Resolved && report.RewardGranted);
                if (!discardable)
                {
                    // A kept report moves the scan on; a removed one does not, because RemoveAt
                    // shifts the next one into index i.
                    i++;
                    continue;
                }
                // The screenshot file goes with its report, so no orphaned PNG is left in the
                // folder.
                if (report.Screenshot != null)
                {
                    var path = Path.Combine(_folder, report.Screenshot);
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }
                _reports.RemoveAt(i);
            }
        }

        /// <summary>
        /// Saves the index. If it fails the in-memory state stays ready to
        /// retry on the next save.
        ///
        /// Every change to the list passes through here, so this is where
        /// <see cref="Changed"/> fires. When a save fails it is not raised.
        /// </summary>
        private void Save()
        {
            Directory.CreateDirectory(_folder);
            var text = JsonConvert.SerializeObject(new OutboxFile
            {
                Version = FileVersion,
                Reports = _reports,
            }, Json);
            WriteAtomic(Path.Combine(_folder, IndexFile), System.Text.Encoding.UTF8.GetBytes(text));
            // This is reached only if the write did not throw, so listeners only see state that is
            // on disk.
            Changed?.Invoke();
        }

        /// <summary>
        /// Avoids the half-written file: it is saved as .tmp and then replaces
        /// the target. When the target does not exist yet it is a plain move;
        /// where <c>File.Replace</c> is not available or fails, the target is
        /// deleted and the temporary file moved in its place.
        /// </summary>
        private static void WriteAtomic(string path, byte[] bytes)
        {
            var temp = path + ".tmp";
            // A crash here leaves only the .tmp file; the previous target is untouched.
            File.WriteAllBytes(temp, bytes);
            if (!File.Exists(path))
            {
                File.Move(temp, path);
                return;
            }
            try
            {
                // The third argument is null, so no backup copy is kept.
                File.Replace(temp, path, null);
            }
            catch (Exception exception) when (exception is PlatformNotSupportedException
                || exception is NotSupportedException
                || exception is IOException)
            {
                // This fallback has a brief gap with no target; a crash in between leaves only the
                // .tmp file.
                File.Delete(path);
                File.Move(temp, path);
            }
        }

        private sealed class OutboxFile
        {
            public int Version { get; set; }
            public List<FeedbackReport> Reports { get; set; }
        }
    }
}
