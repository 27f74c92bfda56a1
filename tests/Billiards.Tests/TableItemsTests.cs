/*
 * Checks the Select items menu through pad one. With the purchase check off, TABLE, TABLE SIZE,
 * BALLS and SOLID FLAG change the cloth texture, the table model and physics cushions, the ball
 * set and its flag texture and captions. Cycling each item round then restores a
 * default-constructed ItemsConfiguration. With the purchase check on, nothing changes and the flag
 * item is hidden. Private fields and textures are read by reflection, through GameDriver.Get and
 * BilliardBall's FlagTextures.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using TomShane.Neoforce.Controls;
using Xunit;

namespace Billiards.Tests
{
    /// <summary>
    /// Select items: the cloth colour, the table size, the ball set and the flags, and the purchase
    /// check in front of the first three.
    /// </summary>
    [Collection("Game")]
    public class TableItemsTests
    {
        private readonly GameDriver driver;

        public TableItemsTests(GameDriver driver)
        {
            this.driver = driver;
        }

        /// <summary>
        /// Copies the texture into packed 32-bit pixels, so two readings compare element by
        /// element.
        /// </summary>
        private static uint[] Pixels(Texture2D texture)
        {
            uint[] pixels = new uint[texture.Width * texture.Height];
            texture.GetData(pixels);
            return pixels;
        }

        private static Texture2D SolidFlagTexture()
        {
            // FlagTextures is private and static, so it is read by reflection; Ball1's entry is
            // the texture checked for the solids' flag.
            var textures = (Dictionary<ProxyID, Texture2D>)typeof(BilliardBall)
                .GetField("FlagTextures", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return textures[ProxyID.Ball1];
        }

        private static string Caption(BilliardGame game, string button)
        {
            // Trimmed, so the comparisons ignore spaces around the caption.
            return GameDriver.Get<Button>(game, button).Text.Trim();
        }

        private void Press(string button, int times)
        {
            for (int i = 0; i < times; i++)
            {
                driver.Press(1, button);
            }
        }

        [Fact]
        public void ClothSizeBallsAndFlagChangeWhatTheMatchUses()
        {
            // Trial mode off unlocks the items; finally turns it back on for the other tests,
            // which share this game.
            Guide.SimulateTrialMode = false;
            try
            {
                TwoPlayersAndOptionsTests.StartMatch(driver, () =>
                {
                    // Five up from CONFIRM is TABLE.
                    Press("Up", 5);
                    // Read before A, so the change to BLUE shows as a different cloth texture.
                    uint[] cloth = driver.Call(game => Pixels(GameDriver.Get<Texture2D>(game, "bedCustomTexture")));
                    driver.Press(1, "A");
                    Assert.Equal("BLUE", driver.Call(game => Caption(game, "uiSelectTable")));
                    Assert.NotEqual(cloth, driver.Call(game => Pixels(GameDriver.Get<Texture2D>(game, "bedCustomTexture"))));

                    driver.Press(1, "Down");
                    driver.Press(1, "A");
                    Assert.Equal("7 FOOT", driver.Call(game => Caption(game, "uiSelectTableSize")));
                    Assert.Equal(7, driver.Call(game => game.Proxy.Size));
                    Assert.True(driver.Call(game => GameDriver.Get<Model>(game, "bedModel")
                        == GameDriver.Get<Dictionary<TableSize, Model>>(game, "bedModels")[TableSize.SevenFoot]));
                    // The physics cushions moved to the seven-foot layout.
                    Assert.True(driver.Call(game =>
                    {
                        // The first physics capsule must sit at the midpoint of the first cushion,
                        // within 0.01; Begin (0,0,0) and End (10,0,0) give (5,0,0).
                        Capsule cushion = game.Proxy.Cushion[0];
                        var body = GameDriver.Get<List<BEPUphysics.Entities.Prefabs.Capsule>>(game, "physicalCushions")[0];
                        return Vector3.Distance(body.Position, cushion.Begin + 0.5f * (cushion.End - cushion.Begin)) < 0.01f;
                    }));

                    driver.Press(1, "Down");
                    driver.Press(1, "A");
                    Assert.Equal(BallType.YellowAndRed, driver.Call(game => game.ItemsConfiguration.BallType));
                    // Taken before SOLID FLAG is pressed and compared after it.
                    uint[] ball = driver.Call(game => Pixels(SolidFlagTexture()));
                    driver.Press(1, "Down");
                    driver.Press(1, "A");
                    Assert.Equal(Nationality.USA, BilliardBall.FlagSolid);
                    Assert.Equal("USA", driver.Call(game => Caption(game, "uiSelectSolidFlag")));
                    Assert.NotEqual(ball, driver.Call(game => Pixels(SolidFlagTexture())));

                    // STRIPE FLAG, MODE, DIFFICULTY, CONFIRM.
                    Press("Down", 4);
                });
                // The balls are racked on the seven-foot table.
                Vector3 spot = driver.Call(game => game.Proxy.Ball[(int)ProxyID.WhiteBall].Center);
                // The seven-foot cue-ball spot, the same X that StartTests reads from the
                // SevenFoot Proxy.xml.
                Assert.Equal(-49.53f, spot.X, 2);
                Assert.Equal(spot, driver.Call(game => game.Balls[ProxyID.WhiteBall].Body.Position));

                // Back to the start's choices by cycling each one round.
                driver.ToLobby();
                driver.Press(1, "A");
                driver.WaitUntil(game => GameDriver.ActiveMenu(game) == Menu.SelectItems, 10);
                Press("Up", 7);
                // Each A moves an item on by one choice, with wraparound; these counts bring every
                // item changed above back to its first choice.
                Press("A", 3);
                driver.Press(1, "Down");
                Press("A", 3);
                Press("Down", 2);
                // With the one earlier press, that makes Nationality.Count presses in all, which
                // wraps the solids' flag round to None.
                Press("A", (int)Nationality.Count - 1);
                // One up is BALLS again; one more A returns it to its starting set.
                driver.Press(1, "Up");
                driver.Press(1, "A");
                // Equality with a default-constructed configuration means every item is back.
                Assert.Equal(new ItemsConfiguration(), driver.Call(game => game.ItemsConfiguration));
                Assert.Equal(Nationality.None, BilliardBall.FlagSolid);
                Assert.Equal("GREEN", driver.Call(game => Caption(game, "uiSelectTable")));
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
            // Runs after finally, so the lobby is reached with trial mode back on.
            driver.ToLobby();
        }

        [Fact]
        public void InTrialModeTableSizeAndBallsStayLocked()
        {
            driver.ToLobby();
            driver.Press(1, "A");
            driver.WaitUntil(game => GameDriver.ActiveMenu(game) == Menu.SelectItems, 10);
            // In trial mode, the size lock shows as soon as the menu opens.
            Assert.True(driver.Call(game => GameDriver.Get<ImageBox>(game, "uiTableSizeLockImage").Visible));
            Press("Up", 5);
            // Five up reaches TABLE, and its lock description is shown.
            Assert.True(driver.Call(game => GameDriver.Get<Label>(game, "uiLockDescText").Visible));
            // A on TABLE, TABLE SIZE and BALLS in turn; each stays locked, so none should change.
            driver.Press(1, "A");
            driver.Press(1, "Down");
            driver.Press(1, "A");
            driver.Press(1, "Down");
            driver.Press(1, "A");
            Assert.True(driver.Call(game => GameDriver.Get<Label>(game, "uiLockDescText").Visible));
            Assert.Equal(new ItemsConfiguration(), driver.Call(game => game.ItemsConfiguration));
            // Six-foot table and default captions confirm that the presses above had no effect.
            Assert.Equal(6, driver.Call(game => game.Proxy.Size));
            Assert.Equal(new[] { "GREEN", "6 FOOT", "SOLIDS/STRIPES" },
                driver.Call(game => new[] { Caption(game, "uiSelectTable"), Caption(game, "uiSelectTableSize"), Caption(game, "uiSelectBalls") }));
            // In trial mode the SOLID FLAG item is not shown.
            Assert.False(driver.Call(game => GameDriver.Get<Button>(game, "uiSelectSolidFlag").Visible));
            // B closes Select items before the return to the lobby.
            driver.Press(1, "B");
            driver.ToLobby();
        }
    }
}
