// Stand-in for the game's online server: only the endpoints the game calls and one for the team, doing the work in memory.
// Start: dotnet run --project stubs/ZenvovanBackend -- --urls http://127.0.0.1:5080
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using DralaRia.Feedback;
using DralaRia.Online.Account;
using DralaRia.Online.Contracts;
using DralaRia.Stats;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace ZenvovanBackend
{
    /// <summary>The body of POST v1/stats/ping.</summary>
    public sealed class StatsPing
    {
        public string Platform { get; set; }
        public string GameVersion { get; set; }
        public int Minutes { get; set; }
    }

    public static class Program
    {
        /// <summary>How long a parent has to open the link sent by email.</summary>
        static readonly TimeSpan LinkLifetime = TimeSpan.FromDays(7);

        public static void Main(string[] args) => Build(args).Run();

        /// <summary>
        /// The server, bound to the addresses given with --urls. "AccessTokenSeconds" sets how
        /// long an access token lasts (15 minutes unless given).
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            // The wire is camelCase (the web default) and leaves nulls out.
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull);
            builder.Services.AddSingleton(new BackendState(TimeSpan.FromSeconds(builder.Configuration.GetValue("AccessTokenSeconds", 900))));
            WebApplication app = builder.Build();
            BackendState state = app.Services.GetRequiredService<BackendState>();

            // ----- guest and device ------------------------------------------------

            app.MapPost("v1/guest", (GuestStartRequest request) =>
            {
                string name = request.CharacterName?.Trim();
                if (string.IsNullOrEmpty(name)) return Error(400, ApiErrorCodes.NameInvalid, "A name is needed.");
                lock (state.Gate)
                {
                    if (state.Children.ContainsKey(name)) return Error(409, ApiErrorCodes.NameTaken, "Someone already plays as " + name + ".");
                    var child = new Child { Id = Guid.NewGuid(), Nickname = name };
                    state.Children[name] = child;
                    return Results.Ok(state.Issue(new DeviceSession { Child = child }));
                }
            });

            app.MapPost("v1/device/refresh", (RefreshRequest request) =>
            {
                lock (state.Gate)
                {
                    DeviceSession session;
                    if (request.RefreshToken == null || !state.ByRefresh.TryGetValue(request.RefreshToken, out session))
                        return Results.Unauthorized();
                    return Results.Ok(state.Issue(session));
                }
            });

            // ----- me ---------------------------------------------------------------

            app.MapGet("v1/me", (HttpContext http) =>
            {
                lock (state.Gate)
                {
                    Child child = state.Bearer(BearerToken(http));
                    if (child == null) return Results.Unauthorized();
                    return Results.Ok(new MeDto
                    {
                        ChildId = child.Id,
                        Nickname = child.Nickname,
                        Guest = child.Guest,
                        PendingEmail = child.PendingEmail,
                        AgeBand = AgeBands.Unknown,
                    });
                }
            });

            app.MapPost("v1/me/account", (HttpContext http, AccountRequest request) =>
            {
                lock (state.Gate)
                {
                    Child child = state.Bearer(BearerToken(http));
                    if (child == null) return Results.Unauthorized();
                    if (!child.Guest) return Error(409, ApiErrorCodes.AlreadyClaimed, "This player already has an account.");
                    if (!EmailRules.LooksValid(request.Email)) return Error(400, ApiErrorCodes.InvalidRequest, "That is not an email address.");
                    string email = EmailRules.Tidy(request.Email);
                    if (state.Children.Values.Any(c => c != child && c.PendingEmail == email))
                        return Error(409, ApiErrorCodes.EmailTaken, "That address is already waiting for another player.");
                    child.PendingEmail = email;
                    // No mail leaves this machine: the link is written to the log instead.
                    app.Logger.LogInformation("Mail to {Email} ({Who}): claim {Nickname} within {Days} days.",
                        email, request.Over14 ? "the player" : "a parent", child.Nickname, LinkLifetime.TotalDays);
                    return Results.Ok(new AccountRequestResponse { SentTo = email, ExpiresAt = DateTime.UtcNow + LinkLifetime });
                }
            });

            // ----- stats ------------------------------------------------------------

            app.MapPost("v1/stats/install", () =>
            {
                lock (state.Gate)
                {
                    var install = new Install { Token = BackendState.NewToken() };
                    state.Installs[install.Token] = install;
                    return Results.Ok(new StatsInstallResponse { InstallToken = install.Token });
                }
            });

            app.MapPut("v1/stats/minigames", async (HttpContext http) =>
            {
                string text = await new StreamReader(http.Request.Body).ReadToEndAsync();
                MinigameStatsSnapshot snapshot;
                try
                {
                    snapshot = MinigameStatsSnapshot.FromJson(text);
                }
                catch (JsonException)
                {
                    snapshot = null;
                }
                lock (state.Gate)
                {
                    Install install = KnownInstall(http);
                    if (install == null) return Results.Unauthorized();
                    if (snapshot == null) return Error(400, ApiErrorCodes.InvalidRequest, "The snapshot is not readable.");
                    install.Snapshot = snapshot;
                    return Results.NoContent();
                }
            });

            app.MapPost("v1/stats/ping", (HttpContext http, StatsPing ping) =>
            {
                lock (state.Gate)
                {
                    Install install = KnownInstall(http);
                    if (install == null) return Results.Unauthorized();
                    if (ping.Minutes < 0) return Error(400, ApiErrorCodes.InvalidRequest, "Minutes cannot be negative.");
                    install.PlayedMinutes += ping.Minutes;
                    return Results.NoContent();
                }
            });

            // ----- feedback ---------------------------------------------------------

            app.MapPost("v1/feedback", (HttpContext http, FeedbackUploadRequest report) =>
            {
                lock (state.Gate)
                {
                    Child child = state.Bearer(BearerToken(http));
                    if (child == null) return Results.Unauthorized();
                    if (string.IsNullOrEmpty(report.Id) || !FeedbackKinds.All.Contains(report.Kind)
                        || string.IsNullOrWhiteSpace(report.Text) || report.Text.Length > FeedbackRules.MaxTextLength)
                        return Error(400, ApiErrorCodes.InvalidRequest, "The report needs an id, a kind and some words.");
                    if (report.ScreenshotPng != null && report.ScreenshotPng.Length / 4 * 3 > FeedbackRules.MaxScreenshotBytes)
                        return Error(413, ApiErrorCodes.FeedbackTooLarge, "The screenshot is too large.");

                    // A retry of a report already taken in answers with what is known about it.
                    FeedbackStatusDto known = child.Reports.FirstOrDefault(r => r.Id == report.Id);
                    if (known != null) return Results.Ok(known);
                    var status = new FeedbackStatusDto
                    {
                        Id = report.Id,
                        Kind = report.Kind,
                        Status = FeedbackStatuses.Received,
                        UpdatedAt = DateTime.UtcNow,
                    };
                    child.Reports.Add(status);
                    // The team reads what comes in here, with the id it answers to.
                    app.Logger.LogInformation("Report {Id} ({Kind}) from {Nickname}: {Text}", report.Id, report.Kind, child.Nickname, report.Text);
                    return Results.Ok(status);
                }
            });

            app.MapGet("v1/feedback/mine", (HttpContext http) =>
            {
                lock (state.Gate)
                {
                    Child child = state.Bearer(BearerToken(http));
                    if (child == null) return Results.Unauthorized();
                    return Results.Ok(new FeedbackListResponse { Reports = child.Reports.ToList() });
                }
            });

            // ----- staff ------------------------------------------------------------

            // The team's side: a report's status set by hand, {"status":"resolved"}.
            app.MapPut("v1/staff/feedback/{id}", (string id, FeedbackStatusDto change) =>
            {
                if (!FeedbackStatuses.All.Contains(change.Status)) return Error(400, ApiErrorCodes.InvalidRequest, "That is not a status.");
                lock (state.Gate)
                {
                    FeedbackStatusDto report = state.Children.Values.SelectMany(c => c.Reports).FirstOrDefault(r => r.Id == id);
                    if (report == null) return Results.NotFound();
                    report.Status = change.Status;
                    report.UpdatedAt = DateTime.UtcNow;
                    return Results.Ok(report);
                }
            });

            return app;

            Install KnownInstall(HttpContext http)
            {
                Install install;
                return state.Installs.TryGetValue(http.Request.Headers["X-Install-Token"].ToString(), out install) ? install : null;
            }
        }

        static string BearerToken(HttpContext http)
        {
            string header = http.Request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ", StringComparison.Ordinal) ? header.Substring("Bearer ".Length) : null;
        }

        static IResult Error(int status, string code, string message) =>
            Results.Json(new ApiError { Code = code, Message = message }, statusCode: status);
    }
}
