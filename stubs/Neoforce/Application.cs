// Small replacement of the TomShane.Neoforce.Controls GUI library, written for this game: only what
// the game calls. This file: the game base class that owns the graphics, the manager and the GUI's
// place in Update and Draw.

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TomShane.Neoforce.Controls
{
    /// <summary>
    /// A game with the GUI: Update runs the components, then the GUI's input; Draw clears to
    /// BackgroundColor, draws the scene, then the visible controls on top.
    /// </summary>
    public class Application : Game
    {
        /// <summary>
        /// Creates the graphics device manager and the manager with the named skin (its fonts are
        /// loaded from the content on first use). The second argument is not used.
        /// </summary>
        public Application(string skin, bool appWindow)
        {
            Graphics = new GraphicsDeviceManager(this);
            Manager = new Manager(this, skin);
            ClearBackground = true;
            BackgroundColor = Color.Black;
        }

        public GraphicsDeviceManager Graphics { get; private set; }

        public Manager Manager { get; private set; }

        public bool ClearBackground { get; set; }

        public Color BackgroundColor { get; set; }

        /// <summary>
        /// Kept for the game to set; Exit never asks.
        /// </summary>
        public bool ExitConfirmation { get; set; }

        public new virtual void Exit()
        {
            base.Exit();
        }

        protected override void Initialize()
        {
            Manager.Initialize();
            base.Initialize();
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            Manager.Input.Update();
        }

        protected override void Draw(GameTime gameTime)
        {
            if (ClearBackground)
            {
                GraphicsDevice.Clear(BackgroundColor);
            }
            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
            DrawScene(gameTime);
            base.Draw(gameTime);
            Manager.Draw();
        }

        /// <summary>
        /// Draws the game's scene straight to the back buffer, under the controls.
        /// </summary>
        protected virtual void DrawScene(GameTime gameTime)
        {
        }
    }
}
