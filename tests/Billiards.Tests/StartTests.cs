using System.Collections.Generic;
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
            driver.Do(game => game.TransitToState(BilliardState.TitleState));
            driver.WaitUntil(game => SignedInGamer.SignedInGamers.Count == 1, 10);
            Assert.Equal("Billiards Game", driver.Call(game => game.Window.Title));

            driver.WaitFrames(60);
            driver.Press(1, "A");
            driver.WaitUntil(game => game.State == BilliardState.LobbyState, 10);

            var menus = driver.Call(game => GameDriver.Get<Dictionary<Menu, Window>>(game, "uiMenuTable"));
            driver.WaitUntil(game => menus[Menu.SelectGame].Visible, 5);
            Assert.Equal(Menu.SelectGame, driver.Call(game => GameDriver.Get<Menu>(game, "activeMenu")));
            Assert.Equal(MediaState.Playing, driver.Call(game => MediaPlayer.State));
        }
    }
}
