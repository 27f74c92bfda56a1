/*
 * Drives the game-setup menus, the post-game lucky draw and the profile store behind the HUD. The
 * menu handlers fill the shared gameConfigurationField and itemsConfiguration, and use lastMenu to
 * decide whether the confirm press may start a game. Selecting single player sets lastMenu to
 * SelectGame; confirming starts the game and sets it back to Off, as does a multiplayer quick
 * start. After a completed game with at most one human player, closing the results opens the lucky
 * draw. Closing the draw saves the profile, and saving then shows the level-up menu or returns to
 * the lobby. Profiles are read from and written to an XML collection under the content root, keyed
 * by gamertag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using BEPUphysics;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using TomShane.Neoforce.Controls;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using EventArgs = TomShane.Neoforce.Controls.EventArgs;

namespace Billiards
{
    public partial class BilliardGame : Application, IGame, INotifiable
    {
        private void uiSelectGameType_Click(object sender, EventArgs e) {
            Program.WriteLine();
        }

        /// <summary>
        /// Only the A or Y button acts here, and only outside trial mode with a Live-signed-in
        /// gamer on the pressing controller. The select-game menu is animated out, and the pressing
        /// controller becomes the default one for the quick start.
        /// </summary>
        private void uiSelectMultiplayer_Click(object sender, GamePadEventArgs e) {
            if (e.Button != GamePadButton.A && e.Button != GamePadButton.Y) {
                return;
            }
            if (Guide.IsTrialMode) {
                return;
            }
            if (!CheckGamerSignedIn(e.PlayerIndex)) {
                return;
            }
            (uiMenuTable[Menu.SelectGame].Tag as Animatable).State = AnimationState.Out;
            defaultControllerIndex = e.PlayerIndex;
            QuickStartMultiplayer(true);
        }

        /// <summary>
        /// AbortGame runs first, so any game in progress ends before matchmaking begins. When yes
        /// is true, both controller slots take the same default controller, because this machine
        /// supplies a single player to the network session. When yes is false, the only effect
        /// after the abort is that the fifth menu control is shown again.
        /// </summary>
        internal void QuickStartMultiplayer(bool yes) {
            AbortGame();
            if (yes) {
                uiMenuTable[Menu.SelectGame].Visible = false;
                gameConfigurationField.ControllerIDs[0] = (byte)defaultControllerIndex;
                gameConfigurationField.ControllerIDs[1] = (byte)defaultControllerIndex;
                NetworkManager.Instance.QuickStartMultiplayer();
                // With lastMenu at Off, uiSelectConfirm_Click returns early, so a confirm press
                // during matchmaking cannot also start a local game.
                lastMenu = Menu.Off;
                ShowText(FontSize.Heading3, "THE GAME WILL START\r\nMOMENTARILY...", "");
                // The menu controls are addressed by position. Reordering the children of
                // uiMenuControls changes which buttons these lines hide, show or relabel as
                // CANCEL.
                uiMenuControls.Controls.ElementAt(0).Visible = false;
                uiMenuControls.Controls.ElementAt(1).Visible = false;
                uiMenuControls.Controls.ElementAt(2).Visible = true;
                uiMenuControls.Controls.ElementAt(3).Visible = true;
                uiMenuControls.Controls.ElementAt(3).Text = "CANCEL";
                uiMenuControls.Controls.ElementAt(4).Visible = false;
                return;
            }
            uiMenuControls.Controls.ElementAt(4).Visible = true;
        }

        /// <summary>
        /// Opens the items menu and records SelectGame as the last menu. This is what lets the
        /// later confirm press pass its lastMenu check.
        /// </summary>
        private void uiSelectSinglePlayer_Click(object sender, GamePadEventArgs e) {
            if (e.Button != GamePadButton.A && e.Button != GamePadButton.Y) {
                return;
            }
            if (!CheckGamerSignedIn(e.PlayerIndex)) {
                return;
            }
            uiMenuTable[Menu.SelectItems].Visible = true;
            lastMenu = Menu.SelectGame;
        }

        /// <summary>
        /// Scans the signed-in gamers for one on the given controller who is signed in to Live. On
        /// a match, that controller becomes the UI's active input player. Otherwise a one-pane
        /// sign-in guide is requested, unless the guide is already open. False is returned either
        /// way, so the caller drops this press and the user must press again after signing in.
        /// </summary>
        private bool CheckGamerSignedIn(PlayerIndex playerIndex) {
            foreach (SignedInGamer gamer in Gamer.SignedInGamers) {
                if (gamer.IsSignedInToLive && gamer.PlayerIndex == playerIndex) {
                    Manager.Input.ActivePlayer = playerIndex;
                    return true;
                }
            }
            if (!Guide.IsVisible) {
                Guide.ShowSignIn(1, RequireSignIn);
            }
            return false;
        }

        /// <summary>
        /// Confirming requires A or Y, a signed-in gamer and a lastMenu other than Off. The
        /// selection menu is animated out, the controller slots are filled, network ids are cleared
        /// and the game starts.
        /// </summary>
        private void uiSelectConfirm_Click(object sender, GamePadEventArgs e) {
            if (e.Button != GamePadButton.A && e.Button != GamePadButton.Y) {
                return;
            }
            if (!CheckGamerSignedIn(e.PlayerIndex)) {
                return;
            }
            if (lastMenu == Menu.Off) {
                return;
            }
            (uiMenuTable[Menu.SelectItems].Tag as Animatable).State = AnimationState.Out;
            // The player selectors are visible only in multiplayer mode, because
            // uiSelectMode_Click toggles them together. When both are hidden, the game is
            // configured for one local gamer on the pressing controller.
            if (!uiSelectPlayer1.Visible && !uiSelectPlayer2.Visible) {
                gameConfigurationField.LocalGamerIDs = new byte[]
                {32, 0};
                gameConfigurationField.ControllerIDs = new byte[]
                {(byte)e.PlayerIndex, 0};
            } else {
                // In multiplayer, any slot whose label still reads NONE after trimming and
                // upper-casing takes the pressing controller. For example, if player 1 chose
                // QUADRANT 2 and player 2 is still NONE, a press from controller Three gives
                // ControllerIDs {1, 2}.
                if (string.Compare(uiSelectPlayer1.Text.Trim().ToUpper(), "NONE") == 0) {
                    gameConfigurationField.ControllerIDs[0] = (byte)e.PlayerIndex;
                }
                if (string.Compare(uiSelectPlayer2.Text.Trim().ToUpper(), "NONE") == 0) {
                    gameConfigurationField.ControllerIDs[1] = (byte)e.PlayerIndex;
                }
            }
            // A fresh two-byte array sets both network gamer ids to zero for this locally started
            // game.
            gameConfigurationField.NetworkGamerIDs = new byte[2];
            StartGame();
            // Resetting lastMenu after StartGame makes a repeated confirm press return at the
            // check above instead of starting a second game.
            lastMenu = Menu.Off;
        }

        /// <summary>
        /// Outside trial mode, each press advances the table colour index, and SelectTableColor
        /// applies the new value.
        /// </summary>
        private void uiSelectTable_Click(object sender, EventArgs e) {
            if (Guide.IsTrialMode) {
                return;
            }
            itemsConfiguration.TableColorIndex++;
            SelectTableColor();
        }

        private void uiSelectTableSize_Click(object sender, EventArgs e) {
            if (Guide.IsTrialMode) {
                return;
            }
            // The label is indexed by the size value cast to int, so TableSizeName needs an entry
            // at every index the size can take.
            itemsConfiguration.TableSize++;
            SelectTableSize(true);
            Button button = sender as Button;
            button.Text = indent +
                EnumStrings.TableSizeName[(int)ItemsConfiguration.TableSize];
        }

        private void uiSelectBalls_Click(object sender, EventArgs e) {
            if (Guide.IsTrialMode) {
                return;
            }
            // The solid and stripe flag buttons are shown only for the YellowAndRed ball set and
            // hidden for every other set.
            itemsConfiguration.BallType++;
            if (ItemsConfiguration.BallType == BallType.YellowAndRed) {
                uiSelectSolidFlag.Visible = true;
                uiSelectStripeFlag.Visible = true;
            } else {
                uiSelectSolidFlag.Visible = false;
                uiSelectStripeFlag.Visible = false;
            }
            Button button = sender as Button;
            button.Text = indent +
                EnumStrings.BallTypeName[(int)ItemsConfiguration.BallType];
        }

        /// <summary>
        /// Retextures the solid group and then labels the button with the current FlagSolid value
        /// in upper case.
        /// </summary>
        private void uiSelectSolidFlag_Click(object sender, EventArgs e) {
            Program.WriteLine();
            BilliardBall.ChangeBallTextures(BallGroup.Solids);
            uiSelectSolidFlag.Text = indent + BilliardBall.FlagSolid.ToString().ToUpper();
        }

        private void uiSelectStripeFlag_Click(object sender, EventArgs e) {
            Program.WriteLine();
            BilliardBall.ChangeBallTextures(BallGroup.Stripes);
            uiSelectStripeFlag.Text = indent + BilliardBall.FlagStripe.ToString().ToUpper();
        }

        /// <summary>
        /// Toggles between single player and multiplayer. Both player selectors always share player
        /// 1's visibility, and that visibility is what the confirm handler reads to pick the mode.
        /// Multiplayer marks both local gamer slots, moves focus to player 1 and hides difficulty.
        /// Single player clears the second slot and shows difficulty again.
        /// </summary>
        private void uiSelectMode_Click(object sender, EventArgs e) {
            Button button = sender as Button;
            uiSelectPlayer1.Visible = !uiSelectPlayer1.Visible;
            uiSelectPlayer2.Visible = uiSelectPlayer1.Visible;
            if (uiSelectPlayer1.Visible) {
                gameConfigurationField.LocalGamerIDs = new byte[]
                {32, 32};
                button.Text = indent + "MULTIPLAYER";
                uiSelectPlayer1.Focused = true;
                uiSelectDifficulty.Visible = false;
            } else {
                gameConfigurationField.LocalGamerIDs = new byte[]
                {32, 0};
                button.Text = indent + "SINGLE PLAYER";
                uiSelectDifficulty.Visible = true;
            }
        }

        /// <summary>
        /// Assigns the pressing controller to the first slot and labels it one-based, so
        /// PlayerIndex.Three shows as QUADRANT 3. Focus then moves to player 2, and from there to
        /// confirm, which chains the selection order.
        /// </summary>
        private void uiSelectPlayer1_Click(object sender, GamePadEventArgs e) {
            if (e.Button != GamePadButton.A && e.Button != GamePadButton.Y) {
                return;
            }
            gameConfigurationField.ControllerIDs[0] = (byte)e.PlayerIndex;
            uiSelectPlayer1.Text = indent + "QUADRANT " + ((int)e.PlayerIndex + 1);
            uiSelectPlayer2.Focused = true;
        }

        private void uiSelectPlayer2_Click(object sender, GamePadEventArgs e) {
            if (e.Button != GamePadButton.A && e.Button != GamePadButton.Y) {
                return;
            }
            gameConfigurationField.ControllerIDs[1] = (byte)e.PlayerIndex;
            uiSelectPlayer2.Text = indent + "QUADRANT " + ((int)e.PlayerIndex + 1);
            uiSelectConfirm.Focused = true;
        }

        /// <summary>
        /// The difficulty is derived from the button's own label and cycles Easy, Medium, Hard,
        /// Easy. Any label that matches neither Easy nor Medium, such as an initial one, falls
        /// through to Easy.
        /// </summary>
        private void uiSelectDifficulty_Click(object sender, GamePadEventArgs e) {
            if (e.Button != GamePadButton.A && e.Button != GamePadButton.Y) {
                return;
            }
            if (uiSelectDifficulty.Text == indent + GameDifficulty.Easy.ToString().ToUpper()) {
                gameConfigurationField.Difficulty = GameDifficulty.Medium;
                uiSelectDifficulty.Text = indent + GameDifficulty.Medium.ToString().ToUpper();
            } else if (uiSelectDifficulty.Text ==
                indent + GameDifficulty.Medium.ToString().ToUpper()) {
                gameConfigurationField.Difficulty = GameDifficulty.Hard;
                uiSelectDifficulty.Text = indent + GameDifficulty.Hard.ToString().ToUpper();
            } else {
                gameConfigurationField.Difficulty = GameDifficulty.Easy;
                uiSelectDifficulty.Text = indent + GameDifficulty.Easy.ToString().ToUpper();
            }
            uiSelectDifficulty.Focused = true;
        }

        /// <summary>
        /// Returns 1 when no player is active. Otherwise the profile's point total is passed by
        /// reference to the level computation, and only the resulting level is returned.
        /// </summary>
        private int GetGamepadPlayerExpLevel() {
            Player player = ActivePlayer;
            if (player == null) {
                return 1;
            }
            int point = player.Profile.Point;
            int result = 0;
            Statistics.GetExpLevelAndPoint(ref point, ref result);
            return result;
        }

        private void uiLevelUpClose_Click(object sender, EventArgs e) {
            TransitToState(BilliardState.LobbyState);
        }

        /// <summary>
        /// An unfinished game, or one with more than one human player, goes straight to the lobby.
        /// Otherwise the lucky draw opens and the HUD is refreshed.
        /// </summary>
        private void uiResultsClose_Click(object sender, EventArgs e) {
            if (!gameCompleted) {
                TransitToState(BilliardState.LobbyState);
                return;
            }
            int humanPlayers = players.Values.OfType<BilliardHumanPlayer>().Count();
            if (humanPlayers > 1) {
                TransitToState(BilliardState.LobbyState);
                return;
            }
            uiMenuTable[Menu.LuckyDraw].Visible = true;
            UpdateProfileUI(ActiveProfile);
        }

        private void SaveGame() {
            // With a connected storage device the profile is saved at once, and SaveProfile shows
            // the level-up or returns to the lobby. Otherwise a device selector is opened and a
            // flag records that a save is still due once the selection completes.
            if (storageDevice != null && storageDevice.IsConnected) {
                SaveProfile(ActiveProfile);
                return;
            }
            gameSaveRequested = true;
            // No callback or state is passed, so completion of the selector is known only through
            // the stored asyncResult.
            asyncResult =
                StorageDevice.BeginShowSelector(null, null);
        }

        private void uiLuckyDrawItem_Click(object sender, EventArgs e) {
            // Stop animation
            Animatable animatable = uiMenuTable[Menu.LuckyDraw]
                .Controls.ElementAt(0).Controls
                .ElementAt(0).Tag as Animatable;
            animatable.State = AnimationState.Idle;
            // Flip the card
            Button button = sender as Button;
            // The card face is flipped by copying the first skin layer, pointing its image at the
            // card-front texture and writing the layer back. The ivory text colour then makes the
            // prize visible.
            SkinLayer skinLayer = button.Skin.Layers[0];
            skinLayer.Image.Resource = uiPokerFront;
            button.Skin.Layers[0] = skinLayer;
            button.TextColor = Color.Ivory;
            // Display prize
            if (button.Text.StartsWith("+")) {
                uiLuckyDrawPrize.Text = "YOU HAVE WON " +
                    button.Text.Replace("+ ", "") + " POINTS !";
            } else if (button.Text == "X 2") {
                uiLuckyDrawPrize.Text = "YOU HAVE WON POINTS DOUBLED !";
            } else if (button.Text == "X 3") {
                uiLuckyDrawPrize.Text = "YOU HAVE WON POINTS TRIPLED !";
            }
            // Calculate accumulated points
            for (int i = 0; i < EnumStrings.LuckyDrawItemName.Length; i++) {
                if (button.Text == EnumStrings.LuckyDrawItemName[i]) {
                    BilliardHumanPlayer player = ActivePlayer as BilliardHumanPlayer;
                    Profile profile = player.Profile;
                    switch ((LuckyDrawItem)i) {
                    case LuckyDrawItem.Additional50Points:
                        profile.Point += 50;
                        break;
                    case LuckyDrawItem.Additional100Points:
                        profile.Point += 100;
                        break;
                    case LuckyDrawItem.Additional200Points:
                        profile.Point += 200;
                        break;
                    case LuckyDrawItem.Additional400Points:
                        profile.Point += 400;
                        break;
                    case LuckyDrawItem.DoublePoints:
                        profile.Point += 2 * (profile.Point - player.OldProfile.Point);
                        break;
                    case LuckyDrawItem.TriplePoints:
                        profile.Point += 3 * (profile.Point - player.OldProfile.Point);
                        break;
                    }
                    // Profile is a value type, since default(Profile) is used as an initialised
                    // value in LoadProfile, so the edited copy must be assigned back to the
                    // player.
                    player.Profile = profile;
                    break;
                }
            }
            // Disable other buttons
            foreach (Button item in uiLuckyDrawItems) {
                item.Enabled = false;
                if (item != button) {
                    item.Visible = false;
                }
            }
            uiLuckyDrawClose.Enabled = true;
        }

        /// <summary>
        /// The cards are re-enabled with transparent text, so their faces read blank again. The HUD
        /// is then refreshed with the new points, and SaveGame persists them.
        /// </summary>
        private void uiLuckyDrawClose_Click(object sender, EventArgs e) {
            // Hide prize
            uiLuckyDrawPrize.Text = "";
            // Enable other buttons
            foreach (Button item in uiLuckyDrawItems) {
                item.Enabled = true;
                item.TextColor = Color.Transparent;
            }
            uiLuckyDrawClose.Enabled = false;
            // Update profile
            UpdateProfileUI(ActiveProfile);
            SaveGame();
        }

        private void uiLuckyDrawClose_EnabledChanged(object sender, EventArgs e) {
            Program.WriteLine();
            Button button = sender as Button;
            // Focus follows only the transition to enabled, so the close button is not focused
            // when it is disabled.
            if (button.Enabled) {
                button.Focused = true;
            }
        }

        /// <summary>
        /// While the message animates in, each human player's controller vibrates at 0.2 on both
        /// motors. The matching InEnded handler sets both motors back to zero.
        /// </summary>
        private void uiMessage_InStarted(object sender, System.EventArgs e) {
            foreach (BilliardHumanPlayer player
                in Players.Values.OfType<BilliardHumanPlayer>()) {
                GamePad.SetVibration(player.ControllerIndex, 0.2f, 0.2f);
            }
        }

        private void uiMessage_InEnded(object sender, System.EventArgs e) {
            foreach (BilliardHumanPlayer player
                in Players.Values.OfType<BilliardHumanPlayer>()) {
                GamePad.SetVibration(player.ControllerIndex, 0, 0);
            }
        }

        /// <summary>
        /// A gamer without a Tag gets a default Profile there. The gamer picture is fetched
        /// asynchronously, while the stored profile for this gamertag is loaded at once to refresh
        /// the HUD. Other listeners receive CLIENT_SIGNED_IN with the controller index.
        /// </summary>
        private void SignedInGamer_SignedIn(object sender, SignedInEventArgs e) {
            if (e.Gamer.Tag == null) {
                e.Gamer.Tag = default(Profile);
            }
            e.Gamer.BeginGetProfile(SignedInGamer_EndGetProfile, e.Gamer);

            Profile profile = LoadProfile(e.Gamer.Gamertag);
            UpdateProfileUI(profile);
            DispatchEvent(new MessageEventArgs(Message.CLIENT_SIGNED_IN,
                (int)e.Gamer.PlayerIndex, 0));
        }

        private void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e) {
            DispatchEvent(new MessageEventArgs(Message.CLIENT_SIGNED_OUT,
                (int)e.Gamer.PlayerIndex, 0));
        }

        /// <summary>
        /// The async state is the gamer passed to BeginGetProfile. Once the profile has been
        /// fetched, the picture stream is decoded into uiGamerAvatar1's image and disposed after
        /// decoding.
        /// </summary>
        private void SignedInGamer_EndGetProfile(IAsyncResult asyncResult) {
            Gamer gamer = asyncResult.AsyncState as Gamer;
            gamer.EndGetProfile(asyncResult);
            using (Stream picture = gamer.GetProfile().GetGamerPicture())
                uiGamerAvatar1.Image = Texture2D.FromStream(Graphics.GraphicsDevice, picture);
        }

        /// <summary>
        /// A profile with an empty gamertag shows as UNKNOWN. The point total is split into a level
        /// and the points inside it.
        /// </summary>
        public void UpdateProfileUI(Profile profile) {
            string gamertag = "UNKNOWN";
            if (!string.IsNullOrEmpty(profile.Gamertag)) {
                gamertag = profile.Gamertag;
            }
            int point = profile.Point;
            int level = 0;
            // The call turns the running total into a level and the points left inside that level.
            Statistics.GetExpLevelAndPoint(ref point, ref level);
            // The points needed for the current level come from PointPerLevel. When that level has
            // no entry, the previous level's value is shown.
            int levelUpPoint = Statistics.PointPerLevel.ContainsKey(
                (ExpLevel)level) ? Statistics.PointPerLevel[(ExpLevel)level] :
                Statistics.PointPerLevel[(ExpLevel)(level - 1)];

            Dictionary<GamerLabel, Label> tag;
            // The common HUD is updated when no players exist yet, or when the players outnumber
            // the profile's index. With one player, for example, index One (0) passes and index
            // Two (1) does not.
            if (players.Count == 0 || players.Count > (int)profile.Index) {
                tag = uiCommonHud.Tag as Dictionary<GamerLabel, Label>;
                tag[GamerLabel.Tag1].Text =
                    string.Format("{0}", gamertag.ToUpper());
                tag[GamerLabel.ScoreValue1].Text =
                    string.Format("{0}", point.ToString() + " | " + levelUpPoint.ToString());
                tag[GamerLabel.LevelValue1].Text =
                    string.Format("{0}", level.ToString());
                tag[GamerLabel.TokenValue1].Text =
                    string.Format("{0}", profile.Token);
            }
            // The game HUD slot follows the profile's index. A computer opponent, recognised by
            // its gamertag, shows dashes instead of score, level and tokens.
            if (profile.Index == PlayerIndex.One) {
                tag = uiGameHud.Tag as Dictionary<GamerLabel, Label>;
                tag[GamerLabel.Tag1].Text =
                    string.Format("{0}", gamertag.ToUpper());
                if (gamertag.ToUpper() == EnumStrings.PlayerType[(int)PlayerType.Computer]) {
                    tag[GamerLabel.ScoreValue1].Text = "---";
                    tag[GamerLabel.LevelValue1].Text = "---";
                    tag[GamerLabel.TokenValue1].Text = "---";
                } else {
                    tag[GamerLabel.ScoreValue1].Text =
                        string.Format("{0}", point.ToString() + " | " + levelUpPoint.ToString());
                    tag[GamerLabel.LevelValue1].Text =
                        string.Format("{0}", level.ToString());
                    tag[GamerLabel.TokenValue1].Text =
                        string.Format("{0}", profile.Token);
                }
            } else if (profile.Index == PlayerIndex.Two) {
                tag = uiGameHud.Tag as Dictionary<GamerLabel, Label>;
                tag[GamerLabel.Tag2].Text =
                    string.Format("{0}", gamertag.ToUpper());
                if (gamertag.ToUpper() == EnumStrings.PlayerType[(int)PlayerType.Computer]) {
                    tag[GamerLabel.ScoreValue2].Text = "---";
                    tag[GamerLabel.LevelValue2].Text = "---";
                    tag[GamerLabel.TokenValue2].Text = "---";
                } else {
                    tag[GamerLabel.ScoreValue2].Text =
                        string.Format("{0}", point.ToString() + " | " + levelUpPoint.ToString());
                    tag[GamerLabel.LevelValue2].Text =
                        string.Format("{0}", level.ToString());
                    tag[GamerLabel.TokenValue2].Text =
                        string.Format("{0}", profile.Token);
                }
            }
        }

        private static void GetExpLevelAndPoint(ref int point, ref int level) {
            for (ExpLevel item = ExpLevel.L1; item < ExpLevel.Count; item++) {
                point -= Statistics.PointPerLevel[item];
                level = (int)item;
                ExpLevel key = item + 1;
                int levelUpPoint;
                if (Statistics.PointPerLevel.TryGetValue(key, out levelUpPoint)
                    && point < levelUpPoint) {
                    break;
                }
            }
        }

        /// <summary>
        /// A missing gamertag returns a default profile with Index One and no name. Otherwise
        /// Profile.xml under the content root is searched for an exact gamertag match. A stored
        /// profile keeps its own Index. An unknown gamertag, or any exception while loading or
        /// searching, yields a fresh profile carrying just the gamertag.
        /// </summary>
        public Profile LoadProfile(string gamertag) {
            Profile result = default(Profile);
            result.Index = PlayerIndex.One;
            if (string.IsNullOrEmpty(gamertag)) {
                return result;
            }
            try {
                string fileName = Path.Combine(Content.RootDirectory,
                    Path.Combine("Xml", "Profile.xml"));
                ProfileCollection collection = ProfileCollection.Load(fileName);
                bool found = false;
                for (int i = 0; i < collection.Profile.Length; i++) {
                    if (collection.Profile[i].Gamertag == gamertag) {
                        found = true;
                        result = collection.Profile[i];
                        break;
                    }
                }
                if (!found) {
                    result.Gamertag = gamertag;
                    return result;
                }
            } catch (Exception) {
                result.Gamertag = gamertag;
            }
            return result;
        }

        /// <summary>
        /// Profiles without a gamertag are not written. Each stored entry with the same gamertag is
        /// dropped and the new profile is appended, so the file holds at most one entry per
        /// gamertag. The saved profile also moves to the end of the list.
        /// </summary>
        public void SaveProfile(Profile profile) {
            if (string.IsNullOrEmpty(profile.Gamertag)) {
                return;
            }
            string fileName;
            ProfileCollection collection;
            List<Profile> list;
            try {
                fileName = Path.Combine(Content.RootDirectory,
                    Path.Combine("Xml", "Profile.xml"));
                collection = ProfileCollection.Load(fileName);
                list = new List<Profile>();
                if (collection.Profile != null) {
                    foreach (Profile item in collection.Profile) {
                        if (item.Gamertag != profile.Gamertag) {
                            list.Add(item);
                        }
                    }
                }
                list.Add(profile);
                collection.Profile = list.ToArray();
                collection.Save(fileName, storageDevice);
            } catch (Exception) {
                return;
            }
            // Level change is judged from the active human player's current and old profiles, not
            // from the profile argument. A difference opens the level-up menu, whose close button
            // leads to the lobby. Otherwise the lobby opens directly.
            BilliardHumanPlayer player = ActivePlayer as BilliardHumanPlayer;
            int newPoint = player.Profile.Point;
            int oldPoint = player.OldProfile.Point;
            int newLevel = 0;
            int oldLevel = 0;
            Statistics.GetExpLevelAndPoint(ref newPoint, ref newLevel);
            Statistics.GetExpLevelAndPoint(ref oldPoint, ref oldLevel);
            if (newLevel != oldLevel) {
                uiMenuTable[Menu.LevelUp].Visible = true;
                return;
            }
            TransitToState(BilliardState.LobbyState);
        }

        /// <summary>
        /// The name mark comes from any player whose profile index matches the result and whose
        /// gamertag is set. When several match, the last one wins, and when none does, the mark
        /// stays empty. The result fills row 1 or row 2 with sunk balls, shots, fouls and name, and
        /// any other index is ignored.
        /// </summary>
        public void UpdatePlayerResult(PlayerResult result) {
            Program.WriteLine("\r\n" + result.ToString());
            string mark = string.Empty;
            foreach (Player player in players.Values) {
                if (player.Profile.Index == result.PlayerIndex &&
                    player.Profile.Gamertag != null) {
                    mark = player.Profile.Gamertag.ToUpper();
                }
            }
            if (result.PlayerIndex == PlayerIndex.One) {
                uiResult1[0].Text = result.Sunk.ToString();
                uiResult1[1].Text = result.ShotsTaken.ToString();
                uiResult1[2].Text = result.Fouls.ToString();
                uiResult1[3].Text = mark;
            } else if (result.PlayerIndex == PlayerIndex.Two) {
                uiResult2[0].Text = result.Sunk.ToString();
                uiResult2[1].Text = result.ShotsTaken.ToString();
                uiResult2[2].Text = result.Fouls.ToString();
                uiResult2[3].Text = mark;
            }
        }
    }
}
