/*
 * Checks that progress survives a restart and that loading returns to the save point. The test
 * discovers one place, saves, and discovers another. It then restarts on the same data folder and
 * expects both places known, then loads and expects only the first. Discover finds a
 * not-yet-discovered ground-level zone and moves the player beside it.
 */
using System.IO;
using System.Linq;
using DralaRia.Game.World;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Player;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Object = UnityEngine.Object;

namespace DralaRia.Tests.Game
{
    [Collection("Engine")]
    public class RestartTests
    {
        /// <summary>
        /// The GameContext, and with it Story.Progress, is read from the player's Interactor.
        /// </summary>
        static GameContext Context(LocalPlayer player) => player.GetComponent<DralaRia.Game.Interaction.Interactor>().Context;

        /// <summary>Walks into a place not found yet, and says which.</summary>
        static string Discover(LocalPlayer player)
        {
            var progress = Context(player).Story.Progress;
            // Picks the first zone whose id starts with "location.", which lies exactly at height
            // 0 and is not yet discovered; First throws if none is left.
            DiscoveryZone zone = Object.FindObjectsByType<DiscoveryZone>(FindObjectsSortMode.None)
                .First(z => z.LocationId.StartsWith("location.") && z.transform.position.y == 0f && !progress.HasDiscovered(z.LocationId));
            // Puts the player one unit above the zone, then 20 frames let the discovery register.
            GameRun.Beside(zone.transform.position + Vector3.up);
            GameRun.Frames(20);
            return zone.LocationId;
        }

        [Fact]
        public void AutosavedProgressIsBackAfterARestartAndLoadGoesBackToTheSavePoint()
        {
            try
            {
                var player = GameRun.IntoTheCity();
                string data = Application.persistentDataPath;
                string kept = Discover(player);
                // Tab then 5 sets the point the later load returns to, after the first discovery
                // only.
                GameRun.Tap(Key.Tab);
                GameRun.Tap(Key.Digit5);
                string later = Discover(player);
                // The 60 frames give the autosave time to write profile_0.json, which must then
                // name the later place.
                GameRun.Frames(60);
                Assert.Contains(later, File.ReadAllText(Path.Combine(data, "saves", "profile_0.json")));
                GameRun.Stop();

                player = GameRun.IntoTheCity(data);
                var progress = Context(player).Story.Progress;
                Assert.True(progress.HasDiscovered(kept) && progress.HasDiscovered(later));

                // Tab then 6 twice loads the save point.
                GameRun.Tap(Key.Tab);
                GameRun.Tap(Key.Digit6);
                GameRun.Tap(Key.Digit6);
                // Cleared so the wait below stores the LocalPlayer found once no step is showing.
                player = null;
                GameRun.Until(() => GameRun.Step() == null && (player = Object.FindAnyObjectByType<LocalPlayer>()) != null);
                progress = Context(player).Story.Progress;
                Assert.True(progress.HasDiscovered(kept));
                Assert.False(progress.HasDiscovered(later));
            }
            finally { GameRun.Stop(); }
        }
    }
}
