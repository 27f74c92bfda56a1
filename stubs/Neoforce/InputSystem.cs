// Small replacement of the TomShane.Neoforce.Controls GUI library, written for this game: only what
// the game calls. This file: gamepad and mouse input turned into focus moves and control events.

using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace TomShane.Neoforce.Controls
{
    /// <summary>
    /// Reads the four gamepads and the mouse each update. A press goes to the focused control
    /// (GamePadDown, and Click for A); the d-pad and the left stick move the focus between the
    /// visible, enabled buttons of the focused control's window; a left click raises Click on the
    /// button or image under the pointer.
    /// </summary>
    public class InputSystem
    {
        private const float StickThreshold = 0.5f;
        private const float TriggerThreshold = 0.5f;
        private const int ButtonCount = (int)GamePadButton.RightStickRight + 1;

        private readonly Manager manager;
        private readonly bool[,] buttonsDown = new bool[4, ButtonCount];
        private bool mouseDown;

        internal InputSystem(Manager manager)
        {
            this.manager = manager;
            ActivePlayer = PlayerIndex.Four;
        }

        /// <summary>
        /// The game's active pad; PlayerIndex.Four until the game sets one. Input is not filtered
        /// by it.
        /// </summary>
        public PlayerIndex ActivePlayer { get; set; }

        internal void Update()
        {
            for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four; index++)
            {
                UpdateGamePad(index, GamePad.GetState(index));
            }
            UpdateMouse(Mouse.GetState());
        }

        /// <summary>
        /// Compares one pad's state with the last one seen and sends its press and release edges.
        /// </summary>
        internal void UpdateGamePad(PlayerIndex index, GamePadState state)
        {
            for (int i = 0; i < ButtonCount; i++)
            {
                GamePadButton button = (GamePadButton)i;
                bool down = state.IsConnected && IsDown(state, button);
                bool wasDown = buttonsDown[(int)index, i];
                buttonsDown[(int)index, i] = down;
                if (down && !wasDown)
                {
                    Press(button, index);
                }
                else if (!down && wasDown && state.IsConnected)
                {
                    Release(button, index);
                }
            }
        }

        internal void UpdateMouse(MouseState state)
        {
            bool down = state.LeftButton == ButtonState.Pressed;
            bool pressed = down && !mouseDown;
            mouseDown = down;
            if (!pressed)
            {
                return;
            }
            Control target = null;
            foreach (Control control in Control.InDrawOrder(manager.Controls))
            {
                control.FindClickTarget(Point.Zero, new Point(state.X, state.Y), ref target);
            }
            // An image inside a button (a lock icon) clicks the button.
            for (Control ancestor = target; ancestor != null; ancestor = ancestor.Parent)
            {
                if (ancestor is Button)
                {
                    target = ancestor;
                    break;
                }
            }
            if (target == null || !target.Enabled)
            {
                return;
            }
            if (target is Button)
            {
                target.Focused = true;
            }
            target.RaiseClick();
        }

        /// <summary>
        /// The focused control, if it can take input now.
        /// </summary>
        private Control Target()
        {
            Control target = manager.FocusedControl;
            return target != null && target.IsShown && target.Enabled ? target : null;
        }

        private void Press(GamePadButton button, PlayerIndex index)
        {
            Control target = Target();
            if (target == null)
            {
                return;
            }
            target.RaiseGamePadDown(new GamePadEventArgs(button, index));
            if (button == GamePadButton.A)
            {
                target.RaiseClick();
            }
            int step = FocusStep(button);
            if (step != 0 && manager.FocusedControl == target)
            {
                MoveFocus(target, step);
            }
        }

        private void Release(GamePadButton button, PlayerIndex index)
        {
            Control target = Target();
            if (target != null)
            {
                target.RaiseGamePadUp(new GamePadEventArgs(button, index));
            }
        }

        /// <summary>
        /// Focuses the previous (step -1) or next (step 1) visible, enabled button of the window.
        /// </summary>
        private void MoveFocus(Control from, int step)
        {
            List<Control> stops = new List<Control>();
            from.Root.CollectFocusStops(stops);
            int position = stops.IndexOf(from);
            if (position < 0)
            {
                return;
            }
            position += step;
            if (position >= 0 && position < stops.Count)
            {
                stops[position].Focused = true;
            }
        }

        private static int FocusStep(GamePadButton button)
        {
            switch (button)
            {
                case GamePadButton.Up:
                case GamePadButton.Left:
                case GamePadButton.LeftStickUp:
                case GamePadButton.LeftStickLeft:
                    return -1;
                case GamePadButton.Down:
                case GamePadButton.Right:
                case GamePadButton.LeftStickDown:
                case GamePadButton.LeftStickRight:
                    return 1;
                default:
                    return 0;
            }
        }

        private static bool IsDown(GamePadState state, GamePadButton button)
        {
            switch (button)
            {
                case GamePadButton.A: return state.Buttons.A == ButtonState.Pressed;
                case GamePadButton.B: return state.Buttons.B == ButtonState.Pressed;
                case GamePadButton.X: return state.Buttons.X == ButtonState.Pressed;
                case GamePadButton.Y: return state.Buttons.Y == ButtonState.Pressed;
                case GamePadButton.Back: return state.Buttons.Back == ButtonState.Pressed;
                case GamePadButton.Start: return state.Buttons.Start == ButtonState.Pressed;
                case GamePadButton.BigButton: return state.Buttons.BigButton == ButtonState.Pressed;
                case GamePadButton.Up: return state.DPad.Up == ButtonState.Pressed;
                case GamePadButton.Down: return state.DPad.Down == ButtonState.Pressed;
                case GamePadButton.Left: return state.DPad.Left == ButtonState.Pressed;
                case GamePadButton.Right: return state.DPad.Right == ButtonState.Pressed;
                case GamePadButton.LeftStick: return state.Buttons.LeftStick == ButtonState.Pressed;
                case GamePadButton.RightStick: return state.Buttons.RightStick == ButtonState.Pressed;
                case GamePadButton.LeftShoulder: return state.Buttons.LeftShoulder == ButtonState.Pressed;
                case GamePadButton.RightShoulder: return state.Buttons.RightShoulder == ButtonState.Pressed;
                case GamePadButton.LeftTrigger: return state.Triggers.Left > TriggerThreshold;
                case GamePadButton.RightTrigger: return state.Triggers.Right > TriggerThreshold;
                case GamePadButton.LeftStickUp: return state.ThumbSticks.Left.Y > StickThreshold;
                case GamePadButton.LeftStickDown: return state.ThumbSticks.Left.Y < -StickThreshold;
                case GamePadButton.LeftStickLeft: return state.ThumbSticks.Left.X < -StickThreshold;
                case GamePadButton.LeftStickRight: return state.ThumbSticks.Left.X > StickThreshold;
                case GamePadButton.RightStickUp: return state.ThumbSticks.Right.Y > StickThreshold;
                case GamePadButton.RightStickDown: return state.ThumbSticks.Right.Y < -StickThreshold;
                case GamePadButton.RightStickLeft: return state.ThumbSticks.Right.X < -StickThreshold;
                default: return state.ThumbSticks.Right.X > StickThreshold;
            }
        }
    }
}
