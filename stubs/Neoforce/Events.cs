// Small replacement of the TomShane.Neoforce.Controls GUI library, written for this game: only what
// the game calls. This file: the event delegates, their arguments and the enumerations.

using Microsoft.Xna.Framework;

namespace TomShane.Neoforce.Controls
{
    /// <summary>
    /// Handler of the plain control events (Click, FocusGained, VisibleChanged, ...).
    /// </summary>
    public delegate void EventHandler(object sender, EventArgs e);

    /// <summary>
    /// Handler of the gamepad events of a control.
    /// </summary>
    public delegate void GamePadEventHandler(object sender, GamePadEventArgs e);

    /// <summary>
    /// Arguments of the plain control events; they carry nothing.
    /// </summary>
    public class EventArgs : System.EventArgs
    {
    }

    /// <summary>
    /// Arguments of a gamepad event: which button and which pad.
    /// </summary>
    public class GamePadEventArgs : EventArgs
    {
        public GamePadEventArgs(GamePadButton button, PlayerIndex playerIndex)
        {
            Button = button;
            PlayerIndex = playerIndex;
        }

        /// <summary>
        /// The button pressed or released.
        /// </summary>
        public GamePadButton Button { get; private set; }

        /// <summary>
        /// The pad the button belongs to.
        /// </summary>
        public PlayerIndex PlayerIndex { get; private set; }
    }

    /// <summary>
    /// The buttons of a gamepad, the triggers and the four directions of each stick counted as
    /// buttons.
    /// </summary>
    public enum GamePadButton
    {
        A,
        B,
        X,
        Y,
        Back,
        Start,
        BigButton,
        Up,
        Down,
        Left,
        Right,
        LeftStick,
        RightStick,
        LeftShoulder,
        RightShoulder,
        LeftTrigger,
        RightTrigger,
        LeftStickUp,
        LeftStickDown,
        LeftStickLeft,
        LeftStickRight,
        RightStickUp,
        RightStickDown,
        RightStickLeft,
        RightStickRight,
    }

    /// <summary>
    /// How an ImageBox fits its image: Stretched fills the control, Auto first sizes the control
    /// to the image.
    /// </summary>
    public enum SizeMode
    {
        Stretched,
        Auto,
    }

    /// <summary>
    /// Where a Label puts its text; every line is vertically centred.
    /// </summary>
    public enum Alignment
    {
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
    }
}
