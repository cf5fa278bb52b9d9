using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Interaction;
using DralaRia.Game.Intro;
using DralaRia.Game.Player;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityStandIn;
using Xunit;
using Object = UnityEngine.Object;

namespace DralaRia.Tests.Game
{
    /// <summary>The engine stand-in is one static world: its tests run alone, one after another.</summary>
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public sealed class EngineCollection { }

    /// <summary>
    /// Drives the game headless on the engine stand-in, the way the player (stubs/UnityPlayer) does:
    /// the scene is one object with GameBootstrap, and input goes through the stand-in's feed.
    /// </summary>
    public static class GameRun
    {
        public const float Frame = 0.05f;

        static readonly PropertyInfo IntroStep = typeof(IntroDirector).GetProperty("TourStep", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>Starts the game with its data in a fresh folder (or the one given), and returns the folder.</summary>
        public static string Start(string data = null)
        {
            Settings.PersistentDataPath = data ?? Path.Combine(Path.GetTempPath(), "dralaria-test-" + Guid.NewGuid().ToString("N"));
            Engine.StartScene(() => new GameObject("Bootstrap").AddComponent<GameBootstrap>(), typeof(GameBootstrap).Assembly);
            return Settings.PersistentDataPath;
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Engine.RunFrame(Frame);
        }

        public static void Tap(Key key)
        {
            InputFeed.SetKey(key, true);
            Engine.RunFrame(Frame);
            InputFeed.SetKey(key, false);
            Engine.RunFrame(Frame);
        }

        public static void Hold(Key key, int frames)
        {
            InputFeed.SetKey(key, true);
            Frames(frames);
            InputFeed.SetKey(key, false);
            Engine.RunFrame(Frame);
        }

        /// <summary>Stands the player beside the thing, facing it, until the prompt points at it.</summary>
        public static void Reach(IInteractable thing)
        {
            PlayerRig rig = Object.FindAnyObjectByType<LocalCoop>().FirstPlayer;
            for (int side = 0; side < 8; side++)
            {
                Vector3 point = thing.InteractionPoint;
                Vector3 at = point + Quaternion.Euler(0f, side * 45f, 0f) * Vector3.forward * 1.4f;
                at.y = point.y - 0.9f;
                rig.Motor.Teleport(at + Vector3.up * 0.2f, Quaternion.LookRotation(new Vector3(point.x - at.x, 0f, point.z - at.z), Vector3.up));
                Frames(8);
                if (rig.Interactor.Current == thing) return;
            }
            Assert.Fail("The prompt never pointed at " + thing.InteractableId);
        }

        /// <summary>Puts player one a step from a point, facing it, as the game's own tour does.</summary>
        public static void Beside(Vector3 point)
        {
            PlayerRig rig = Object.FindAnyObjectByType<LocalCoop>().FirstPlayer;
            Vector3 at = point + Vector3.back * 1.2f;
            rig.Motor.Teleport(at, Quaternion.LookRotation(Vector3.forward, Vector3.up));
            Frames(2);
        }

        /// <summary>Every text the last frame drew, one a line.</summary>
        public static string Screen() => string.Join("\n", Gui.LastFrame.Select(d => d.ToString()));

        /// <summary>The intro's current step, or null once the intro is over.</summary>
        public static string Step()
        {
            var intro = Object.FindAnyObjectByType<IntroDirector>();
            return intro == null ? null : IntroStep.GetValue(intro).ToString();
        }

        /// <summary>
        /// Runs frames until the condition holds; answers the intro on the way as a new player does
        /// (a real name, the gender picked with the arrows), skipping the cutscene.
        /// </summary>
        public static bool Until(Func<bool> done, int frames = 3000, string realName = "Marc", int genderDown = 0)
        {
            for (int frame = 0; frame < frames; frame++)
            {
                if (done()) return true;
                Engine.RunFrame(Frame);
                switch (Step())
                {
                    case "Title": case "RealNameDoubt": case "Confirm": case "Farewell": Tap(Key.Enter); break;
                    case "Birth": Tap(Key.Escape); break;
                    case "RealName": InputFeed.Type(realName); Tap(Key.Enter); break;
                    case "Gender": for (int i = 0; i < genderDown; i++) Tap(Key.DownArrow); Tap(Key.Enter); break;
                }
            }
            return done();
        }

        /// <summary>Starts the game and brings a new character into the city.</summary>
        public static LocalPlayer IntoTheCity(string data = null, int genderDown = 0)
        {
            Start(data);
            LocalPlayer player = null;
            Until(() => Step() == null && (player = Object.FindAnyObjectByType<LocalPlayer>()) != null, genderDown: genderDown);
            return player;
        }

        /// <summary>Quits as the game does and takes the world down, so the next test starts from an empty scene.</summary>
        public static void Stop() => Engine.Shutdown();
    }

    /// <summary>One game in the city, shared by the tests of a class.</summary>
    public sealed class CityFixture : IDisposable
    {
        public readonly LocalPlayer Player;

        public CityFixture() { Player = GameRun.IntoTheCity(); }

        public void Dispose() => GameRun.Stop();
    }
}
