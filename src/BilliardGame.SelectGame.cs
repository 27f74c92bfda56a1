/*
 * Builds the hidden select-game menu window from Neoforce controls and stores it in uiMenuTable
 * under Menu.SelectGame, so other code can look the window up by that key. The window holds a
 * title label, a fixed rules label with a description label inside it, and single-player and
 * multiplayer buttons, with a lock image placed inside the multiplayer button. Both buttons use
 * the shared uiControl focus handlers and act on GamePadDown, and the multiplayer button adds its
 * own focus handlers after the shared ones. This method needs Manager and uiMenuTable to exist,
 * and Content must be able to load textures.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TomShane.Neoforce.Controls;

namespace Billiards
{
    public partial class BilliardGame : Application, IGame, INotifiable
    {
        private void InitializeNeoforceSelectGame()
        {
            Window uiSelectGameMenu = new Window(Manager);
			// The name is the enum value's string, so it matches the key used when the window is
			// stored in uiMenuTable below.
			uiSelectGameMenu.Name = Menu.SelectGame.ToString();
			uiSelectGameMenu.Alpha = 192;
			uiSelectGameMenu.BorderVisible = false;
			uiSelectGameMenu.CloseButtonVisible = false;
			uiSelectGameMenu.IconVisible = false;
			uiSelectGameMenu.Movable = false;
			uiSelectGameMenu.Resizable = false;
			// Starts hidden. Setting Visible later fires the uiMenu_VisibleChanged handler
			// subscribed below, which the select-items window also uses.
			uiSelectGameMenu.Visible = false;
			uiSelectGameMenu.Tag = new Animatable(uiSelectGameMenu, Color.Transparent, Color.Ivory, Color.Transparent, AnimatableMode.Stay, 0f);
			uiSelectGameMenu.VisibleChanged += new TomShane.Neoforce.Controls.EventHandler(uiMenu_VisibleChanged);
			Manager.Add(uiSelectGameMenu);
            uiMenuTable[Menu.SelectGame] = uiSelectGameMenu;

			Label uiSelectGameTitle = new Label(Manager);
			uiSelectGameTitle.TextColor = Color.LightSeaGreen;
			uiSelectGameMenu.Add(uiSelectGameTitle);

			// This label is kept in a field, so other methods can reach it; the title and
			// description labels are locals. The line break in the text gives two centered lines.
			uiSelectGameType = new Label(Manager);
			uiSelectGameType.Color = Color.Transparent;
			uiSelectGameType.Alignment = TomShane.Neoforce.Controls.Alignment.MiddleCenter;
			uiSelectGameType.Text = "PLAYER WHO POTS THE 8\r\nLEGALLY WINS THE GAME";
			uiSelectGameMenu.Add(uiSelectGameType);

			Label uiSelectGameTypeDesc = new Label(Manager);
            uiSelectGameTypeDesc.TextColor = Color.LightSeaGreen;
            // This label is added to the rules label, not to the window, so it sits in that
            // label's control tree.
            uiSelectGameType.Add(uiSelectGameTypeDesc);

            uiSelectSinglePlayer = new Button(Manager);
            uiSelectSinglePlayer.Color = Color.Transparent;
			uiSelectSinglePlayer.Tag = new Animatable(uiSelectSinglePlayer, Color.Gray, Color.Ivory, Color.Transparent, AnimatableMode.Loop, 0f);
			uiSelectSinglePlayer.FocusGained += new TomShane.Neoforce.Controls.EventHandler(uiControl_FocusGained);
			uiSelectSinglePlayer.FocusLost += new TomShane.Neoforce.Controls.EventHandler(uiControl_FocusLost);
			// Subscribed to GamePadDown rather than Click, so this handler runs on gamepad input.
			uiSelectSinglePlayer.GamePadDown += new TomShane.Neoforce.Controls.GamePadEventHandler(uiSelectSinglePlayer_Click);
			uiSelectGameMenu.Add(uiSelectSinglePlayer);

			uiSelectMultiplayer = new Button(Manager);
			uiSelectMultiplayer.Color = Color.Transparent;
			uiSelectMultiplayer.Tag = new Animatable(uiSelectMultiplayer, Color.Gray, Color.Ivory, Color.Transparent, AnimatableMode.Loop, 0f);
			uiSelectMultiplayer.FocusGained += new TomShane.Neoforce.Controls.EventHandler(uiControl_FocusGained);
			// Each focus event has two handlers. Delegates run in the order they were added, so
			// the shared uiControl handler runs before the multiplayer-specific one, for both gain
			// and loss.
			uiSelectMultiplayer.FocusGained += new TomShane.Neoforce.Controls.EventHandler(uiSelectMultiplayer_FocusGained);
			uiSelectMultiplayer.FocusLost += new TomShane.Neoforce.Controls.EventHandler(uiControl_FocusLost);
			uiSelectMultiplayer.FocusLost += new TomShane.Neoforce.Controls.EventHandler(uiSelectMultiplayer_FocusLost);
			uiSelectMultiplayer.GamePadDown += new TomShane.Neoforce.Controls.GamePadEventHandler(uiSelectMultiplayer_Click);
			uiSelectGameMenu.Add(uiSelectMultiplayer);

			#region Multiplayer Lock

			Microsoft.Xna.Framework.Graphics.Texture2D uiLockImage = base.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(@"Textures\Screens\lock");

			uiMultiplayerLockImage = new ImageBox(Manager);
			uiMultiplayerLockImage.Image = uiLockImage; 
			uiMultiplayerLockImage.Color = Color.LightGray;
			// The position and size are fixed pixel values, stretched to fit. The image is a child
			// of the multiplayer button, not of the window.
			uiMultiplayerLockImage.SetPosition(295, 5);
			uiMultiplayerLockImage.SetSize(16, 20);
			uiMultiplayerLockImage.SizeMode = SizeMode.Stretched;
			uiSelectMultiplayer.Add(uiMultiplayerLockImage);

			#endregion
        }
    }
}
