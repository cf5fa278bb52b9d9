using System;
using System.IO;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Player;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace DralaRia.Tests.Game
{
    /// <summary>
    /// The game started as the player starts it (stubs/UnityPlayer), once for the class: through the
    /// title and the soul's interview with a new character, who then comes down to the city.
    /// </summary>
    public sealed class BootedGame
    {
        const string NewCharacter =
            "frames 60\npress Enter\nframes 30\npress Escape\nframes 30\ntype Ana\npress Enter\nframes 30\n" +
            "press Enter\nframes 30\npress Enter\nframes 30\npress Enter\nframes 30\npress Enter\nframes 30\n" +
            "press Enter\nframes 600\n";

        public BootedGame()
        {
            Player.Start(new[] { "--data", Path.Combine(Path.GetTempPath(), "dralaria-game-" + Guid.NewGuid().ToString("N")) });
            Player.Run(new StringReader(NewCharacter));
        }
    }

    public sealed class StartTests : IClassFixture<BootedGame>
    {
        [Fact]
        public void A_new_character_lands_standing_in_the_built_city()
        {
            Transform city = GameObject.Find("ZenvovanCity").transform;
            PlayerRig first = UnityEngine.Object.FindAnyObjectByType<LocalCoop>().FirstPlayer;

            Assert.True(first.Motor.IsGrounded);
            Vector3 feet = first.Root.transform.position;
            Assert.Contains(Physics.RaycastAll(feet + Vector3.up, Vector3.down, 2f), hit => hit.transform.IsChildOf(city));
        }
    }
}
