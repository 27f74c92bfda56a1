using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Billiards
{
    /// <summary>
    /// Shown when an exception escapes the game loop: the exception's text on screen, until
    /// Back or Escape. Uses only its own device and font, never BilliardGame.Instance.
    /// </summary>
    public class CrashDebugGame : Game
    {
        private readonly Exception exception;
        private SpriteBatch spriteBatch;
        private SpriteFont font;

        public CrashDebugGame(Exception exception)
        {
            this.exception = exception;
            GraphicsDeviceManager graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";
            Window.Title = "Billiards Game";
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            font = Content.Load<SpriteFont>("Skins/Default/Default");
            // Characters outside the font's region are shown as '?' instead of throwing.
            font.DefaultCharacter = '?';
        }

        protected override void Update(GameTime gameTime)
        {
            if (GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.Back) ||
                Keyboard.GetState().IsKeyDown(Keys.Escape))
                Exit();
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            spriteBatch.Begin();
            spriteBatch.DrawString(font, "**** CRASH LOG (BACK OR ESCAPE TO EXIT) ****", new Vector2(60, 40), Color.White);
            spriteBatch.DrawString(font, exception.ToString().Replace("\r", "").Replace("\t", "    "),
                new Vector2(60, 80), Color.White);
            spriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
