using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DralaRia.Content;
using DralaRia.Feedback;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Player;
using DralaRia.Game.UI;
using DralaRia.Game.World;
using DralaRia.Progression.Cosmetics;
using UnityEngine;

namespace DralaRia.Game.Story
{
    /// <summary>The game's end of feedback: the desk that brings the form to the player, the
    /// screenshot it attaches, the outbox that keeps each report, the sync that sends what it
    /// kept, and the prize a report earns.
    ///
    /// The desk raises FeedbackRequestedEvent; this class takes the screenshot and keeps the
    /// report in the outbox; FeedbackSync sends it when it can.</summary>
    public sealed class FeedbackDesk : MonoBehaviour
    {
        public const string Folder = "feedback";

        // The prize table, loaded from Resources.
        private const string RewardsResource = "ZenvovanContent/feedback";

        // How often an open game sends what is waiting, and how soon to try again after a run
        // that failed.
        private const float SyncEverySeconds = 5f * 60f;
        private const float RetrySeconds = 60f;

        private GameContext _context;
        private FeedbackOutbox _outbox;
        private FeedbackSync _sync;
        private Func<Vector3, string> _placeAt;
        private IDisposable _subscription;
        private Task<FeedbackSyncResult> _running;
        private CancellationTokenSource _stop;
        private float _nextSync;
        private bool _rewardsChecked;
        private bool _capturing;
        private FeedbackRewards _rewards = FeedbackRewards.Empty;

        public FeedbackOutbox Outbox => _outbox;

        /// <param name="sender">May be null: the outbox still keeps reports and still gives the
        /// prize, nothing is sent.</param>
        public void Init(GameContext context, Func<Vector3, string> placeAt, IFeedbackSender sender = null)
        {
            _context = context;
            _placeAt = placeAt;
            _rewards = LoadRewards(context);
            // The outbox always exists after Init, even when loading fails. Reports can still be
            // kept and can still earn prizes.
            _outbox = new FeedbackOutbox(Path.Combine(Application.persistentDataPath, Folder));
            try
            {
                if (!_outbox.Load())
                    context.Log.Warn("Feedback outbox was unreadable; set aside as outbox.json.broken.");
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                context.Log.Error("Feedback outbox: " + ex.Message);
            }
            // Without a sender there is neither a sync nor a token source, and Update stops before
            // the sync code.
            if (sender != null)
            {
                _sync = new FeedbackSync(_outbox, sender);
                _stop = new CancellationTokenSource();
            }
            _subscription = context.Events.Subscribe<FeedbackRequestedEvent>(_ => OnRequested());
        }

        private static FeedbackRewards LoadRewards(GameContext context)
        {
            TextAsset asset = Resources.Load<TextAsset>(RewardsResource);
            if (asset == null)
            {
                context.Log.Error("Missing Resources/ZenvovanContent/feedback.json: reports earn no prizes.");
                return FeedbackRewards.Empty;
            }
            try
            {
                return FeedbackRewards.FromJson(asset.text);
            }
            catch (Exception ex)
            {
                context.Log.Error("Resources/ZenvovanContent/feedback.json: " + ex.Message);
                return FeedbackRewards.Empty;
            }
        }

        private void Update()
        {
            if (_context == null) return;

            // Prizes are checked once, on the first frame with a player, because a prize is
            // granted to a player seat.
            if (!_rewardsChecked && _context.Players.All.Count > 0)
            {
                _rewardsChecked = true;
                RestoreGivenPrizes();
                GiveDuePrizes();
            }

            if (_sync == null) return;
            // Only one sync runs at a time. Its result is read on the main thread, and the next
            // run is set 60 seconds away after a failure, or 5 minutes after a success.
            if (_running != null)
            {
                if (!_running.IsCompleted) return;
                if (_running.IsFaulted)
                    _context.Log.Warn("Feedback sync failed: " + _running.Exception?.GetBaseException().Message);
                // _nextSync starts at 0, so the first sync starts as soon as the gate is passed.
                _nextSync = Time.unscaledTime + (_running.IsFaulted ? RetrySeconds : SyncEverySeconds);
                _running = null;
                // A report the sync has just dealt with may now be due its prize.
                if (_rewardsChecked) GiveDuePrizes();
                return;
            }
            if (Time.unscaledTime >= _nextSync)
                _running = _sync.RunAsync(_stop.Token);
        }

        private void OnRequested()
        {
            // A second request during a capture is ignored. Only the player whose dialogue is
            // anchored to this desk can report, and the last such player wins.
            if (_capturing || _outbox == null) return;
            LocalPlayer reporter = null;
            foreach (LocalPlayer player in _context.Players.All)
                if (player != null && player.Dialogue.Anchor == transform) reporter = player;
            if (reporter == null) return;
            StartCoroutine(TakeScreenshotAndOpen(reporter));
        }

        /// <summary>Every player's HUD is hidden for the frame the picture is taken of, and the
        /// form opens afterwards with that picture.</summary>
        private IEnumerator TakeScreenshotAndOpen(LocalPlayer reporter)
        {
            _capturing = true;
            DateTimeOffset when = DateTimeOffset.Now;
            foreach (LocalPlayer player in _context.Players.All)
                if (player != null) player.Feedback.PauseHud(true);
            // Waiting one frame lets the hidden HUD render. WaitForEndOfFrame then makes
            // ReadPixels read the finished frame.
            yield return null;
            yield return new WaitForEndOfFrame();
            Texture2D shot = null;
            try { shot = Shrink(GrabScreen(), 1280); }
            catch (Exception ex) { _context.Log.Warn("Feedback screenshot failed: " + ex.Message); }
            finally
            {
                foreach (LocalPlayer player in _context.Players.All)
                    if (player != null) player.Feedback.PauseHud(false);
                _capturing = false;
            }
            if (reporter == null) { if (shot != null) Destroy(shot); yield break; }
            reporter.Feedback.Open(when, shot, form => Keep(reporter, form));
        }

        private static Texture2D GrabScreen()
        {
            var tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0, false);
            tex.Apply();
            return tex;
        }

        private void Keep(LocalPlayer reporter, FeedbackForm form)
        {
            var report = FeedbackReport.Create(form.Kind, form.Text, form.When);
            report.GameVersion = Application.version;
            report.PlayerName = _context.Story.Progress.Soul.CharacterName;
            report.Seat = reporter.Index;

            Vector3 at = reporter.transform.position;
            // Example: "location.plaza (12.3, 0.0, -4.5)". The plaza id is used when there is no
            // lookup or the lookup returns null.
            report.Location = (_placeAt?.Invoke(at) ?? "location.plaza")
                + " ("
                + at.x.ToString("0.0", CultureInfo.InvariantCulture) + ", "
                + at.y.ToString("0.0", CultureInfo.InvariantCulture) + ", "
                + at.z.ToString("0.0", CultureInfo.InvariantCulture) + ")";

            byte[] png = null;
            // A picture that fails to encode is dropped, but the report is still kept without it.
            try { if (form.Screenshot != null) png = form.Screenshot.EncodeToPNG(); }
            catch (Exception ex) { _context.Log.Warn("Feedback screenshot could not be encoded: " + ex.Message); }

            try
            {
                _outbox.Add(report, png);
                reporter.Toasts.Push(_context.Text.Get("feedback.thanks"));
                if (report.Kind == FeedbackKind.Bug)
                    reporter.Toasts.Push(_context.Text.Get("feedback.thanks_bug"));
                // Zero puts the next sync due at once, but only when there is a sync.
                _nextSync = 0f; // send it at the next chance
            }
            catch (Exception ex)
            {
                _context.Log.Error("Feedback could not be saved: " + ex.GetType().Name + ": " + ex.Message);
                reporter.Toasts.Push(_context.Text.Get("feedback.save_failed"));
            }
        }

        // ------------------------------------------------------------------ the prize

        /// <summary>Grant again every prize already given, so the wardrobe holds it this session.
        /// The toast that carried the news is GiveDuePrizes' business, once per report.</summary>
        private void RestoreGivenPrizes()
        {
            if (_outbox == null) return;
            Wardrobe wardrobe = _context.Story.Progress.Wardrobe;
            foreach (FeedbackReport report in _outbox.Reports)
            {
                if (!report.RewardGranted || string.IsNullOrEmpty(report.RewardItem)) continue;
                wardrobe.Grant(report.Seat, report.RewardItem);
            }
        }

        /// <summary>Gives each report that is due its prize the item its kind earns, puts it on,
        /// tells the player, and marks the report with the item that was granted.</summary>
        private void GiveDuePrizes()
        {
            if (_outbox == null) return;
            Wardrobe wardrobe = _context.Story.Progress.Wardrobe;
            LocalizationTable table = _context.Text;
            // The due list is copied, because MarkRewardGranted changes the outbox while the loop
            // runs.
            foreach (FeedbackReport report in new List<FeedbackReport>(_outbox.DueRewards()))
            {
                FeedbackReward due = _rewards.For(report.Kind);
                string item = due?.Item;
                bool granted = !string.IsNullOrEmpty(item) && wardrobe.Grant(report.Seat, item);

                string line;
                if (granted && wardrobe.Catalog.TryGet(item, out CosmeticDefinition skin))
                {
                    // Wearing it proves to this player that it exists.
                    wardrobe.PutOn(report.Seat, item);
                    line = table.Format(due.ToastKey, table.Get(skin.NameKey));
                }
                else
                {
                    // When nothing was granted, the player gets a thank-you line instead, and the
                    // report is still marked so it is not handled again.
                    line = table.Get(due?.AgainKey ?? "feedback.reward.thanks");
                }

                string words = table.Format("feedback.reward.from", table.Get("npc.inventor.name"), line);
                LocalPlayer player = PlayerAt(report.Seat);
                if (player != null)
                {
                    player.Toasts.Push(words);
                    if (granted) player.Toasts.Push(table.Get("toast.reward_hint"));
                }
                else _context.Players.ToastAll(words);

                try { _outbox.MarkRewardGranted(report.Id, granted ? item : null); }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    _context.Log.Error("Feedback outbox: " + ex.Message);
                }
            }
        }

        private LocalPlayer PlayerAt(int seat)
        {
            foreach (LocalPlayer player in _context.Players.All)
                if (player != null && player.Index == seat) return player;
            return null;
        }

        /// <summary>Keeps a report's picture small: no wider than maxWidth, aspect kept.</summary>
        private static Texture2D Shrink(Texture2D source, int maxWidth)
        {
            // Example: 1920x1080 becomes 1280x720. The source is destroyed unless it is returned
            // unchanged.
            if (source == null || source.width <= maxWidth) return source;
            int height = Mathf.Max(1, Mathf.RoundToInt(source.height * ((float)maxWidth / source.width)));
            var temporary = RenderTexture.GetTemporary(maxWidth, height, 0);
            RenderTexture previous = RenderTexture.active;
            try
            {
                Graphics.Blit(source, temporary);
                RenderTexture.active = temporary;
                var small = new Texture2D(maxWidth, height, TextureFormat.RGB24, false);
                small.ReadPixels(new Rect(0, 0, maxWidth, height), 0, 0);
                small.Apply();
                return small;
            }
            finally
            {
                // The active render target is restored and the temporary one released, even if
                // reading the pixels fails.
                RenderTexture.active = previous;
                RenderTexture.ReleaseTemporary(temporary);
                Destroy(source);
            }
        }

        private void OnDestroy()
        {
            _subscription?.Dispose();
            // Cancelling stops a sync that is still running when the desk goes away.
            _stop?.Cancel();
            _stop?.Dispose();
        }
    }
}
