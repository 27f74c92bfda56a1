/*
 * End-to-end tests that play eight-ball against the computer in the running game through a
 * GameDriver, which presses virtual pad buttons, waits for frames or conditions, and runs lambdas
 * against the game. Most tests go to the lobby and use StartMatch to reach the break with a human
 * as player One and the computer as player Two. Other tests set up a table or a rule state
 * directly with Arrange or Judge. They then check turn status, menus, HUD labels and the profile
 * file in isolated storage. The game persists from test to test, so several tests go back to the
 * lobby when they finish, one of them inside a finally block, and the profile tests overwrite or
 * delete Profile.xml.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using TomShane.Neoforce.Controls;
using Xunit;

namespace Billiards.Tests
{
    /// <summary>
    /// Eight-ball against the computer: the match from the lobby, the rules, the computer's shots,
    /// the results, the lucky draw, the saved profile and the levels.
    /// </summary>
    [Collection("Game")]
    public class MatchTests
    {
        /// <summary>
        /// The driver is injected by xUnit for the "Game" collection, so every test here drives the
        /// same game instance.
        /// </summary>
        private readonly GameDriver driver;

        public MatchTests(GameDriver driver)
        {
            this.driver = driver;
        }


        /// <summary>
        /// Reads the label named "uiMessageText", which shows the rule messages that the tests
        /// compare against.
        /// </summary>
        private static string MessageText(BilliardGame game)
        {
            return GameDriver.Get<Label>(game, "uiMessageText").Text;
        }

        /// <summary>
        /// Builds RootDirectory/Xml/Profile.xml, the path in isolated storage that LoadProfile
        /// reads and that the tests write or delete.
        /// </summary>
        private static string ProfileFile(BilliardGame game)
        {
            return Path.Combine(game.Content.RootDirectory, Path.Combine("Xml", "Profile.xml"));
        }

        /// <summary>
        /// Single player, then on Select Items the DIFFICULTY item pressed the given number of
        /// times (from EASY), then CONFIRM, all with pad 1; waits for the player's aim on the
        /// break and closes the help shown on the first one.
        /// </summary>
        private void StartMatch(int difficultyPresses)
        {
            driver.ToLobby();
            // Waits 30 frames on the lobby before the first A press.
            driver.WaitFrames(30);
            driver.Press(1, "A");
            driver.WaitUntil(game => GameDriver.ActiveMenu(game) == Menu.SelectItems, 10);
            driver.WaitFrames(30);
            if (difficultyPresses > 0)
            {
                // Up moves from the default item to DIFFICULTY, each A steps the difficulty up
                // from EASY, and Down returns to CONFIRM. For example, 2 gives two steps.
                driver.Press(1, "Up");
                for (int i = 0; i < difficultyPresses; i++)
                    driver.Press(1, "A");
                driver.Press(1, "Down");
            }
            driver.Press(1, "A");
            // The break can begin only once the human turn player accepts input.
            driver.WaitUntil(game => game.State == BilliardState.BreakState && game.GetTurnPlayer().InputEnabled, 30);
            // The help menu appears only on the first break, so it is closed only when it is
            // actually shown.
            if (driver.Call(GameDriver.ActiveMenu) == Menu.Help)
            {
                driver.WaitFrames(10);
                driver.Press(1, "B");
            }
            // Waits until the help menu has gone and the game is unpaused, so the following pad
            // input reaches the aim.
            driver.WaitUntil(game => GameDriver.ActiveMenu(game) != Menu.Help && !game.IsPaused, 10);
        }

        /// <summary>
        /// Holds a pad line (a stick or trigger value) for some frames, then lets go.
        /// </summary>
        private void Hold(string axis, float value, int frames)
        {
            // Formats with the invariant culture, so the line always uses "0.5" and not "0,5" in
            // locales that use a decimal comma.
            VirtualGamePads.Apply("1 " + axis + " " + value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            driver.WaitFrames(frames);
            // Sets the axis back to 0, then waits 3 frames so the release is seen before the next
            // step.
            VirtualGamePads.Apply("1 " + axis + " 0");
            driver.WaitFrames(3);
        }

        /// <summary>
        /// Lays out a table: the listed balls at (x, z) on the bed, the others potted; player
        /// One's turn after the break, with the given groups.
        /// </summary>
        private static void Arrange(BilliardGame game, BallGroup groupOne, BallGroup groupTwo, params (ProxyID id, float x, float z)[] layout)
        {
            // Uses the height of the first proxy spot, so every placed ball rests on the bed at
            // the same height.
            float y = game.Proxy.Ball[0].Center.Y;
            foreach (BilliardBall ball in game.Balls.Values)
                ball.Visible = layout.Any(place => place.id == ball.ID);
            foreach ((ProxyID id, float x, float z) in layout)
                game.Balls[id].Body.Position = new Vector3(x, y, z);
            // The status is read, edited and written back through the property. Setting Status to
            // None keeps a result left from an earlier shot from affecting the next judgement.
            RuleTurnStatus status = game.RuleTurnStatus;
            status.TurnPlayerIndex = PlayerIndex.One;
            status.MatchState = MatchStateType.Turn;
            status.Status = MatchStatusType.None;
            status.PlayerOneBallGroup = groupOne;
            status.PlayerTwoBallGroup = groupTwo;
            game.RuleTurnStatus = status;
        }

        [Fact]
        public void MatchFromTheLobbyBreaksMovesTheBallsAndPassesTheTurn()
        {
            StartMatch(0);
            driver.Do(game =>
            {
                Assert.IsType<BilliardHumanPlayer>(game.Players[PlayerIndex.One]);
                Assert.IsType<BilliardComputerPlayer>(game.Players[PlayerIndex.Two]);
                Assert.Equal(PlayerIndex.One, game.RuleTurnStatus.TurnPlayerIndex);
                Assert.Equal(MatchStateType.Break, game.RuleTurnStatus.MatchState);
                Assert.Equal("IT'S YOU TO BREAK.", MessageText(game));
                Assert.Equal(game.Proxy.SimParams.StrengthRange.Maximum, game.GetTurnPlayer().Shot.Strength);
                // Before the first shot, each ball sits exactly on its rack spot.
                foreach (Sphere spot in game.Proxy.Ball)
                    Assert.Equal(spot.Center, game.Balls[spot.ID].Body.Position);
            });
            Func<BilliardGame, Vector3> white = game => game.Balls[ProxyID.WhiteBall].Body.Position;
            // The cue ball's starting spot, used as the reference for the ball-in-hand moves
            // below.
            Vector3 headSpot = driver.Call(white);

            // With no ball on its line, the aim at the head cushion ends at the bed's edge.
            driver.Do(game =>
            {
                Player player = game.GetTurnPlayer();
                Shot shot = player.Shot;
                // Heading Pi points toward the head cushion. The original shot is put back
                // afterwards, so the pad steps below start from the break aim.
                Shot back = shot;
                back.Heading = MathHelper.Pi;
                player.Shot = back;
                player.UpdateHint();
                // Compared to 2 decimal places.
                Assert.Equal(game.BedBoundary.Left, player.HintBall.X, 2);
                player.Shot = shot;
            });

            // Ball in hand on the break: along the head string and back, never towards the rack.
            Hold("LX", 1.0f, 10);
            // A full right push on LX for 10 frames must move the ball more than 1 unit along Z.
            Vector3 aside = driver.Call(white);
            Assert.True(aside.Z > headSpot.Z + 1, "left stick X moves the cue ball along the head string");
            // Pushing forward must leave the ball within 0.01 of where it was.
            Hold("LY", 1.0f, 10);
            Assert.True(Vector3.Distance(aside, driver.Call(white)) < 0.01f, "the cue ball stays behind the head string");
            // Pulling back must move it more than 1 unit toward lower X.
            Hold("LY", -1.0f, 10);
            Assert.True(driver.Call(white).X < headSpot.X - 1, "left stick Y moves the cue ball back");

            // The pad aims and sets strength, spin and pitch; left trigger slows the aim.
            Player player = driver.Call(game => game.GetTurnPlayer());
            // Reads the player's current shot on the game's side each time it is called.
            Func<Shot> shotNow = () => driver.Call(game => player.Shot);
            Shot breakShot = shotNow();
            // The first turn is made with no trigger. The second is made for the same 10 frames
            // with LT held and must turn between 0.001 and a fifth of the first amount.
            Hold("RX", 1.0f, 10);
            float turned = shotNow().Heading;
            VirtualGamePads.Apply("1 LT 1.0");
            Hold("RX", 1.0f, 10);
            VirtualGamePads.Apply("1 LT 0");
            Assert.InRange(Math.Abs(shotNow().Heading - turned), 0.001f, Math.Abs(turned - breakShot.Heading) / 5);
            Hold("RY", 1.0f, 20);
            // Holding RY for 20 frames drives the zoom to its limit, which is 1, or 0 when the
            // profile inverts the vertical axis.
            Assert.Equal(driver.Call(game => player.Profile.InvertVertical) ? 0.0f : 1.0f, driver.Call(game => player.ZoomFactor));
            // Pushing LX left while A is held lowers the strength, and the test requires a drop of
            // more than 10 from the break strength.
            VirtualGamePads.Apply("1 A down");
            Hold("LX", -1.0f, 5);
            VirtualGamePads.Apply("1 A up");
            // Pushing LY while X is held sets the vertical spin to its maximum. Pushing LY while Y
            // is held sets the pitch to its maximum, which SimParams gives in degrees, hence
            // ToRadians.
            VirtualGamePads.Apply("1 X down");
            Hold("LY", 1.0f, 30);
            VirtualGamePads.Apply("1 X up");
            VirtualGamePads.Apply("1 Y down");
            Hold("LY", 1.0f, 30);
            VirtualGamePads.Apply("1 Y up");
            driver.WaitFrames(3);
            Shot adjusted = shotNow();
            SimParams sim = driver.Call(game => game.Proxy.SimParams);
            Assert.True(adjusted.Strength < breakShot.Strength - 10);
            Assert.Equal(sim.SpinRange.Maximum, adjusted.VerticalSpin, 3);
            Assert.Equal(MathHelper.ToRadians(sim.PitchRange.Maximum), adjusted.Pitch, 3);
            // While RB is held, every object ball must be shown as selected.
            VirtualGamePads.Apply("1 RB down");
            driver.WaitFrames(5);
            Assert.True(driver.Call(game => game.Balls.Values.Where(ball => ball.ID != ProxyID.WhiteBall).All(ball => ball.Selected)));
            VirtualGamePads.Apply("1 RB up");
            // True once the camera's view change is neither In nor Out, meaning no view animation
            // is running.
            Func<BilliardGame, bool> viewSettled = game =>
            {
                AnimationState view = GameDriver.Get<CameraController>(game, "cameraController").ChangeViewState;
                return view != AnimationState.In && view != AnimationState.Out;
            };
            // LB switches to the top view and a second press switches back. Each switch waits for
            // the animation to finish before continuing.
            driver.Press(1, "LB");
            driver.WaitUntil(game => game.TopView, 5);
            driver.WaitUntil(viewSettled, 10);
            driver.Press(1, "LB");
            driver.WaitUntil(game => !game.TopView, 5);
            driver.WaitUntil(viewSettled, 10);

            // The break from the spot at full strength, then shots until the turn passes.
            driver.Do(game =>
            {
                // Puts the cue ball back on its spot after the ball-in-hand moves and restores the
                // zoom and the full-strength break shot saved earlier.
                game.RespotBall(ProxyID.WhiteBall);
                player.ZoomFactor = 0;
                player.Shot = breakShot;
            });
            // Ball 1's position before the break, used to detect that the rack has been hit.
            Vector3 apex = driver.Call(game => game.Balls[ProxyID.Ball1].Body.Position);
            // Shoots at most 10 times while player One keeps the turn. Holding RT for 3 frames
            // fires the shot.
            for (int shot = 0; shot < 10 && driver.Call(game => game.RuleTurnStatus.TurnPlayerIndex) == PlayerIndex.One; shot++)
            {
                Hold("RT", 1.0f, 3);
                driver.WaitUntil(game => game.IsInState(BilliardState.PlaybackState), 10);
                if (shot == 0)
                {
                    // On the break the rack must move and at least one ball must hit a rail.
                    driver.WaitUntil(game => game.Balls[ProxyID.Ball1].Body.Position != apex, 5);
                    driver.WaitUntil(game => game.Balls.Values.Any(ball => ball.HitRail), 10);
                }
                driver.WaitUntil(game => game.IsInState(BilliardState.AimState), 60);
                driver.Do(game =>
                {
                    RuleTurnStatus status = game.RuleTurnStatus;
                    // At AIM every ball must be moving slower than 0.05.
                    Assert.True(game.Balls.Values.All(ball => ball.Body.LinearVelocity.Length() < 0.05f));
                    // Only WonTurn keeps the turn with player One. Any other status passes it to
                    // Two, and the plain None case shows the opponent message.
                    bool keepsTurn = status.Status == MatchStatusType.WonTurn;
                    Assert.Equal(keepsTurn ? PlayerIndex.One : PlayerIndex.Two, status.TurnPlayerIndex);
                    if (status.Status == MatchStatusType.None)
                        Assert.Equal("IT'S OPPONENT'S TURN.", MessageText(game));
                });
                // Waits until One can aim again or the turn has passed.
                driver.WaitUntil(game => game.GetTurnPlayer().InputEnabled || game.RuleTurnStatus.TurnPlayerIndex == PlayerIndex.Two, 10);
            }
            // The test fails if player One still has the turn after 10 shots.
            Assert.Equal(PlayerIndex.Two, driver.Call(game => game.RuleTurnStatus.TurnPlayerIndex));
            driver.ToLobby();
        }

        /// <summary>
        /// Each case is one shot: the hits and pots the physics would report, then the table at
        /// rest (AIM) and the turn change the rule asks for, as the game's loop runs them.
        /// </summary>
        private static string Judge(BilliardGame game, PlayerIndex shooter, MatchStateType matchState, BallGroup group,
            int rails, ProxyID[] potted, ProxyID[] hits, ProxyID[] pots)
        {
            // Takes a list of the keys first, so the loop does not enumerate the dictionary while
            // balls are respotted.
            foreach (ProxyID id in game.Balls.Keys.ToList())
                game.RespotBall(id);
            foreach (ProxyID id in potted)
                game.Balls[id].Visible = false;
            // Gives the other player's group: Stripes gives Solids, Open gives Open, and Solids or
            // Eight gives Stripes. For example, Eight gives the "Eight/Stripes" seen in the
            // expected strings.
            BallGroup other = group == BallGroup.Stripes ? BallGroup.Solids : group == BallGroup.Open ? BallGroup.Open : BallGroup.Stripes;
            RuleTurnStatus status = game.RuleTurnStatus;
            status.TurnPlayerIndex = shooter;
            status.MatchState = matchState;
            status.PlayerOneBallGroup = shooter == PlayerIndex.One ? group : other;
            status.PlayerTwoBallGroup = shooter == PlayerIndex.One ? other : group;
            game.RuleTurnStatus = status;
            // Clears the message, so an empty string in the result means the judged shot set no
            // message.
            GameDriver.Get<Label>(game, "uiMessageText").Text = "";

            // Moves to playback so the events below arrive as they would during a shot.
            game.TransitToState(BilliardState.PlaybackState);
            BilliardBall.RailHitCount = 0;
            // Static counters that the rule reads in place of live collisions: rails gives the
            // rail hits, and hits.Length gives the ball hits.
            BilliardBall.RailHitCount = rails;
            BilliardBall.BallHitCount = hits.Length;
            // Hits are sent in array order, so the first entry counts as the first ball struck.
            foreach (ProxyID id in hits)
                game.DispatchEvent(new MessageEventArgs(Message.HITTING, (int)id, 0));
            foreach (ProxyID id in pots)
                game.DispatchEvent(new MessageEventArgs(Message.POTTING, (int)id, 0));
            // The AIM message marks the table as at rest and triggers the judgement.
            game.DispatchEvent(new MessageEventArgs(Message.AIM, 0, 0));
            // The status is captured before the queued notifications run, because those carry out
            // the turn change.
            MatchStatusType judged = game.RuleTurnStatus.Status;
            // Drains the notification queue, handling each message the way the game loop does.
            while (game.HasNotifyMsg())
            {
                MessageEventArgs e = null;
                if (game.OnNotify(ref e))
                    game.OnNotify(e.ID, e.Param1, e.Param2);
            }

            status = game.RuleTurnStatus;
            string inHand = "-";
            // Only for a human turn player outside the End state: tries to move the cue ball with
            // the aim camera. If it moves, the result is "in hand", otherwise "fixed". A computer
            // turn or a finished match gives "-".
            if (game.GetTurnPlayer() is BilliardHumanPlayer human && game.State != BilliardState.EndState)
            {
                Vector3 before = game.Balls[ProxyID.WhiteBall].Body.Position;
                game.PositionWhiteball(human.AimCamera, 5, 0);
                inHand = game.Balls[ProxyID.WhiteBall].Body.Position != before ? "in hand" : "fixed";
            }
            // The match result is read from which of the two result images is visible.
            string result = GameDriver.Get<ImageBox>(game, "uiYouWonImage").Visible ? "YOU WON" :
                GameDriver.Get<ImageBox>(game, "uiYouLostImage").Visible ? "YOU LOST" : "-";
            // For example, the first case gives "Foul, turn Two, Break, Open/Open, ..." with "-"
            // for both the cue-ball position and the result.
            return string.Format("{0}, turn {1}, {2}, {3}/{4}, \"{5}\", cue ball {6}, {7}, {8}", judged, status.TurnPlayerIndex,
                status.MatchState, status.PlayerOneBallGroup, status.PlayerTwoBallGroup, MessageText(game),
                game.Balls[ProxyID.WhiteBall].Visible ? "on the table" : "off", inHand, result);
        }

        [Fact]
        public void RulesJudgeEachShotWhenTheTableIsAtRest()
        {
            ProxyID[] none = new ProxyID[0];
            ProxyID[] solidsUpToSix = { ProxyID.Ball1, ProxyID.Ball2, ProxyID.Ball3, ProxyID.Ball4, ProxyID.Ball5, ProxyID.Ball6 };
            ProxyID[] allSolids = solidsUpToSix.Concat(new[] { ProxyID.Ball7 }).ToArray();
            // Each case lists the shooter, the match state, the shooter's group, the rail count,
            // the balls already potted, the balls hit, the balls potted, and the expected Judge
            // string. For example, player Two on Stripes fouls with no hits: One shows as
            // Solids/Stripes, the turn goes to human player One, and the cue ball is in hand.
            var cases = new (PlayerIndex shooter, MatchStateType state, BallGroup group, int rails, ProxyID[] potted, ProxyID[] hits, ProxyID[] pots, string expected)[]
            {
                (PlayerIndex.One, MatchStateType.Break, BallGroup.Open, 0, none, none, none,
                    "Foul, turn Two, Break, Open/Open, \"FOUL! AT LEAST ONE BALL MUST BE HIT.\", cue ball on the table, -, -"),
                (PlayerIndex.One, MatchStateType.Break, BallGroup.Open, 3, none, new[] { ProxyID.Ball1 }, none,
                    "Foul, turn Two, Break, Open/Open, \"FOUL! AT LEAST FOUR BALLS MUST HIT THE RAILS.\", cue ball on the table, -, -"),
                (PlayerIndex.One, MatchStateType.Break, BallGroup.Open, 4, none, new[] { ProxyID.Ball1 }, none,
                    "None, turn Two, Turn, Open/Open, \"IT'S OPPONENT'S TURN.\", cue ball on the table, -, -"),
                (PlayerIndex.One, MatchStateType.Break, BallGroup.Open, 4, none, new[] { ProxyID.Ball1 }, new[] { ProxyID.Ball8 },
                    "Foul, turn Two, Break, Open/Open, \"FOUL! 8 BALL HAS BEEN SUNK ILLEGALLY.\", cue ball on the table, -, -"),
                (PlayerIndex.One, MatchStateType.Turn, BallGroup.Open, 1, none, new[] { ProxyID.Ball12 }, new[] { ProxyID.Ball12 },
                    "WonTurn, turn One, Turn, Stripes/Solids, \"YOU HAVE YOUR GROUP AS STRIPES.\", cue ball on the table, fixed, -"),
                (PlayerIndex.One, MatchStateType.Turn, BallGroup.Solids, 0, none, new[] { ProxyID.Ball3 }, none,
                    "Foul, turn Two, Turn, Solids/Stripes, \"FOUL! AT LEAST ONE BALL MUST HIT A RAIL OR ANOTHER BALL.\", cue ball on the table, -, -"),
                (PlayerIndex.One, MatchStateType.Turn, BallGroup.Solids, 1, none, new[] { ProxyID.Ball9 }, none,
                    "Foul, turn Two, Turn, Solids/Stripes, \"FOUL! THE FIRST BALL HIT MUST BE YOUR OWN GROUP.\", cue ball on the table, -, -"),
                (PlayerIndex.One, MatchStateType.Turn, BallGroup.Solids, 1, none, new[] { ProxyID.Ball3 }, new[] { ProxyID.Ball10 },
                    "Foul, turn Two, Turn, Solids/Stripes, \"FOUL! YOU HAVE SUNK YOUR OPPONENT'S BALLS.\", cue ball on the table, -, -"),
                (PlayerIndex.One, MatchStateType.Turn, BallGroup.Solids, 1, none, new[] { ProxyID.Ball3 }, new[] { ProxyID.WhiteBall },
                    "Foul, turn Two, Turn, Solids/Stripes, \"FOUL! THE CUE BALL HAS BEEN SCRATCHED.\", cue ball on the table, -, -"),
                (PlayerIndex.One, MatchStateType.Turn, BallGroup.Solids, 1, solidsUpToSix, new[] { ProxyID.Ball7 }, new[] { ProxyID.Ball7 },
                    "WonTurn, turn One, Turn, Eight/Stripes, \"MATCH POINT! POT THE 8 NOW.\", cue ball on the table, fixed, -"),
                (PlayerIndex.Two, MatchStateType.Turn, BallGroup.Stripes, 0, none, none, none,
                    "Foul, turn One, Turn, Solids/Stripes, \"\", cue ball on the table, in hand, -"),
                (PlayerIndex.One, MatchStateType.Turn, BallGroup.Solids, 1, none, new[] { ProxyID.Ball3 }, new[] { ProxyID.Ball8 },
                    "LossMatch, turn One, End, Solids/Stripes, \"\", cue ball on the table, -, YOU LOST"),
                (PlayerIndex.One, MatchStateType.Turn, BallGroup.Eight, 1, allSolids, new[] { ProxyID.Ball8 }, new[] { ProxyID.Ball8 },
                    "WonMatch, turn One, End, Eight/Stripes, \"\", cue ball on the table, -, YOU WON"),
                (PlayerIndex.One, MatchStateType.Turn, BallGroup.Eight, 1, allSolids, new[] { ProxyID.Ball8 }, new[] { ProxyID.Ball8, ProxyID.WhiteBall },
                    "LossMatch, turn One, End, Eight/Stripes, \"\", cue ball off, -, YOU LOST"),
            };

            // All cases run inside one match.
            StartMatch(0);
            string[] judged;
            try
            {
                // Every case runs in a single Call, so no frames pass between one judgement and
                // the next.
                judged = driver.Call(game => cases.Select(c => Judge(game, c.shooter, c.state, c.group, c.rails, c.potted, c.hits, c.pots)).ToArray());
            }
            finally
            {
                // Returns to the lobby even if a case throws, and before any assertion, so a
                // failed comparison does not leave a match running.
                driver.ToLobby();
            }
            for (int i = 0; i < cases.Length; i++)
                Assert.Equal(cases[i].expected, judged[i]);
        }

        [Fact]
        public void ComputerPushesOutOrAimsAtTheStraightestPotWithItsDifficultysErrorAndPotsIt()
        {
            // Two DIFFICULTY presses from EASY. The difficulty field is also set directly below.
            StartMatch(2);
            var aims = driver.Call(game =>
            {
                Player computer = game.Players[PlayerIndex.Two];
                // Ball 3 lies behind ball 11: nothing can be potted, so the computer plays at it.
                Arrange(game, BallGroup.Stripes, BallGroup.Solids,
                    (ProxyID.WhiteBall, -40, 0), (ProxyID.Ball11, -20, 0), (ProxyID.Ball3, 20, 0));
                // Handing the turn over with status None makes the computer choose a shot at once.
                // From (-40, 0) to ball 3 at (20, 0) the offset is (60, 0), giving heading 0 and
                // strength 60.
                game.OnNotify(Message.REQUEST_CHANGE_TURN, (int)MatchStatusType.None, 0);
                Shot pushOut = computer.Shot;

                // Ball 1 pots only at cuts near 90 degrees, ball 3 still lies behind ball 11: it
                // pushes out at ball 1, the first of its balls with a clear line.
                Arrange(game, BallGroup.Stripes, BallGroup.Solids,
                    (ProxyID.WhiteBall, -40, 0), (ProxyID.Ball1, -35, 46), (ProxyID.Ball11, -20, 0), (ProxyID.Ball3, 20, 0));
                // Gives the turn to the computer again without a rule change.
                RuleTurnStatus status = game.RuleTurnStatus;
                status.TurnPlayerIndex = PlayerIndex.Two;
                game.RuleTurnStatus = status;
                // ZOOM_IN makes the computer aim again. Ball 1 is offset (5, 46) from the cue
                // ball, so the expected heading is atan2(-46, 5) and the strength is the distance,
                // about 46.27.
                computer.OnNotify(Message.ZOOM_IN, 0, 0);
                Shot thinCut = computer.Shot;

                // Ball 3 straight before the side pocket, ball 5 at a cut: it takes ball 3.
                Arrange(game, BallGroup.Stripes, BallGroup.Solids,
                    (ProxyID.WhiteBall, 0, -20), (ProxyID.Ball3, 0, 20), (ProxyID.Ball5, -30, 20));
                status = game.RuleTurnStatus;
                status.TurnPlayerIndex = PlayerIndex.Two;
                game.RuleTurnStatus = status;
                // The difficulty field is set by reflection so the same table can be aimed at Easy
                // and then Hard.
                GameDriver.Set(computer, "difficulty", GameDifficulty.Easy);
                computer.OnNotify(Message.ZOOM_IN, 0, 0);
                Shot easy = computer.Shot;
                GameDriver.Set(computer, "difficulty", GameDifficulty.Hard);
                computer.OnNotify(Message.ZOOM_IN, 0, 0);
                // The turn is captured to show that aiming did not change it.
                return (pushOut, thinCut, easy, hard: computer.Shot, turn: game.RuleTurnStatus.TurnPlayerIndex);
            });
            Assert.Equal(PlayerIndex.Two, aims.turn);
            Assert.Equal(0, aims.pushOut.Heading, 4);
            Assert.Equal(60, aims.pushOut.Strength, 3);
            Assert.Equal(Math.Atan2(-46, 5), aims.thinCut.Heading, 4);
            Assert.Equal(new Vector2(5, 46).Length(), aims.thinCut.Strength, 3);
            // At Hard the aim is straight at ball 3: an offset of (0, 40) gives -Pi/2, and the
            // strength is the default.
            Assert.Equal(-MathHelper.PiOver2, aims.hard.Heading, 4);
            Assert.Equal(driver.Call(game => game.Proxy.SimParams.DefaultStrength), aims.hard.Strength, 3);
            // Easy's heading error is required to lie between 0 and 0.1 radians above Hard's.
            Assert.InRange(aims.easy.Heading - aims.hard.Heading, 0, 0.1f);

            // It shoots by itself at the end of its camera move and pots ball 3.
            driver.WaitUntil(game => game.IsInState(BilliardState.PlaybackState), 20);
            driver.WaitUntil(game => game.IsInState(BilliardState.AimState), 60);
            driver.Do(game =>
            {
                // Ball 3 was potted, the cue ball stayed on the table, and the computer keeps the
                // turn with WonTurn.
                Assert.False(game.Balls[ProxyID.Ball3].Visible);
                Assert.True(game.Balls[ProxyID.WhiteBall].Visible);
                Assert.Equal(MatchStatusType.WonTurn, game.RuleTurnStatus.Status);
                Assert.Equal(PlayerIndex.Two, game.RuleTurnStatus.TurnPlayerIndex);
            });
            driver.ToLobby();
            // The lobby starts again from an easy computer, and says so.
            driver.Do(game => Assert.Equal("EASY", GameDriver.Get<Button>(game, "uiSelectDifficulty").Text.Trim()));
        }

        [Fact]
        public void PointsMakeLevelsAndAMatchMakesPointsAndTokens()
        {
            // Each tuple is a total, the expected level and the points left into that level. For
            // example, 2999 gives level 2 with 1999, because level 2 starts at 1000.
            foreach ((int total, int level, int rest) in new[] { (0, 1, 0), (999, 1, 999), (1000, 2, 0), (2999, 2, 1999), (3000, 3, 0), (150000, 10, 8000) })
            {
                int point = total;
                int result = 0;
                // The total goes in through point and comes back as the remainder, and the level
                // comes back through result.
                Statistics.GetExpLevelAndPoint(ref point, ref result);
                Assert.Equal((level, rest), (result, point));
            }

            driver.ToLobby();
            Player player = driver.Call(game =>
            {
                // Three pots in a row, then two misses, then the match won.
                Player computer = new BilliardComputerPlayer(game, "COMPUTER", PlayerIndex.Three, GameDifficulty.Easy);
                for (int shot = 0; shot < 5; shot++)
                {
                    // Shots 0 to 2 are pots and shots 3 and 4 are misses. Every shot counts toward
                    // ShotsTaken.
                    if (shot < 3)
                        computer.IncrementSunk();
                    else
                        computer.ResetShot();
                    computer.IncrementShot();
                }
                computer.UpdateResult(true);
                return computer;
            });
            Assert.Equal((3, 5, 1), (player.Result.Sunk, player.Result.ShotsTaken, player.Result.Wins));
            // 50 points per pot and 10 per shot: 150 + 50 = 200.
            Assert.Equal(3 * 50 + 5 * 10, player.Profile.Point);
            // 100 tokens per pot, plus 0, 100 and 200 across the run of three pots, making 600.
            Assert.Equal(3 * 100 + (0 + 100 + 200), player.Profile.Token);
            Assert.Equal(1, player.Profile.GameCompleted);
        }

        [Fact]
        public void ProfileIsLoadedFromIsolatedStorageAtSignIn()
        {
            driver.ToLobby();
            driver.Do(game =>
            {
                string file = ProfileFile(game);
                // The first signed-in gamer, whose gamertag is used for the profile lookups.
                SignedInGamer gamer = SignedInGamer.SignedInGamers[0];
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // With no file, LoadProfile returns a fresh profile for the gamertag with 0
                    // points. Unreadable content gives the same result.
                    if (storage.FileExists(file))
                        storage.DeleteFile(file);
                    Assert.Equal((gamer.Gamertag, 0), (game.LoadProfile(gamer.Gamertag).Gamertag, game.LoadProfile(gamer.Gamertag).Point));
                    using (StreamWriter writer = new StreamWriter(storage.OpenFile(file, FileMode.Create)))
                        writer.Write("not a profile");
                    Assert.Equal((gamer.Gamertag, 0), (game.LoadProfile(gamer.Gamertag).Gamertag, game.LoadProfile(gamer.Gamertag).Point));
                }

                Profile saved = new Profile { Gamertag = gamer.Gamertag, Point = 1500, GameCompleted = 4, GameAborted = 1, Token = 700, InvertVertical = true };
                // Another gamer's profile is listed first, so the lookup must match by gamertag
                // and not by position.
                new ProfileCollection { Profile = new[] { new Profile { Gamertag = "OTHER", Point = 99 }, saved } }.Save(file, null);
                Profile loaded = game.LoadProfile(gamer.Gamertag);
                // InvertHorizontal was not set in the saved profile, so it loads as false.
                Assert.Equal((1500, 4, 1, 700, false, true), (loaded.Point, loaded.GameCompleted, loaded.GameAborted, loaded.Token, loaded.InvertHorizontal, loaded.InvertVertical));
                Assert.Equal(99, game.LoadProfile("OTHER").Point);

                // The next sign-in loads it into the lobby's HUD: points in the level | the level's size.
                GameDriver.Invoke(game, "SignedInGamer_SignedIn", null, new SignedInEventArgs(gamer));
                // The HUD's Tag holds a dictionary of labels keyed by values of the private nested
                // enum GamerLabel.
                IDictionary labels = (IDictionary)GameDriver.Get<Control>(game, "uiCommonHud").Tag;
                Type label = typeof(BilliardGame).GetNestedType("GamerLabel", BindingFlags.NonPublic);
                Func<string, string> text = name => ((Label)labels[Enum.Parse(label, name)]).Text;
                // 1500 points is level 2, 500 points into a level that runs from 1000 to 3000,
                // hence "500 | 2000".
                Assert.Equal(("500 | 2000", "2", "700"), (text("ScoreValue1"), text("LevelValue1"), text("TokenValue1")));
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                    storage.DeleteFile(file);
            });
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void WinOnTheEightShowsResultsLuckyDrawSavesTheProfileAndLevelsUp(bool storageDeviceKnown)
        {
            driver.ToLobby();
            Profile before = driver.Call(game =>
            {
                // 950 points, 50 short of level 2, so the 50 from a single pot is enough to reach
                // it.
                Profile profile = new Profile { Gamertag = SignedInGamer.SignedInGamers[0].Gamertag, Point = 950, Token = 20, GameCompleted = 3 };
                new ProfileCollection { Profile = new[] { profile } }.Save(ProfileFile(game), null);
                return profile;
            });
            StartMatch(0);
            driver.Do(game =>
            {
                // Runs the ending once with a null storage device and once with a new one. The
                // profile check at the end must pass in both cases.
                GameDriver.Set(game, "storageDevice", storageDeviceKnown ? new StorageDevice() : null);
                // Cue ball at (0, 20) and the 8 at (0, 35), with player One on the eight. Heading
                // -Pi/2 points along the 15-unit gap. The shot uses low strength and backspin.
                Arrange(game, BallGroup.Eight, BallGroup.Solids, (ProxyID.WhiteBall, 0, 20), (ProxyID.Ball8, 0, 35));
                Player player = game.GetTurnPlayer();
                Shot shot = player.Shot;
                shot.Heading = -MathHelper.PiOver2;
                shot.Strength = 20;
                shot.VerticalSpin = -30;
                player.Shot = shot;
            });
            Hold("RT", 1.0f, 3);
            driver.WaitUntil(game => game.State == BilliardState.EndState, 60);
            driver.Do(game =>
            {
                // The eight reached the pocket and was potted; the cue ball stayed.
                Assert.False(game.Balls[ProxyID.Ball8].Visible);
                Assert.True(game.Balls[ProxyID.WhiteBall].Visible);
                Assert.True(GameDriver.Get<ImageBox>(game, "uiYouWonImage").Visible);
                Assert.False(GameDriver.Get<ImageBox>(game, "uiYouLostImage").Visible);
                // The first three labels of player one's results must read 1, 1 and 0.
                Assert.Equal(new[] { "1", "1", "0" }, GameDriver.Get<Label[]>(game, "uiResult1").Take(3).Select(label => label.Text));
                Assert.Equal(Menu.Results, GameDriver.ActiveMenu(game));
            });

            driver.WaitFrames(30);
            driver.Press(1, "A");
            driver.WaitUntil(game => GameDriver.ActiveMenu(game) == Menu.LuckyDraw, 10);
            // The draw is seeded from the game time: from seed to seed any prize can come last.
            int lastPrizes = driver.Call(game =>
            {
                // The current time step is saved and restored after the loop, so the real draw
                // below is not affected.
                GameTime time = GameDriver.Get<GameTime>(game, "timeStep");
                HashSet<string> last = new HashSet<string>();
                for (int seed = 0; seed < 20; seed++)
                {
                    // For each of 20 seeds, sets the game time and replays the menu's
                    // VisibleChanged handler, which deals the cards, then records the text of card
                    // 5.
                    GameDriver.Set(game, "timeStep", new GameTime(TimeSpan.FromMilliseconds(seed), TimeSpan.Zero));
                    GameDriver.Invoke(game, "uiMenu_VisibleChanged", GameDriver.Menus(game)[Menu.LuckyDraw], null);
                    last.Add(GameDriver.Get<Button[]>(game, "uiLuckyDrawItems")[5].Text);
                }
                GameDriver.Set(game, "timeStep", time);
                return last.Count;
            });
            // More than one distinct prize must appear in the last position across the seeds.
            Assert.True(lastPrizes > 1);
            driver.WaitFrames(30);
            driver.Press(1, "A");
            // After the pick, exactly one card is left visible. Its text is "X 2", "X 3" or "+ n".
            string card = driver.Call(game => GameDriver.Get<Button[]>(game, "uiLuckyDrawItems").Single(item => item.Visible).Text);
            // The pot's points; the rule adds the deciding shot only after the match's points are
            // worked out.
            int gain = 50;
            // "X 2" gives 100, "X 3" gives 150, and "+ 30" gives 30.
            int prize = card == "X 2" ? 2 * gain : card == "X 3" ? 3 * gain : int.Parse(card.Replace("+ ", ""));
            Assert.NotEqual("", driver.Call(game => GameDriver.Get<Label>(game, "uiLuckyDrawPrize").Text));

            driver.Press(1, "A");
            // 950 + 50 = 1000 reaches level 2 on the pot alone, so the LevelUp menu always
            // appears.
            driver.WaitUntil(game => GameDriver.ActiveMenu(game) == Menu.LevelUp, 10);
            driver.WaitFrames(30);
            driver.Press(1, "A");
            driver.WaitUntil(game => game.State == BilliardState.LobbyState && GameDriver.ActiveMenu(game) == Menu.SelectGame, 10);

            // The profile is reloaded from storage, which proves it was saved with either storage
            // device value.
            Profile after = driver.Call(game => game.LoadProfile(before.Gamertag));
            // With "+ 30", for example, 950 + 50 + 30 = 1030.
            Assert.Equal(before.Point + gain + prize, after.Point);
            Assert.Equal(before.GameCompleted + 1, after.GameCompleted);
            // A won match adds 100 tokens.
            Assert.Equal(before.Token + 100, after.Token);
        }
    }
}
