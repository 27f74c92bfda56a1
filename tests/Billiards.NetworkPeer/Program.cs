// Test helper: a second instance of the game, for the network tests and for trying network play by
// hand. Its own code turns the purchase check off (Guide.SimulateTrialMode = false), feeds the
// virtual pads from the lines on standard input ("1 A down", "wait 200", see stubs/GamePad) and
// writes a line on standard output whenever the game's state, turn status or players' shots change.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Billiards.NetworkPeer
{
    public static class Program
    {
        public static void Main()
        {
            Guide.SimulateTrialMode = false;
            BilliardGame game = BilliardGame.Instance;
            Reporter reporter = new Reporter(game);
            game.Components.Add(reporter);
            new Thread(() => reporter.ReadPads()) { IsBackground = true }.Start();
            game.Run();
        }
    }

    /// <summary>
    /// Writes "STATE TURN-PLAYER MATCH-STATE STATUS | TYPE ID SHOT | TYPE ID SHOT",
    /// SHOT being strength, pitch, horizontal spin, vertical spin and heading, each time it changes.
    /// Presses the pads between frames, on the game's thread.
    /// </summary>
    internal sealed class Reporter : GameComponent
    {
        private readonly BilliardGame game;
        private readonly ConcurrentQueue<string> padLines = new ConcurrentQueue<string>();
        private string last;

        public Reporter(BilliardGame game) : base(game)
        {
            this.game = game;
        }

        /// <summary>
        /// Waits here for "wait N" lines and queues the others for the game's thread.
        /// </summary>
        public void ReadPads()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.TrimStart().StartsWith("wait", StringComparison.OrdinalIgnoreCase))
                    VirtualGamePads.Apply(line);
                else
                    padLines.Enqueue(line);
            }
        }

        public override void Update(GameTime gameTime)
        {
            // One line a frame: a press and its release never fall into the same frame.
            string line;
            if (padLines.TryDequeue(out line))
                VirtualGamePads.Apply(line);

            RuleTurnStatus status = game.RuleTurnStatus;
            string report = string.Join(" ", game.State, status.TurnPlayerIndex, status.MatchState, status.Status);
            foreach (Player player in game.Players.Values)
            {
                Shot shot = player.Shot;
                report += " | " + string.Join(" ", player.PlayerType, player.ID, shot.Strength.ToString("R"),
                    shot.Pitch.ToString("R"), shot.HorizontalSpin.ToString("R"), shot.VerticalSpin.ToString("R"),
                    shot.Heading.ToString("R"));
            }
            if (report != last)
                Console.WriteLine(report);
            last = report;
        }
    }
}
