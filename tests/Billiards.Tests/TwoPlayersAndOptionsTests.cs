using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using TomShane.Neoforce.Controls;
using Xunit;
using PlayerIndex = Microsoft.Xna.Framework.PlayerIndex;

namespace Billiards.Tests
{
    /// <summary>
    /// Two players on one machine, and the options (pause) menu with its help, credits, settings,
    /// leave and exit items.
    /// </summary>
    [Collection("Game")]
    public class TwoPlayersAndOptionsTests
    {
        private readonly GameDriver driver;

        public TwoPlayersAndOptionsTests(GameDriver driver)
        {
            this.driver = driver;
        }


        /// <summary>
        /// From the lobby: SINGLE PLAYER, then CONFIRM (after the given steps in Select items) with
        /// pad 1; returns at the aiming state of the first turn, the first-run help closed.
        /// </summary>
        internal static void StartMatch(GameDriver driver, Action selectItems = null)
        {
            driver.ToLobby();
            driver.Press(1, "A");
            driver.WaitUntil(game => GameDriver.ActiveMenu(game) == Menu.SelectItems, 10);
            selectItems?.Invoke();
            driver.Press(1, "A");
            driver.WaitUntil(game => game.IsInState(BilliardState.AimState) && game.GetTurnPlayer().InputEnabled, 30);
            driver.WaitFrames(5);
            if (driver.Call(GameDriver.ActiveMenu) == Menu.Help)
            {
                driver.Press(1, "B");
            }
            driver.WaitUntil(game => !GameDriver.Menus(game)[Menu.Help].Visible && !game.IsPaused, 10);
        }

        /// <summary>
        /// How far the turn player's aim turns while the pad holds its right stick to the right.
        /// </summary>
        internal static float TurnAim(GameDriver driver, int pad)
        {
            float heading = driver.Call(game => game.GetTurnPlayer().Shot.Heading);
            VirtualGamePads.Apply(pad + " RX 1");
            driver.WaitFrames(10);
            VirtualGamePads.Apply(pad + " RX 0");
            driver.WaitFrames(3);
            return driver.Call(game => game.GetTurnPlayer().Shot.Heading) - heading;
        }

        /// <summary>
        /// Pulls the right trigger between two frames: the game reads the pad twice a frame
        /// (BilliardGame.InputAndDrawing.cs:23 and :222), and a pull between the two reads fires no shot.
        /// </summary>
        private void Shoot(int pad)
        {
            driver.Do(game => VirtualGamePads.Apply(pad + " RT 1"));
            driver.WaitUntil(game => game.IsInState(BilliardState.PlaybackState), 10);
            driver.Do(game => VirtualGamePads.Apply(pad + " RT 0"));
        }

        private void OpenOptions(string button)
        {
            driver.Press(1, button);
            driver.WaitUntil(game => GameDriver.ActiveMenu(game) == Menu.Options && game.IsPaused, 10);
        }

        private void PressOption(int downs)
        {
            for (int i = 0; i < downs; i++)
            {
                driver.Press(1, "Down");
            }
            driver.Press(1, "A");
        }

        private static string Caption(BilliardGame game, int option)
        {
            return GameDriver.Menus(game)[Menu.Options].Controls.ElementAt(0).Controls.ElementAt(option).Text.Trim();
        }

        [Fact]
        public void TwoPadsTakeTurnsAndTheEndShowsWhichPlayerWon()
        {
            VirtualGamePads.Apply("2 A up");
            driver.WaitUntil(game => SignedInGamer.SignedInGamers[PlayerIndex.Two] != null, 10);
            StartMatch(driver, () =>
            {
                // CONFIRM, DIFFICULTY, MODE: two players; then each pad takes its seat.
                driver.Press(1, "Up");
                driver.Press(1, "Up");
                driver.Press(1, "A");
                driver.Press(1, "A");
                driver.Press(2, "A");
                Assert.Equal("QUADRANT 2", driver.Call(game => GameDriver.Get<Button>(game, "uiSelectPlayer2").Text.Trim()));
            });
            // Both seats' gamertags stand in the turn status that the other side is sent.
            Assert.Equal(driver.Call(game => (game.Players[PlayerIndex.One].Profile.Gamertag, game.Players[PlayerIndex.Two].Profile.Gamertag)),
                driver.Call(game => (game.RuleTurnStatus.PlayerOneTag, game.RuleTurnStatus.PlayerTwoTag)));
            var controllers = driver.Call(game => game.Players.Values.OfType<BilliardHumanPlayer>().Select(player => player.ControllerIndex).ToArray());
            Assert.Equal(new[] { PlayerIndex.One, PlayerIndex.Two }, controllers);
            Assert.Equal(MediaState.Playing, driver.Call(game => MediaPlayer.State));

            // Player 1's turn: pad 2 cannot aim; pad 1 turns the aim off the rack, softly, and
            // misses every ball: a foul, so the turn passes.
            Assert.Equal(0, TurnAim(driver, 2));
            VirtualGamePads.Apply("1 A down");
            VirtualGamePads.Apply("1 LX -1");
            driver.WaitFrames(20);
            VirtualGamePads.Apply("1 LX 0");
            VirtualGamePads.Apply("1 A up");
            float heading = driver.Call(game => game.GetTurnPlayer().Shot.Heading);
            VirtualGamePads.Apply("1 RX 1");
            driver.WaitUntil(game => Math.Abs(game.GetTurnPlayer().Shot.Heading - heading) > Math.PI / 2, 30);
            VirtualGamePads.Apply("1 RX 0");
            Shoot(1);
            driver.WaitUntil(game => game.IsInState(BilliardState.AimState) && game.GetTurnPlayer().InputEnabled, 60);
            Assert.Equal(PlayerIndex.Two, driver.Call(game => game.RuleTurnStatus.TurnPlayerIndex));
            // The foul message goes after its five seconds.
            driver.WaitUntil(game => !GameDriver.Menus(game)[Menu.Message].Visible, 20);
            Assert.Equal(0, TurnAim(driver, 1));
            Assert.NotEqual(0, TurnAim(driver, 2));

            // Player 2 shoots and scratches with the eight (the pocket contacts the physics
            // reports): player 2 loses the match.
            Shoot(2);
            driver.Do(game =>
            {
                game.GetTurnPlayer().OnPotting(ProxyID.WhiteBall);
                game.GetTurnPlayer().OnPotting(ProxyID.Ball8);
            });
            driver.WaitUntil(game => game.State == BilliardState.EndState && GameDriver.ActiveMenu(game) == Menu.Results, 60);
            Assert.True(driver.Call(game => GameDriver.Get<ImageBox>(game, "uiPlayer1WonImage").Visible));
            Assert.False(driver.Call(game => GameDriver.Get<ImageBox>(game, "uiPlayer2WonImage").Visible));
            Assert.Equal("BuildingForLife", driver.Call(game => MediaPlayer.Queue.ActiveSong.Name));

            // CLOSE goes straight to the lobby: no lucky draw for two players.
            driver.Press(1, "A");
            driver.WaitUntil(game => game.State == BilliardState.LobbyState, 10);
            Assert.False(driver.Call(game => GameDriver.Menus(game)[Menu.LuckyDraw].Visible));
            driver.ToLobby();
        }

        [Fact]
        public void OptionsPauseThePlayAndTheirItemsWork()
        {
            StartMatch(driver);

            OpenOptions("Start");
            Assert.Equal(0, TurnAim(driver, 1));
            driver.Press(1, "B");
            driver.WaitUntil(game => GameDriver.ActiveMenu(game) == Menu.Off && !game.IsPaused, 10);
            Assert.NotEqual(0, TurnAim(driver, 1));

            // RESUME.
            OpenOptions("Back");
            PressOption(1);
            driver.WaitUntil(game => GameDriver.ActiveMenu(game) == Menu.Off && !game.IsPaused, 10);

            // HELP: the tutorial, closed with A.
            OpenOptions("Start");
            PressOption(0);
            driver.WaitUntil(game => GameDriver.ActiveMenu(game) == Menu.Help && game.IsPaused, 10);
            driver.WaitFrames(10);
            driver.Press(1, "A");
            driver.WaitUntil(game => GameDriver.ActiveMenu(game) == Menu.Off && !game.IsPaused, 10);

            // CREDITS, closed with B.
            OpenOptions("Start");
            PressOption(4);
            driver.WaitUntil(game => GameDriver.ActiveMenu(game) == Menu.Credits && game.IsPaused, 10);
            driver.Press(1, "B");
            driver.WaitUntil(game => GameDriver.ActiveMenu(game) == Menu.Off && !game.IsPaused, 10);

            // AIMING AIDS on and off.
            OpenOptions("Start");
            PressOption(9);
            Assert.True(driver.Call(game => GameDriver.Get<bool>(game, "showAimingAids")));
            Assert.Equal("SHOW", driver.Call(game => Caption(game, 10)));
            driver.Press(1, "A");
            Assert.False(driver.Call(game => GameDriver.Get<bool>(game, "showAimingAids")));
            driver.Press(1, "B");
            driver.WaitUntil(game => GameDriver.ActiveMenu(game) == Menu.Off && !game.IsPaused, 10);

            // LEAVE GAME (EXIT GAME, one further down, would end the shared game).
            OpenOptions("Start");
            PressOption(2);
            driver.WaitUntil(game => game.State == BilliardState.LobbyState, 10);
            driver.ToLobby();
        }

        [Fact]
        public void InvertHorizontalFlipsTheAimAndIsKeptInTheSavedProfile()
        {
            // Inverted, then back to normal; the stick to the right turns the aim one way before
            // the switch and the other way after it.
            string gamertag = null;
            foreach (bool inverted in new[] { true, false })
            {
                StartMatch(driver);
                gamertag = driver.Call(game => game.GetTurnPlayer().Profile.Gamertag);
                Assert.Equal(inverted, TurnAim(driver, 1) < 0);
                OpenOptions("Start");
                Assert.Equal("CONTROLLER", driver.Call(game => Caption(game, 6)));
                Assert.Equal(inverted ? "NORMAL" : "INVERTED", driver.Call(game => Caption(game, 7)));
                PressOption(5);
                Assert.Equal(inverted, driver.Call(game => game.GetTurnPlayer().Profile.InvertHorizontal));
                Assert.Equal(inverted ? "INVERTED" : "NORMAL", driver.Call(game => Caption(game, 7)));
                driver.Press(1, "B");
                driver.WaitUntil(game => GameDriver.ActiveMenu(game) == Menu.Off && !game.IsPaused, 10);
                Assert.Equal(inverted, TurnAim(driver, 1) > 0);

                // What the lucky draw's CLOSE does at a match's end: save, then the lobby.
                driver.Do(game => GameDriver.Invoke(game, "SaveGame"));
                driver.WaitUntil(game => game.State == BilliardState.LobbyState, 10);
                Assert.Equal(inverted, driver.Call(game => game.LoadProfile(gamertag).InvertHorizontal));
            }
            driver.ToLobby();
        }

        [Fact]
        public void ExitGameEndsTheProgram()
        {
            // The game as the README starts it, the pad stand-in on its standard input.
            using (Process game = GameDriver.StartProgram(AppContext.BaseDirectory))
            {
                try
                {
                    // Each round works from wherever the last one stopped: B closes a menu; A
                    // leaves the title, picks SINGLE PLAYER, then CONFIRM; Start opens the options;
                    // three down is EXIT GAME.
                    string[] round = { "B", "A", "A", "A", "Start", "Down", "Down", "Down", "A" };
                    DateTime end = DateTime.UtcNow.AddMinutes(3);
                    while (!game.HasExited && DateTime.UtcNow < end)
                    {
                        try
                        {
                            foreach (string button in round)
                            {
                                game.StandardInput.WriteLine("1 " + button + " down\nwait 200\n1 " + button + " up\nwait 1500");
                            }
                            game.StandardInput.Flush();
                        }
                        catch (IOException)
                        {
                        }
                        game.WaitForExit(round.Length * 1700 + 2000);
                    }
                    Assert.True(game.HasExited);
                    Assert.Equal(0, game.ExitCode);
                }
                finally
                {
                    if (!game.HasExited)
                    {
                        game.Kill();
                    }
                    // Its window took the focus: the shared game gets it back.
                    driver.ToLobby();
                }
            }
        }
    }
}
