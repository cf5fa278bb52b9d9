using System;
using System.IO;
using System.Reflection;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Characters;
using DralaRia.Game.Intro;
using DralaRia.Game.Player;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityStandIn;
using Xunit;
using Object = UnityEngine.Object;

namespace DralaRia.Tests.Game
{
    /// <summary>The engine stand-in is one static world: its tests run alone.</summary>
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public sealed class EngineCollection { }

    [Collection("Engine")]
    public class StartTests
    {
        static readonly PropertyInfo IntroStep = typeof(IntroDirector).GetProperty("TourStep", BindingFlags.NonPublic | BindingFlags.Instance);

        static void Tap(Key key)
        {
            InputFeed.SetKey(key, true);
            Engine.RunFrame(0.05f);
            InputFeed.SetKey(key, false);
            Engine.RunFrame(0.05f);
        }

        [Fact]
        public void ANewPlayerGoesFromTheTitleThroughTheIntroIntoTheCityAsTheGenderChosen()
        {
            Settings.PersistentDataPath = Path.Combine(Path.GetTempPath(), "dralaria-start-" + Guid.NewGuid().ToString("N"));
            // The scene holds one object with GameBootstrap, as the player builds it.
            Engine.StartScene(() => new GameObject("Bootstrap").AddComponent<GameBootstrap>(), typeof(GameBootstrap).Assembly);

            LocalPlayer player = null;
            for (int frame = 0; frame < 3000 && player == null; frame++)
            {
                Engine.RunFrame(0.05f);
                var intro = Object.FindAnyObjectByType<IntroDirector>();
                if (intro == null)
                {
                    player = Object.FindAnyObjectByType<LocalPlayer>();
                    continue;
                }
                switch (IntroStep.GetValue(intro).ToString())
                {
                    case "Title": case "RealNameDoubt": case "Confirm": case "Farewell": Tap(Key.Enter); break;
                    case "Birth": Tap(Key.Escape); break;
                    case "RealName": InputFeed.Type("Marc"); Tap(Key.Enter); break;
                    case "Gender": Tap(Key.DownArrow); Tap(Key.Enter); break;
                }
            }

            Assert.NotNull(player);
            Assert.False(player.GetComponent<KawaiiAvatar>().IsBoy);

            // The world is taken down again, so a later test starts from an empty scene.
            foreach (var t in Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                if (t != null && t.parent == null) Object.Destroy(t.gameObject);
            Engine.RunFrame(0.05f);
        }
    }
}
