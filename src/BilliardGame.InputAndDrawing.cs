/*
 * Polls the four gamepads once per update into per-controller button bitmasks, and keeps the
 * previous poll's mask so edge tests can tell a fresh press from a held button. B, Back and Start
 * presses are routed to menu handling through DispatchEvent. When the game is not paused, the turn
 * player's pad is read again, if that player is human, so its raw sticks, triggers, buttons and
 * D-pad reach the player object. Every model-drawing overload ends in DrawMesh, which rewrites
 * lighting and transforms on each effect before drawing, so each draw sets all the state it relies
 * on. The HandleSync overloads answer sync requests by sending the matching game or player data
 * with a chosen delivery option.
 */
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using TomShane.Neoforce.Controls;
using Point = Microsoft.Xna.Framework.Point;

namespace Billiards
{
    public partial class BilliardGame : TomShane.Neoforce.Controls.Application, IGame, INotifiable
    {
        /// <summary>
        /// Runs once per update: rebuilds the button masks of every connected pad, handles B for
        /// menu navigation, and then, unless paused, forwards the turn player's pad state.
        /// </summary>
        private void UpdateInput()
        {
            for (var index = PlayerIndex.One; index <= PlayerIndex.Four; ++index)
            {
                var state = GamePad.GetState(index);

                // A disconnected pad is skipped entirely, so its entries in both mask tables keep
                // whatever was recorded at its last connected poll.
                if (state.IsConnected)
                {
                    // Saving the previous poll's mask before rebuilding the current one is what
                    // lets IsButtonJustDown and IsButtonJustUp compare two consecutive polls.
                    if (lastButtonStates[index] != buttonStates[index])
                    {
                        lastButtonStates[index] = buttonStates[index];
                    }

                    // The mask is cleared and rebuilt from scratch, so a button released since the
                    // last poll drops out of it.
                    buttonStates[index] = 0;

                    if (state.IsButtonDown(Buttons.A))
                    {
                        buttonStates[index] |= Buttons.A;
                    }

                    if (state.IsButtonDown(Buttons.B))
                    {
                        buttonStates[index] |= Buttons.B;
                    }

                    if (state.IsButtonDown(Buttons.X))
                    {
                        buttonStates[index] |= Buttons.X;
                    }

                    if (state.IsButtonDown(Buttons.Y))
                    {
                        buttonStates[index] |= Buttons.Y;
                    }

                    if (state.IsButtonDown(Buttons.Start))
                    {
                        buttonStates[index] |= Buttons.Start;
                    }

                    if (state.IsButtonDown(Buttons.Back))
                    {
                        buttonStates[index] |= Buttons.Back;
                    }

                    if (state.IsButtonDown(Buttons.DPadUp))
                    {
                        buttonStates[index] |= Buttons.DPadUp;
                    }

                    if (state.IsButtonDown(Buttons.RightShoulder))
                    {
                        buttonStates[index] |= Buttons.RightShoulder;
                    }

                    if (state.IsButtonDown(Buttons.DPadDown))
                    {
                        buttonStates[index] |= Buttons.DPadDown;
                    }

                    if (state.IsButtonDown(Buttons.DPadLeft))
                    {
                        buttonStates[index] |= Buttons.DPadLeft;
                    }

                    if (state.IsButtonDown(Buttons.DPadRight))
                    {
                        buttonStates[index] |= Buttons.DPadRight;
                    }

                    if (state.IsButtonDown(Buttons.LeftShoulder))
                    {
                        buttonStates[index] |= Buttons.LeftShoulder;
                    }

                    if (state.IsButtonDown(Buttons.LeftStick))
                    {
                        buttonStates[index] |= Buttons.LeftStick;
                    }

                    if (state.IsButtonDown(Buttons.RightStick))
                    {
                        buttonStates[index] |= Buttons.RightStick;
                    }

                    if (state.IsButtonDown(Buttons.LeftThumbstickDown))
                    {
                        buttonStates[index] |= Buttons.LeftThumbstickDown;
                    }

                    if (state.IsButtonDown(Buttons.LeftThumbstickLeft))
                    {
                        buttonStates[index] |= Buttons.LeftThumbstickLeft;
                    }

                    if (state.IsButtonDown(Buttons.LeftThumbstickRight))
                    {
                        buttonStates[index] |= Buttons.LeftThumbstickRight;
                    }

                    if (state.IsButtonDown(Buttons.LeftThumbstickUp))
                    {
                        buttonStates[index] |= Buttons.LeftThumbstickUp;
                    }

                    if (state.IsButtonDown(Buttons.RightThumbstickDown))
                    {
                        buttonStates[index] |= Buttons.RightThumbstickDown;
                    }

                    if (state.IsButtonDown(Buttons.RightThumbstickLeft))
                    {
                        buttonStates[index] |= Buttons.RightThumbstickLeft;
                    }

                    if (state.IsButtonDown(Buttons.RightThumbstickRight))
                    {
                        buttonStates[index] |= Buttons.RightThumbstickRight;
                    }

                    if (state.IsButtonDown(Buttons.RightThumbstickUp))
                    {
                        buttonStates[index] |= Buttons.RightThumbstickUp;
                    }

                    if (state.IsButtonDown(Buttons.BigButton))
                    {
                        buttonStates[index] |= Buttons.BigButton;
                    }

                    if (state.IsButtonDown(Buttons.RightTrigger))
                    {
                        buttonStates[index] |= Buttons.RightTrigger;
                    }

                    if (state.IsButtonDown(Buttons.LeftTrigger))
                    {
                        buttonStates[index] |= Buttons.LeftTrigger;
                    }

                    // Uses the held state rather than an edge test, so this runs on every poll
                    // while B stays down. The game selection menu is excluded, while Menu.Off
                    // still reaches the dispatch.
                    if (state.IsButtonDown(Buttons.B) && activeMenu != Menu.SelectGame)
                    {
                        if (activeMenu != Menu.Off)
                        {
                            if (activeMenu == Menu.SelectItems)
                            {
                                // Going back from the item selection menu shows the game selection menu.
                                uiMenuTable[Menu.SelectGame].Visible = true;
                            }
                            else if (activeMenu == Menu.Options || activeMenu == Menu.Help || activeMenu == Menu.Credits)
                            {
                                // Options, Help and Credits menus carry an Animatable in their
                                // Tag, and switching it to Out starts their closing animation.
                                if (uiMenuTable[activeMenu].Tag != null && uiMenuTable[activeMenu].Tag is Animatable)
                                {
                                    (uiMenuTable[activeMenu].Tag as Animatable).State = AnimationState.Out;
                                }
                            }
                        }

                        // The event is dispatched from any controller, not just the turn player's,
                        // and after any menu-specific change above.
                        DispatchEvent(new MessageEventArgs(Message.PRESS_BUTTON, (int)Buttons.B, 0));
                    }
                }
            }

            // While paused, the loop above still tracks buttons and handles B, but no player input
            // is forwarded.
            if (IsPaused)
            {
                return;
            }

            UpdateGamePadState(GetTurnPlayer());
        }

        /// <summary>
        /// Reads the turn player's own controller. Null players and non-human players are ignored,
        /// so AI turns take no pad input here.
        /// </summary>
        private void UpdateGamePadState(Player player)
        {
            if (player == null)
            {
                return;
            }

            if (!(player is BilliardHumanPlayer))
            {
                return;
            }

            var humanPlayer = player as BilliardHumanPlayer;

            var state = GamePad.GetState(humanPlayer.ControllerIndex);

            // Back takes precedence: if both are held, only the Back event is dispatched. Both
            // fire on every poll while held.
            if (state.IsButtonDown(Buttons.Back))
            {
                DispatchEvent(new MessageEventArgs(Message.PRESS_BUTTON, (int) Buttons.Back, 0));
            }
            else if (state.IsButtonDown(Buttons.Start))
            {
                DispatchEvent(new MessageEventArgs(Message.PRESS_BUTTON, (int) Buttons.Start, 0));
            }

            // Gameplay controls below apply only with no menu open or with the message menu
            // showing; other menus stop here, after Back and Start were already dispatched.
            if (activeMenu != Menu.Off && activeMenu != Menu.Message)
            {
                return;
            }

            // The edge test makes one press toggle the camera once, instead of flipping it on
            // every poll while the shoulder is held.
            if (IsButtonJustDown(Buttons.LeftShoulder, humanPlayer.ControllerIndex))
            {
                TopView = !TopView;
            }

            // The raw state is copied unfiltered; turning it into aiming or shots is left to the
            // player object.
            if (humanPlayer.InputEnabled)
            {
                humanPlayer.ThumbSticks = state.ThumbSticks;
                humanPlayer.Triggers = state.Triggers;
                humanPlayer.Buttons = state.Buttons;
                humanPlayer.DPad = state.DPad;
            }
        }

        /// <summary>
        /// True only on the first poll where every bit of button is set after none was set.
        /// Example: last = 0 and current = A|B gives true for A; on the next poll last = A|B, so A
        /// held gives false.
        /// </summary>
        public bool IsButtonJustDown(Buttons button, PlayerIndex playerIndex)
        {
            return (lastButtonStates[playerIndex] & button) == 0 && (buttonStates[playerIndex] & button) == button;
        }

        /// <summary>
        /// The mirror of IsButtonJustDown: all bits of button were set on the previous poll and
        /// none are set now, so it is true on exactly one poll after release.
        /// </summary>
        public bool IsButtonJustUp(Buttons button, PlayerIndex playerIndex)
        {
            return (lastButtonStates[playerIndex] & button) == button && (buttonStates[playerIndex] & button) == 0;
        }

        /// <summary>
        /// Flips Pressed to Released; any other value, including Released, gives Pressed.
        /// </summary>
        private ButtonState GetNextButtonState(ButtonState state)
        {
            return state == ButtonState.Pressed ? ButtonState.Released : ButtonState.Pressed;
        }

        /// <summary>
        /// Maps the GUI library's GamePadButton values onto XNA Buttons flags so they can be tested
        /// against the masks built in UpdateInput.
        /// </summary>
        private Buttons GetTranslatedGamePadButton(GamePadButton button)
        {
            switch (button)
            {
                case GamePadButton.A:
                    return Buttons.A;
                case GamePadButton.B:
                    return Buttons.B;
                case GamePadButton.X:
                    return Buttons.X;
                case GamePadButton.Y:
                    return Buttons.Y;
                case GamePadButton.Back:
                    return Buttons.Back;
                case GamePadButton.Start:
                    return Buttons.Start;
                case GamePadButton.BigButton:
                    return Buttons.BigButton;
                case GamePadButton.Up:
                    return Buttons.DPadUp;
                case GamePadButton.Right:
                    return Buttons.DPadRight;
                case GamePadButton.Down:
                    return Buttons.DPadDown;
                case GamePadButton.Left:
                    return Buttons.DPadLeft;
                case GamePadButton.RightStick:
                    return Buttons.RightStick;
                case GamePadButton.LeftStick:
                    return Buttons.LeftStick;
                case GamePadButton.RightShoulder:
                    return Buttons.RightShoulder;
                case GamePadButton.LeftShoulder:
                    return Buttons.LeftShoulder;
                case GamePadButton.LeftTrigger:
                    return Buttons.LeftTrigger;
                case GamePadButton.RightTrigger:
                    return Buttons.RightTrigger;
                case GamePadButton.RightStickDown:
                    return Buttons.RightThumbstickDown;
                case GamePadButton.RightStickLeft:
                    return Buttons.RightThumbstickLeft;
                case GamePadButton.RightStickRight:
                    return Buttons.RightThumbstickRight;
                case GamePadButton.RightStickUp:
                    return Buttons.RightThumbstickUp;
                case GamePadButton.LeftStickDown:
                    return Buttons.LeftThumbstickDown;
                case GamePadButton.LeftStickLeft:
                    return Buttons.LeftThumbstickLeft;
                case GamePadButton.LeftStickRight:
                    return Buttons.LeftThumbstickRight;
                case GamePadButton.LeftStickUp:
                    return Buttons.LeftThumbstickUp;
                // Unmapped values give 0, a mask with no button bits.
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Draws every mesh with one shared world matrix, ignoring bone transforms, with a dim gray
        /// emissive color and no custom texture.
        /// </summary>
        private void DrawModel(Model model, Matrix world, Matrix view, bool hint)
        {
            foreach (var mesh in model.Meshes)
            {
                DrawMesh(mesh, world, view, Color.DimGray.ToVector3(), false, hint);
            }
        }

        /// <summary>
        /// Configures each effect of the mesh and then draws the mesh once. Lighting values are set
        /// on every call because effect objects keep their settings between draws.
        /// </summary>
        private void DrawMesh(ModelMesh mesh, Matrix world, Matrix view, Vector3 emissiveColor, bool custom, bool hint)
        {
            foreach (var effect in mesh.Effects)
            {
                // Only custom draws swap in bedCustomTexture; otherwise the effect's Texture
                // parameter is not touched.
                if (custom)
                {
                    effect.Parameters["Texture"].SetValue(bedCustomTexture);
                }

                // These parameters are set by name on every effect, so each effect type used must
                // expose parameters with these names.
                effect.Parameters["DiffuseColor"].SetValue(Vector4.One);
                effect.Parameters["EmissiveColor"].SetValue(emissiveColor);

                effect.Parameters["DirLight0Direction"].SetValue(Vector3.Down);
                effect.Parameters["DirLight0DiffuseColor"].SetValue(0.45f*Vector3.One);

                // Only BasicEffect and EnvironmentMapEffect get transforms; an effect of any other
                // type is drawn with whatever World, View and Projection it already holds.
                if (effect is BasicEffect)
                {
                    var basicEffect = effect as BasicEffect;

                    basicEffect.PreferPerPixelLighting = true;
                    basicEffect.World = world;
                    basicEffect.View = view;
                    basicEffect.Projection = projection;
                    basicEffect.DirectionalLight0.SpecularColor = 0.45f * Vector3.One;
                    basicEffect.LightingEnabled = true;
                }
                else if (effect is EnvironmentMapEffect)
                {
                    var environmentMapEffect = effect as EnvironmentMapEffect;

                    // A hint draw overrides the emissive color set above with light gray and makes
                    // the mesh 75 percent transparent.
                    if (hint)
                    {
                        environmentMapEffect.EmissiveColor = Color.LightGray.ToVector3();
                        environmentMapEffect.Alpha = 0.25f;
                    }
                    else
                    {
                        // The model is shared, so a normal draw makes it opaque again.
                        environmentMapEffect.Alpha = 1.0f;
                    }

                    // The environment map comes from the shared BilliardBall.EnvironmentMap, so
                    // all meshes drawn with this effect type reflect the same map.
                    environmentMapEffect.World = world;
                    environmentMapEffect.View = view;
                    environmentMapEffect.Projection = projection;
                    environmentMapEffect.EnvironmentMap = BilliardBall.EnvironmentMap;
                    environmentMapEffect.EnvironmentMapAmount = 0.45f;
                    environmentMapEffect.EnvironmentMapSpecular = 0.043f * Vector3.One;
                }
            }

            // Drawn after the loop so that all of the mesh's effects are configured before any
            // part is rendered.
            mesh.Draw();
        }

        /// <summary>
        /// Places the model by translation only, with no rotation or scale.
        /// </summary>
        private void DrawModel(Model model, Vector3 pos, Matrix view, bool hint)
        {
            DrawModel(model, Matrix.CreateTranslation(pos), view, hint);
        }

        private void DrawModel(Model model, Coord coord, Matrix view)
        {
            // XNA matrices multiply left to right, so the model is rotated about its own origin
            // first and then moved to coord.Pos.
            DrawModel(model, Matrix.CreateFromQuaternion(coord.Rot) * Matrix.CreateTranslation(coord.Pos), view, false);
        }

        /// <summary>
        /// Draws a model in its authored pose: each mesh uses its parent bone's absolute transform
        /// instead of a single world matrix.
        /// </summary>
        private void DrawModel(Model model, Matrix view, bool custom)
        {
            var matrices = new Matrix[model.Bones.Count];

            // Bone transforms are relative to their parents; copying the absolute ones folds the
            // whole hierarchy into one matrix per bone.
            model.CopyAbsoluteBoneTransformsTo(matrices);

            Vector3 color = Color.DimGray.ToVector3();

            // An Animatable tag supplies the emissive color, so an animation on the model can
            // change its glow; otherwise dim gray is used.
            if (model.Tag != null && model.Tag is Animatable)
            {
                var animatable = model.Tag as Animatable;

                color = animatable.GetVector3Value();
            }

            foreach (var mesh in model.Meshes)
            {
                // Hint mode is always off on this path, so environment-mapped meshes are drawn
                // fully opaque.
                DrawMesh(mesh, matrices[mesh.ParentBone.Index], view, color, custom, false);
            }
        }

        /// <summary>
        /// Delegates to pathDrawer, passing the arguments through unchanged.
        /// </summary>
        private void DrawPath(float scale, BallPath hintPath, Vector3 hintBall, Vector3 hintTarget, Vector3 hitVec, Matrix view)
        {
            pathDrawer.Draw(scale, hintPath, hintBall, hintTarget, hitVec, view);
        }

        /// <summary>
        /// Answers a sync request from the gamer with the given id by sending the requested game
        /// data back to that id. False means the type is not handled here.
        /// </summary>
        private bool HandleSync(GameDataType packetType, byte gamerId)
        {
            switch (packetType)
            {
                case GameDataType.ItemsConfiguration:
                    SendData(ItemsConfiguration, GameCommand.SetItemsConfiguration, gamerId, SendDataOptions.Reliable);
                    break;
                case GameDataType.Layout:
                    // Layout is sent in order as well as reliably, unlike the other replies here,
                    // which are only reliable.
                    SendLayout(GameCommand.SetLayout, gamerId, SendDataOptions.InOrder | SendDataOptions.Reliable);
                    break;
                case GameDataType.RuleTurnStatus:
                    SendData(RuleTurnStatus, GameCommand.SetRuleTurnStatus, gamerId, SendDataOptions.Reliable);
                    break;
                case GameDataType.NetworkPlayerProfile:
                    // Sends the requesting gamer's own stored profile back to that gamer.
                    SendData(GetPlayerByID(gamerId).Profile, GameCommand.SetNetworkPlayerProfile, gamerId, SendDataOptions.Reliable);
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Sends one piece of the given player's state, addressed with that player's own ID.
        /// Unhandled types return false without sending.
        /// </summary>
        internal bool HandleSync(PlayerDataType packetType, ref Player player)
        {
            switch (packetType)
            {
                case PlayerDataType.CueCoord:
                    // Cue position is sent with no delivery guarantees, so a lost or late update
                    // is simply superseded by a later one.
                    player.SendData(player.CueCoord, PlayerCommand.SetCueCoord, player.ID, SendDataOptions.None);
                    break;
                case PlayerDataType.Shot:
                    player.SendData(player.Shot, PlayerCommand.SetShot, player.ID, SendDataOptions.Reliable);
                    break;
                case PlayerDataType.Profile:
                    player.SendData(player.Profile, PlayerCommand.SetProfile, player.ID, SendDataOptions.Reliable);
                    break;
                case PlayerDataType.Result:
                    player.SendData(player.Result, PlayerCommand.SetResult, player.ID, SendDataOptions.Reliable);
                    break;
                case PlayerDataType.ZoomFactor:
                    // Zoom goes through its own send method and, like the cue position, without
                    // reliability.
                    player.SendZoomFactor(player.ZoomFactor, player.ID, SendDataOptions.None);
                    break;
                default:
                    return false;
            }

            return true;
        }
    }
}
