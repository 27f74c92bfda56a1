using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using TomShane.Neoforce.Controls;
using Xunit;

namespace Billiards.Tests
{
    /// <summary>
    /// The online quick match: this process's game against a second one (tests/Billiards.NetworkPeer)
    /// over the network session, on a port of the test's own.
    /// </summary>
    [Collection("Game")]
    public class NetworkTests
    {
        private readonly GameDriver driver;

        public NetworkTests(GameDriver driver)
        {
            this.driver = driver;
        }

        [Fact]
        public void QuickMatchJoinsTheHostAndCarriesTheGuestsShotAndTheTurnStatus()
        {
            int port = FreePort();
            string portSetting = Environment.GetEnvironmentVariable("BILLIARDS_NET_PORT");
            try
            {
                Guide.SimulateTrialMode = false;
                Environment.SetEnvironmentVariable("BILLIARDS_NET_PORT", port.ToString(CultureInfo.InvariantCulture));
                using (Peer guest = new Peer(port))
                {
                    driver.ToLobby();
                    guest.WaitFor(line => line.StartsWith("TitleState"), 120);
                    guest.PadUntil(line => line.StartsWith("LobbyState"), 60, 4, "1 A down", "wait 200", "1 A up");

                    // Nobody listens at the port yet: this game creates the session and waits as host.
                    ChooseMultiplayer();
                    driver.WaitUntil(game => game.SessionComponent != null, 15);

                    // The guest finds the session there and joins; the host starts the match on both.
                    guest.Pad("1 Down down", "wait 200", "1 Down up", "wait 1000", "1 A down", "wait 200", "1 A up");
                    driver.WaitUntil(game => game.State == BilliardState.BreakState, 30);
                    string[] started = Parts(guest.WaitFor(line => line.StartsWith("BreakState"), 30));
                    Assert.IsType<BilliardHumanPlayer>(driver.Call(game => game.Players[PlayerIndex.One]));
                    Assert.IsType<BilliardNetworkPlayer>(driver.Call(game => game.Players[PlayerIndex.Two]));
                    Assert.StartsWith("Network", started[1]);
                    Assert.StartsWith("Human", started[2]);
                    // The purchase check is back for the rest: the lobby this match ends in shows its lock.
                    Guide.SimulateTrialMode = true;

                    // The host lets its shot clock run out: the unplayed break is a foul on both
                    // sides and the guest breaks. It turns its aim, then shoots.
                    guest.WaitFor(line => line.StartsWith("BreakState Two Break Foul"), 60);
                    guest.PadUntil(line => line.StartsWith("BreakState Two") && Shot(Parts(line)[2]).Last() != "0", 20, 1,
                        "1 RX 0.5", "wait 100", "1 RX 0");
                    string[] shooting = Parts(guest.PadUntil(line => line.StartsWith("PlaybackState"), 20, 1,
                        "1 RT 1.0", "wait 200", "1 RT 0"));
                    driver.WaitUntil(game => game.State == BilliardState.PlaybackState, 10);
                    Assert.Equal(Shot(shooting[2]), driver.Call(game => Shot(game.Players[PlayerIndex.Two].Shot)));

                    // The guest plays the shot out and sends the layout: the rack breaks up here too.
                    driver.WaitUntil(game => game.Balls.Any(ball => ball.Key != ProxyID.WhiteBall
                        && Vector3.Distance(ball.Value.Body.Position, game.Proxy.Ball[(int)ball.Key].Center) > 5), 10);

                    // When the balls rest, both show the same rule status.
                    string expected = Parts(guest.WaitFor(line => !line.StartsWith("PlaybackState"), 60))[0];
                    driver.WaitUntil(game => Status(game) == expected, 20);
                }

                // The guest's game has ended: its leaving aborts the match to the lobby's menu here.
                driver.WaitUntil(game => game.State == BilliardState.LobbyState && game.SessionComponent == null, 20);
                driver.WaitFrames(10);
                Assert.Equal(Menu.SelectGame, driver.Call(game => GameDriver.ActiveMenu(game)));
            }
            finally
            {
                Guide.SimulateTrialMode = true;
                Environment.SetEnvironmentVariable("BILLIARDS_NET_PORT", portSetting);
            }
        }

        [Fact]
        public void MultiplayerIsLockedInTrialModeAndAHostNobodyJoinsGivesUp()
        {
            int port = FreePort();
            string portSetting = Environment.GetEnvironmentVariable("BILLIARDS_NET_PORT");
            try
            {
                Environment.SetEnvironmentVariable("BILLIARDS_NET_PORT", port.ToString(CultureInfo.InvariantCulture));
                driver.ToLobby();
                Assert.True(driver.Call(game => GameDriver.Get<ImageBox>(game, "uiMultiplayerLockImage").Visible));
                ChooseMultiplayer();
                driver.WaitFrames(30);
                Assert.Null(driver.Call(game => game.SessionComponent));
                Assert.Equal(Menu.SelectGame, driver.Call(game => GameDriver.ActiveMenu(game)));

                Guide.SimulateTrialMode = false;
                driver.Press(1, "A");
                driver.WaitUntil(game => game.SessionComponent != null, 15);

                // The host's wait ends after 15 to 29 s: back to the lobby, with the message, and
                // the port is free again.
                Control message = driver.Call(game => GameDriver.Get<ImageBox>(game, "uiMenuControls").Controls.ElementAt(4));
                driver.WaitUntil(game => message.Visible, 40);
                Assert.Contains("MATCHMAKING UNSUCCESSFUL", message.Text);
                Assert.Equal(BilliardState.LobbyState, driver.Call(game => game.State));
                Assert.Null(driver.Call(game => game.SessionComponent));
                TcpListener listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                listener.Stop();
            }
            finally
            {
                Guide.SimulateTrialMode = true;
                Environment.SetEnvironmentVariable("BILLIARDS_NET_PORT", portSetting);
            }
        }

        [Fact]
        public void EveryPacketTypeReadsBackAsWritten()
        {
            PacketWriter writer = new PacketWriter();
            Coord cue = new Coord { Pos = new Vector3(1.5f, -2, 30), Rot = Quaternion.CreateFromYawPitchRoll(0.3f, -0.2f, 0) };
            Shot shot = new Shot { Strength = 73.5f, Pitch = 0.2f, HorizontalSpin = -12, VerticalSpin = 30, Heading = -1.25f };
            PlayerResult result = new PlayerResult { PlayerIndex = PlayerIndex.Two, BallSet = BallGroup.Stripes, Sunk = 3, ShotsTaken = 9, Fouls = 1, Wins = 2 };
            RuleTurnStatus status = new RuleTurnStatus
            {
                PottedBallBitset = new bool[16], FirstBallHit = ProxyID.Ball9, Status = MatchStatusType.WonTurn,
                MatchState = MatchStateType.Turn, TurnPlayerIndex = PlayerIndex.Two, VisitPlayer = PlayerIndex.One,
                PlayerOneBallGroup = BallGroup.Solids, PlayerTwoBallGroup = BallGroup.Stripes, PlayerOneTag = "HOST", PlayerTwoTag = "GUEST"
            };
            status.PottedBallBitset[4] = true;
            Profile profile = new Profile
            {
                Gamertag = "GUEST", Index = PlayerIndex.Two, Point = 1250, GameCompleted = 4, GameAborted = 1, Token = 300,
                GamerID = 2, InvertHorizontal = true
            };
            ItemsConfiguration items = new ItemsConfiguration { TableColorIndex = 2, TableSize = TableSize.NineFoot, BallType = BallType.YellowAndRed };
            PacketSerializer.Write(cue, writer);
            PacketSerializer.Write(shot, writer);
            PacketSerializer.Write(result, writer);
            PacketSerializer.Write(status, writer);
            PacketSerializer.Write(profile, writer);
            PacketSerializer.Write(items, writer);

            PacketReader reader = Received(writer);
            Coord cueRead = PacketSerializer.ReadCueCoord(reader);
            Assert.Equal(cue.Pos, cueRead.Pos);
            Assert.Equal(cue.Rot, cueRead.Rot);
            Assert.Equal(shot, PacketSerializer.ReadShot(reader));
            Assert.Equal(result.ToString(), PacketSerializer.ReadPlayerResult(reader).ToString());
            RuleTurnStatus statusRead = PacketSerializer.ReadRuleTurnStatus(reader);
            Assert.Equal(status.PottedBallBitset, statusRead.PottedBallBitset);
            statusRead.PottedBallBitset = status.PottedBallBitset;
            Assert.Equal(status, statusRead);
            Assert.Equal(profile, PacketSerializer.ReadProfile(reader));
            Assert.Equal(items, PacketSerializer.ReadItemsConfiguration(reader));
            Assert.Equal(reader.Length, reader.Position);

            // The layout: the balls as sent, reached by the receiving side within a frame.
            driver.ToLobby();
            float distance = driver.Call(game =>
            {
                BilliardBall cueBall = game.Balls[ProxyID.WhiteBall];
                Vector3 sent = cueBall.Body.Position;
                PacketWriter layout = new PacketWriter();
                GameDriver.Invoke(game, "WriteLayout", layout);
                cueBall.Body.Position = sent + new Vector3(20, 0, 0);
                GameDriver.Invoke(game, "ReadLayout", Received(layout));
                cueBall.Update(new GameTime(TimeSpan.Zero, game.TargetElapsedTime));
                float left = Vector3.Distance(sent, cueBall.Body.Position);
                cueBall.Body.Position = sent;
                return left;
            });
            Assert.InRange(distance, 0, 0.01f);
        }

        /// <summary>
        /// Down to MULTIPLAYER and A, as a player does in the Select Game menu.
        /// </summary>
        private void ChooseMultiplayer()
        {
            Control multiplayer = driver.Call(game => GameDriver.Get<Control>(game, "uiSelectMultiplayer"));
            driver.Press(1, "Down");
            driver.WaitUntil(game => multiplayer.Focused, 5);
            driver.Press(1, "A");
        }

        private static string Status(BilliardGame game)
        {
            RuleTurnStatus status = game.RuleTurnStatus;
            return string.Join(" ", game.State, status.TurnPlayerIndex, status.MatchState, status.Status);
        }

        private static string[] Shot(Shot shot)
        {
            return new[] { shot.Strength, shot.Pitch, shot.HorizontalSpin, shot.VerticalSpin, shot.Heading }
                .Select(value => value.ToString("R", CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>
        /// The shot in a player part of the peer's report: "TYPE ID STRENGTH PITCH SPIN SPIN HEADING".
        /// </summary>
        private static string[] Shot(string player)
        {
            return player.Split(' ').Skip(2).ToArray();
        }

        /// <summary>
        /// The peer's report "STATE TURN MATCH STATUS | PLAYER ONE | PLAYER TWO", split at the bars.
        /// </summary>
        private static string[] Parts(string report)
        {
            return report.Split(" | ");
        }

        private static PacketReader Received(PacketWriter writer)
        {
            byte[] packet = ((MemoryStream)writer.BaseStream).ToArray();
            PacketReader reader = new PacketReader();
            reader.BaseStream.Write(packet, 0, packet.Length);
            reader.BaseStream.Position = 0;
            return reader;
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The second game, in a process and on an X display of its own (a second window on this
        /// display would take the focus from the game under test). Pads are pressed through its
        /// standard input; its reports are read from its standard output.
        /// </summary>
        private sealed class Peer : IDisposable
        {
            private readonly Process display;
            private readonly Process game;
            private readonly List<string> reports = new List<string>();
            private int next;

            public Peer(int port)
            {
                display = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -screen 0 1280x720x24 -nolisten tcp")
                {
                    RedirectStandardOutput = true
                });
                string number = display.StandardOutput.ReadLine();
                ProcessStartInfo start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "Billiards.NetworkPeer"))
                {
                    WorkingDirectory = AppContext.BaseDirectory,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true
                };
                start.Environment["DISPLAY"] = ":" + number;
                start.Environment["BILLIARDS_NET_PORT"] = port.ToString(CultureInfo.InvariantCulture);
                game = Process.Start(start);
                game.OutputDataReceived += (sender, e) =>
                {
                    if (e.Data != null)
                        lock (reports) reports.Add(e.Data);
                };
                game.BeginOutputReadLine();
            }

            public void Pad(params string[] lines)
            {
                foreach (string line in lines)
                    game.StandardInput.WriteLine(line);
            }

            /// <summary>
            /// Returns the first report after the last one returned that meets the condition.
            /// </summary>
            public string WaitFor(Func<string, bool> condition, double seconds)
            {
                DateTime end = DateTime.UtcNow.AddSeconds(seconds);
                while (true)
                {
                    lock (reports)
                    {
                        for (; next < reports.Count; next++)
                            if (condition(reports[next]))
                                return reports[next++];
                    }
                    if (game.HasExited || DateTime.UtcNow > end)
                        throw new TimeoutException("The second game did not report the expected state in " + seconds
                            + " s" + (game.HasExited ? " (it stopped)" : "") + "; last report: " + reports.LastOrDefault());
                    Thread.Sleep(20);
                }
            }

            /// <summary>
            /// Sends the pad lines again, each round seconds after the last, until a report meets the
            /// condition.
            /// </summary>
            public string PadUntil(Func<string, bool> condition, double seconds, double round, params string[] lines)
            {
                DateTime end = DateTime.UtcNow.AddSeconds(seconds);
                while (true)
                {
                    Pad(lines);
                    try
                    {
                        return WaitFor(condition, round);
                    }
                    catch (TimeoutException) when (DateTime.UtcNow < end && !game.HasExited)
                    {
                    }
                }
            }

            public void Dispose()
            {
                game.Kill();
                game.WaitForExit();
                display.Kill();
                display.WaitForExit();
            }
        }
    }
}
