/*
 * Hosts the backend web app inside the test process and builds the client objects one device uses
 * against it. BackendServer passes command-line style arguments to Program.Build, starts it
 * synchronously and reads the bound address back, so port 0 gets a free port. Device wires
 * settings, reminder, HTTP client with a file token store, feedback sender and stats uploader over
 * one folder. Two Devices on the same folder therefore share stored tokens and state, like two
 * starts of one install.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using DralaRia.Feedback;
using DralaRia.Online;
using DralaRia.Online.Account;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using ZenvovanBackend;

namespace DralaRia.Tests.Online
{
    /// <summary>The server stand-in, started in this process on a free loopback port.</summary>
    public sealed class BackendServer : IDisposable
    {
        readonly WebApplication _app;

        /// <summary>
        /// accessTokenSeconds sets the server's access-token lifetime, so a test can make tokens
        /// short.
        /// </summary>
        public BackendServer(int accessTokenSeconds = 900, string urls = "http://127.0.0.1:0")
        {
            _app = Program.Build(new[]
            {
                "--urls", urls, "--Logging:LogLevel:Default", "Warning",
                "--AccessTokenSeconds", accessTokenSeconds.ToString(CultureInfo.InvariantCulture),
            });
            _app.StartAsync().GetAwaiter().GetResult();
            // Urls holds the real port only after StartAsync. The trailing slash keeps relative
            // request paths under the base address.
            Uri = new Uri(_app.Urls.First() + "/");
        }

        public Uri Uri { get; }

        public BackendState State => _app.Services.GetRequiredService<BackendState>();

        /// <summary>
        /// Blocks until the host has stopped, so a test that keeps the address afterwards finds
        /// nothing listening.
        /// </summary>
        public void Dispose() => _app.DisposeAsync().AsTask().GetAwaiter().GetResult();

        /// <summary>
        /// Returns a unique temp path on each call; nothing here creates the folder.
        /// </summary>
        public static string NewFolder() => Path.Combine(Path.GetTempPath(), "dralaria-online-" + Guid.NewGuid().ToString("N"));
    }

    /// <summary>One start of the game on a device: the pieces as 008 OnlineSession.Setup joins them.</summary>
    sealed class Device
    {
        public Device(Uri server, string folder)
        {
            // Settings are parsed from JSON with only the server URL set.
            var settings = OnlineSettings.FromJson("{\"ServerUrl\":\"" + server + "\"}");
            Reminder = new AccountReminder(settings, folder);
            Client = new ZenvovanBackendClient(new HttpClient { BaseAddress = settings.ServerUri, Timeout = TimeSpan.FromSeconds(20) },
                new FileDeviceTokenStore(folder));
            Sender = new BackendFeedbackSender(Client);
            Stats = new StatsUploader(Client, folder);
        }

        public AccountReminder Reminder { get; }
        public ZenvovanBackendClient Client { get; }
        public IFeedbackSender Sender { get; }
        public StatsUploader Stats { get; }
    }
}
