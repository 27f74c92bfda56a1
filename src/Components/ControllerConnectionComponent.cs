using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Billiards.Components
{
    /// <summary>
    /// PlayerEventArg class defines an object with the
    /// PlayerIndex data for a Gamepad connected or disconnected event.
    /// </summary>
    public class PlayerEventArg : System.EventArgs
    {
        private PlayerIndex playerIndex;
        public PlayerIndex PlayerIndex
        {
            get { return playerIndex; }
        }

        public PlayerEventArg(PlayerIndex index)
        {
            playerIndex = index;
        }
    }

    /// <summary>
    /// The ControllerConnectionComponent class detects if a controller
    /// is connected or disconnected to the system.  Be sure to add
    /// this component to your project's Components list in the
    /// Game.cs file.
    /// </summary>
    public class ControllerConnectionComponent : GameComponent
    {
        /// <summary>
        /// The ConnectionState enum defines the controller's states.
        /// </summary>
        public enum ConnectionState { Connected, Disconnected }

        private ConnectionState connectionState;
        public ConnectionState State
        {
            get { return connectionState; }
        }

        /// <summary>
        /// The activeControllers array holds a bool for each of
        /// the PlayerIndex values.
        /// </summary>
        private bool[] activeControllers;

        /// <summary>
        /// The Connected event triggers with any PlayerIndex
        /// controller is connected to the system.
        /// </summary>
        public event EventHandler<PlayerEventArg> Connected;

        /// <summary>
        /// The Disconnected event triggers with any PlayerIndex
        /// controller is disconnected from the system.
        /// </summary>
        public event EventHandler<PlayerEventArg> Disconnected;

        public ControllerConnectionComponent(Game game)
            : base(game)
        {
        }

        public override void Initialize()
        {
            connectionState = ConnectionState.Disconnected;
            // One slot for each of the four PlayerIndex values, seeded with the current state so
            // pads already present raise no Connected event.
            activeControllers = new bool[4];

            PlayerIndex playerIndex = PlayerIndex.One;
            for (int i = 0; i < 4; i++)
            {
                activeControllers[i] =
                    GamePad.GetState(playerIndex).IsConnected;
                playerIndex++;
            }
        }

        /// <summary>
        /// Raises an event only on a change since the last poll. A pad plugged in and out within
        /// one frame goes unseen.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            PlayerIndex playerIndex = PlayerIndex.One;
            for (int i = 0; i < 4; i++)
            {
                if (GamePad.GetState(playerIndex).IsConnected
                    != activeControllers[i])
                {
                    // The stored flag is updated before the event fires, so a handler sees the new
                    // state.
                    if (activeControllers[i])
                    {
                        activeControllers[i] = false;
                        if (Disconnected != null)
                            Disconnected(this,
                                new PlayerEventArg(playerIndex));
                    }
                    else if (!activeControllers[i])
                    {
                        activeControllers[i] = true;
                        if (Connected != null)
                            Connected(this,
                                new PlayerEventArg(playerIndex));
                    }
                }
                // Advancing PlayerIndex relies on One to Four being consecutive enum values.
                playerIndex++;
            }
            base.Update(gameTime);
        }
    }
}
