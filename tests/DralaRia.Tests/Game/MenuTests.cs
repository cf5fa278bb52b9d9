/*
 * Drives one running city game through its star menu, the music and sounds, a second local player
 * joining by pad, and the language and title rows, all by tapping keys and stepping frames with
 * GameRun. Each test reaches the player through the Player property and not a cached reference,
 * because the title and language rows reload the scene and replace the player objects. Settings
 * and input devices outlive the game, so the tests change them back to how they were found. All
 * four tests share the one CityFixture game, so whatever one test leaves open or changed is what
 * the next one finds.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using DralaRia.Game.Story;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Player;
using DralaRia.Game.Sounds;
using DralaRia.Game.UI;
using DralaRia.Game.World;
using DralaRia.Content;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityStandIn;
using Xunit;
using Object = UnityEngine.Object;

namespace DralaRia.Tests.Game
{
    /// <summary>The star menu, the sound and a second player, on one game in the city (no server listening).</summary>
    [Collection("Engine")]
    public class MenuTests : IClassFixture<CityFixture>
    {
        /// <summary>
        /// The shared game; it is stored but not read again, because the tests look the scene up
        /// anew each time.
        /// </summary>
        readonly CityFixture _city;

        public MenuTests(CityFixture city) { _city = city; }

        /// <summary>Player one of the game now running: the title and language rows reload the scene.</summary>
        static LocalPlayer Player => Object.FindAnyObjectByType<LocalCoop>().FirstPlayer.Local;

        /// <summary>
        /// Re-read on every use, like Player, so that after a reload it reaches the new scene's
        /// context and not the old one.
        /// </summary>
        GameContext Context => Player.GetComponent<DralaRia.Game.Interaction.Interactor>().Context;

        [Fact]
        public void TheStarMenuShowsTheShelvesFillingKeepsASavePointAndChangesOptions()
        {
            var menu = Player.Menu;
            // The first zone whose id carries the island prefix; the player is set twelve units
            // above it and given 60 frames to come down and settle before the menu opens.
            DiscoveryZone island = Object.FindObjectsByType<DiscoveryZone>(FindObjectsSortMode.None).First(z => z.LocationId.StartsWith(PlayerCollections.IslandPrefix));
            GameRun.Beside(island.transform.position + Vector3.up * 12f);
            GameRun.Frames(60);

            GameRun.Tap(Key.Tab);
            Assert.True(menu.IsOpen);
            // The Quit row being on screen is taken as proof that the whole menu text was drawn,
            // not only the flag set.
            Assert.Contains("9.  Quit", GameRun.Screen());
            GameRun.Tap(Key.Digit3);
            Assert.Contains("1/1", GameRun.Screen());
            GameRun.Tap(Key.Escape);
            GameRun.Tap(Key.Digit4);
            Assert.True(menu.ShowingBackpack);
            GameRun.Tap(Key.Escape);

            // Row 5 closes the menu and writes the saved-point profile file, so both are checked
            // right after the tap.
            GameRun.Tap(Key.Digit5);
            Assert.False(menu.IsOpen);
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "saves", "profile_0_guardada.json")));
            GameRun.Tap(Key.Tab);
            GameRun.Tap(Key.Digit2);
            Assert.True(Player.Map.IsOpen);
            GameRun.Tap(Key.Escape);

            // Two places found on the way: their news waits in the toast queue while the options change.
            foreach (DiscoveryZone place in Object.FindObjectsByType<DiscoveryZone>(FindObjectsSortMode.None)
                .Where(z => z.LocationId.StartsWith("location.") && z.transform.position.y == 0f && !Context.Story.Progress.HasDiscovered(z.LocationId)).Take(2))
            {
                GameRun.Beside(place.transform.position + Vector3.up);
                GameRun.Frames(5);
            }
            GameRun.Tap(Key.Tab);
            GameRun.Tap(Key.Digit7);
            // Captured before the four option rows are tapped, so each assert can show that its
            // row really changed something.
            bool minimap = MinimapSetting.IsOn(0), toon = WorldToon.On, full = Screen.fullScreen;
            GraphicsLevel graphics = GraphicsQuality.Level;
            foreach (Key row in new[] { Key.Digit3, Key.Digit4, Key.Digit5, Key.Digit6 }) GameRun.Tap(row);
            Assert.NotEqual(minimap, MinimapSetting.IsOn(0));
            Assert.NotEqual(graphics, GraphicsQuality.Level);
            Assert.NotEqual(toon, WorldToon.On);
            Assert.NotEqual(full, Screen.fullScreen);
            // Put back as they were: the settings outlive this game.
            foreach (Key row in new[] { Key.Digit3, Key.Digit4, Key.Digit4, Key.Digit5, Key.Digit6 }) GameRun.Tap(row);
            GameRun.Tap(Key.Digit8);
            Assert.False(menu.IsOpen);
            // The HUD has taken the request, and its help page shows before the news has all been told.
            Assert.False(menu.HelpAsked);
            Assert.True(GameRun.Until(() => GameRun.Screen().Contains(Context.Text.Get("hud.help_title")), 240));
            GameRun.Tap(Key.Tab);
            GameRun.Tap(Key.Digit9);
            // Quit starts on No, so Enter declines and the game keeps running, and the Tab after
            // it leaves the menu closed.
            Assert.Equal(GameMenu.Row.No, menu.Current);
            GameRun.Tap(Key.Enter);
            GameRun.Tap(Key.Tab);
            Assert.False(menu.IsOpen);
            // The online session is there, but nothing answers on its port: the game plays on.
            Assert.NotNull(Context.Online);
        }

        [Fact]
        public void MusicFollowsTheTownAndTheMinigameStepsSoundTheSurfaceAndTheVolumesAreKept()
        {
            var director = Object.FindAnyObjectByType<SoundDirector>();
            // Reads SoundLibrary's private map of clip id to the unscaled time it last played, so
            // a choice of clip can be checked even though no clip exists to be heard.
            var played = (System.Collections.Generic.Dictionary<string, float>)typeof(SoundLibrary)
                .GetField("_lastPlayed", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Context.Sound);
            DiscoveryZone park = Object.FindObjectsByType<DiscoveryZone>(FindObjectsSortMode.None).First(z => z.LocationId == "location.park");
            GameRun.Beside(park.transform.position + Vector3.up);
            GameRun.Frames(20);
            // Taken before walking, so a step sound counts only if its time in the map is later
            // than this.
            float from = Time.unscaledTime;
            GameRun.Hold(Key.W, 30);
            // The park has music of its own in sounds.json, and it is what plays there.
            Assert.Equal("location.park", Player.CurrentPlace);
            Assert.Equal("music.location.park", director.CurrentMusic);
            // The clips are missing art: what runs is the choice, the step of the ground underfoot.
            Physics.Raycast(Player.transform.position + Vector3.up * 0.3f, Vector3.down, out RaycastHit ground, 2f, ~0, QueryTriggerInteraction.Ignore);
            Assert.True(played["player.step." + SurfaceMarker.Of(ground.collider)] > from);

            ActivitySpot spot = Object.FindObjectsByType<ActivitySpot>(FindObjectsSortMode.None).First();
            GameRun.Beside(spot.transform.position);
            GameRun.Tap(Key.E);
            Assert.True(Player.Activity.IsOpen);
            Assert.Equal("music.minigame", director.CurrentMusic);
            GameRun.Tap(Key.Escape);
            GameRun.Frames(2);
            // After the activity closes, the music goes back to the current place's track, or to
            // the town track when the player is in no place.
            Assert.Equal(Player.CurrentPlace == null ? "music.town" : "music." + Player.CurrentPlace, director.CurrentMusic);

            GameRun.Tap(Key.Tab);
            GameRun.Tap(Key.Digit7);
            int music = SoundVolumes.Music;
            GameRun.Tap(Key.Digit1);
            GameRun.Tap(Key.LeftArrow);
            Assert.True(SoundVolumes.Music < music);
            // The bus volume is the percent over 100, checked to 3 decimals: a music setting of 70
            // gives 0.700.
            Assert.Equal(SoundVolumes.Music / 100f, Context.Sound.BusVolume(SoundBus.Music), 3);
            Assert.Equal(SoundVolumes.Music, PlayerPrefs.GetInt("zenvovan.volume.music.percent"));
            // One step right undoes the one step left, so the saved music volume ends where it
            // began.
            GameRun.Tap(Key.RightArrow);
            GameRun.Tap(Key.Tab);
        }

        [Fact]
        public void ASecondPadJoinsRunsItsIntroBelowAndArrivesBesideTheFirstOnASplitScreen()
        {
            var coop = Object.FindAnyObjectByType<LocalCoop>();
            Camera top = GameObject.Find("PlayerCamera1").GetComponent<Camera>();
            // Stands the first player at a fixed point before the second pad is plugged in as
            // device 1.
            GameRun.Beside(new Vector3(0f, 0.1f, -7.8f));
            GameRun.Frames(20);
            InputFeed.Pad(1);
            GameRun.Frames(2);
            try
            {
                Press(1, GamepadButton.South);
                // The first South press from pad 1 already halves the screen: player one's camera
                // moves to the upper half, its viewport starting at y 0.5.
                Assert.Equal(0.5f, top.rect.y);
                // At most 400 intro steps; each named step gets the presses that move it on, and
                // the loop ends as soon as the second player is counted.
                for (int i = 0; i < 400 && coop.PlayerCount < 2; i++)
                    switch (GameRun.Step())
                    {
                        case "Birth": case "Forgetting": case "Descent": case "Modeling": Press(1, GamepadButton.East); break;
                        case "RealName":
                            foreach (var b in new[] { GamepadButton.South, GamepadButton.DpadRight, GamepadButton.South, GamepadButton.DpadRight, GamepadButton.South, GamepadButton.North }) Press(1, b);
                            break;
                        case "CharacterName": Press(1, GamepadButton.West); Press(1, GamepadButton.North); break;
                        case null: case "Done": GameRun.Frames(1); break;
                        default: Press(1, GamepadButton.South); break;
                    }
                GameRun.Frames(100);

                Assert.Equal(2, coop.PlayerCount);
                var players = Context.Players.All;
                Vector3 apart = players[1].transform.position - players[0].transform.position;
                Assert.True(new Vector2(apart.x, apart.z).magnitude < 4f, apart.ToString());
                Assert.Equal(2, Object.FindObjectsByType<GreyboxHud>(FindObjectsSortMode.None).Count(h => h.enabled));
                Assert.Equal(0.5f, top.rect.y);
                // Joining wrote a new profile file, neither player one's profile_0.json nor the
                // saved-point copy.
                Assert.Contains(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "saves"), "profile_*.json"), f => !f.EndsWith("profile_0.json") && !f.Contains("_guardada"));
            }
            // The pads are taken away again: the input system outlives this game.
            finally { foreach (Gamepad pad in Gamepad.all.ToArray()) InputSystem.RemoveDevice(pad); }
        }

        [Fact]
        public void TheLanguageChosenInTheMenuIsKeptAndTheGameComesBackInIt()
        {
            // The target is whichever of English and Spanish the game is not in now.
            string was = Context.Text.Language, other = was == "en" ? "es" : "en";
            bool chosen = LanguageSetting.Chosen;
            try
            {
                PickLanguage(other);
                Assert.Equal(other, PlayerPrefs.GetString("zenvovan.language", null));
                Assert.Equal(other, Context.Text.Language);
            }
            // Put back as it was: the other tests here read the menu in the language they booted in.
            finally
            {
                PickLanguage(was);
                // When no language had been chosen before the test, the stored key is removed so
                // the game goes on following its default.
                if (!chosen) { PlayerPrefs.DeleteKey("zenvovan.language"); PlayerPrefs.Save(); }
            }
        }

        [Fact]
        public void TitleGoesBackToTheTitleScreenFromWhereThePlayerContinues()
        {
            string resume = Context.Text.Get("title.continue");
            GameRun.Tap(Key.Tab);
            GameRun.Tap(Key.Digit8);
            GameRun.Tap(Key.RightArrow);
            GameRun.Tap(Key.Enter);
            // Frames alone: GameRun.Until would answer the title screen at once.
            for (int i = 0; i < 3000 && GameRun.Step() != "Title"; i++) GameRun.Frames(1);
            GameRun.Frames(2);
            Assert.Contains(resume, GameRun.Screen());
            // Waits until no boot step is running and a new first player exists, so the next test
            // finds a game to play.
            Assert.True(GameRun.Until(() => GameRun.Step() == null && Object.FindAnyObjectByType<LocalCoop>()?.FirstPlayer != null));
        }

        /// <summary>Options, Language: steps to the language with the arrows and accepts it, then waits for the game to come back.</summary>
        void PickLanguage(string code)
        {
            // Read before the early return, so it comes from the scene the menu is in now.
            var languages = Context.Session.Languages.All;
            if (Context.Text.Language == code) return;
            GameRun.Tap(Key.Tab);
            GameRun.Tap(Key.Digit7);
            GameRun.Tap(Key.Digit7);
            // Bounded by the language count, so if the code is absent the arrows stop after one
            // full pass instead of spinning on.
            for (int i = 0; i < languages.Count && languages[Player.Menu.LanguagePick].Code != code; i++) GameRun.Tap(Key.RightArrow);
            GameRun.Tap(Key.Enter);
            Assert.True(GameRun.Until(() => GameRun.Step() == null && Object.FindAnyObjectByType<LocalCoop>()?.FirstPlayer != null));
        }

        /// <summary>
        /// Holds a pad button for one frame so the press is seen, then releases and waits two
        /// frames for the release to be handled too.
        /// </summary>
        static void Press(int pad, GamepadButton button)
        {
            InputFeed.SetPadButton(pad, button, true);
            GameRun.Frames(1);
            InputFeed.SetPadButton(pad, button, false);
            GameRun.Frames(2);
        }
    }
}
