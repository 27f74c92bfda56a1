/*
 * Drives the game's on-screen layer and its command and network plumbing for the billiard game
 * class. UpdateUI advances the Animatable objects kept in control, window and model Tag properties
 * each frame; ShowText, ToggleOptions and the lucky-draw menu set animation states that UpdateUI
 * then turns into alpha, colour and focus changes. UpdateTurnGroup and SelectTableColor refresh
 * HUD labels and the recoloured table-bed texture from rule and item settings. Incoming game and
 * player commands are dispatched to handlers, and outgoing data goes through wrappers that reject
 * gamer id 0, require a session component and, for layouts, wait for a sync pulse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using TomShane.Neoforce.Controls;

namespace Billiards
{
    public partial class BilliardGame : Application, IGame, INotifiable
    {
        public delegate void StateOp(MessageEventArgs e);
        public delegate void Transition();
        /// <summary>
        /// Created once during type initialization and shared as a single static instance.
        /// </summary>
        private static readonly BilliardGame instance = new BilliardGame();
        /// <summary>
        /// Keys of the label dictionary stored in uiGameHud.Tag, with one set for each of the two
        /// players; UpdateTurnGroup uses Group1 and Group2.
        /// </summary>
        private enum GamerLabel
        {
            Tag1, Tag2, Group1, Group2,
            Score1, ScoreValue1, Score2, ScoreValue2,
            Level1, LevelValue1, Level2, LevelValue2,
            Token1, TokenValue1, Token2, TokenValue2,
        }

        /// <summary>
        /// Animation state lives in each control's Tag, so every Animatable must be advanced here
        /// once per frame or its fade or pulse stops.
        /// </summary>
        private void UpdateUI(GameTime gameTime)
        {

            Animatable a = null;
            if (uiTextLabel != null && uiTextLabel.Tag != null && uiTextLabel.Visible)
            {
                a = uiTextLabel.Tag as Animatable;
                if (a != null)
                {
                    a.Update(gameTime);
                    // Maps the animation's W from 0..1 onto alpha 127..255, so the label never
                    // drops below about half opacity; W = 0.5 gives 191.
                    uiTextLabel.Alpha = (byte)(128 * a.GetVector4Value().W + 127);
                }
            }

            // If the focused control has no Animatable tag, the method returns here, and the menu
            // windows, lucky draw, pockets and cue stick below are not advanced on this frame.
            if (controlInFocus == null || controlInFocus.Tag == null) return;

            a = controlInFocus.Tag as Animatable;
            if (a == null) return;

            a.Update(gameTime);
            controlInFocus.Color = new Color(a.GetVector4Value());

            foreach (Window window in uiMenuTable.Values)
            {
                if (window.Visible)
                {
                    a = window.Tag as Animatable;
                    a.Update(gameTime);
                    // Windows peak at alpha 192 rather than 255; W = 0.5 gives 96.
                    int alpha = (int)(192 * a.GetVector4Value().W);
                    window.Alpha = (byte)alpha;
                    // A window's fade-out ends by hiding it once its animation reports Idle, so
                    // ToggleOptions only has to set the state to Out.
                    if (a.State == AnimationState.Idle) window.Visible = false;
                }

            }

            if (activeMenu == Menu.LuckyDraw)
            {
                a = uiMenuTable[Menu.LuckyDraw].Controls.ElementAt(0).Controls.ElementAt(0).Tag as Animatable;
                a.Update(gameTime);
                if (a.State != AnimationState.Idle)
                {
                    // Turns the spinner animation's W into a highlighted slot from 0 to 5; W = 0.7
                    // gives 3.5, which Math.Round makes 4, while W = 0.5 gives 2 because
                    // Math.Round rounds halves to even.
                    int selectedIndex = (int)Math.Round(a.GetVector4Value().W * 5);
                    for (int t = 0; t < uiLuckyDrawItems.Count(); t++)
                    {
                        bool focused = t == selectedIndex;
                        // Focused is written only when it differs, so unchanged items get no
                        // redundant setter call each frame.
                        if (uiLuckyDrawItems[t].Focused != focused)
                        {
                            uiLuckyDrawItems[t].Focused = focused;
                        }
                    }
                }
            }

            foreach (Model model in this.pocketModels.Values)
            {
                a = model.Tag as Animatable;
                a.Update(gameTime);
            }
            a = cuestickModel.Tag as Animatable;
            a.Update(gameTime);
        }

        /// <summary>
        /// Labels are assigned by seat rather than by turn: Group1 always shows player one's group
        /// and Group2 player two's, whichever player is to shoot.
        /// </summary>
        internal void UpdateTurnGroup()
        {

            if (uiGameHud == null)
                return;
            Dictionary<GamerLabel, Label> controlDic = uiGameHud.Tag as Dictionary<GamerLabel, Label>;
            GamerLabel turn = RuleTurnStatus.TurnPlayerIndex == PlayerIndex.One ? GamerLabel.Group1 : GamerLabel.Group2;
            GamerLabel nonTurn = RuleTurnStatus.TurnPlayerIndex == PlayerIndex.One ? GamerLabel.Group2 : GamerLabel.Group1;
            BallGroup turnBallGroup = RuleTurnStatus.TurnPlayerIndex == PlayerIndex.One ? RuleTurnStatus.PlayerOneBallGroup : RuleTurnStatus.PlayerTwoBallGroup;
            BallGroup nonTurnBallGroup = RuleTurnStatus.TurnPlayerIndex == PlayerIndex.One ? RuleTurnStatus.PlayerTwoBallGroup : RuleTurnStatus.PlayerOneBallGroup;
            // The text comes from EnumStrings.BallGroup indexed by the enum's integer value, so
            // that table must follow the BallGroup order.
            controlDic[turn].Text = EnumStrings.BallGroup[(int)turnBallGroup];
            controlDic[nonTurn].Text = EnumStrings.BallGroup[(int)nonTurnBallGroup];

            // With yellow-and-red balls, solids are shown as YELLOW and stripes as RED, and any
            // other group keeps its enum text.
            if (ItemsConfiguration.BallType == BallType.YellowAndRed)
            {
                if (turnBallGroup == BallGroup.Solids) controlDic[turn].Text = "YELLOW"; else
                    if (turnBallGroup == BallGroup.Stripes) controlDic[turn].Text = "RED";
                if (nonTurnBallGroup == BallGroup.Solids) controlDic[nonTurn].Text = "YELLOW"; else
                    if (nonTurnBallGroup == BallGroup.Stripes) controlDic[nonTurn].Text = "RED";
            }
        }

        /// <summary>
        /// Opening Options leaves the other menus as they are and records the last visible one, in
        /// dictionary enumeration order if several are visible.
        /// </summary>
        private void ToggleOptions()
        {
            if (!uiMenuTable[Menu.Options].Visible)
            {
                foreach (var kvp in uiMenuTable)
                    if (kvp.Value.Visible) lastMenu = kvp.Key;
                uiMenuTable[Menu.Options].Visible = true;
            }
            else
            {
                (uiMenuTable[Menu.Options].Tag as Animatable).State = AnimationState.Out;
                // On close, the remembered menu is shown again unless nothing was open or it was
                // Options itself, and the memory is cleared so a later close restores nothing
                // stale.
                if (lastMenu != Menu.Off && lastMenu != Menu.Options)
                    uiMenuTable[lastMenu].Visible = true;
                lastMenu = Menu.Off;
            }
        }

        /// <summary>
        /// Rebuilds the custom bed texture from the default one, recolouring only pixels whose red
        /// differs from both green and blue and leaving the rest unchanged.
        /// </summary>
        private void SelectTableColor()
        {
            uint[] pixels = new uint[bedDefaultTexture.Width * bedDefaultTexture.Height];
            bedDefaultTexture.GetData<uint>(pixels);
            Color pixel = Color.Black;
            for (int t = 0; t < bedDefaultTexture.Height; t++)
                for (int i = 0; i < bedDefaultTexture.Width; i++)
                {
                    pixel.PackedValue = pixels[t * bedDefaultTexture.Width + i];
                    // A pixel such as (40,120,40) has equal red and blue, so it is left unchanged
                    // even though it is not gray.
                    if (pixel.R != pixel.G && pixel.R != pixel.B) // Not gray
                    {
                        Color tableColor = pixel;
                        tableColor.PackedValue = tableColorOptions[ItemsConfiguration.TableColorIndex];
                        // 381 is 3 × 127, so a channel sum of 381 keeps the chosen colour at full
                        // value; (30,120,60) sums to 210 and scales it by about 0.55, and bright
                        // pixels can exceed 1.
                        float brightness = (pixel.R + pixel.G + pixel.B) / 381.0f;
                        pixel = Color.Multiply(tableColor, brightness);
                        // Color.Multiply scales alpha as well, so it is forced back to opaque.
                        pixel.A = 255;
                        pixels[t * bedDefaultTexture.Width + i] = pixel.PackedValue;
                    }
                }
            // The previous texture is released before a new one is created.
            if (this.bedCustomTexture != null) this.bedCustomTexture.Dispose();
            this.bedCustomTexture = new Texture2D(base.GraphicsDevice, bedDefaultTexture.Width, bedDefaultTexture.Height);
            this.bedCustomTexture.SetData<uint>(pixels);
            uiSelectTable.Text = indent + tableColorOptionNames[ItemsConfiguration.TableColorIndex];
        }

        /// <summary>
        /// The message is passed to string.Format, so literal braces in it must be doubled or
        /// formatting throws.
        /// </summary>
        public void ShowMessage(FontSize fontSize, string message, params object[] parameters)
        {
            // The font change is made on a new SkinLayer built from the current one and then put
            // back in slot 0, instead of editing that layer's font where it is.
            SkinLayer layer = new SkinLayer(uiMessageText.Skin.Layers[0]);
            layer.Text.Font.Resource = Manager.Skin.Fonts[fontSize.ToString()].Resource;
            uiMessageText.Skin.Layers[0] = layer;
            uiMessageText.Text = string.Format(message, parameters);
            uiMenuTable[Menu.Message].Visible = true;
        }

        public void ShowText(FontSize fontSize, string message, params object[] parameters)
        {
            // The layer is built from uiMessageText's skin, not the label's own, so the label
            // takes that control's other layer settings along with the new font.
            SkinLayer layer = new SkinLayer(uiMessageText.Skin.Layers[0]);
            layer.Text.Font.Resource = Manager.Skin.Fonts[fontSize.ToString()].Resource;
            uiTextLabel.Skin.Layers[0] = layer;
            uiTextLabel.Text = string.Format(message, parameters);
            uiTextLabel.Visible = true;
            Animatable anim = uiTextLabel.Tag as Animatable;
            if (anim == null) return;
            // Setting Out starts the pulse that UpdateUI turns into the label's alpha while it is
            // visible.
            anim.State = AnimationState.Out;
        }

        public void HideText()
        {
            uiTextLabel.Visible = false;
            Animatable anim = uiTextLabel.Tag as Animatable;
            if (anim == null) return;
            // Idle resets the animation so the next ShowText starts from a known state.
            anim.State = AnimationState.Idle;
        }

        public TimeSpan TimespanPerPulse
        {
            get { return timespanPerPulse; }
        }

        /// <summary>
        /// Returns true when the command has a handler here and false for any other value, leaving
        /// it to the caller to try elsewhere.
        /// </summary>
        private bool ReceiveCommand(GameCommand command)
        {
            switch (command)
            {
                case GameCommand.ChangeTurn:
                    ChangeTurn();
                    break;
                case GameCommand.ChangeView:
                    ChangeView();
                    break;
                case GameCommand.LeaveSession:
                    LeaveSession();
                    break;
                case GameCommand.PauseGame:
                    PauseGame();
                    break;
                case GameCommand.ResumeGame:
                    ResumeGame();
                    break;
                case GameCommand.StartGame:
                    StartGame();
                    break;
                case GameCommand.TakeTurn:
                    TakeTurn();
                    break;
                case GameCommand.ToggleGame:
                    ToggleGame();
                    break;
                case GameCommand.SetWon:
                    SetWon(true);
                    break;
                default:
                    return false;
            }
            return true;
        }

        private bool ReceiveCommand(PlayerCommand command, byte id)
        {
            // An unknown id is reported as unhandled, the same as an unknown command.
            Player player = GetPlayerByID(id);
            if (player == null) return false;
            switch (command)
            {
                case PlayerCommand.Aim:
                    player.Aim();
                    break;
                case PlayerCommand.Shoot:
                    player.Shoot();
                    break;
                case PlayerCommand.ResetCamera:
                    player.ResetCamera();
                    break;
                case PlayerCommand.UpdateCamera:
                    player.UpdateCamera();
                    break;
                case PlayerCommand.UpdateHint:
                    player.UpdateHint();
                    break;
                default:
                    return false;
            }
            return true;
        }

        private bool SendData(ItemsConfiguration data, GameCommand command, byte gamerId, SendDataOptions options)
        {
            // Id 0 is refused before any session lookup, as in every send wrapper here.
            if (gamerId == 0) return false;
            NetworkSessionComponent component = SessionComponent;
            if (component == null) return false;
            return component.SendData(data, command, gamerId, options);
        }

        private bool SendLayout(GameCommand command, byte gamerId, SendDataOptions options)
        {
            if (gamerId == 0) return false;
            // Layout sends are throttled to one per pulse, and a refused send returns false
            // without touching the session.
            if (ballSyncTimeSpan < timespanPerPulse)
                return false;
            // The pulse window is reset before the session check, so even a send that fails for
            // lack of a session component makes the next attempt wait a full pulse.
            this.ballSyncTimeSpan = TimeSpan.Zero;
            NetworkSessionComponent component = SessionComponent;
            if (component == null) return false;
            return component.SendLayout(command, gamerId, options);
        }

        private bool SendData(RuleTurnStatus data, GameCommand command, byte gamerId, SendDataOptions options)
        {
            if (gamerId == 0) return false;
            NetworkSessionComponent component = SessionComponent;
            if (component == null) return false;
            return component.SendData(data, command, gamerId, options);
        }

        private bool SendLayoutBall(ProxyID id, GameCommand command, byte gamerId, SendDataOptions options)
        {
            if (gamerId == 0) return false;
            // Shares ballSyncTimeSpan with SendLayout, so a whole-layout send and a single-ball
            // send in the same pulse block each other.
            if (ballSyncTimeSpan < timespanPerPulse)
                return false;
            this.ballSyncTimeSpan = TimeSpan.Zero;
            NetworkSessionComponent component = SessionComponent;
            if (component == null) return false;
            return component.SendLayoutBall(id, command, gamerId, options);
        }
        private bool SendData(Profile data, GameCommand command, byte gamerId, SendDataOptions options)
        {
            if (gamerId == 0) return false;
            NetworkSessionComponent component = SessionComponent;
            if (component == null) return false;
            return component.SendData(data, command, gamerId, options);
        }

        /// <summary>
        /// Static so it can be attached as an event handler without an instance, and it passes the
        /// NetworkManager singleton on as the sender.
        /// </summary>
        private static void OnInviteAccepted(object sender, InviteAcceptedEventArgs e)
        {
            NetworkManager.Instance.HandleAcceptInvite(NetworkManager.Instance, e);
        }
    }
}
