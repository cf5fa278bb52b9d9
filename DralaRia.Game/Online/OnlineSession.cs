using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DralaRia.Core.Logging;
using DralaRia.Feedback;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Intro;
using DralaRia.Game.Player;
using DralaRia.Game.Story;
using DralaRia.Game.UI;
using DralaRia.Online;
using DralaRia.Online.Account;
using UnityEngine;
using Contracts = DralaRia.Online.Contracts;

namespace DralaRia.Game.Online
{
    /// <summary>
    /// The build's connection to the backend, all from one object:
    /// - signs the child in as a guest under the character name;
    /// - keeps the token in persistentDataPath/online, so the next launch is
    ///   already signed in;
    /// - once the child is quiet for a while, asks a parent through
    ///   LocalPlayer's account form to claim the progress, and handles the answer;
    /// - uploads the minigame stats and the play time;
    /// - and exposes the feedback sender.
    ///
    /// Without a server in resources/online.json none of this is created.
    /// </summary>
    public sealed class OnlineSession : MonoBehaviour
    {
        /// The folder under persistentDataPath.
        public const string Folder = "online";

        private const string SettingsResource = "ZenvovanContent/online";

        /// How long to wait before trying again after something failed.
        private const float RetrySeconds = 120f;
        /// <summary>
        /// Between successful checks of whether the guest was claimed.
        /// </summary>
        private const float RecheckSeconds = 600f;
        private const float SaveEverySeconds = 60f;
        /// Stats go up five minutes in, then at most every half hour.
        private const float FirstStatsSeconds = 300f;
        private const float StatsEverySeconds = 1800f;
        /// Play time goes up every five minutes regardless.
        private const float FirstPingSeconds = 60f;
        private const float PingEverySeconds = 300f;
        /// <summary>How long NewHttp's client waits for an answer.</summary>
        private const int TimeoutSeconds = 20;

        /// The parent is asked only between things — never while a menu or an
        /// activity is open, and only after this long without one.
        private const float QuietSeconds = 20f;

        private GameContext? _context;
        private ILog? _log;
        private OnlineSettings? _settings;
        private AccountReminder? _reminder;
        private ZenvovanBackendClient? _client;
        private CancellationTokenSource? _stop;
        private string? _characterName;

        /// <summary>
        /// Each pending task field means one request in flight; null means none, and Update polls
        /// them instead of awaiting.
        /// </summary>
        private Task<(SignInOutcome Outcome, string Name)>? _signIn;
        private Task<OnlineResult<Contracts.MeDto>>? _me;
        private Task<OnlineResult<Contracts.AccountRequestResponse>>? _request;
        private LocalPlayer? _asking;
        private float _quietSince;
        private bool _signedIn;
        private bool _guest;
        private float _nextTry;
        private float _nextSave;
        private StatsUploader? _stats;
        private Func<string>? _statsSnapshot;
        private Task<bool>? _statsUpload;
        private float _nextStats;
        private float _playedSeconds;
        /// <summary>
        /// Negative marks the first frame, when the first ping is scheduled a minute out.
        /// </summary>
        private float _nextPing = -1f;
        private int _pingMinutes;
        private Task<bool>? _ping;

        /// What feedback is filed through, or null while there is no server.
        public IFeedbackSender? FeedbackSender { get; private set; }

        /// The one connection, for the save console and whatever asks next.
        public ZenvovanBackendClient? Client => _client;

        /// Sets where the minigame stats come from; the first upload follows
        /// five minutes later.
        public void UseMinigameStats(Func<string> snapshotJson)
        {
            _statsSnapshot = snapshotJson;
            // Calling again restarts the five-minute wait before the first upload.
            _nextStats = Time.unscaledTime + FirstStatsSeconds;
        }

        /// Reads resources/online.json. Absent or malformed means no server — the
        /// build stays a pure offline build.
        public static OnlineSession? Create(GameObject host, ILog log)
        {
            TextAsset? asset = Resources.Load<TextAsset>(SettingsResource);
            OnlineSettings settings;
            try
            {
                // A missing asset passes null; FromJson then decides whether that means no server
                // or an error.
                settings = OnlineSettings.FromJson(asset != null ? asset.text : null);
            }
            catch (Exception ex)
            {
                log.Error("Resources/" + SettingsResource + ".json: " + ex.Message + " Playing offline.");
                return null;
            }
            if (!settings.HasServer)
            {
                return null;
            }

            OnlineSession session = host.AddComponent<OnlineSession>();
            session.Setup(settings, log);
            return session;
        }

        /// An ordinary connection to the server with a timeout.
        private static System.Net.Http.HttpClient NewHttp(Uri server)
        {
            return new System.Net.Http.HttpClient { BaseAddress = server, Timeout = TimeSpan.FromSeconds(TimeoutSeconds) };
        }

        private void Setup(OnlineSettings settings, ILog log)
        {
            _settings = settings;
            _log = log;

            string folder = Path.Combine(Application.persistentDataPath, Folder);
            _reminder = new AccountReminder(settings, folder);
            _client = new ZenvovanBackendClient(NewHttp(settings.ServerUri), new FileDeviceTokenStore(folder));
            FeedbackSender = new BackendFeedbackSender(_client);
            _stats = new StatsUploader(_client, folder);
            _stop = new CancellationTokenSource();

            log.Info("Online: " + settings.ServerUri + (_client.IsLinked ? " (signed in before)." : " (not signed in yet)."));
        }

        /// Everything that depends on *who the player is* waits for this: signing
        /// in starts once the character has its name.
        public void Begin(GameContext context, string characterName)
        {
            _context = context;
            _characterName = characterName;
            // Zero makes the first sign-in start on the next frame.
            _nextTry = 0f;
        }

        private void Update()
        {
            if (_context == null)
            {
                return;       // nobody is playing here yet — loading, the name screen
            }

            float now = Time.unscaledTime;

            // Time is counted only while somebody is actually in the game, and
            // unscaled, so a paused minigame or a timescale cannot starve the clock.
            if (_context.Players.All.Count > 0)
            {
                // The reminder's clock advances only while a player exists.
                _reminder!.Tick(Time.unscaledDeltaTime);
            }

            if (now >= _nextSave)
            {
                _nextSave = now + SaveEverySeconds;
                _reminder!.Save();
                // Reminder state is saved and flushed every minute, not only on destroy, so a
                // closed tab loses at most a minute.
                BrowserSaveStorage.PersistNow();
            }

            if (!_signedIn)
            {
                SignIn(now);
            }
            else
            {
                CheckAccount(now);
            }

            // These run every frame whether signed in or not, each guarding its own state.
            Ask();
            WaitForRequest();
            SendStats(now);
            SendPing(now);
        }

        /// Adds up the time the game has been in focus and sends it up in whole
        /// minutes every five minutes.
        private void SendPing(float now)
        {
            if (Application.isEditor)
            {
                return;                 // the editor never counts
            }

            // Unfocused time is not play time.
            if (Application.isFocused)
            {
                // The count is capped at an hour, so a long run of failed pings cannot pile up
                // unbounded time.
                _playedSeconds = Mathf.Min(_playedSeconds + Time.unscaledDeltaTime, 3600f);
            }

            if (_nextPing < 0f)
            {
                _nextPing = now + FirstPingSeconds;
            }

            if (_ping != null)
            {
                if (!_ping.IsCompleted)
                {
                    return;
                }
                // A faulted or cancelled task counts as a failure and is retried after two
                // minutes.
                bool ok = _ping.Status == TaskStatus.RanToCompletion && _ping.Result;

                // Only what was actually recorded comes off, so seconds gathered
                // while the request was in flight are kept.
                if (ok)
                {
                    // Seconds beyond the sent minutes stay: with 430 seconds gathered, 7 minutes
                    // go up and 10 seconds remain, plus whatever came in meanwhile.
                    _playedSeconds = Mathf.Max(0f, _playedSeconds - _pingMinutes * 60f);
                }
                _ping = null;
                _nextPing = now + (ok ? PingEverySeconds : RetrySeconds);
                return;
            }

            if (now < _nextPing)
            {
                return;
            }

            // whole minutes, at most fifteen per ping
            _pingMinutes = Mathf.Clamp(Mathf.FloorToInt(_playedSeconds / 60f), 0, 15);
            _ping = _stats!.PingAsync(PlatformName(), Application.version, _pingMinutes, _stop!.Token);
        }

        private static string PlatformName()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.OSXPlayer:
                    return "mac";
                case RuntimePlatform.WindowsPlayer:
                    return "windows";
                case RuntimePlatform.IPhonePlayer:
                    return "ios";
                case RuntimePlatform.Android:
                    return "android";
                case RuntimePlatform.LinuxPlayer:
                    return "linux";
                case RuntimePlatform.WebGLPlayer:
                    return "web";
                default:
                    return "other";
            }
        }

        /// Uploads the finished minigames' stats, at most one at a time and on
        /// its own clock; a failed upload is tried again later.
        private void SendStats(float now)
        {
            if (_statsSnapshot == null)
            {
                return;
            }

            if (_statsUpload != null)
            {
                if (!_statsUpload.IsCompleted)
                {
                    return;
                }
                bool ok = _statsUpload.Status == TaskStatus.RanToCompletion && _statsUpload.Result;
                _statsUpload = null;
                _nextStats = now + (ok ? StatsEverySeconds : RetrySeconds);
                return;
            }

            if (now < _nextStats)
            {
                return;
            }

            string json;
            try
            {
                // A throwing snapshot waits the full half hour instead of the short retry, so a
                // steady fault does not spam the log.
                json = _statsSnapshot();
            }
            catch (Exception ex)
            {
                _log!.Warn("Minigame stats snapshot failed: " + ex.Message);
                _nextStats = now + StatsEverySeconds;
                return;
            }

            _statsUpload = _stats!.UploadAsync(json, _stop!.Token);
        }

        /// Signs in as a guest under the character name. A failed attempt is
        /// tried again after a while; a name the server refuses leaves the
        /// session offline.
        private void SignIn(float now)
        {
            if (_signIn == null)
            {
                if (now < _nextTry)
                {
                    return;
                }
                _signIn = GuestSignIn.EnsureAsync(_client!, _characterName!, null, _stop!.Token);
                return;
            }
            if (!_signIn.IsCompleted)
            {
                return;
            }

            // The field is cleared before the result is read, so every path below frees the slot
            // for a new attempt.
            Task<(SignInOutcome Outcome, string Name)> task = _signIn;
            _signIn = null;
            if (task.IsFaulted || task.IsCanceled)
            {
                _log!.Warn("Online sign-in failed: " + task.Exception?.GetBaseException().Message);
                _nextTry = now + RetrySeconds;
                return;
            }

            (SignInOutcome outcome, string name) = task.Result;

            switch (outcome)
            {
                case SignInOutcome.StartedAsGuest:
                    _log!.Info("Online: playing as guest " + name
                        + (name != _characterName ? " (" + _characterName + " was taken on the server)." : "."));
                    _signedIn = true;
                    // A new guest token is flushed to browser storage at once, so a reload does
                    // not sign in again under a new name.
                    BrowserSaveStorage.PersistNow();
                    break;
                case SignInOutcome.AlreadySignedIn:
                    _signedIn = true;
                    break;
                case SignInOutcome.Offline:
                    _nextTry = now + RetrySeconds;
                    break;
                default:
                    _log!.Warn("Online: the server refused the character name " + _characterName + "; playing offline.");
                    // MaxValue stops retries for the rest of this run.
                    _nextTry = float.MaxValue;
                    break;
            }

            // Once signed in, the account check may start on the next frame.
            _nextTry = _signedIn ? 0f : _nextTry;
        }

        /// Checks now and then whether the guest has been claimed into a real
        /// account, until it has.
        private void CheckAccount(float now)
        {
            if (_reminder!.State.Claimed)
            {
                return;
            }
            if (_me == null)
            {
                if (now < _nextTry)
                {
                    return;
                }
                _me = _client!.GetMeAsync(_stop!.Token);
                return;
            }
            if (!_me.IsCompleted)
            {
                return;
            }

            Task<OnlineResult<Contracts.MeDto>> task = _me;
            _me = null;
            // A successful answer waits ten minutes before the next check; a failure retries in
            // two.
            _nextTry = now + (task.Status == TaskStatus.RanToCompletion && task.Result.Ok ? RecheckSeconds : RetrySeconds);
            if (task.Status != TaskStatus.RanToCompletion || !task.Result.Ok)
            {
                return;
            }

            Contracts.MeDto me = task.Result.Value!;
            // Ask only prompts while this is true, so no form appears before the first successful
            // check.
            _guest = me.Guest;
            if (me.Guest)
            {
                return;
            }

            // A claimed account: the child is told only when the reminder had
            // asked for it.
            bool asked = _reminder.State.SentTo != null;
            _reminder.MarkClaimed();
            if (asked)
            {
                _context!.Players.ToastAll(_context.Text.Get("account.saved"), null);
            }
        }

        /// Opens the form on the first partner once the child has stopped playing
        /// with things, and never while anything is already on screen or a
        /// minigame is running.
        private void Ask()
        {
            if (_context!.Players.All.Count == 0)
            {
                return;
            }
            LocalPlayer player = _context.Players.All[0];
            float now = Time.unscaledTime;

            // A null first player counts as busy, so the dereference below is never reached for
            // it.
            bool busy = player == null
                || NamingPrompt.Waiting || player.IsInMenu || player.Dialogue.IsOpen
                || player.Activity.IsOpen || player.Account.IsOpen;

            // Anything open restarts the quiet clock.
            if (busy)
            {
                _quietSince = now;
                return;
            }

            // Only a guest is asked, one form at a time, when the reminder is due.
            if (!_guest || _asking != null || !_reminder!.Due || now - _quietSince < QuietSeconds)
            {
                return;
            }

            _asking = player!;
            player.Account.Open(SendRequest, Postpone);
        }

        private void SendRequest(bool over14, string email)
        {
            // A second send while one is in flight replaces the pending task.
            _request = _client!.RequestAccountAsync(email, over14, _stop!.Token);
        }

        /// The parent declined for now.
        private void Postpone()
        {
            _reminder!.Postpone();
            _asking = null;
        }

        private void WaitForRequest()
        {
            // The form was closed without a request — free the slot for the next reminder.
            if (_asking != null && !_asking.Account.IsOpen && _request == null)
            {
                _asking = null;
            }

            if (_request == null || !_request.IsCompleted)
            {
                return;
            }

            Task<OnlineResult<Contracts.AccountRequestResponse>> task = _request;
            _request = null;

            // The form may already be gone; the reminder is still updated below.
            AccountForm? form = _asking != null ? _asking.Account : null;
            if (task.Status != TaskStatus.RanToCompletion)
            {
                form?.ShowFailed("account.form.offline");
                return;
            }

            OnlineResult<Contracts.AccountRequestResponse> result = task.Result;
            if (result.Ok)
            {
                _reminder!.Sent(result.Value!.SentTo);
                form?.ShowSent(result.Value!.SentTo);
            }
            else if (result.ErrorCode == "already_claimed")
            {
                // This guest is already claimed — stop asking this device.
                _reminder!.MarkClaimed();
                _guest = false;
                form?.ShowFailed("account.form.already");
            }
            else
            {
                // No connection or a server error reads as offline; any other refusal is shown as
                // a bad address.
                form?.ShowFailed(result.Offline || result.Status >= 500 ? "account.form.offline" : "account.form.bad_email");
            }
        }

        private void OnDestroy()
        {
            _reminder?.Save();
            // Saved before cancelling so the last reminder state survives; cancelling ends the
            // pending requests.
            _stop?.Cancel();
        }
    }
}
