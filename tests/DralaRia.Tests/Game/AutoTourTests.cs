using System;
using System.IO;
using System.Linq;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Tour;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace DralaRia.Tests.Game
{
    [Collection("Engine")]
    public sealed class AutoTourTests
    {
        /// <summary>
        /// The tour as a developer starts it in the editor: a run.json in Logs/AutoTour beside the
        /// project, here asking for two stops of the world walk. It walks the intro, the controls,
        /// the map, the hands, the hall tasks, two things and the second player, and writes its report.
        /// </summary>
        [Fact]
        public void AShortTourWalksEveryAreaWithoutAFailureAndWritesItsReport()
        {
            string project = Path.Combine(Path.GetTempPath(), "dralaria-tour-" + Guid.NewGuid().ToString("N"));
            string folder = Path.Combine(project, AutoTour.FolderName), output = Path.Combine(folder, "run");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, AutoTour.RunFile), "{\"maxStops\": 2, \"output\": " + new JValue(output).ToString(Newtonsoft.Json.Formatting.None) + "}");
            string dataPath = Settings.DataPath;
            Settings.DataPath = Path.Combine(project, "Assets");
            Settings.IsEditor = true;
            try
            {
                GameRun.Start(Path.Combine(project, "data"));
                for (int frame = 0; frame < 30000 && !File.Exists(Path.Combine(folder, AutoTour.DoneFile)); frame++)
                    Engine.RunFrame(1f / 30f);
            }
            finally
            {
                GameRun.Stop();
                Settings.IsEditor = false;
                Settings.DataPath = dataPath;
            }

            JObject report = JObject.Parse(File.ReadAllText(Path.Combine(output, "report.json")));
            var stops = report["list"].ToList();
            string[] problems = stops.SelectMany(s => s["problems"].Select(p => s["area"] + ": " + p)).ToArray();
            Assert.True(File.Exists(Path.Combine(output, "report.md")));
            Assert.Superset(new[] { "intro", "controls", "map", "physics", "tasks", "world", "two players" }.ToHashSet(),
                stops.Select(s => (string)s["area"]).ToHashSet());
            Assert.DoesNotContain(problems, p => p.Contains("the tour itself failed") || p.Contains("no player") || p.Contains("did not skip the tutorial"));
            Assert.Equal(0, (int)report["errors"]);
        }
    }
}
