/*
 * Runs the entry, event and exit handlers for the play, aim, break, turn, playback and end states
 * of the billiard state machine, and builds and draws the shot controls and several menu windows.
 * State changes go through TransitToState: aiming ends in the playback state on a SHOT message or
 * when the multiplayer countdown runs out. The break and turn entry handlers prepare the turn
 * player's shot and then assign it to every player. During aiming, PreDrawShotControl renders the
 * pitch preview into a render target that DrawShotControl then puts on screen, and
 * UpdateShotControls maps the shot's values onto the widgets. InitializeNeoforceControls creates
 * the controls first and then applies UI.xml to them by position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BEPUphysics.Collidables;
using TomShane.Neoforce.Controls;

namespace Billiards
{
    /// <summary>
    /// This is main Billiard Game class.
    /// </summary>
    public partial class BilliardGame : Application, IGame, INotifiable
    {
        /// <summary>
        /// Handles events for the play state as a whole, alongside whichever inner state is active.
        /// </summary>
        public void HandleEventInPlayState(MessageEventArgs e)
        {
            Player player = GetTurnPlayer();

            switch (e.ID)
            {
                // Leaving mid-game marks the game as not completed before going back to the lobby.
                case Message.QUIT:
                    gameCompleted = false;
                    TransitToState(BilliardState.LobbyState);
                    break;
                case Message.UPDATE:
                    // Opens the options menu as soon as the game window loses focus, so play is
                    // not left running unattended.
                    if (!this.IsActive && !uiMenuTable[Menu.Options].Visible)
                    {
                        uiMenuTable[Menu.Options].Visible = true;
                    }

                    // A local turn player updates itself; for a network turn, the first network
                    // player found in the player table is updated in its place.
                    if (player.PlayerType != PlayerType.Network)
                    {
                        player.Update(timeStep);
                    }
                    else
                    {
                        player = players.Values.OfType<BilliardNetworkPlayer>().FirstOrDefault();
                        if (player != null) player.Update(timeStep);
                    }

                    cameraController.Update(timeStep);

                    // Every ball gets a frame update, whichever player's turn it is.
                    foreach (KeyValuePair<ProxyID, BilliardBall> ball in balls)
                    {
                        ball.Value.Update(timeStep);
                    }
                    break;
                case Message.SESSIONS_FOUND:
                    ShowText(FontSize.Heading3, "START MULTIPLAYER", "");
                    break;
                case Message.PRESS_BUTTON:
                    // Param1 carries the pressed button; Start and Back both open or close the
                    // options menu.
                    Buttons buttons = (Buttons) e.Param1;

                    if (buttons == Buttons.Start || buttons == Buttons.Back)
                        ToggleOptions();
                    break;
                case Message.REQUEST_CHANGE_TURN:
                    break;
                default:
                    break;
            }
        }

        public void HandleExitInPlayState()
        {
            Program.WriteLine();
            StopMusic();
        }

        /// <summary>
        /// Only a human turn player gets the shot controls and gamer tag focus; for any other
        /// player type the controls are hidden.
        /// </summary>
        public void HandleEntryInAimState()
        {
            Program.WriteLine();

            Player player = GetTurnPlayer();
            if( player.PlayerType == PlayerType.Human)
            {
                ChangeGamerTagFocus();
                RaisePropertyChanged(GameDataType.RuleTurnStatus);

                ShowShotControls();
            }
            else
            {
                HideShotControls();
            }

            PlaySound(SoundType.Chalking, 0.5f);

            // Requests a layout sync on every entry into aiming, whatever the player type.
            RequestSync(GameDataType.Layout);

            // The countdown is used only in multiplayer, and it is reset to the full aim duration
            // on each entry.
            if (Multiplayer)
            {
                uiCountDownBar.Visible = true;
                aimTimeLeft = aimDuration.TotalSeconds;
            }
            else
            {
                uiCountDownBar.Visible = false;
            }
        }

        public void HandleEventInAimState(MessageEventArgs e)
        {
            // While paused, every aim event is dropped, UPDATE included, so the countdown does not
            // advance.
            if (this.IsPaused) return;

            Player player = GetTurnPlayer();
            BilliardHumanPlayer humanplayer;
            Animatable tag;

            switch (e.ID)
            {
                case Message.SHOOT:
                    player.Shoot();
                    break;

                case Message.SHOT:
                    TransitToState(BilliardState.PlaybackState);
                    break;

                // The right trigger shoots only when it is newly pressed on the turn player's own
                // controller; non-human players ignore button presses here.
                case Message.PRESS_BUTTON:
                    if (player is BilliardHumanPlayer)
                    {
                        humanplayer = player as BilliardHumanPlayer;

                        if (IsButtonJustDown(Buttons.RightTrigger, humanplayer.ControllerIndex))
                        {
                            player.Shoot();
                        }
                    }
                    break;

                // When the cue animation ends, the player is notified, the help menu is shown once
                // on the first run (single player only), and the cue stick goes back to idle.
                case Message.END_OF_ANIMATION:
                    player.OnNotify(Message.END_OF_ANIMATION, 0, 0);

                    if (firstRun)
                    {
                        if (!Multiplayer)
                        {
                            uiMenuTable[Menu.Help].Visible = true;
                        }
                        firstRun = false;
                    }

                    tag = cuestickModel.Tag as Animatable;
                    tag.State = AnimationState.Idle;
                    break;

                case Message.UPDATE:
                    player.UpdateHint();

                    if (Multiplayer)
                    {
                        // Fills the bar by whole seconds left. Example: with a 30 s duration
                        // (Range 30) and 12.7 s left, floor gives 12 and 30 * 12 / 30 gives 12;
                        // the time is then reduced by the frame's elapsed seconds.
                        uiCountDownBar.Value = (int) Math.Floor(uiCountDownBar.Range * (Math.Floor(aimTimeLeft)/aimDuration.TotalSeconds));
                        aimTimeLeft -= timeStep.ElapsedGameTime.TotalSeconds;

                        // aimTimeLeft keeps falling below zero, so this fires once a further full
                        // duration has passed after the countdown reached zero.
                        if (aimTimeLeft < -aimDuration.TotalSeconds)
                        {
                            // back to lobby if no shot within 2x aim duration
                            TransitToState(BilliardState.LobbyState);
                        }

                        // Only a human turn player is moved to playback when the time runs out;
                        // other player types are not forced here.
                        if (aimTimeLeft < 0 && player.PlayerType == PlayerType.Human)
                        {
                            // auto shot
                            TransitToState(BilliardState.PlaybackState);
                        }
                    }
                    break;
            }
        }

        public void HandleExitInAimState()
        {
            Program.WriteLine();

            // Controls and text are hidden on every exit, whether the aim ended in a shot, a
            // timeout or a return to the lobby.
            HideShotControls();
            HideText();
        }

        public void HandleEntryInBreakState()
        {
            Program.WriteLine();

            // Every ball in the proxy is put back on its spot before the break.
            foreach (Sphere sphere in Proxy.Ball)
            {
                RespotBall(sphere.ID);
            }

            // The break shot starts at the maximum strength allowed by the simulation parameters,
            // and that shot is assigned to every player.
            Shot shot = GetTurnPlayer().Shot;
            shot.Strength = Proxy.SimParams.StrengthRange.Maximum;
            foreach (Player player in players.Values)
            {
                player.Shot = shot;
            }

            ChangeView();
        }

        public void HandleEventInBreakState(MessageEventArgs e)
        {
        }

        public void HandleExitInBreakState()
        {
            Program.WriteLine();
        }

        public void HandleEntryInTurnState()
        {
            Program.WriteLine();

            // Each new turn starts from the default strength with no spin and zero pitch, so
            // settings from the previous shot do not carry over.
            Shot shot = GetTurnPlayer().Shot;
            shot.Strength = Proxy.SimParams.DefaultStrength;
            shot.HorizontalSpin = 0;
            shot.VerticalSpin = 0;
            shot.Pitch = 0;

            foreach (Player player in players.Values)
            {
                player.Shot = shot;
            }
        }

        public void HandleEventInTurnState(MessageEventArgs e)
        {
        }

        public void HandleExitInTurnState()
        {
            Program.WriteLine();
        }

        public void HandleEntryInPlaybackState()
        {
            Program.WriteLine();

            // Zooms the camera out and starts its animation before the turn is reset; the numbers
            // passed are forwarded to the camera unchanged.
            cameraController.OnNotify(Message.ZOOM_OUT, 0, 0);
            cameraController.OnNotify(Message.START_ANIMATION, 1, 2000);

            ResetTurn();
        }

        public void HandleEventInPlaybackState(MessageEventArgs e)
        {
            // The active rule sees every playback event before the local switch runs, so rule
            // tracking of pots and turn outcome is not skipped for network turns.
            BilliardRuleEngine.Instance.ActiveRule.OnNotify(e);
 
            Player player = GetTurnPlayer();
            switch (e.ID)
            {
                case Message.UPDATE:
                    // Only the side that owns a non-network turn advances the playback; a network
                    // turn's playback is not advanced here.
                    if (player.PlayerType != PlayerType.Network)
                        UpdatePlayback(timeStep);
                    break;
              
                case Message.POTTING:
                    // For POTTING, Param1 holds the ProxyID of the potted ball, which is hidden
                    // and not removed from the table.
                    balls[(ProxyID)e.Param1].Visible = false;
                    break;
            }
        }

        public void HandleExitInPlaybackState()
        {
            Program.WriteLine();

            cameraController.OnNotify(Message.STOP_ANIMATION, 0, 0);
        }

        public void HandleEntryInEndState()
        {
            Program.WriteLine();

            // The orbit camera is centred and enabled on entry and disabled again on exit, so it
            // only runs in the end state.
            orbitCameraController.Center = true;
            orbitCameraController.Enabled = true;

            uiMenuTable[Menu.Results].Visible = true;

            PlayMusic(BilliardState.EndState);
        }

        public void HandleEventInEndState(MessageEventArgs e)
        {
            switch (e.ID)
            {
                case Message.UPDATE:
                    // Each frame the turn player's camera is replaced with the orbit camera, so
                    // the results view circles the table.
                    orbitCameraController.Update(timeStep);
                    GetTurnPlayer().Camera = orbitCameraController.Camera;
                    break;
            }
        }

        public void HandleExitInEndState()
        {
            Program.WriteLine();

            orbitCameraController.Enabled = false;

            // The results window carries its Animatable in Tag; switching it to Out plays the
            // closing animation instead of hiding the window at once.
            Window window = uiMenuTable[Menu.Results];
            Animatable animatable = window.Tag as Animatable;
            animatable.State = AnimationState.Out;
        }

        private void InitializeShotControls()
        {
            // The spin radii are based on the image sizes of the spin pad and its point.
            uiSpinRadius = base.Content.Load<Texture2D>("Textures\\Screens\\interactive_spin").Width / 2;
            uiSpinPointRadius = base.Content.Load<Texture2D>("Textures\\Screens\\interactive_spin_point").Width / 2;

            // Initialize pitch control

            Rectangle dim = new Rectangle(0, 0, 2 * uiSpinRadius, 2 * uiSpinRadius);
            shotPitchControlTexture = new RenderTarget2D(Graphics.GraphicsDevice, dim.Width, dim.Height);
            // The view camera sits 100 units along Z from (-60, 40, 0) and looks back at that
            // point, while the ball is drawn at the origin, which keeps the ball off-centre in the
            // preview.
            Vector3 direction = new Vector3(-60.0f, 40.0f, 0.0f);
            Vector3 position = direction + Vector3.UnitZ * 100;
            shotPitchControlView = Matrix.CreateLookAt(position, direction, Vector3.Up);
            shotPitchControlBall = Vector3.Zero;
            // The cue stick starts unrotated at the origin; UpdateShotControls later turns it to
            // the shot's pitch.
            shotPitchControlCueCoord = new Coord();
            shotPitchControlCueCoord.Pos = Vector3.Zero;
            shotPitchControlCueCoord.Rot = Quaternion.Identity;

            shotPitchControlRectangle = dim;

            // Initialize shot control

            uiShotControls = new ImageBox(Manager);
            uiShotControls.Name = "SHOT CONTROLS";
            uiShotControls.Image = base.Content.Load<Texture2D>("Textures\\Screens\\transparent_pixel");
            uiShotControls.Color = Color.LightGray;
            uiShotControls.SizeMode = SizeMode.Stretched;
            uiShotControls.Visible = false;

            Manager.Add(uiShotControls);

            // CountDown
            dim.Width = 25;
            dim.Height = 25;
            dim.X = 2 * uiSpinRadius + 20;
            dim.Y = 2 * uiSpinRadius - 10;

            uiCountDownBar = new ProgressBar(Manager);
            // The bar counts whole seconds of the aim duration and starts full.
            uiCountDownBar.Range = (int)aimDuration.TotalSeconds;
            uiCountDownBar.Value = uiCountDownBar.Range;
            uiCountDownBar.Color = Color.LightSeaGreen;

            uiShotControls.Add(uiCountDownBar);

            // Y button
            ImageBox yButton = new ImageBox(Manager);
            yButton.Name = "BUTTON Y";
            yButton.Image = base.Content.Load<Texture2D>("Textures\\Buttons\\facebutton_y");
            yButton.Color = Color.LightGray;
            yButton.SetSize(dim.Width, dim.Height);
            yButton.SizeMode = SizeMode.Stretched;

            uiShotControls.Add(yButton);

            // A button
            dim.Y += dim.Height + 20;
            ImageBox aButton = new ImageBox(Manager);
            aButton.Name = "BUTTON A";
            aButton.Image = base.Content.Load<Texture2D>("Textures\\Buttons\\facebutton_a");
            aButton.Color = Color.LightGray;
            aButton.SetSize(dim.Width, dim.Height);
            aButton.SizeMode = SizeMode.Stretched;

            uiShotControls.Add(aButton);

            // X button
            ImageBox xButton = new ImageBox(Manager);
            xButton.Name = "BUTTON X";
            xButton.Image = base.Content.Load<Texture2D>("Textures\\Buttons\\facebutton_x");
            xButton.Color = Color.LightGray;
            xButton.SetSize(dim.Width, dim.Height);
            xButton.SizeMode = SizeMode.Stretched;

            uiShotControls.Add(xButton);

            // Shot strength
            dim.Width = 2 * uiSpinRadius;
            uiStrengthBar = new ProgressBar(Manager);
            uiStrengthBar.SetSize(dim.Width, dim.Height);
            // The bar runs from 0 to 100 and starts at 25; UpdateShotControls later writes the
            // shot strength into it, truncated to an integer.
            uiStrengthBar.Range = 100;
            uiStrengthBar.Value = 25;
            uiStrengthBar.BackColor = Color.LightGoldenrodYellow;

            uiShotControls.Add(uiStrengthBar);

            // Interactive spin
            dim.Height = 2 * uiSpinRadius;
            ImageBox interactiveSpin = new ImageBox(Manager);
            interactiveSpin.Name = "SPIN";
            interactiveSpin.SetSize(dim.Width, dim.Height);
            interactiveSpin.Image = base.Content.Load<Texture2D>("Textures\\Screens\\interactive_spin");
            interactiveSpin.Color = Color.Gray;
            interactiveSpin.SizeMode = SizeMode.Stretched;

            uiShotControls.Add(interactiveSpin);

            // Interactive spin point
            dim.X = uiSpinRadius - uiSpinPointRadius;
            dim.Y = uiSpinRadius - uiSpinPointRadius;
            dim.Width = 2 * uiSpinPointRadius;
            dim.Height = 2 * uiSpinPointRadius;

            uiSpinPoint = new ImageBox(Manager);
            uiSpinPoint.Name = "SPIN POINT";
            uiSpinPoint.SetPosition(dim.X, dim.Y);
            uiSpinPoint.SetSize(dim.Width, dim.Height);
            uiSpinPoint.Image = base.Content.Load<Texture2D>("Textures\\Screens\\interactive_spin_point");
            uiSpinPoint.Color = Color.Gray;
            uiSpinPoint.SizeMode = SizeMode.Stretched;

            interactiveSpin.Add(uiSpinPoint);
        }

        private void PreDrawShotControl()
        {
            // This must run before DrawShotControl in the same frame, because that method reads
            // the texture drawn here.
            if (!IsInState(BilliardState.AimState)) return;

            Graphics.GraphicsDevice.SetRenderTarget(shotPitchControlTexture);
            shotPitchControlTexture.GraphicsDevice.Clear(Color.Transparent);

            DrawModel(hintballModel, shotPitchControlBall, shotPitchControlView, false);
            DrawModel(cuestickModel, shotPitchControlCueCoord, shotPitchControlView);

            // Setting the render target to null sends later drawing back to the back buffer.
            Graphics.GraphicsDevice.SetRenderTarget(null);
        }

        private void DrawShotControl()
        {
            if (!IsInState(BilliardState.AimState)) return;

            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            // Draws the pitch preview over the rectangle that InitializeShotControls sized to the
            // spin pad, then writes the pitch at its centre.
            SpriteBatch.Draw(shotPitchControlTexture, shotPitchControlRectangle, Color.Ivory);

            Vector2 position = new Vector2(shotPitchControlRectangle.Center.X, shotPitchControlRectangle.Center.Y);
            // Pitch is stored in radians; it is shown as whole degrees, truncated toward zero.
            Int32 pitch = (Int32)MathHelper.ToDegrees(this.GetTurnPlayer().Shot.Pitch);
            SpriteBatch.DrawString(Manager.Skin.Fonts[FontSize.Heading3.ToString()].Resource, pitch.ToString(), position, Color.Ivory);

            SpriteBatch.End();
        }

        private void HideShotControls()
        {
            uiShotControls.Visible = false;
        }

        private void ShowShotControls()
        {
            uiShotControls.Visible = true;
        }

        internal void UpdateShotControls(Player player)
        {
            uiStrengthBar.Value = (Int32)player.Shot.Strength;
            uiStrengthBar.Refresh();

            // Spin is scaled by 150 onto the pad's radius, with vertical spin flipped because
            // screen Y grows downward. Example: radius 64, point radius 8, horizontal spin 75
            // gives (1 + 0.5) * 64 - 8 = 88 pixels from the pad's left edge.
            uiSpinPoint.SetPosition((int) ((1 + player.Shot.HorizontalSpin / 150.0f) * uiSpinRadius) - uiSpinPointRadius, (int) ((1 - player.Shot.VerticalSpin / 150.0f) * uiSpinRadius) - uiSpinPointRadius);
            uiSpinPoint.Refresh();

            // update pitch control
            shotPitchControlCueCoord.Rot = Quaternion.CreateFromAxisAngle(-Vector3.UnitZ, player.Shot.Pitch);
        }

        private void InitializeTitleUI()
        {
            uiTitleImage = new ImageBox(Manager);
            uiTitleImage.Image = base.Content.Load<Texture2D>("Textures\\Screens\\title");
            uiTitleImage.Color = Color.White;
            uiTitleImage.SizeMode = SizeMode.Auto;
            uiTitleImage.Visible = true;
            uiTitleImage.VisibleChanged += uiTitleImage_VisibleChanged;
            uiTitleImage.GamePadDown += uiTitleImage_GamePadDown;
            // The title fades in from transparent to white; its Tag starts as false and is set to
            // true once the out animation begins.
            Animatable animatable = new Animatable(uiTitleImage, Color.Transparent, Color.White, Color.White,
                                                   AnimatableMode.Forward, 0);
            animatable.Tag = false;
            animatable.OutStarted += TitleAnim_OutStarted;
            uiTitleImage.Tag = animatable;
            Manager.Add(uiTitleImage);
        }

        private void TitleAnim_OutStarted(object sender, System.EventArgs e)
        {
            // Focus moves to the title image when its out animation starts, and the Tag flag
            // records that this has happened.
            uiTitleImage.Focused = true;
            var animatable = sender as Animatable;
            animatable.Tag = true;
        }

        private void InitializeCreditsUI()
        {

            uiCreditsImage = new ImageBox(Manager);
            uiCreditsImage.Image = base.Content.Load<Texture2D>("Textures\\Screens\\Credits");
            uiCreditsImage.Color = Color.White;
            uiCreditsImage.Visible = true;
            uiCreditsImage.StayOnTop = true;
            uiCreditsImage.SizeMode = SizeMode.Stretched;
            uiCreditsImage.Focused = true;
            uiCreditsImage.Click += uiCredits_Click;

            Window window = new Window(Manager);
            window.Name = Menu.Credits.ToString();
            window.Center();
            window.Alpha = 192;
            window.BorderVisible = false;
            window.CloseButtonVisible = false;
            window.IconVisible = false;
            window.Movable = false;
            window.Resizable = false;
            window.Visible = false;
            window.VisibleChanged += uiMenu_VisibleChanged;
            // Every window in uiMenuTable keeps its Animatable in Tag, which other handlers read
            // back for showing and hiding.
            window.Tag = new Animatable(window, Color.Transparent, Color.White, Color.White, AnimatableMode.Stay, 0);

            Manager.Add(window);

            window.Add(uiCreditsImage);

            // Registered under Menu.Credits so other handlers can find the window by key.
            uiMenuTable[Menu.Credits] = window;
        }

        private void InitializeLevelUpUI()
        {
            uiLevelUpImage = new ImageBox(Manager);
            uiLevelUpImage.Image = base.Content.Load<Texture2D>("Textures\\Screens\\level_up");
            uiLevelUpImage.Color = Color.White;
            uiLevelUpImage.SetSize(uiLevelUpImage.Image.Width, uiLevelUpImage.Image.Height);
            uiLevelUpImage.Visible = true;
            uiLevelUpImage.StayOnTop = true;
            uiLevelUpImage.SizeMode = SizeMode.Stretched;
            uiLevelUpImage.Click += uiLevelUpClose_Click;

            Window window = new Window(Manager);
            window.Name = Menu.LevelUp.ToString();
            window.Center();
            window.Alpha = 192;
            window.BorderVisible = false;
            window.CloseButtonVisible = false;
            window.IconVisible = false;
            window.Movable = false;
            window.Resizable = false;
            window.Visible = false;
            // The level-up window animates from transparent to ivory and back to transparent,
            // unlike the credits window, which ends on white.
            window.Tag = new Animatable(window, Color.Transparent, Color.Ivory, Color.Transparent, AnimatableMode.Stay, 0);
            window.VisibleChanged += uiMenu_VisibleChanged;

            Manager.Add(window);

            window.Add(uiLevelUpImage);

            uiMenuTable[Menu.LevelUp] = window;
        }

        private void InitializeMenuControlsUI()
        {
            // Initialize menu controls

            uiMenuControls = new ImageBox(Manager);
            uiMenuControls.Image = base.Content.Load<Texture2D>("Textures\\Screens\\transparent_pixel");
            uiMenuControls.Color = Color.LightGray;
            uiMenuControls.SizeMode = SizeMode.Stretched;
            uiMenuControls.Visible = false;

            // A button
            ImageBox aButton = new ImageBox(Manager);
            aButton.Image = base.Content.Load<Texture2D>("Textures\\Buttons\\facebutton_a");
            aButton.Color = Color.LightGray;
            aButton.SetSize(25, 25);
            aButton.SizeMode = SizeMode.Stretched;

            uiMenuControls.Add(aButton);

            Label aLabel = new Label(Manager);
            aLabel.TextColor = Color.White;

            uiMenuControls.Add(aLabel);

            // B button
            ImageBox bButton = new ImageBox(Manager);
            bButton.Image = base.Content.Load<Texture2D>("Textures\\Buttons\\facebutton_b");
            bButton.Color = Color.LightGray;
            bButton.SetSize(25, 25);
            bButton.SizeMode = SizeMode.Stretched;

            uiMenuControls.Add(bButton);

            Label bLabel = new Label(Manager);
            bLabel.TextColor = Color.White;

            uiMenuControls.Add(bLabel);

            Label messageLabel = new Label(Manager);
            // The message label gets fixed text, while both button labels are left with no text
            // here.
            messageLabel.Text = "MATCHMAKING UNSUCCESSFUL\r\n" + "PLEASE TRY AGAIN LATER";

            uiMenuControls.Add(messageLabel);

            Manager.Add(uiMenuControls);
        }

        private void InitializeNeoforceControls()
        {
            ClearBackground = true;
            BackgroundColor = Color.Black;
            this.ExitConfirmation = false;

            // LoadUISettings matches XML elements to Manager.Controls by index, so changing the
            // order of these calls changes which settings each control receives.
            InitializeTitleUI();
            InitializeLevelUpUI();
            InitializeCreditsUI();
            InitializeMenuControlsUI();

            InitializeNeoforceCommonHud();
            InitializeNeoforceGameHud();
            InitializeNeoforceSelectItems();
            InitializeNeoforceSelectGame();
            InitializeNeoforceOptions();
            InitializeNeoforceHelp();
            InitializeNeoforceResults();
            InitializeNeoforceLuckyDraw();
            InitializeNeoforceMessage();

            // Strength and spin bar
            InitializeShotControls();

            // UI
            LoadUISettings();

            // Log in, log out

            SignedInGamer.SignedIn += SignedInGamer_SignedIn;
            SignedInGamer.SignedOut += SignedInGamer_SignedOut;
        }

        private void LoadUISettings()
        {
            // The settings file is read from Xml/UI.xml under the content root directory.
            string path = Path.Combine(base.Content.RootDirectory, Path.Combine("Xml", "UI.xml"));
            XDocument document = XDocument.Load(path);
            // Takes the children of the root element, one settings element for each top-level
            // control.
            IEnumerable<XElement> uisettings = document.Elements().Elements();
            // The i-th element goes to the i-th control; ElementAt throws
            // ArgumentOutOfRangeException if the XML has more elements than there are controls,
            // and extra controls are left untouched. Count and ElementAt run the query again on
            // each pass.
            for (int i = 0; i < uisettings.Count(); i++)
            {
                LoadUISettings(uisettings.ElementAt(i), Manager.Controls.ElementAt(i));
            }
        }
    }
}
