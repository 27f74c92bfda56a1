/*
 * Handles the billiards game's network packets, ball layout, cue-ball placement, table setup and
 * its hierarchical state machine. An incoming packet is read in layers: a command category, then a
 * game or player command, and then a payload type, unless a command handler consumes the packet
 * first. The payload is applied either to the game or to the player who sent it. Ball layouts are
 * written and read ball by ball in a fixed order, and a hand-moved cue ball keeps a new spot only
 * if that spot passes the free-placement check. Each state has entry, event and exit handlers
 * registered in three tables; events bubble up through a state's ancestors, and transitions run
 * exit handlers upward and then entry handlers downward.
 */
namespace Billiards
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using BEPUphysics;
    using BEPUphysics.Collidables;
    using BEPUphysics.Collidables.MobileCollidables;
    using BEPUphysics.Entities;
    using BEPUphysics.Entities.Prefabs;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
	using Microsoft.Xna.Framework.Net;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Storage;
    using TomShane.Neoforce.Controls;
    using Billiards.Components;
    using Label = TomShane.Neoforce.Controls.Label;

    public partial class BilliardGame : TomShane.Neoforce.Controls.Application, IGame, INotifiable
    {
        #region Methods
        /// <summary>
        /// Forwards a game-wide command to the session component. It returns false when no session
        /// component exists, so a game without a session simply gets false back.
        /// </summary>
        internal bool SendCommand(GameCommand command, byte gamerId)
        {
            var sessionComponent = SessionComponent;
            if (sessionComponent == null)
            {
                return false;
            }

            return sessionComponent.SendCommand(command, gamerId);
        }

        /// <summary>
        /// Same as the game-command overload, but for a command tied to one player; gamerId is
        /// passed through unchanged.
        /// </summary>
        internal bool SendCommand(PlayerCommand command, byte gamerId)
        {
            var sessionComponent = SessionComponent;
            if (sessionComponent == null)
            {
                return false;
            }

            return sessionComponent.SendCommand(command, gamerId);
        }

        /// <summary>
        /// Entry point for an incoming packet. The first Int32 is the command category, and the
        /// matching handler reads the rest of the packet. An unknown category returns false after
        /// reading only that Int32.
        /// </summary>
        public bool ReceiveData(PacketReader packetReader, NetworkGamer sender)
        {
            var command = (CommandType)packetReader.ReadInt32();
            switch (command)
            {
            case CommandType.Game:
                return ReceiveGameData(packetReader, sender);
            case CommandType.Player:
                return ReceivePlayerData(packetReader, sender);
            }
            return false;
        }

        private bool ReceiveGameData(PacketReader packetReader, NetworkGamer sender)
        {
            // After the category comes a GameCommand. If ReceiveCommand does not handle that
            // command on its own, a PacketType and its payload follow; a command handled here ends
            // the read before the PacketType.
            var command = (GameCommand)packetReader.ReadInt32();            
            if (ReceiveCommand(command) == true)
            {
                return true;
            }

            var type = (PacketType)packetReader.ReadInt32();
            switch (type)
            {
            case PacketType.ItemsConfiguration:
                // The payload is read whatever the command is, which keeps the reader aligned. It
                // is applied only when the command matches the payload type; a mismatched pair is
                // consumed, ignored and still returns true.
                var itemsConfiguration = PacketSerializer.ReadItemsConfiguration(packetReader);
                if (command == GameCommand.SetItemsConfiguration)
                {
                    SetItemsConfiguration(itemsConfiguration);

                }
                break;
            case PacketType.Layout:
                // Layout payloads are applied without any check on the command.
                BilliardGame.Instance.ReadLayout(packetReader);
                break;
            case PacketType.RuleTurnStatus:
                var ruleTurnStatus = PacketSerializer.ReadRuleTurnStatus(packetReader);
                if (command == GameCommand.SetRuleTurnStatus)
                {
                    SetRuleTurnStatus(ruleTurnStatus);
                }
                break;
            case PacketType.LayoutBall:
                // An unknown ball ID returns false before that ball's data is read.
                var ballId = (ProxyID)packetReader.ReadInt32();
                BilliardBall layoutBall;
                if (Balls.TryGetValue(ballId, out layoutBall) == false)
                {
                    return false;
                }

                layoutBall.Read(packetReader);
                break;
            case PacketType.Profile:
                var profile = PacketSerializer.ReadProfile(packetReader);
                if (command == GameCommand.SetNetworkPlayerProfile)
                {
                    SetNetworkPlayerProfile(profile);
                }
                break;
            default:
                // An unrecognized payload type returns false.
                return false;
            }

            return true;
        }

        private bool ReceivePlayerData(PacketReader packetReader, NetworkGamer sender)
        {
            // Gamer ID 0 is rejected. Otherwise the sender's ID, cast to a byte, selects the
            // player that the payload is applied to.
            if (sender.Id == 0)
            {
                return false;
            }

            var player = GetPlayerByID((byte)sender.Id);
            if (player == null)
            {
                return false;
            }

            // Same layout as game packets: a PlayerCommand that ReceiveCommand may consume using
            // the player's ID, otherwise a PacketType followed by its payload.
            var command = (PlayerCommand)packetReader.ReadInt32();
            if (ReceiveCommand(command, player.ID) == true)
            {
                return true;
            }
            
            var type = (PacketType)packetReader.ReadInt32();
            switch (type)
            {
            case PacketType.CueCoord:
                var cueCoord = PacketSerializer.ReadCueCoord(packetReader);
                if (command == PlayerCommand.SetCueCoord)
                {
                    // The received value is stored as both the live cue coordinate and the shot
                    // cue coordinate.
                    player.CueCoord = cueCoord;
                    player.ShotCueCoord = cueCoord;
                }
                break;
            case PacketType.Shot:
                var shot = PacketSerializer.ReadShot(packetReader);
                if (command == PlayerCommand.SetShot)
                {
                    player.Shot = shot;
                }
                break;
            case PacketType.Profile:
                var profile = PacketSerializer.ReadProfile(packetReader);
                if (command == PlayerCommand.SetProfile)
                {
                    player.Profile = profile;
                }
                break;
            case PacketType.PlayerResult:
                var playerResult = PacketSerializer.ReadPlayerResult(packetReader);
                if (command == PlayerCommand.SetResult)
                {
                    player.Result = playerResult;
                }
                break;
            case PacketType.ZoomFactor:
                // The zoom factor is read as a raw single, with no serializer helper.
                var zoomFactor = packetReader.ReadSingle();
                if (command == PlayerCommand.SetZoomFactor)
                {
                    player.ZoomFactor = zoomFactor;
                }
                break;
            default:
                return false;
            }
            
            return true;
        }
        
        private void InitializeGraphics()
        {
            IsMouseVisible = true;

            Graphics.IsFullScreen = false;
            Graphics.PreferredBackBufferWidth = displayWidth;
            Graphics.PreferredBackBufferHeight = displayHeight;
            Graphics.PreferMultiSampling = true;
            // ApplyChanges must run before the viewport is read, so the aspect ratio reflects the
            // new back buffer; for example, 1280 by 720 gives 1280 / 720 ≈ 1.78.
            Graphics.ApplyChanges();

            Window.Title = "Billiards Game";
            Window.AllowUserResizing = true;

            float aspectRatio = (float)Graphics.GraphicsDevice.Viewport.Width /
                Graphics.GraphicsDevice.Viewport.Height;
            // Uses a 45 degree vertical field of view, with the near plane at 1 and the far plane
            // at 10000 in world units.
            projection = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45.0f), aspectRatio, 1.0f, 10000.0f);

            InitializeNeoforceControls();

            cameraController = new CameraController();

            // The orbit centre sits on the Y axis at Proxy.Bed.D. The starting offset is the table
            // view's ZoomOut vector.
            Vector3 zoomOutVector = this.Proxy.View.ZoomOut;
            Vector3 zoomOutCenter = new Vector3(0, this.Proxy.Bed.D, 0);
            orbitCameraController = new OrbitCameraController(zoomOutVector, zoomOutCenter, 0.1f);

            pathDrawer = new PathDrawer(Graphics.GraphicsDevice);
        }

        private void InitializeInput()
        {
            // Clears the current and previous button masks for all four pads, so both start with
            // no button flags set; default(Buttons) has no flags.
            for (var index = PlayerIndex.One; index <= PlayerIndex.Four; ++index)
            {
                buttonStates[index] = default(Buttons);
                lastButtonStates[index] = default(Buttons);
            }
        }

        /// <summary>
        /// When a signed-in pad connects, an open options menu is closed by toggling it. If the
        /// menu is already hidden, nothing changes.
        /// </summary>
        private void Controller_Connected(object sender, Billiards.Components.PlayerEventArg e)
        {
            if (CheckGamerSignedIn(e.PlayerIndex) == true)
            {
                if (uiMenuTable[Menu.Options].Visible == true)
                {
                    ToggleOptions();
                }
            }
        }

        /// <summary>
        /// Mirror of Controller_Connected: when a signed-in pad disconnects, the options menu is
        /// opened if it is hidden.
        /// </summary>
        private void Controller_Disconnected(object sender, Billiards.Components.PlayerEventArg e)
        {
            if (CheckGamerSignedIn(e.PlayerIndex) == true)
            {
                if (uiMenuTable[Menu.Options].Visible == false)
                {
                    ToggleOptions();
                }
            }
        }
        
        /// <summary>
        /// Rebuilds the two player slots from the game configuration; the indices are 0 and 1,
        /// because PlayerIndex.Two minus PlayerIndex.One is 1. For each slot a network gamer ID
        /// above zero wins, then a local gamer ID, and otherwise the slot becomes a computer
        /// player.
        /// </summary>
        private void CreatePlayers(string defaultGamertag)
        {
            players.Clear();
            for (var playerIndex = 0; playerIndex <= (int)PlayerIndex.Two - (int)PlayerIndex.One; ++playerIndex)
            {
                string gamertag = string.Empty;
                if (this.GameConfiguration.NetworkGamerIDs[playerIndex] > 0)
                {
                    // A network slot cannot also be local, so its local gamer ID is cleared. The
                    // network player is built and logged with an empty gamertag.
                    this.GameConfiguration.LocalGamerIDs[playerIndex] = 0;
                    Program.WriteLine("Creating player " + playerIndex + " as BilliardNetworkPlayer (" + gamertag + ").");
                    players.Add((PlayerIndex)playerIndex, 
                            new BilliardNetworkPlayer(this, this.GameConfiguration.NetworkGamerIDs[playerIndex], 
                            gamertag, (PlayerIndex)playerIndex));
                }
                else if (this.GameConfiguration.LocalGamerIDs[playerIndex] > 0)
                {
                    // Only a local player on the configured host index marks this instance as
                    // host; IsHost is not reset to false here.
                    if (playerIndex == (int)gameConfigurationField.HostPlayerIndex)
                    {
                        IsHost = true;
                    }

                    gamertag = ActiveGamertag;
                    Program.WriteLine("Creating player " + playerIndex + " as BilliardHumanPlayer (" + gamertag + ").");
                    players.Add((PlayerIndex)playerIndex, 
                            new BilliardHumanPlayer(this, this.GameConfiguration.LocalGamerIDs[playerIndex], 
                            gamertag, (PlayerIndex)playerIndex, (PlayerIndex)this.GameConfiguration.ControllerIDs[playerIndex]));
                }
                else
                {
                    // The log line is written before the gamertag is set, so computer players are
                    // logged with an empty name.
                    Program.WriteLine("Creating player " + playerIndex + " as BilliardComputerPlayer (" + gamertag + ").");
                    gamertag = EnumStrings.PlayerType[(int)PlayerType.Computer];
                    players.Add((PlayerIndex)playerIndex, 
                            new BilliardComputerPlayer(this, gamertag, (PlayerIndex)playerIndex, this.GameConfiguration.Difficulty));
                    // With a default gamertag, the computer player keeps the computer label it was
                    // built with but loads the profile stored under that gamertag.
                    if (string.IsNullOrEmpty(defaultGamertag) == false)
                    {
                        gamertag = defaultGamertag;
                        players[(PlayerIndex)playerIndex].Profile = LoadProfile(gamertag);
                    }
                }

                // Every player shares the proxy of the currently selected table size.
                players[(PlayerIndex)playerIndex].Proxy = this.Proxy;
            }

            // Clears the last pocketed ball and hides all four result images, so a new match
            // starts with no winner shown.
            BallPocketed = ProxyID.None;
            uiPlayer1WonImage.Visible = false;
            uiPlayer2WonImage.Visible = false;
            uiYouWonImage.Visible = false;
            uiYouLostImage.Visible = false;
        }

        /// <summary>
        /// Returns null when there is no turn player. Otherwise it returns the signed-in gamer at
        /// the turn player index, so that index also serves as an index into the signed-in gamer
        /// list.
        /// </summary>
        private Gamer GetTurnGamer()
        {
            var turnPlayer = GetTurnPlayer();
            if (turnPlayer == null)
            {
                return null;
            }

            return Gamer.SignedInGamers[this.RuleTurnStatus.TurnPlayerIndex];
        }

        /// <summary>
        /// Returns true when the cue ball's current spot is not allowed for ball-in-hand placement,
        /// either because it lies outside the allowed zone or because it is too close to another
        /// visible ball. PositionWhiteball moves the ball first and then calls this to decide
        /// whether to undo the move.
        /// </summary>
        private bool DetectFreeBallCollision(float radius, Rectangle boundary, MatchStateType state)
        {
            // restrict the free-placement zone to the area in front of the rack.
            Vector3 whiteCenter = Balls[ProxyID.WhiteBall].Body.Position;
            Rectangle freeBoundary = boundary;
            // The zone is narrowed during a break, and also in yellow-and-red games when the visit
            // player is the turn player.
            if (state == MatchStateType.Break ||
                (this.ItemsConfiguration.BallType == BallType.YellowAndRed && 
                this.RuleTurnStatus.VisitPlayer ==
                this.RuleTurnStatus.TurnPlayerIndex))
            {
                // The zone ends just past the cue ball's spot, so the ball can be moved along the
                // head string from the spot (the centre is truncated to whole units below).
                int offset = (int)this.Proxy.Ball[0].Center.X - boundary.Left + 1;
                // Example: with boundary.Left = -100 and a spot X of -50.7, the offset is -50 +
                // 100 + 1 = 51. The zone then covers X from -100 up to -50 inclusive, while its
                // top and height stay unchanged.
                freeBoundary = new Rectangle(
                    boundary.Left, boundary.Top, offset, boundary.Height);
            }

            // The test uses the ball's X and Z, each truncated toward zero, as a 2D point.
            // Rectangle.Contains includes the left and top edges but excludes the right and bottom
            // edges.
            Point centerPoint = new Point((int)whiteCenter.X, (int)whiteCenter.Z);
            if (freeBoundary.Contains(centerPoint) == false)
            {
                return true;
            }

            // Any visible ball closer than 2.1 radii, centre to centre, blocks the spot. Squared
            // lengths are compared, which avoids a square root; with radius 1 the limit is 2.1
            // squared = 4.41. Because 2.1 is more than the touching distance of 2 radii, a small
            // gap is required.
            foreach (BilliardBall ball in Balls.Values)
            {
                if (ball.Visible == true && ball.ID != ProxyID.WhiteBall)
                {
                    float length = 2.1f * radius;
                    length *= length;
                    Vector3 delta = whiteCenter - ball.Body.Position;
                    if (delta.LengthSquared() < length)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Balls keyed by proxy ID. The layout methods index every ID from WhiteBall to Ball15, so
        /// each of those must be present.
        /// </summary>
        public Dictionary<ProxyID, BilliardBall> Balls
        {
            get { return balls; }
        }

        public Matrix Projection
        {
            get { return projection; }
        }

        public Matrix View
        {
            get { return view; }
        }

        /// <summary>
        /// Counts the set bits in the turn status bitset, and a null bitset counts as zero; for
        /// example, bits true, false, true give 2.
        /// </summary>
        public int PottedBallCount
        {
            get
            {
                int pottedBallCount = 0;
                if (this.RuleTurnStatus.PottedBallBitset == null)
                {
                    return pottedBallCount;
                }

                foreach (bool pottedBallBit in this.RuleTurnStatus.PottedBallBitset)
                {
                    if (pottedBallBit == true)
                    {
                        ++pottedBallCount;
                    }
                }

                return pottedBallCount;
            }
        }
        #endregion

        #region Methods: Layout
        /// <summary>
        /// Reads every ball from WhiteBall to Ball15 in enum order, the same order WriteLayout
        /// uses, so both sides must hold the same set of balls. It then updates the physics system
        /// with a zero argument and refreshes the turn player's hint for the new layout.
        /// </summary>
        internal void ReadLayout(PacketReader reader)
        {
            for (ProxyID ballID = ProxyID.WhiteBall; ballID <= ProxyID.Ball15; ++ballID)
            {
                Balls[ballID].Read(reader);
            }

            physicsSystem.Update(0);
            var player = GetTurnPlayer();
            player.UpdateHint();
        }

        internal void WriteLayout(PacketWriter writer)
        {
            for (ProxyID ballID = ProxyID.WhiteBall; ballID <= ProxyID.Ball15; ++ballID)
            {
                Balls[ballID].Write(writer);
            }
        }

        /// <summary>
        /// Moves the cue ball by moveX and moveY along directions in the table plane. It acts only
        /// during a break or after a foul, and a move of zero on both axes is ignored.
        /// </summary>
        public void PositionWhiteball(Camera camera, float moveX, float moveY)
        {
            if (this.RuleTurnStatus.MatchState != MatchStateType.Break &&
                this.RuleTurnStatus.Status != MatchStatusType.Foul)
            {
                return;
            }

            if (moveX == 0 && moveY == 0)
            {
                return;
            }

            var cameraPosition = camera.Position;
            var cameraTarget = camera.Target;

            var viewDirection = cameraTarget - cameraPosition;
            var moveXDirection = Vector3.UnitX;
            var moveYDirection = Vector3.Forward;
            // In top view the input maps onto fixed world axes: X, and Forward, which is -Z in
            // XNA. Otherwise the axes follow the camera: right is view × up and forward is the
            // view direction. Both are flattened to the table plane and normalized, so the step
            // length does not depend on camera pitch.
            if (TopView == false)
            {
                moveXDirection = Vector3.Cross(viewDirection, Vector3.Up);
                moveXDirection.Y = 0;
                moveXDirection.Normalize();
                moveYDirection = viewDirection;
                moveYDirection.Y = 0;
                moveYDirection.Normalize();
            }

            Vector3 displacement = Vector3.Zero;
            displacement += moveXDirection * moveX;
            displacement += moveYDirection * moveY;

            // The move is applied first and then tested. A spot that fails the check is undone, so
            // this method leaves the ball only on spots that pass DetectFreeBallCollision.
            BEPUphysics.Entities.Prefabs.Sphere whiteSphere = Balls[ProxyID.WhiteBall].Body;
            whiteSphere.Position += displacement;

            if (DetectFreeBallCollision(this.Proxy.SimParams.BallRadius, bedBoundary, this.RuleTurnStatus.MatchState) == true)
            {
                whiteSphere.Position -= displacement;
                physicsSystem.Update(0);
                return;
            };

            // Only an accepted move refreshes the turn player's hint; a rejected move still
            // updates physics.
            physicsSystem.Update(0);
            var player = GetTurnPlayer();
            player.UpdateHint();
        }

        /// <summary>
        /// Switches the models, the proxy and the play boundaries to the configured table size. The
        /// physical cushions and pockets are rebuilt only when init is true.
        /// </summary>
        public void SelectTableSize(bool init)
        {
            bedModel = bedModels[this.ItemsConfiguration.TableSize];
            diamondsModel = diamondModels[this.ItemsConfiguration.TableSize];
            tableModel = tableModels[this.ItemsConfiguration.TableSize];
            proxyField = proxies[this.ItemsConfiguration.TableSize];
            // The bed boundary is the area inside the cushions, pulled in by twice the cushion
            // radius. Its edges come from cushion 5's end X (left), cushion 4's end Z (top),
            // cushion 2's begin X (right) and cushion 0's begin Z (bottom), each truncated to int.
            float spread = 2.0f * proxyField.SimParams.CushionRadius;
            int left = (int)(proxyField.Cushion[5].End.X + spread);
            int top = (int)(proxyField.Cushion[4].End.Z + spread);
            int right = (int)(proxyField.Cushion[2].Begin.X - spread);
            int bottom = (int)(proxyField.Cushion[0].Begin.Z - spread);
            bedBoundary = new Rectangle(left, top, right - left, bottom - top);
            // The table boundary grows the bed boundary by four spreads on every side. For
            // example, a cushion radius of 1.5 gives a spread of 3, so each side grows by 12 units
            // and the width and height each grow by 24.
            tableBoundary = bedBoundary;
            tableBoundary.Inflate(4 * (int)spread, 4 * (int)spread);

            if (init == false)
            {
                return;
            }

            // initialize cushions of physics engine
            for (int i = 0; i < Proxy.Cushion.Length; ++i)
            {
                // Each cushion capsule is centred on the midpoint of its segment and given the
                // segment's full length.
                Capsule capsule = Proxy.Cushion[i];
                Vector3 direction = capsule.End - capsule.Begin;
                BEPUphysics.Entities.Prefabs.Capsule physicalCushion = physicalCushions[i];
                physicalCushion.Position = capsule.Begin + 0.5f * direction;
                physicalCushion.Length = direction.Length();
                physicalCushion.Radius = Proxy.SimParams.CushionRadius;
                // Rotating 90 degrees about up × direction turns the up axis onto the segment.
                // This aligns the BEPUphysics capsule, whose length runs along its local Y axis,
                // with the cushion.
                direction.Normalize();
                Vector3 axis = Vector3.Cross(Vector3.Up, direction);
                axis.Normalize();
                physicalCushion.Orientation = Quaternion.CreateFromAxisAngle(axis, MathHelper.PiOver2);
            }

            // initialize pockets of physics engine
            for (int i = 0; i < Proxy.Pocket.Length; ++i)
            {
                // Pocket spheres copy the proxy's centres and radii, and the physical arrays are
                // indexed by the same positions as the proxy arrays.
                Sphere pocket = Proxy.Pocket[i];
                BEPUphysics.Entities.Prefabs.Sphere physicalPocket = physicalPockets[i];
                physicalPocket.Position = pocket.Center;
                physicalPocket.Radius = pocket.Radius;
            }
        }
        #endregion

        #region Methods: Sound/Music
        /// <summary>
        /// Plays the music for the given state on the first MusicComponent in Components. StopMusic
        /// and PlaySound use the same lookup, and all three do nothing when no such component
        /// exists.
        /// </summary>
        public void PlayMusic(BilliardState state)
        {
            var musicComponent = Components
                .OfType<MusicComponent>()
                .FirstOrDefault();
            if (musicComponent == null)
            {
                return;
            }

            musicComponent.Play(state);
        }

        public void StopMusic()
        {
            var musicComponent = Components
                .OfType<MusicComponent>()
                .FirstOrDefault();
            if (musicComponent == null)
            {
                return;
            }

            musicComponent.Stop();
        }

        public void PlaySound(SoundType type, float volume)
        {
            var soundComponent = Components
                .OfType<SoundComponent>()
                .FirstOrDefault();
            if (soundComponent == null)
            {
                return;
            }

            soundComponent.Play(type, volume);
        }
        #endregion

        #region Methods: State
        public BilliardState State
        {
            get { return state; }
        }

        /// <summary>
        /// Registers the entry, event and exit handlers for all nine states, then enters
        /// TitleState. The tables must be filled first, because TransitToState looks its handlers
        /// up in them.
        /// </summary>
        public void InitializeState()
        {
            stateEntryTable[BilliardState.TitleState] = new Transition(HandleEntryInTitleState);
            stateTable[BilliardState.TitleState] = new StateOp(HandleEventInTitleState);
            stateExitTable[BilliardState.TitleState] = new Transition(HandleExitInTitleState);

            stateEntryTable[BilliardState.LobbyState] = new Transition(HandleEntryInLobbyState);
            stateTable[BilliardState.LobbyState] = new StateOp(HandleEventInLobbyState);
            stateExitTable[BilliardState.LobbyState] = new Transition(HandleExitInLobbyState);

            stateEntryTable[BilliardState.GameState] = new Transition(HandleEntryInGameState);
            stateTable[BilliardState.GameState] = new StateOp(HandleEventInGameState);
            stateExitTable[BilliardState.GameState] = new Transition(HandleExitInGameState);
            
            stateEntryTable[BilliardState.PlayState] = new Transition(HandleEntryInPlayState);
            stateTable[BilliardState.PlayState] = new StateOp(HandleEventInPlayState);
            stateExitTable[BilliardState.PlayState] = new Transition(HandleExitInPlayState);
                
            stateEntryTable[BilliardState.AimState] = new Transition(HandleEntryInAimState);
            stateTable[BilliardState.AimState] = new StateOp(HandleEventInAimState);
            stateExitTable[BilliardState.AimState] = new Transition(HandleExitInAimState);

            stateEntryTable[BilliardState.BreakState] = new Transition(HandleEntryInBreakState);
            stateTable[BilliardState.BreakState] = new StateOp(HandleEventInBreakState);
            stateExitTable[BilliardState.BreakState] = new Transition(HandleExitInBreakState);

            stateEntryTable[BilliardState.TurnState] = new Transition(HandleEntryInTurnState);
            stateTable[BilliardState.TurnState] = new StateOp(HandleEventInTurnState);
            stateExitTable[BilliardState.TurnState] = new Transition(HandleExitInTurnState);

            stateEntryTable[BilliardState.PlaybackState] = new Transition(HandleEntryInPlaybackState);
            stateTable[BilliardState.PlaybackState] = new StateOp(HandleEventInPlaybackState);
            stateExitTable[BilliardState.PlaybackState] = new Transition(HandleExitInPlaybackState);

            stateEntryTable[BilliardState.EndState] = new Transition(HandleEntryInEndState);
            stateTable[BilliardState.EndState] = new StateOp(HandleEventInEndState);
            stateExitTable[BilliardState.EndState] = new Transition(HandleExitInEndState);

            TransitToState(BilliardState.TitleState);
        }

        /// <summary>
        /// Clears all handler tables and resets the state to TopState. Afterwards DispatchEvent
        /// finds no handler and returns without calling anything.
        /// </summary>
        public void FinalizeState()
        {
            stateTable.Clear();
            stateEntryTable.Clear();
            stateExitTable.Clear();
            state = BilliardState.TopState;
        }

        /// <summary>
        /// Finds the parent of a state. Starting at index 1, the first stateLevel entry greater
        /// than the ID gives the state's level, and the ID modulo the entry before it is the
        /// parent. If stateLevel were 16 and 256, ID 35 is below 256, so its parent is 35 % 16 = 3.
        /// An ID at or above every entry maps to TopState.
        /// </summary>
        public BilliardState GetSuperState(BilliardState stateId)
        {
            for (uint level = 1; level < stateLevel.Length; ++level)
            {
                if ((uint)stateId < (uint)stateLevel[level])
                {
                    uint module = (uint)stateLevel[level - 1];
                    uint superStateId = (uint)stateId % module;
                    return (BilliardState)superStateId;
                }
            }
            return BilliardState.TopState;
        }

        /// <summary>
        /// Sends an event to the current state's handler, then to each ancestor that has a handler,
        /// skipping those that have none, until TopState is reached. Every handler in the chain
        /// sees the event, and none can stop it from bubbling.
        /// </summary>
        public void DispatchEvent(MessageEventArgs e)
        {
            var localState = state;
            // If the current state has no handler, nothing is called at all.
            while (stateTable.ContainsKey(localState))
            {
                stateTable[localState](e);

                localState = GetSuperState(localState);
                while (!stateTable.ContainsKey(localState) &&
                    localState != BilliardState.TopState)
                {
                    localState = GetSuperState(localState);
                }

                if (localState == BilliardState.TopState)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Changes state hierarchically. Exit handlers run from the current state upward, then
        /// entry handlers run from the outermost new ancestor down to the target. The new state is
        /// stored only after all handlers have run, so the handlers still see the old state.
        /// </summary>
        public void TransitToState(BilliardState target)
        {
            if (state == target)
            {
                return;
            }            
            
            // A target whose bits are all contained in the current state is that state's ancestor,
            // so the machine is already in it and no handler runs.
            if ((state & target) == target && state != BilliardState.TopState)
            {
                return;
            }

            var target2 = target;
            var state2 = state;
            uint source_level = 0;
            uint target_level = 0;
            uint notify_level = 0;
            // A state's level is the index of the first stateLevel entry above its ID, as in
            // GetSuperState.
            for (var level = (uint)0; level < stateLevel.Length; level++)
            {
                if ((int)target2 < (int)stateLevel[level])
                {
                    target_level = level;
                    break;
                }
            }
            for (var level = (uint)0; level < stateLevel.Length; level++)
            {
                if ((int)state2 < (int)stateLevel[level])
                {
                    source_level = level;
                    break;
                }
            }

            // Both chains climb only to one level below the shallower of the two states. The
            // ancestors reached there are compared afterwards.
            notify_level = Math.Min(source_level, target_level) - 1;
            
            // Exit handlers are chained into one multicast delegate, which calls them in the order
            // they were added, innermost first.
            Transition transition = null;
            for (var level = source_level; level > notify_level; level--)
            {
                if (stateExitTable.ContainsKey(state2) && stateExitTable[state2] != null)
                {
                    transition += stateExitTable[state2];
                }

                var module = (uint)stateLevel[level - 1];
                var superStateID = (uint)state2 % module;
                state2 = (BilliardState)superStateID;
            }

            // Entry handlers are found innermost first and pushed onto a stack, so popping yields
            // them outermost first.
            var transitionList = new Stack<Transition>();
            for (var level = target_level; level > notify_level; level--)
            {
                if (stateEntryTable.ContainsKey(target2) && stateEntryTable[target2] != null)
                {
                    transitionList.Push(stateEntryTable[target2]);
                }

                var module = (uint)stateLevel[level - 1];
                var superStateID = (uint)target2 % module;
                target2 = (BilliardState)superStateID;
            }

            // if initial state is equal to final, only transition down to the up-notify-level is performed.
            if (state2 != target2)
            {
                // Example for two states on level 2: the loops add the source's exit and the
                // target's entry, each climbing to its parent. If the parents differ, the final
                // order becomes exit source, exit source parent, enter target parent, enter
                // target.
                if (stateExitTable.ContainsKey(state2) && stateExitTable[state2] != null)
                {
                    transition += stateExitTable[state2];
                }

                if (stateEntryTable.ContainsKey(target2) && stateEntryTable[target2] != null)
                {
                    transitionList.Push(stateEntryTable[target2]);
                }
            }

            // Appending the popped entries after the exits produces one delegate that runs every
            // exit before any entry.
            while (transitionList.Count > 0)
            {
                transition += transitionList.Pop();
            }

            // transition stays null when no handler applies, such as when states have no table
            // entries.
            if (transition != null)
            {
                transition();
            }

            state = target;
        }

        /// <summary>
        /// Bitwise containment check. It is true for the current state and for any state whose bits
        /// it contains, which under the numbering scheme covers its ancestors.
        /// </summary>
        public bool IsInState(BilliardState value)
        {
            return (state & value) == value;
        }

        /// <summary>
        /// Restarts the title animation fading in and clears its Tag so that
        /// HandleEventInTitleState advances it. It also stops vibration on all four pads and hides
        /// any text.
        /// </summary>
        public void HandleEntryInTitleState()
        {
            Program.WriteLine();

            var animatable = uiTitleImage.Tag as Animatable;
            animatable.State = AnimationState.In;
            animatable.Tag = false;
            uiTitleImage.Visible = true;

            for (var index = PlayerIndex.One; index <= PlayerIndex.Four; ++index)
            {
                GamePad.SetVibration(index, 0, 0);
            }

            HideText();
        }

        public void HandleEventInTitleState(MessageEventArgs e)
        {
            if (e.ID == Message.UPDATE)
            {
                // Tag acts as a hold flag: the animation advances only while Tag is false.
                // Detecting a signed-in controller sets it false again.
                var animatable = uiTitleImage.Tag as Animatable;
                if ((bool)animatable.Tag == false)
                {
                    animatable.Update(timeStep);
                }

                // The animation's W component drives opacity; for example, 0.5 gives an alpha of
                // 127 after truncation.
                uiTitleImage.Alpha = (byte)(255 * animatable.GetVector4Value().W);
                // Once the animation is idle, the title image is hidden; until then the method
                // returns early.
                if (animatable.State == AnimationState.Idle)
                {
                    uiTitleImage.Visible = false;
                }
                else
                {
                    return;
                }
            }
            else if (e.ID == Message.DETECT_CONTROLLER)
            {
                if (CheckGamerSignedIn((PlayerIndex)e.Param2) == true)
                {
                    var animatable = uiTitleImage.Tag as Animatable;
                    animatable.Tag = false;
                }
            }
            else if (e.ID == Message.CLIENT_SIGNED_IN)
            {
                // The signed-in client's index in Param1 becomes the active input player for the
                // controls.
                Manager.Input.ActivePlayer = (PlayerIndex)e.Param1;
            }
        }

        public void HandleExitInTitleState()
        {
            Program.WriteLine();
        }

        /// <summary>
        /// Entering the lobby leaves any previous session and enables the orbit camera without
        /// centering it. It then shows the common HUD, rebuilds the game for the active gamertag,
        /// and starts the lobby and its music.
        /// </summary>
        public void HandleEntryInLobbyState()
        {
            Program.WriteLine();

            LeaveSession();

            orbitCameraController.Center = false;
            orbitCameraController.Enabled = true;

            uiCommonHud.Visible = true;
            InitializeGame(ActiveGamertag);
            StartLobby();
            PlayMusic(BilliardState.LobbyState);
        }

        public void HandleEventInLobbyState(MessageEventArgs e)
        {
            switch (e.ID)
            {
            case Message.SESSIONS_FOUND:
                {
                    // A found session is joined through the network manager using Param2.
                    var networkManager = NetworkManager.Instance;
                    networkManager.JoinSession(e.Param2);
                }
                return;
            case Message.START_GAME:
                // The state changes to BreakState before the active rule receives START_GAME, so
                // the rule is notified after the break state has been entered.
                TransitToState(BilliardState.BreakState);
                var rule = BilliardRuleEngine.Instance.ActiveRule;
                rule.OnNotify(e);
                return;
            case Message.PRESS_BUTTON:
                // B ends the game only when no menu is open. Otherwise the method breaks out and
                // the event continues to the ancestor handlers.
                if (e.Param1 == (int)Buttons.B && activeMenu == Menu.Off)
                {
                    AbortGame();
                    return;
                }
                break;
            case Message.UPDATE:
                // The orbit camera runs only once a turn player exists, and that player then views
                // through it.
                var player = GetTurnPlayer();
                if (player != null)
                {
                    orbitCameraController.Update(timeStep);
                    player.Camera = orbitCameraController.Camera;
                }
                break;
            }
        }

        public void HandleExitInLobbyState()
        {
            Program.WriteLine();
            // Leaving the lobby stops the orbit camera.
            orbitCameraController.Enabled = false;
        }

        public void HandleEntryInGameState()
        {
            Program.WriteLine();
            uiCommonHud.Visible = false;

            // A computer second player gets placeholder texts in its HUD column.
            if (players[PlayerIndex.Two].PlayerType == PlayerType.Computer)
            {
                var gamerTable = uiGameHud.Tag as Dictionary<GamerLabel, Label>;
                gamerTable[GamerLabel.Tag2].Text =  EnumStrings.PlayerType[(int)PlayerType.Computer];
                gamerTable[GamerLabel.Group2].Text =  "OPEN";
                gamerTable[GamerLabel.Score2].Text =  "SCORE";
                gamerTable[GamerLabel.Level2].Text =  "LEVEL";
                gamerTable[GamerLabel.Token2].Text =  "TOKEN";
            }

            uiGameHud.Visible = true;
        }

        public void HandleEventInGameState(MessageEventArgs e)
        {
            if (e.ID == Message.UPDATE)
            {
                // Each gamer's tag animation advances every frame, and the group label takes the
                // same colour as the tag label.
                var gamerTable = uiGameHud.Tag as Dictionary<GamerLabel, Label>;

                var gamerTagAnimatable1 = gamerTable[GamerLabel.Tag1].Tag as Animatable;
                var gamerTagAnimatable2 = gamerTable[GamerLabel.Tag2].Tag as Animatable;
                gamerTagAnimatable1.Update(timeStep);
                gamerTagAnimatable2.Update(timeStep);

                gamerTable[GamerLabel.Tag1].TextColor = new Color(gamerTagAnimatable1.GetVector4Value());
                gamerTable[GamerLabel.Tag2].TextColor = new Color(gamerTagAnimatable2.GetVector4Value());
                gamerTable[GamerLabel.Group1].TextColor = new Color(gamerTagAnimatable1.GetVector4Value());
                gamerTable[GamerLabel.Group2].TextColor = new Color(gamerTagAnimatable2.GetVector4Value());
            }
            else if (e.ID == Message.CLIENT_SIGNED_OUT)
            {
                // A sign-out during a game returns to the title state.
                TransitToState(BilliardState.TitleState);
            }
        }

        /// <summary>
        /// Resets per-game data: the host flag, the players, the turn status and the view matrix,
        /// so the next game starts from a fresh state.
        /// </summary>
        public void HandleExitInGameState()
        {
            Program.WriteLine();
            uiGameHud.Visible = false;
            this.isHostField = false;
            this.players.Clear();
            this.ruleTurnStatusField = new RuleTurnStatus();
            this.view = Matrix.Identity;
        }

        /// <summary>
        /// Entering play selects the top-view camera for the current table size, hides text and
        /// starts the play music.
        /// </summary>
        public void HandleEntryInPlayState()
        {
            Program.WriteLine();
            cameraController.TopViewCamera = topViews[this.ItemsConfiguration.TableSize];
            HideText();
            PlayMusic(BilliardState.PlayState);
        }
        #endregion
    }
}
