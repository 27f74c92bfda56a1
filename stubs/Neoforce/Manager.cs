// Small replacement of the TomShane.Neoforce.Controls GUI library, written for this game: only what
// the game calls. This file: the manager of the controls, the focus and the drawing.

using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TomShane.Neoforce.Controls
{
    /// <summary>
    /// Holds the top-level controls, the skin, the input and the focus, and draws the controls.
    /// </summary>
    public class Manager
    {
        private readonly Application application;
        private readonly List<Control> controls = new List<Control>();
        private SpriteBatch spriteBatch;

        internal Manager(Application application, string skinName)
        {
            this.application = application;
            Skin = new Skin(application.Content, skinName);
            Input = new InputSystem(this);
        }

        /// <summary>
        /// The top-level controls in the order they were added, hidden ones included.
        /// </summary>
        public IEnumerable<Control> Controls
        {
            get { return controls; }
        }

        public Skin Skin { get; private set; }

        public InputSystem Input { get; private set; }

        internal Control FocusedControl { get; private set; }

        /// <summary>
        /// A 1x1 white texture for plain rectangles.
        /// </summary>
        internal Texture2D WhiteTexture { get; private set; }

        internal GraphicsDevice GraphicsDevice
        {
            get { return application.GraphicsDevice; }
        }

        public void Add(Control control)
        {
            control.MakeRoot();
            controls.Add(control);
        }

        /// <summary>
        /// Moves the focus: FocusLost on the old control, then FocusGained on the new one.
        /// </summary>
        internal void Focus(Control control)
        {
            Control old = FocusedControl;
            if (old == control)
            {
                return;
            }
            FocusedControl = control;
            if (old != null)
            {
                old.RaiseFocusLost();
            }
            if (control != null)
            {
                control.RaiseFocusGained();
            }
        }

        internal void Initialize()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            WhiteTexture = new Texture2D(GraphicsDevice, 1, 1);
            WhiteTexture.SetData(new Color[] { Color.White });
        }

        internal void Draw()
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp,
                DepthStencilState.None, RasterizerState.CullCounterClockwise);
            foreach (Control control in Control.InDrawOrder(controls))
            {
                control.Draw(spriteBatch, Point.Zero, 1f);
            }
            spriteBatch.End();
        }
    }
}
