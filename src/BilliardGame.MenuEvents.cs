/*
 * Builds and drives the pop-up menu windows of the billiard game: the lucky draw, the message box,
 * and the shared focus and visibility handlers that every menu window uses. Each window is
 * registered in uiMenuTable under its Menu value and carries an Animatable in its Tag, which the
 * handlers switch between In, Out and Idle. uiMenu_VisibleChanged is the central path: it tracks
 * activeMenu, pauses or resumes play, relabels the shared uiMenuControls bar, and fades out every
 * other visible menu. The click handlers mostly just show a window or set its animatable to Out,
 * and the VisibleChanged handler then does the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using BEPUphysics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using TomShane.Neoforce.Controls;
using EventArgs = TomShane.Neoforce.Controls.EventArgs;
using EventHandler = TomShane.Neoforce.Controls.EventHandler;

namespace Billiards
{
    public partial class BilliardGame : Application, IGame, INotifiable
    {
        /// <summary>
        /// Creates the hidden lucky draw window with a title, an instruction label, six card
        /// buttons, a large prize label and a close button, and registers the window in
        /// uiMenuTable. The six buttons get their card text and card-back image later, each time
        /// the window is shown in uiMenu_VisibleChanged, so this method only wires events and
        /// styling.
        /// </summary>
        void InitializeNeoforceLuckyDraw()
        {
            Window uiLuckyDraw = new Window(Manager);
            uiLuckyDraw.Name = Menu.LuckyDraw.ToString();
            uiLuckyDraw.Center();
            uiLuckyDraw.Alpha = 192;
            uiLuckyDraw.BorderVisible = false;
            uiLuckyDraw.CloseButtonVisible = false;
            uiLuckyDraw.IconVisible = false;
            uiLuckyDraw.Movable = false;
            uiLuckyDraw.Resizable = false;
            uiLuckyDraw.Visible = false;
            // Stay mode with zero duration; uiMenu_VisibleChanged sets this animatable to In when
            // the window opens and to Out when another menu takes over.
            uiLuckyDraw.Tag = new Animatable(uiLuckyDraw, Color.Transparent, Color.Ivory, Color.Transparent, AnimatableMode.Stay, 0.0f);
            uiLuckyDraw.VisibleChanged += new EventHandler(uiMenu_VisibleChanged);
            Manager.Add(uiLuckyDraw);
            uiMenuTable[Menu.LuckyDraw] = uiLuckyDraw;
            Label uiLuckyDrawTitle = new Label(Manager);
            uiLuckyDrawTitle.TextColor = Color.LightSeaGreen;
            uiLuckyDrawTitle.Tag = new Animatable(uiLuckyDraw, Color.Transparent, Color.White, Color.Transparent, AnimatableMode.Loop, 0.0f);
            uiLuckyDraw.Add(uiLuckyDrawTitle);
            Label uiLuckyDrawInstruction = new Label(Manager);
            uiLuckyDrawInstruction.TextColor = Color.White;
            uiLuckyDrawInstruction.Alignment = Alignment.MiddleCenter;
            uiLuckyDraw.Add(uiLuckyDrawInstruction);
            // The array length of six must match the six entries that uiMenu_VisibleChanged
            // shuffles onto these buttons; with more entries than buttons the indexing there would
            // run past the end.
            uiLuckyDrawItems = new Button[6];
            for (int i = 0; i < 6; i++)
            {
                Button uiLuckyDrawItem = new Button(Manager);
                uiLuckyDrawItem.Color = Color.Ivory;
                // Transparent text keeps the prize name on each card unreadable while the card
                // shows its back.
                uiLuckyDrawItem.TextColor = Color.Transparent;
                uiLuckyDrawItem.Tag = new Animatable(uiLuckyDrawItem, Color.Gray, Color.Ivory, Color.Transparent, AnimatableMode.Loop, 0.0f);
                uiLuckyDrawItem.FocusGained += new EventHandler(uiControl_FocusGained);
                // Card buttons use their own focus-lost handler, which restores a fixed Ivory
                // color instead of the animatable's default value.
                uiLuckyDrawItem.FocusLost += new EventHandler(uiLuckyDrawItem_FocusLost);
                uiLuckyDrawItem.Click += new EventHandler(uiLuckyDrawItem_Click);
                ImageBox uiLuckyDrawItemImg = new ImageBox(Manager);
                uiPokerBack = Content.Load<Texture2D>("Textures\\Screens\\poker_back");
                uiPokerFront = Content.Load<Texture2D>("Textures\\Screens\\poker_front");
                uiLuckyDraw.Add(uiLuckyDrawItem);
                uiLuckyDrawItems[i] = uiLuckyDrawItem;
            }

            uiLuckyDrawPrize = new Label(Manager);
            // The first skin layer is copied and replaced so that the heading font applies to this
            // label alone rather than to every label that shares the skin.
            SkinLayer layer = new SkinLayer(uiLuckyDrawPrize.Skin.Layers[0]);
            layer.Text.Font.Resource = Manager.Skin.Fonts[FontSize.Heading1.ToString()].Resource;
            uiLuckyDrawPrize.Skin.Layers[0] = layer;
            uiLuckyDrawPrize.Text = "";
            uiLuckyDrawPrize.TextColor = Color.White;
            uiLuckyDrawPrize.Alignment = Alignment.MiddleCenter;
            uiLuckyDraw.Add(uiLuckyDrawPrize);
            uiLuckyDrawClose = new Button(Manager);
            uiLuckyDrawClose.Color = Color.Transparent;
            // Starts disabled; uiMenu_VisibleChanged disables it again each time the lucky draw
            // opens, so the window cannot be closed straight away.
            uiLuckyDrawClose.Enabled = false;
            uiLuckyDrawClose.Tag = new Animatable(uiLuckyDrawClose, Color.Gray, Color.Ivory, Color.Transparent, AnimatableMode.Loop, 0.0f);
            uiLuckyDrawClose.FocusGained += new EventHandler(uiControl_FocusGained);
            uiLuckyDrawClose.FocusLost += new EventHandler(uiControl_FocusLost);
            uiLuckyDrawClose.Click += new EventHandler(uiLuckyDrawClose_Click);
            uiLuckyDrawClose.EnabledChanged += new EventHandler(uiLuckyDrawClose_EnabledChanged);
            uiLuckyDraw.Add(uiLuckyDrawClose);
        }

        /// <summary>
        /// Creates the hidden message window, whose animatable runs forward over 5.0 and raises
        /// InStarted and InEnded, and a separate hidden text label added straight to the manager
        /// rather than inside the window.
        /// </summary>
        void InitializeNeoforceMessage()
        {
            Window uiMessage = new Window(Manager);
            uiMessage.Name = Menu.Message.ToString();
            uiMessage.Center();
            uiMessage.Alpha = 192;
            uiMessage.BorderVisible = false;
            uiMessage.CloseButtonVisible = false;
            uiMessage.IconVisible = false;
            uiMessage.Movable = false;
            uiMessage.Resizable = false;
            uiMessage.Visible = false;
            Animatable animatable = new Animatable(uiMessage, Color.Transparent, Color.Ivory, Color.Transparent, AnimatableMode.Forward, 5.0f);
            animatable.InStarted += new System.EventHandler(uiMessage_InStarted);
            animatable.InEnded += new System.EventHandler(uiMessage_InEnded);
            uiMessage.Tag = animatable;
            uiMessage.VisibleChanged += new EventHandler(uiMenu_VisibleChanged);
            Manager.Add(uiMessage);
            uiMenuTable[Menu.Message] = uiMessage;
            uiMessageText = new Label(Manager);
            uiMessageText.TextColor = Color.LightGoldenrodYellow;
            uiMessageText.Alignment = Alignment.MiddleCenter;
            uiMessage.Add(uiMessageText);
            uiTextLabel = new Label(Manager);
            uiTextLabel.Visible = false;
            uiTextLabel.Tag = new Animatable(uiTextLabel, Color.Transparent, Color.Ivory, Color.Transparent, AnimatableMode.Loop, 0.0f);
            Manager.Add(uiTextLabel);
        }

        /// <summary>
        /// Stores the focused control in controlInFocus and starts its highlight by setting its
        /// animatable to Out; controls without an Animatable tag are still recorded but get no
        /// animation.
        /// </summary>
        void uiControl_FocusGained(object sender, EventArgs e)
        {
            controlInFocus = sender as Control;

            Animatable animatable = controlInFocus.Tag as Animatable;
            if (animatable == null)
            {
                return;
            }

            animatable.State = Billiards.AnimationState.Out;
        }

        /// <summary>
        /// Expects the sender to carry an Animatable tag. It stops the animation on the sender but
        /// restores the color on controlInFocus, so it relies on FocusGained having stored the
        /// control that is now losing focus.
        /// </summary>
        void uiControl_FocusLost(object sender, EventArgs e)
        {
            Animatable animatable = (sender as Control).Tag as Animatable;

            animatable.State = Billiards.AnimationState.Idle;
            controlInFocus.Color = new Color(animatable.DefaultValue);
        }

        /// <summary>
        /// The lock description shows only in trial mode, while a lockable item has focus.
        /// </summary>
        void uiLockableItem_FocusGained(object sender, EventArgs e)
        {
            uiLockDescText.Visible = Guide.IsTrialMode;
        }

        void uiLockableItem_FocusLost(object sender, EventArgs e)
        {
            uiLockDescText.Visible = false;
        }

        /// <summary>
        /// Swaps the game-type hint for an unlock message when multiplayer is unavailable; the
        /// trial check comes first, so a trial player sees the purchase message even without online
        /// privileges. If neither applies, the text is left unchanged.
        /// </summary>
        void uiSelectMultiplayer_FocusGained(object sender, EventArgs e)
        {
            if (Guide.IsTrialMode)
            {
                uiSelectGameType.TextColor = Color.LightGoldenrodYellow;
                uiSelectGameType.Text = String.Format("{0}\r\n{1}", "YOU NEED TO PURCHASE", "THE GAME TO UNLOCK");
            }
            else if (!ActiveGamer.Privileges.AllowOnlineSessions)
            {
                uiSelectGameType.TextColor = Color.LightGoldenrodYellow;
                uiSelectGameType.Text = String.Format("{0}\r\n{1}", "YOU NEED ONLINE", "PRIVILEGE TO UNLOCK");
            }
        }

        /// <summary>
        /// Restores the default rule text whenever the multiplayer option loses focus, whether or
        /// not a lock message was shown.
        /// </summary>
        void uiSelectMultiplayer_FocusLost(object sender, EventArgs e)
        {
            uiSelectGameType.TextColor = Color.Silver;
            uiSelectGameType.Text = String.Format("{0}\r\n{1}", "PLAYER WHO POTS THE 8", "LEGALLY WINS THE GAME");
        }

        void uiLuckyDrawItem_FocusLost(object sender, EventArgs e)
        {
            Animatable animatable = (sender as Control).Tag as Animatable;

            animatable.State = Billiards.AnimationState.Idle;
            controlInFocus.Color = Color.Ivory;
        }

        /// <summary>
        /// Moving to the lobby happens only when the title image becomes hidden; showing it does
        /// nothing here.
        /// </summary>
        void uiTitleImage_VisibleChanged(object sender, EventArgs e)
        {
            if (!uiTitleImage.Visible)
            {
                TransitToState(BilliardState.LobbyState);
            }
        }

        /// <summary>
        /// Shared VisibleChanged handler for every menu window. It runs in this order: resume play
        /// if needed on hide, clear activeMenu if this menu owned it, stop if hidden, otherwise
        /// start the In animation, set up the menu-specific state and controls bar, and finally
        /// fade out every other visible menu.
        /// </summary>
        void uiMenu_VisibleChanged(object sender, EventArgs e)
        {
            Window uiMenu = sender as Window;

            if (!uiMenu.Visible)
            {
                // Hiding Options resumes play unless Credits or Help is now active, and hiding
                // Credits or Help resumes play unless Options is active. For example, opening Help
                // from Options sets activeMenu to Help before Options fades, so Options going away
                // does not resume the game.
                if ((uiMenu.Name == Menu.Options.ToString() && activeMenu != Menu.Credits && activeMenu != Menu.Help) ||
                    ((uiMenu.Name == Menu.Credits.ToString() || uiMenu.Name == Menu.Help.ToString()) && activeMenu != Menu.Options))
                {
                    ResumeGame();
                }
            }

            // Clears activeMenu only when the window that changed is the active one, so a
            // background menu hiding later does not wipe the current menu.
            if (activeMenu.ToString() == uiMenu.Name)
            {
                activeMenu = Menu.Off;
            }

            if (!uiMenu.Visible)
            {
                return;
            }

            Animatable animatable = uiMenu.Tag as Animatable;
            animatable.State = Billiards.AnimationState.In;

            if (uiMenu.Name == Menu.SelectItems.ToString())
            {
                activeMenu = Menu.SelectItems;
                
                uiSelectConfirm.Focused = true;
                uiMenuControls.Visible = true;
                // uiMenuControls children are addressed by position (0 to 4), so each branch below
                // sets their text and visibility by index; changing their order changes which
                // button each line affects.
                uiMenuControls.Controls.ElementAt<Control>(1).Text = "SELECT";
                uiMenuControls.Controls.ElementAt<Control>(2).Visible = true;
                uiMenuControls.Controls.ElementAt<Control>(3).Visible = true;
                uiMenuControls.Controls.ElementAt<Control>(4).Visible = false;
                uiLockDescText.Visible = false;

                // Lock images follow trial mode each time the item selection opens, so a purchase
                // made since the last opening removes them.
                bool isTrialMode = Guide.IsTrialMode;

                uiTableLockImage.Visible = isTrialMode;
                uiTableSizeLockImage.Visible = isTrialMode;
                uiBallsLockImage.Visible = isTrialMode;
            }
            else if (uiMenu.Name == Menu.SelectGame.ToString())
            {
                activeMenu = Menu.SelectGame;
                
                uiSelectSinglePlayer.Focused = true;
                uiMenuControls.Visible = true;
                uiMenuControls.Controls.ElementAt<Control>(0).Visible = true;
                uiMenuControls.Controls.ElementAt<Control>(1).Visible = true;
                uiMenuControls.Controls.ElementAt<Control>(1).Text = "SELECT";
                uiMenuControls.Controls.ElementAt<Control>(2).Visible = false;
                uiMenuControls.Controls.ElementAt<Control>(3).Visible = false;
                uiMenuControls.Controls.ElementAt<Control>(3).Text = "BACK";
                uiMenuControls.Controls.ElementAt<Control>(4).Visible = false;

                uiMultiplayerLockImage.Visible = Guide.IsTrialMode;
            }
            else if (uiMenu.Name == Menu.Options.ToString())
            {
                activeMenu = Menu.Options;

                uiHelpOption.Focused = true;
                // Children 7 and 8 of the Options panel are the horizontal and vertical invert
                // buttons. Reordering the Options controls breaks this lookup.
                Control control1 = uiMenuTable[Menu.Options].Controls.ElementAt<Control>(0).Controls.ElementAt<Control>(7);
                Control control2 = uiMenuTable[Menu.Options].Controls.ElementAt<Control>(0).Controls.ElementAt<Control>(8);

                // The invert labels read the first human player's profile; with no human player
                // both show "---".
                Player player = this.Players.Values.OfType<BilliardHumanPlayer>().FirstOrDefault<BilliardHumanPlayer>();
                if (player == null)
                {
                    control1.Text = "---";
                    control2.Text = "---";
                }
                else
                {
                    Profile current = player.Profile;
                    control1.Text = current.InvertHorizontal ? "INVERTED" : "NORMAL";
                    control2.Text = current.InvertVertical ? "INVERTED" : "NORMAL";
                }
                
                uiMenuControls.Visible = true;
                uiMenuControls.Controls.ElementAt<Control>(1).Text = "SELECT";
                uiMenuControls.Controls.ElementAt<Control>(2).Visible = true;
                uiMenuControls.Controls.ElementAt<Control>(3).Visible = true;
                uiMenuControls.Controls.ElementAt<Control>(4).Visible = false;

                // Options, Credits, and Help opened during a game pause play here; the hide branch
                // at the top of this method resumes it.
                PauseGame();
            }
            else if (uiMenu.Name == Menu.Help.ToString())
            {
                activeMenu = Menu.Help;
                
                uiHelpImage.Focused = true;
                uiMenuControls.Visible = true;

                // Help only pauses when opened during GameState; outside a game it shows a single
                // CONTINUE action with the other buttons hidden.
                if (IsInState(BilliardState.GameState))
                {
                    uiMenuControls.Controls.ElementAt<Control>(1).Text = "CONFIRM";
                    uiMenuControls.Controls.ElementAt<Control>(2).Visible = true;
                    uiMenuControls.Controls.ElementAt<Control>(3).Visible = true;
                    uiMenuControls.Controls.ElementAt<Control>(4).Visible = false;

                    PauseGame();
                }
                else
                {
                    uiMenuControls.Controls.ElementAt<Control>(1).Text = "CONTINUE";
                    uiMenuControls.Controls.ElementAt<Control>(2).Visible = false;
                    uiMenuControls.Controls.ElementAt<Control>(3).Visible = false;
                    uiMenuControls.Controls.ElementAt<Control>(4).Visible = false;
                }
            }
            else if (uiMenu.Name == Menu.Credits.ToString())
            {
                activeMenu = Menu.Credits;
                
                uiCreditsImage.Focused = true;
                uiMenuControls.Visible = true;
                uiMenuControls.Controls.ElementAt<Control>(1).Text = "CONFIRM";
                uiMenuControls.Controls.ElementAt<Control>(2).Visible = true;
                uiMenuControls.Controls.ElementAt<Control>(3).Visible = true;
                uiMenuControls.Controls.ElementAt<Control>(4).Visible = false;

                PauseGame();
            }
            else if (uiMenu.Name == Menu.Results.ToString())
            {
                activeMenu = Menu.Results;

                uiMenuControls.Visible = true;
                uiMenuControls.Controls.ElementAt<Control>(1).Text = "CONFIRM";
                uiMenuControls.Controls.ElementAt<Control>(2).Visible = false;
                uiMenuControls.Controls.ElementAt<Control>(3).Visible = false;
                uiMenuControls.Controls.ElementAt<Control>(4).Visible = false;

                uiResultsClose.Focused = true;
            }
            else if (uiMenu.Name == Menu.LuckyDraw.ToString())
            {
                activeMenu = Menu.LuckyDraw;

                // TimeSpan.Milliseconds is only the 0 to 999 millisecond component of the total
                // game time, so the seed takes one of 1000 values.
                Random random = new Random(timeStep.TotalGameTime.Milliseconds);
                // Six entries, one per card button; default(LuckyDrawItem) is the enum's zero
                // value.
                List<LuckyDrawItem> luckyDrawItems = new List<LuckyDrawItem>(new LuckyDrawItem[]
                {
                    default(LuckyDrawItem),
                    LuckyDrawItem.Additional100Points,
                    LuckyDrawItem.Additional200Points,
                    LuckyDrawItem.Additional400Points,
                    LuckyDrawItem.DoublePoints,
                    LuckyDrawItem.TriplePoints
                });
                
                // Draws a random remaining entry for each card and removes it. For example, if the
                // first draw picks index 2 of 6, Additional200Points goes on card 0 and five
                // entries remain; the loop ends after six cards. Remove takes out the first entry
                // equal to the drawn value.
                int counter = 0;
                while (luckyDrawItems.Count > 0)
                {
                    LuckyDrawItem luckyDrawItem = luckyDrawItems[random.Next(0, luckyDrawItems.Count)];
                    uiLuckyDrawItems[counter].Text = EnumStrings.LuckyDrawItemName[(int)luckyDrawItem];
                    luckyDrawItems.Remove(luckyDrawItem);
                    counter++;
                }
                // Every card is reset to its back image and re-enabled, so cards turned over in a
                // previous draw start face down again.
                foreach (Button uiLuckyDrawItem in uiLuckyDrawItems)
                {
                    SkinLayer layer = new SkinLayer(uiLuckyDrawItem.Skin.Layers[0]);
                    layer.Image.Resource = uiPokerBack;
                    uiLuckyDrawItem.Skin.Layers[0] = layer;
                    uiLuckyDrawItem.Enabled = true;
                    uiLuckyDrawItem.Visible = true;
                }
                // Starts the animation tagged on the first child of the lucky draw window's first
                // control.
                Animatable uiLuckyDrawAnimatable = uiMenuTable[Menu.LuckyDraw].Controls.ElementAt<Control>(0).Controls.ElementAt<Control>(0).Tag as Animatable;
                uiLuckyDrawAnimatable.State = Billiards.AnimationState.In;

                // Starting focus lands on a random card, which also triggers uiControl_FocusGained
                // and starts that card's highlight.
                int currentFocusIndex = random.Next(0, uiLuckyDrawItems.Length);
                uiLuckyDrawItems[currentFocusIndex].Focused = true;
                uiLuckyDrawClose.Enabled = false;
            }
            else if (uiMenu.Name == Menu.LevelUp.ToString())
            {
                activeMenu = Menu.LevelUp;

                uiLevelUpImage.Focused = true;
                uiMenuControls.Visible = true;
                uiMenuControls.Controls.ElementAt<Control>(1).Text = "CONFIRM";
                uiMenuControls.Controls.ElementAt<Control>(2).Visible = false;
                uiMenuControls.Controls.ElementAt<Control>(3).Visible = false;
                uiMenuControls.Controls.ElementAt<Control>(4).Visible = false;
            }
            else if (uiMenu.Name == Menu.Message.ToString())
            {
                activeMenu = Menu.Message;
            }

            // After the new menu is set up, every other visible menu fades out by having its
            // animatable set to Out.
            foreach (KeyValuePair<Menu, Window> pair in uiMenuTable)
            {
                if (pair.Key != activeMenu && pair.Value.Visible)
                {
                    Animatable menuAnimatable = pair.Value.Tag as Animatable;
                    menuAnimatable.State = Billiards.AnimationState.Out;
                }
            }
        }

        void uiLeaveGameOption_Click(object sender, EventArgs e)
        {
            // Marks the game as not completed before aborting it.
            gameCompleted = false;
            AbortGame();
        }

        void uiExitGameOption_Click(object sender, EventArgs e)
        {
            Exit();
        }

        /// <summary>
        /// Fades Options out and reopens the menu that was showing before it, if there was one
        /// other than Options itself, then resumes play.
        /// </summary>
        void uiResumeGameOption_Click(object sender, EventArgs e)
        {
            Animatable animatable = uiMenuTable[Menu.Options].Tag as Animatable;
            animatable.State = Billiards.AnimationState.Out;

            if (lastMenu != Menu.Off && lastMenu != Menu.Options)
            {
                uiMenuTable[lastMenu].Visible = true;
            }

            ResumeGame();
        }

        void uiTitleImage_GamePadDown(object sender, GamePadEventArgs e)
        {
            // Only A and Y count, and only for a signed-in gamer; the event then carries the
            // translated button and the player index, both as integers.
            if (e.Button != GamePadButton.A && e.Button != GamePadButton.Y)
            {
                return;
            }
            
            if (!CheckGamerSignedIn(e.PlayerIndex))
            {
                return;
            }

            DispatchEvent(new MessageEventArgs(Message.DETECT_CONTROLLER, (int)GetTranslatedGamePadButton(e.Button), (int)e.PlayerIndex));
        }

        /// <summary>
        /// A or B closes the help window by setting its animatable to Out; other buttons are
        /// ignored.
        /// </summary>
        void uiHelp_Click(object sender, GamePadEventArgs e)
        {
            if (e.Button == GamePadButton.A || e.Button == GamePadButton.B)
            {
                Animatable animatable = uiMenuTable[Menu.Help].Tag as Animatable;
                animatable.State = Billiards.AnimationState.Out;
            }
        }

        void uiHelpOption_Click(object sender, EventArgs e)
        {
            uiMenuTable[Menu.Help].Visible = true;
        }

        void uiCredits_Click(object sender, EventArgs e)
        {
            Animatable animatable = uiMenuTable[Menu.Credits].Tag as Animatable;
            animatable.State = Billiards.AnimationState.Out;
        }

        void uiCreditsOption_Click(object sender, EventArgs e)
        {
            uiMenuTable[Menu.Credits].Visible = true;
        }
        
        /// <summary>
        /// Flips horizontal inversion on the first human player's profile, updates the button text
        /// to match, and assigns the changed profile back to the player. With no human player the
        /// click does nothing.
        /// </summary>
        void uiInvertHorizontal_Click(object sender, EventArgs e)
        {
            Player player = this.Players.Values.OfType<BilliardHumanPlayer>().FirstOrDefault<BilliardHumanPlayer>();
            if (player == null)
            {
                return;
            }

            Profile current = player.Profile;

            current.InvertHorizontal = !current.InvertHorizontal;
            (sender as Control).Text = current.InvertHorizontal ? "INVERTED" : "NORMAL";

            player.Profile = current;
        }

        /// <summary>
        /// Same as the horizontal handler, but for vertical inversion.
        /// </summary>
        void uiInvertVertical_Click(object sender, EventArgs e)
        {
            Player player = this.Players.Values.OfType<BilliardHumanPlayer>().FirstOrDefault<BilliardHumanPlayer>();
            if (player == null)
            {
                return;
            }

            Profile current = player.Profile;

            current.InvertVertical = !current.InvertVertical;
            (sender as Control).Text = current.InvertVertical ? "INVERTED" : "NORMAL";

            player.Profile = current;
        }

        /// <summary>
        /// Toggles the aiming aids flag and sets the button text to the new state.
        /// </summary>
        void uiAimingAids_Click(object sender, EventArgs e)
        {
            this.showAimingAids = !this.showAimingAids;
            (sender as Control).Text = this.showAimingAids ? "SHOW" : "HIDE";
        }
    }
}
