/*
 * Drives the shared game to check how it starts: pad A on the title signs in and opens the lobby
 * with its menu and music; the UI settings and the seven-foot table file give the same numbers
 * when the decimal separator is a comma; and a program started without table data shows the crash
 * screen until Back. The first two tests work inside the game through driver.Do and driver.Call
 * and wait on game state. The third starts a separate program and feeds it pad lines on standard
 * input.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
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
            // Hides the lobby's menu and re-enters the title state, so the test begins where a
            // fresh launch does.
            driver.Do(game =>
            {
                GameDriver.Menus(game)[Menu.SelectGame].Visible = false;
                game.TransitToState(BilliardState.TitleState);
            });
            // Pad one's gamer must be signed in before A on the title can open the lobby.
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

        /// <summary>
        /// Flattens each control and, recursively, its children into left, top, width and height,
        /// so two layouts compare as one integer sequence; a childless control at (10, 20) sized
        /// 100x30 gives 10, 20, 100, 30.
        /// </summary>
        private static IEnumerable<int> Bounds(IEnumerable<Control> controls)
        {
            return controls.SelectMany(control => new[] { control.Left, control.Top, control.Width, control.Height }.Concat(Bounds(control.Controls)));
        }

        [Fact]
        public void TableAndLayoutFilesReadTheSameWhereTheDecimalPointIsAComma()
        {
            var read = driver.Call(game =>
            {
                // The loads change the culture on the game's thread, so it is kept here and
                // restored in finally.
                CultureInfo culture = CultureInfo.CurrentCulture;
                Func<CultureInfo, (int[], Vector3, float, float)> load = current =>
                {
                    CultureInfo.CurrentCulture = current;
                    GameDriver.Invoke(game, "LoadUISettings");
                    Proxy table = Proxy.Load(Path.Combine(game.Content.RootDirectory, "Xml", "SevenFoot", "Proxy.xml"));
                    return (Bounds(game.Manager.Controls).ToArray(), table.Ball[0].Center, table.SimParams.BallRadius, table.Bed.D);
                };
                try
                {
                    // Invariant first, then German, whose decimal separator is a comma.
                    return (dot: load(CultureInfo.InvariantCulture), comma: load(new CultureInfo("de-DE")));
                }
                finally
                {
                    CultureInfo.CurrentCulture = culture;
                }
            });
            // Pins the invariant reading to known values, so a parse that is wrong under both
            // cultures cannot pass the equality checks below.
            Assert.Equal((new Vector3(-49.53f, 78.86f, 0), 2.86f, 76f), (read.dot.Item2, read.dot.Item3, read.dot.Item4));
            Assert.Equal(read.dot.Item1, read.comma.Item1);
            Assert.Equal((read.dot.Item2, read.dot.Item3, read.dot.Item4), (read.comma.Item2, read.comma.Item3, read.comma.Item4));
        }

        [Fact]
        public void AnExceptionOutOfTheGameShowsTheCrashScreenUntilBack()
        {
            // Started where there is no table data, the game cannot be built: the crash screen
            // takes over and stays until Back.
            string empty = Directory.CreateTempSubdirectory("billiards-crash").FullName;
            using (Process program = GameDriver.StartProgram(empty))
            {
                // Still running after 5 s means the crash screen holds the program open.
                Assert.False(program.WaitForExit(5000));
                program.StandardInput.WriteLine("1 Back down");
                // Back ends it, and exit code zero is checked next.
                Assert.True(program.WaitForExit(30000));
                Assert.Equal(0, program.ExitCode);
            }
        }
    }
}
