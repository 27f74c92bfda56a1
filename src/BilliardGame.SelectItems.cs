/*
 * Builds the hidden select-items menu window and stores it in uiMenuTable under Menu.SelectItems.
 * It creates buttons for table, table size, balls, solid and stripe flags, mode, two players,
 * difficulty and confirm. Each button gets an Animatable tag and the shared focus handlers, and
 * all but confirm get a child label. Table, table size and balls also get the lockable-item focus
 * handlers and a lock image, and a lock message label sits on the window itself. The buttons and
 * the lock message are stored in fields so other methods can reach them; the other labels stay
 * local.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TomShane.Neoforce.Controls;

namespace Billiards
{
    public partial class BilliardGame : Application, IGame, INotifiable
    {
        private void InitializeNeoforceSelectItems()
        {
            Window uiSelectItemsMenu = new Window(Manager);
			// Named from the enum string so the name matches the uiMenuTable key used below.
			uiSelectItemsMenu.Name = Menu.SelectItems.ToString();
			uiSelectItemsMenu.Alpha = 192;
			uiSelectItemsMenu.BorderVisible = false;
			uiSelectItemsMenu.CloseButtonVisible = false;
			uiSelectItemsMenu.IconVisible = false;
			uiSelectItemsMenu.Movable = false;
			uiSelectItemsMenu.Resizable = false;
			uiSelectItemsMenu.Visible = false;
			// The window uses AnimatableMode.Stay, while every button below uses Loop with the
			// same Gray, Ivory and Transparent colors.
			uiSelectItemsMenu.Tag = new Animatable(uiSelectItemsMenu, Color.Transparent, Color.Ivory, Color.Transparent, AnimatableMode.Stay, 0f);
			uiSelectItemsMenu.VisibleChanged += new TomShane.Neoforce.Controls.EventHandler(uiMenu_VisibleChanged);
			Manager.Add(uiSelectItemsMenu);
            uiMenuTable[Menu.SelectItems] = uiSelectItemsMenu;

            Label uiSelectItemsTitle = new Label(Manager);
			uiSelectItemsTitle.TextColor = Color.LightSeaGreen;
		    uiSelectItemsMenu.Add(uiSelectItemsTitle);

            uiSelectTable = new Button(Manager);
			// This call runs after uiSelectTable exists but before its Color is set. Anything it
			// leaves on the button's Color is replaced by the Transparent assignment on the next
			// line.
			SelectTableColor();
			uiSelectTable.Color = Color.Transparent;
			uiSelectTable.Tag = new Animatable(uiSelectTable, Color.Gray, Color.Ivory, Color.Transparent, AnimatableMode.Loop, 0f);
			uiSelectTable.FocusGained += new TomShane.Neoforce.Controls.EventHandler(uiControl_FocusGained);
			// Lockable items get a second pair of focus handlers. Delegates run in the order they
			// were added, so uiControl_FocusGained runs before uiLockableItem_FocusGained, and the
			// same holds for FocusLost.
			uiSelectTable.FocusGained += new TomShane.Neoforce.Controls.EventHandler(uiLockableItem_FocusGained);
			uiSelectTable.FocusLost += new TomShane.Neoforce.Controls.EventHandler(uiControl_FocusLost);
			uiSelectTable.FocusLost += new TomShane.Neoforce.Controls.EventHandler(uiLockableItem_FocusLost);
			// Table, table size, balls, the flags and mode act on Click. The player, difficulty
			// and confirm buttons further down act on GamePadDown.
			uiSelectTable.Click += new TomShane.Neoforce.Controls.EventHandler(uiSelectTable_Click);
			uiSelectItemsMenu.Add(uiSelectTable);

            Label uiSelectTableDescription = new Label(Manager);
			uiSelectTableDescription.TextColor = Color.LightSeaGreen;
			uiSelectTable.Add(uiSelectTableDescription);

            uiSelectTableSize = new Button(Manager);
            uiSelectTableSize.Color = Color.Transparent;
            uiSelectTableSize.Tag = new Animatable(uiSelectTableSize, Color.Gray, Color.Ivory, Color.Transparent, AnimatableMode.Loop, 0f);
            uiSelectTableSize.FocusGained += new TomShane.Neoforce.Controls.EventHandler(uiControl_FocusGained);
            uiSelectTableSize.FocusGained += new TomShane.Neoforce.Controls.EventHandler(uiLockableItem_FocusGained);
            uiSelectTableSize.FocusLost += new TomShane.Neoforce.Controls.EventHandler(uiControl_FocusLost);
            uiSelectTableSize.FocusLost += new TomShane.Neoforce.Controls.EventHandler(uiLockableItem_FocusLost);
            uiSelectTableSize.Click += new TomShane.Neoforce.Controls.EventHandler(uiSelectTableSize_Click);
            uiSelectItemsMenu.Add(uiSelectTableSize);

            Label uiSelectTableSizeDescription = new Label(Manager);
            // The size label is the only orange description in this menu.
            uiSelectTableSizeDescription.TextColor = Color.Orange;
            uiSelectTableSize.Add(uiSelectTableSizeDescription);

            uiSelectBalls = new Button(Manager);
            uiSelectBalls.Color = Color.Transparent;
            uiSelectBalls.Tag = new Animatable(uiSelectBalls, Color.Gray, Color.Ivory, Color.Transparent, AnimatableMode.Loop, 0f);
			uiSelectBalls.FocusGained += new TomShane.Neoforce.Controls.EventHandler(uiControl_FocusGained);
			uiSelectBalls.FocusGained += new TomShane.Neoforce.Controls.EventHandler(uiLockableItem_FocusGained);
			uiSelectBalls.FocusLost += new TomShane.Neoforce.Controls.EventHandler(uiControl_FocusLost);
			uiSelectBalls.FocusLost += new TomShane.Neoforce.Controls.EventHandler(uiLockableItem_FocusLost);
            uiSelectBalls.Click += new TomShane.Neoforce.Controls.EventHandler(uiSelectBalls_Click);
            uiSelectItemsMenu.Add(uiSelectBalls);
            
            Label uiSelectBallsDescription = new Label(Manager);
            uiSelectBallsDescription.TextColor = Color.LightSeaGreen;
            uiSelectBalls.Add(uiSelectBallsDescription);
            
            uiSelectSolidFlag = new Button(Manager);
            uiSelectSolidFlag.Color = Color.Transparent;
            uiSelectSolidFlag.Tag = new Animatable(uiSelectBalls, Color.Gray, Color.Ivory, Color.Transparent, AnimatableMode.Loop, 0f);
			uiSelectSolidFlag.FocusGained += new TomShane.Neoforce.Controls.EventHandler(uiControl_FocusGained);
			uiSelectSolidFlag.FocusLost += new TomShane.Neoforce.Controls.EventHandler(uiControl_FocusLost);
            // The flag buttons get only the shared focus handlers, not the lockable ones, and they
            // have no lock image.
            uiSelectSolidFlag.Click += new TomShane.Neoforce.Controls.EventHandler(uiSelectSolidFlag_Click);
			uiSelectItemsMenu.Add(uiSelectSolidFlag);

			Label uiSelectYellowDesc = new Label(Manager);
			// The yellow text here and the red text on the stripe label match the yellow and red
			// text of the player 1 and player 2 labels below.
			uiSelectYellowDesc.TextColor = Color.Yellow;
			uiSelectSolidFlag.Add(uiSelectYellowDesc);
			
            uiSelectStripeFlag = new Button(Manager);
            uiSelectStripeFlag.Color = Color.Transparent;
            uiSelectStripeFlag.Tag = new Animatable(uiSelectBalls, Color.Gray, Color.Ivory, Color.Transparent, AnimatableMode.Loop, 0f);
			uiSelectStripeFlag.FocusGained += new TomShane.Neoforce.Controls.EventHandler(uiControl_FocusGained);
			uiSelectStripeFlag.FocusLost += new TomShane.Neoforce.Controls.EventHandler(uiControl_FocusLost);
            uiSelectStripeFlag.Click += new TomShane.Neoforce.Controls.EventHandler(uiSelectStripeFlag_Click);
			uiSelectItemsMenu.Add(uiSelectStripeFlag);

			Label uiSelectRedDesc = new Label(Manager);
			uiSelectRedDesc.TextColor = Color.Red;
			uiSelectStripeFlag.Add(uiSelectRedDesc);

            // Both flag buttons start hidden, and nothing in this method makes them visible.
            uiSelectSolidFlag.Visible = false;
            uiSelectStripeFlag.Visible = false;

            uiSelectMode = new Button(Manager);
            uiSelectMode.Color = Color.Transparent;
            uiSelectMode.Tag = new Animatable(uiSelectMode, Color.Gray, Color.Ivory, Color.Transparent, AnimatableMode.Loop, 0f);
			uiSelectMode.FocusGained += new TomShane.Neoforce.Controls.EventHandler(uiControl_FocusGained);
			uiSelectMode.FocusLost += new TomShane.Neoforce.Controls.EventHandler(uiControl_FocusLost);
			// Mode has only the shared focus handlers and no lock image, like the flag buttons.
			uiSelectMode.Click += new TomShane.Neoforce.Controls.EventHandler(uiSelectMode_Click);
			uiSelectItemsMenu.Add(uiSelectMode);

			Label uiSelectModeDescription = new Label(Manager);
			uiSelectModeDescription.TextColor = Color.LightSeaGreen;
			uiSelectMode.Add(uiSelectModeDescription);

			uiSelectPlayer1 = new Button(Manager);
			uiSelectPlayer1.Color = Color.Transparent;
			uiSelectPlayer1.Tag = new Animatable(uiSelectPlayer1, Color.Gray, Color.Ivory, Color.Transparent, AnimatableMode.Loop, 0f);
			uiSelectPlayer1.FocusGained += new TomShane.Neoforce.Controls.EventHandler(uiControl_FocusGained);
			uiSelectPlayer1.FocusLost += new TomShane.Neoforce.Controls.EventHandler(uiControl_FocusLost);
			// Player and difficulty buttons respond only through GamePadDown; no Click handler is
			// attached.
			uiSelectPlayer1.GamePadDown += new TomShane.Neoforce.Controls.GamePadEventHandler(uiSelectPlayer1_Click);
			uiSelectItemsMenu.Add(uiSelectPlayer1);

			Label uiSelectPlayer1Text = new Label(Manager);
			uiSelectPlayer1Text.TextColor = Color.Yellow;
			uiSelectPlayer1.Add(uiSelectPlayer1Text);

			uiSelectPlayer2 = new Button(Manager);
			uiSelectPlayer2.Color = Color.Transparent;
			uiSelectPlayer2.Tag = new Animatable(uiSelectPlayer2, Color.Gray, Color.Ivory, Color.Transparent, AnimatableMode.Loop, 0f);
			uiSelectPlayer2.FocusGained += new TomShane.Neoforce.Controls.EventHandler(uiControl_FocusGained);
			uiSelectPlayer2.FocusLost += new TomShane.Neoforce.Controls.EventHandler(uiControl_FocusLost);
			uiSelectPlayer2.GamePadDown += new TomShane.Neoforce.Controls.GamePadEventHandler(uiSelectPlayer2_Click);
			uiSelectItemsMenu.Add(uiSelectPlayer2);

			Label uiSelectPlayer2Text = new Label(Manager);
			uiSelectPlayer2Text.TextColor = Color.Red;
			uiSelectPlayer2.Add(uiSelectPlayer2Text);

			// Both player buttons start hidden, like the flag buttons. The difficulty and confirm
			// buttons stay visible.
			uiSelectPlayer1.Visible = false;
			uiSelectPlayer2.Visible = false;

			uiSelectDifficulty = new Button(Manager);
			uiSelectDifficulty.Color = Color.Transparent;
			uiSelectDifficulty.Tag = new Animatable(uiSelectDifficulty, Color.Gray, Color.Ivory, Color.Transparent, AnimatableMode.Loop, 0f);
			uiSelectDifficulty.FocusGained += new TomShane.Neoforce.Controls.EventHandler(uiControl_FocusGained);
			uiSelectDifficulty.FocusLost += new TomShane.Neoforce.Controls.EventHandler(uiControl_FocusLost);
			uiSelectDifficulty.GamePadDown += new TomShane.Neoforce.Controls.GamePadEventHandler(uiSelectDifficulty_Click);
			uiSelectItemsMenu.Add(uiSelectDifficulty);

			Label uiSelectDifficultyText = new Label(Manager);
			uiSelectDifficultyText.TextColor = Color.Yellow;
			uiSelectDifficulty.Add(uiSelectDifficultyText);
            
            // Confirm is the only button here with no child label.
            uiSelectConfirm = new Button(Manager);
            uiSelectConfirm.Color = Color.Transparent;
            uiSelectConfirm.Tag = new Animatable(uiSelectConfirm, Color.Gray, Color.Ivory, Color.Transparent, AnimatableMode.Loop, 0f);
            uiSelectConfirm.FocusGained += new TomShane.Neoforce.Controls.EventHandler(uiControl_FocusGained);
            uiSelectConfirm.FocusLost += new TomShane.Neoforce.Controls.EventHandler(uiControl_FocusLost);
            uiSelectConfirm.GamePadDown += new TomShane.Neoforce.Controls.GamePadEventHandler(uiSelectConfirm_Click);
            uiSelectItemsMenu.Add(uiSelectConfirm);

            #region Lock Images

            // Loaded once and shared by all three lock images. ContentManager caches assets by
            // name, so the select-game menu's load of this same path returns the same asset.
            Microsoft.Xna.Framework.Graphics.Texture2D uiLockImage = base.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(@"Textures\Screens\lock");

            uiTableLockImage = new ImageBox(Manager);
            uiTableLockImage.Image = uiLockImage; 
            uiTableLockImage.Color = Color.LightGray;
            // Every lock image uses the same fixed 295,5 position and 16 by 20 size, stretched to
            // fit, relative to the button it is added to.
            uiTableLockImage.SetPosition(295, 5);
            uiTableLockImage.SetSize(16, 20);
            uiTableLockImage.SizeMode = SizeMode.Stretched;
            uiSelectTable.Add(uiTableLockImage);

            uiTableSizeLockImage = new ImageBox(Manager);
            uiTableSizeLockImage.Image = uiLockImage; 
            uiTableSizeLockImage.Color = Color.LightGray;
            uiTableSizeLockImage.SetPosition(295, 5);
            uiTableSizeLockImage.SetSize(16, 20);
            uiTableSizeLockImage.SizeMode = SizeMode.Stretched;
            uiSelectTableSize.Add(uiTableSizeLockImage);

            uiBallsLockImage = new ImageBox(Manager);
            uiBallsLockImage.Image = uiLockImage; 
            uiBallsLockImage.Color = Color.LightGray;
            uiBallsLockImage.SetPosition(295, 5);
            uiBallsLockImage.SetSize(16, 20);
            uiBallsLockImage.SizeMode = SizeMode.Stretched;

            uiLockDescText = new Label(Manager);
            // This label sits on the window itself rather than on a button, in a fixed 400 by 40
            // pixel rectangle at 10,170. Its two-line text is centered.
            uiLockDescText.SetPosition(10, 170);
            uiLockDescText.SetSize(400, 40);
            uiLockDescText.TextColor = Color.LightGoldenrodYellow;
            uiLockDescText.Alignment = TomShane.Neoforce.Controls.Alignment.MiddleCenter;
            uiLockDescText.Text = "YOU NEED TO PURCHASE\r\nTHE GAME TO UNLOCK";
            uiSelectItemsMenu.Add(uiLockDescText);

            // The balls lock image is attached only here, after the lock message label has been
            // created. It still ends up as a child of uiSelectBalls, the same way the other two
            // images belong to their buttons.
            uiSelectBalls.Add(uiBallsLockImage);

            #endregion
        }
    }
}
