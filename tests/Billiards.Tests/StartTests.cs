using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using TomShane.Neoforce.Controls;
using Xunit;

namespace Billiards.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        private readonly GameDriver driver;

        public StartTests(GameDriver driver)
        {
            this.driver = driver;
        }

        [Fact]
        public void PadAOnTheTitleSignsInAndOpensTheLobby()
        {
            // Back to the title as the game starts it: no menu open.
            driver.ToLobby();
            driver.Do(game =>
            {
                GameDriver.Menus(game)[Menu.SelectGame].Visible = false;
                game.TransitToState(BilliardState.TitleState);
            });
            driver.WaitUntil(game => SignedInGamer.SignedInGamers[Microsoft.Xna.Framework.PlayerIndex.One] != null, 10);
            Assert.Equal("Billiards Game", driver.Call(game => game.Window.Title));

            driver.WaitFrames(60);
            driver.Press(1, "A");
            driver.WaitUntil(game => game.State == BilliardState.LobbyState, 10);

            var menus = driver.Call(game => GameDriver.Menus(game));
            driver.WaitUntil(game => menus[Menu.SelectGame].Visible, 5);
            Assert.Equal(Menu.SelectGame, driver.Call(game => GameDriver.ActiveMenu(game)));
            Assert.Equal(MediaState.Playing, driver.Call(game => MediaPlayer.State));
        }

        [Fact]
        public void AnExceptionOutOfTheGameShowsTheCrashScreenUntilBack()
        {
            // Started where there is no table data, the game cannot be built: the crash screen
            // takes over and stays until Back.
            string empty = Directory.CreateTempSubdirectory("billiards-crash").FullName;
            using (Process program = GameDriver.StartProgram(empty))
            {
                Assert.False(program.WaitForExit(5000));
                program.StandardInput.WriteLine("1 Back down");
                Assert.True(program.WaitForExit(30000));
                Assert.Equal(0, program.ExitCode);
            }
        }
    }
}
