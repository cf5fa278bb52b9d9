using System;
using System.IO;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Characters;
using DralaRia.Game.Player;
using UnityEngine;
using UnityStandIn;
using Xunit;
using Object = UnityEngine.Object;

namespace DralaRia.Tests.Game
{
    /// <summary>
    /// The game started as the player starts it (stubs/UnityPlayer), once for the class: through the
    /// title and the soul's interview with a new character (a girl), who then comes down to the city.
    /// </summary>
    public sealed class BootedGame : IDisposable
    {
        const string NewCharacter =
            "frames 60\npress Enter\nframes 30\npress Escape\nframes 30\ntype Marc\npress Enter\nframes 30\n" +
            "press Enter\nframes 30\npress DownArrow\npress Enter\nframes 30\npress Enter\nframes 30\npress Enter\nframes 30\n" +
            "press Enter\nframes 600\n";

        public BootedGame()
        {
            Player.Start(new[] { "--data", Path.Combine(Path.GetTempPath(), "dralaria-start-" + Guid.NewGuid().ToString("N")) });
            // The player waits for the title, which shows once the world is loaded.
            for (int i = 0; i < 3000 && GameRun.Step() != "Title"; i++) GameRun.Frames(1);
            Player.Run(new StringReader(NewCharacter));
        }

        /// <summary>The world is taken down again, so a later test starts from an empty scene.</summary>
        public void Dispose() => GameRun.Stop();
    }

    [Collection("Engine")]
    public sealed class StartTests : IClassFixture<BootedGame>
    {
        static PlayerRig First => Object.FindAnyObjectByType<LocalCoop>().FirstPlayer;

        [Fact]
        public void ANewCharacterLandsStandingInTheBuiltCity()
        {
            Transform city = GameObject.Find("ZenvovanCity").transform;

            Assert.True(First.Motor.IsGrounded);
            Vector3 feet = First.Root.transform.position;
            Assert.Contains(Physics.RaycastAll(feet + Vector3.up, Vector3.down, 2f), hit => hit.transform.IsChildOf(city));
        }

        [Fact]
        public void TheNewCharacterIsShownAsTheGenderChosen()
        {
            Assert.False(First.Root.GetComponent<KawaiiAvatar>().IsBoy);
        }
    }
}
