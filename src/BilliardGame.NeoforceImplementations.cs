/*
 * Builds three Neoforce windows for the game's options, help and results screens. Each window
 * starts hidden, is registered with the control Manager, and is stored in uiMenuTable under its
 * Menu value. Every window and every button carries an Animatable in its Tag. All windows send
 * VisibleChanged to the shared uiMenu_VisibleChanged handler, and all buttons send focus changes
 * to the shared uiControl_FocusGained and uiControl_FocusLost handlers. Clicks and the help
 * image's gamepad input go to handlers specific to each control. Controls held in class fields can
 * be reached directly by other methods of this partial class; the rest can be reached only as
 * children of the control they were added to.
 */
using TomShane.Neoforce.Controls;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Billiards;
using Animatable = Billiards.Animatable;

namespace Billiards
{
    /// <summary>
    /// This is the main type for our game. Contains functions used to load and initialize the Neoforce controls.
    /// </summary>
    public partial class BilliardGame : Application
    {
        #region InitializeNeoforce--Functions

        /// <summary>
        /// Builds the Options window, which holds a title label, five action buttons (help, resume,
        /// leave, exit, credits), invert and aiming-aid toggle buttons, and labels. Several of
        /// those labels are nested inside buttons rather than placed on the window.
        /// </summary>
        private void InitializeNeoforceOptions()
        {
            Window uiMenu = new Window(Manager);
            // Naming the window after its Menu value keeps its Name in step with the uiMenuTable
            // key assigned below.
            uiMenu.Name = Menu.Options.ToString();
            uiMenu.Center();
            // Alpha is a byte, so 0xC0 is 192 out of 255 and the window draws at about 75%
            // opacity.
            uiMenu.Alpha = 0xC0;
            uiMenu.BorderVisible = false;
            uiMenu.CloseButtonVisible = false;
            uiMenu.IconVisible = false;
            uiMenu.Movable = false;
            uiMenu.Resizable = false;
            // The window is hidden before the VisibleChanged handler is attached on the next
            // lines, so this first change does not reach uiMenu_VisibleChanged. Later changes to
            // Visible do.
            uiMenu.Visible = false;
            // Windows get AnimatableMode.Stay, while every button below gets AnimatableMode.Loop
            // with Gray, Ivory and Transparent colours.
            uiMenu.Tag = new Animatable(uiMenu, Color.Transparent, Color.Ivory, Color.Transparent, AnimatableMode.Stay);
            uiMenu.VisibleChanged += new EventHandler(uiMenu_VisibleChanged);
            Manager.Add(uiMenu);
            uiMenuTable[Menu.Options] = uiMenu;

            Label uiOptionsTitle = new Label(Manager);
            uiOptionsTitle.TextColor = Color.LightSeaGreen;
            uiMenu.Add(uiOptionsTitle);


            // uiHelpOption is a field, unlike the other option buttons, which are locals. Other
            // methods can therefore reach it without going through the window's children.
            uiHelpOption = new Button(Manager);
            // The button background is transparent, so only its text and its Animatable colours
            // stand out against the window.
            uiHelpOption.Color = Color.Transparent;
            uiHelpOption.Tag = new Animatable(uiHelpOption, Color.Gray, Color.Ivory, Color.Transparent, AnimatableMode.Loop);
            // Every option button shares the same two focus handlers, so focus styling is handled
            // in one place. The Click handlers differ for each button.
            uiHelpOption.FocusGained += new EventHandler(uiControl_FocusGained);
            uiHelpOption.FocusLost += new EventHandler(uiControl_FocusLost);
            uiHelpOption.Click += new EventHandler(uiHelpOption_Click);
            uiMenu.Add(uiHelpOption);

            Button uiResumeGameOption = new Button(Manager);
            uiResumeGameOption.Color = Color.Transparent;
            uiResumeGameOption.Tag = new Animatable(uiResumeGameOption, Color.Gray, Color.Ivory, Color.Transparent, AnimatableMode.Loop);
            uiResumeGameOption.FocusGained += new EventHandler(uiControl_FocusGained);
            uiResumeGameOption.FocusLost += new EventHandler(uiControl_FocusLost);
            uiResumeGameOption.Click += new EventHandler(uiResumeGameOption_Click);
            uiMenu.Add(uiResumeGameOption);


            Button uiLeaveGameOption = new Button(Manager);
            uiLeaveGameOption.Color = Color.Transparent;
            uiLeaveGameOption.Tag = new Animatable(uiLeaveGameOption, Color.Gray, Color.Ivory, Color.Transparent, AnimatableMode.Loop);
            uiLeaveGameOption.FocusGained += new EventHandler(uiControl_FocusGained);
            uiLeaveGameOption.FocusLost += new EventHandler(uiControl_FocusLost);
            uiLeaveGameOption.Click += new EventHandler(uiLeaveGameOption_Click);
            uiMenu.Add(uiLeaveGameOption);


            Button uiExitGameOption = new Button(Manager);
            uiExitGameOption.Color = Color.Transparent;
            uiExitGameOption.Tag = new Animatable(uiExitGameOption, Color.Gray, Color.Ivory, Color.Transparent, AnimatableMode.Loop);
            uiExitGameOption.FocusGained += new EventHandler(uiControl_FocusGained);
            uiExitGameOption.FocusLost += new EventHandler(uiControl_FocusLost);
            uiExitGameOption.Click += new EventHandler(uiExitGameOption_Click);
            uiMenu.Add(uiExitGameOption);

            Button uiCreditsOption = new Button(Manager);
            uiCreditsOption.Color = Color.Transparent;
            uiCreditsOption.Tag = new Animatable(uiCreditsOption, Color.Gray, Color.Ivory, Color.Transparent, AnimatableMode.Loop);
            uiCreditsOption.FocusGained += new EventHandler(uiControl_FocusGained);
            uiCreditsOption.FocusLost += new EventHandler(uiControl_FocusLost);
            uiCreditsOption.Click += new EventHandler(uiCreditsOption_Click);
            uiMenu.Add(uiCreditsOption);

            Label invertHorizontalLabel = new Label(Manager);
            invertHorizontalLabel.TextColor = Color.LightSeaGreen;
            uiMenu.Add(invertHorizontalLabel);

            // The invert buttons follow the same pattern as the action buttons, each with its own
            // Click handler for toggling.
            Button uiInvertHorizontal = new Button(Manager);
            uiInvertHorizontal.Color = Color.Transparent;
            uiInvertHorizontal.Tag = new Animatable(uiInvertHorizontal, Color.Gray, Color.Ivory, Color.Transparent, AnimatableMode.Loop);
            uiInvertHorizontal.FocusGained += new EventHandler(uiControl_FocusGained);
            uiInvertHorizontal.FocusLost += new EventHandler(uiControl_FocusLost);
            uiInvertHorizontal.Click += new EventHandler(uiInvertHorizontal_Click);
            uiMenu.Add(uiInvertHorizontal);

            Button uiInvertVertical = new Button(Manager);
            uiInvertVertical.Color = Color.Transparent;
            uiInvertVertical.Tag = new Animatable(uiInvertVertical, Color.Gray, Color.Ivory, Color.Transparent, AnimatableMode.Loop);
            uiInvertVertical.FocusGained += new EventHandler(uiControl_FocusGained);
            uiInvertVertical.FocusLost += new EventHandler(uiControl_FocusLost);
            uiInvertVertical.Click += new EventHandler(uiInvertVertical_Click);
            uiMenu.Add(uiInvertVertical);

            Label invertVerticalLabel = new Label(Manager);
            invertVerticalLabel.TextColor = Color.LightSeaGreen;
            // This label is added to the uiInvertHorizontal button rather than to the window, so
            // it becomes a child of that button and is laid out relative to it.
            uiInvertHorizontal.Add(invertVerticalLabel);

            Label aimingAidsLabel = new Label(Manager);
            aimingAidsLabel.TextColor = Color.LightSeaGreen;
            // Likewise, this label becomes a child of the uiInvertVertical button, not of the
            // window.
            uiInvertVertical.Add(aimingAidsLabel);

            Label cameraOptionsLabel = new Label(Manager);
            cameraOptionsLabel.TextColor = Color.LightSeaGreen;
            uiMenu.Add(cameraOptionsLabel);

            // The aiming-aids button is wired like the others and routes clicks to
            // uiAimingAids_Click.
            Button aimingAids = new Button(Manager);
            aimingAids.Color = Color.Transparent;
            aimingAids.Tag = new Animatable(aimingAids, Color.Gray, Color.Ivory, Color.Transparent, AnimatableMode.Loop);
            aimingAids.FocusGained += new EventHandler(uiControl_FocusGained);
            aimingAids.FocusLost += new EventHandler(uiControl_FocusLost);
            aimingAids.Click += new EventHandler(uiAimingAids_Click);
            uiMenu.Add(aimingAids);

            Label optionsLabel = new Label(Manager);
            optionsLabel.TextColor = Color.LightSeaGreen;
            // The last label is nested inside the aimingAids button, so it is placed and shown
            // together with that button.
            aimingAids.Add(optionsLabel);
        }
        /// <summary>
        /// Builds the Help window, whose only content is a stretched tutorial image. Gamepad input
        /// on the image goes to uiHelp_Click.
        /// </summary>
        private void InitializeNeoforceHelp()
        {
            uiHelpImage = new ImageBox(Manager);
            // The texture is loaded while the UI is being set up, so a missing asset makes
            // Content.Load throw here rather than when help is first opened.
            uiHelpImage.Image = Content.Load<Texture2D>("Textures\\Screens\\tutorial");
            uiHelpImage.Color = Color.White;
            // The image itself is left visible. The Help window it sits in starts hidden, so the
            // image appears along with that window.
            uiHelpImage.Visible = true;
            uiHelpImage.StayOnTop = true;
            uiHelpImage.SizeMode = SizeMode.Stretched;
            // GamePadDown fires for gamepad button presses while the image has input, and sends
            // them to uiHelp_Click.
            uiHelpImage.GamePadDown += new GamePadEventHandler(uiHelp_Click);

            Window uiMenu = new Window(Manager);
            uiMenu.Name = Menu.Help.ToString();
            uiMenu.Center();
            uiMenu.BorderVisible = false;
            uiMenu.CloseButtonVisible = false;
            uiMenu.IconVisible = false;
            uiMenu.Movable = false;
            uiMenu.Resizable = false;
            uiMenu.Visible = false;
            // Unlike the Options and Results windows, Help uses White in place of Ivory, ends on
            // White instead of Transparent, and sets no Alpha.
            uiMenu.Tag = new Animatable(uiMenu, Color.Transparent, Color.White, Color.White, AnimatableMode.Stay);
            uiMenu.VisibleChanged += new EventHandler(uiMenu_VisibleChanged);
            Manager.Add(uiMenu);
            // The image is added after the window has been registered with the Manager, and it is
            // the window's only child.
            uiMenu.Add(uiHelpImage);
            uiMenuTable[Menu.Help] = uiMenu;
        }
        /// <summary>
        /// Builds the Results window: a title, then for each player a name label, three caption
        /// labels and three right-aligned value labels, followed by four outcome images and a close
        /// button. The value and name labels are collected into uiResult1 and uiResult2 so other
        /// methods can fill them in by index.
        /// </summary>
        private void InitializeNeoforceResults()
        {
            Window uiMenu = new Window(Manager);
            uiMenu.Name = Menu.Results.ToString();
            uiMenu.Center();
            uiMenu.Alpha = 0xC0;
            uiMenu.BorderVisible = false;
            uiMenu.CloseButtonVisible = false;
            uiMenu.IconVisible = false;
            uiMenu.Movable = false;
            uiMenu.Resizable = false;
            uiMenu.Visible = false;
            // This uses the same fade colours and Stay mode as the Options window, and sets the
            // same 0xC0 alpha just above.
            uiMenu.Tag = new Animatable(uiMenu, Color.Transparent, Color.Ivory, Color.Transparent, AnimatableMode.Stay);
            uiMenu.VisibleChanged += new EventHandler(uiMenu_VisibleChanged);
            Manager.Add(uiMenu);
            uiMenuTable[Menu.Results] = uiMenu;

            Label uiResultsTitle = new Label(Manager);
            uiResultsTitle.TextColor = Color.LightSeaGreen;
            uiMenu.Add(uiResultsTitle);

            // The player name uses the title colour, while captions and values below use white.
            Label uiPlayer1Name = new Label(Manager);
            uiPlayer1Name.TextColor = Color.LightSeaGreen;
            uiMenu.Add(uiPlayer1Name);

            Label uiPottedLabel1 = new Label(Manager);
            uiPottedLabel1.TextColor = Color.White;
            uiMenu.Add(uiPottedLabel1);

            Label uiShotsLabel1 = new Label(Manager);
            uiShotsLabel1.TextColor = Color.White;
            uiMenu.Add(uiShotsLabel1);

            Label uiFoulsLabel1 = new Label(Manager);
            uiFoulsLabel1.TextColor = Color.White;
            uiMenu.Add(uiFoulsLabel1);

            Label uiPottedValue1 = new Label(Manager);
            // MiddleRight alignment lines the numbers up along the right edge of their labels,
            // opposite the left-aligned captions.
            uiPottedValue1.Alignment = Alignment.MiddleRight;
            uiPottedValue1.TextColor = Color.White;
            uiMenu.Add(uiPottedValue1);

            Label uiShotsValue1 = new Label(Manager);
            uiShotsValue1.Alignment = Alignment.MiddleRight;
            uiShotsValue1.TextColor = Color.White;
            uiMenu.Add(uiShotsValue1);

            Label uiFoulsValue1 = new Label(Manager);
            uiFoulsValue1.Alignment = Alignment.MiddleRight;
            uiFoulsValue1.TextColor = Color.White;
            uiMenu.Add(uiFoulsValue1);

            // The second player's labels repeat the first player's set in the same order.
            Label uiPlayer2Name = new Label(Manager);
            uiPlayer2Name.TextColor = Color.LightSeaGreen;
            uiMenu.Add(uiPlayer2Name);

            Label uiPottedLabel2 = new Label(Manager);
            uiPottedLabel2.TextColor = Color.White;
            uiMenu.Add(uiPottedLabel2);

            Label uiShotsLabel2 = new Label(Manager);
            uiShotsLabel2.TextColor = Color.White;
            uiMenu.Add(uiShotsLabel2);

            Label uiFoulsLabel2 = new Label(Manager);
            uiFoulsLabel2.TextColor = Color.White;
            uiMenu.Add(uiFoulsLabel2);

            Label uiPottedValue2 = new Label(Manager);
            uiPottedValue2.Alignment = Alignment.MiddleRight;
            uiPottedValue2.TextColor = Color.White;
            uiMenu.Add(uiPottedValue2);

            Label uiShotsValue2 = new Label(Manager);
            uiShotsValue2.Alignment = Alignment.MiddleRight;
            uiShotsValue2.TextColor = Color.White;
            uiMenu.Add(uiShotsValue2);

            Label uiFoulsValue2 = new Label(Manager);
            uiFoulsValue2.Alignment = Alignment.MiddleRight;
            uiFoulsValue2.TextColor = Color.White;
            uiMenu.Add(uiFoulsValue2);

            // All four outcome images start hidden and are kept in fields, so other methods can
            // switch on the one that matches the game's end.
            uiYouWonImage = new ImageBox(Manager);
            uiYouWonImage.Image = Content.Load<Texture2D>("Textures\\Screens\\you_won");
            uiYouWonImage.Color = Color.White;
            uiYouWonImage.SizeMode = SizeMode.Stretched;
            uiYouWonImage.Visible = false;
            uiMenu.Add(uiYouWonImage);

            uiYouLostImage = new ImageBox(Manager);
            uiYouLostImage.Image = Content.Load<Texture2D>("Textures\\Screens\\you_lost");
            uiYouLostImage.Color = Color.White;
            uiYouLostImage.SizeMode = SizeMode.Stretched;
            uiYouLostImage.Visible = false;
            uiMenu.Add(uiYouLostImage);

            uiPlayer1WonImage = new ImageBox(Manager);
            uiPlayer1WonImage.Image = Content.Load<Texture2D>("Textures\\Screens\\player1_won");
            uiPlayer1WonImage.Color = Color.White;
            uiPlayer1WonImage.SizeMode = SizeMode.Stretched;
            uiPlayer1WonImage.Visible = false;
            uiMenu.Add(uiPlayer1WonImage);

            uiPlayer2WonImage = new ImageBox(Manager);
            uiPlayer2WonImage.Image = Content.Load<Texture2D>("Textures\\Screens\\player2_won");
            uiPlayer2WonImage.Color = Color.White;
            uiPlayer2WonImage.SizeMode = SizeMode.Stretched;
            uiPlayer2WonImage.Visible = false;
            uiMenu.Add(uiPlayer2WonImage);

            // uiResult1 holds the first player's value labels by index: 0, 1 and 2 are statistics
            // and 3 is the name. It is created with length 5, and only indices 0 to 3 are
            // filled here.
            uiResult1 = new Label[5];
            uiResult1[0] = uiPottedValue1;
            uiResult1[1] = uiShotsValue1;
            uiResult1[2] = uiFoulsValue1;
            uiResult1[3] = uiPlayer1Name;

            // uiResult2 follows the same order as uiResult1 for the second player, with the name
            // label at index 3.
            uiResult2 = new Label[4];
            uiResult2[0] = uiPottedValue2;
            uiResult2[1] = uiShotsValue2;
            uiResult2[2] = uiFoulsValue2;
            uiResult2[3] = uiPlayer2Name;

            // The close button is a field and uses the same focus handlers and Loop animation as
            // the option buttons. Its clicks go to uiResultsClose_Click.
            uiResultsClose = new Button(Manager);
            uiResultsClose.Color = Color.Transparent;
            uiResultsClose.Tag = new Animatable(uiResultsClose, Color.Gray, Color.Ivory, Color.Transparent, AnimatableMode.Loop);
            uiResultsClose.FocusGained += new EventHandler(uiControl_FocusGained);
            uiResultsClose.FocusLost += new EventHandler(uiControl_FocusLost);
            uiResultsClose.Click += new EventHandler(uiResultsClose_Click);
            uiMenu.Add(uiResultsClose);
        }
        #endregion
    }
}
