// Small replacement of the TomShane.Neoforce.Controls GUI library, written for this game: only what
// the game calls. This file: the kinds of control the game builds.

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TomShane.Neoforce.Controls
{
    /// <summary>
    /// The client area of a Window; it draws nothing.
    /// </summary>
    public class ClipBox : Control
    {
        internal ClipBox(Manager manager)
            : base(manager)
        {
        }
    }

    /// <summary>
    /// A plain background at its Alpha (no border, icon or caption) whose first and only direct
    /// child is the client area: Add puts controls there.
    /// </summary>
    public class Window : Control
    {
        private readonly ClipBox clientArea;

        public Window(Manager manager)
            : base(manager)
        {
            Width = 320;
            Height = 240;
            Color = new Color(16, 24, 28);
            clientArea = new ClipBox(manager);
            base.Add(clientArea);
        }

        public bool BorderVisible { get; set; }

        public bool CloseButtonVisible { get; set; }

        public bool IconVisible { get; set; }

        public bool Movable { get; set; }

        public bool Resizable { get; set; }

        public override void Add(Control control)
        {
            clientArea.Add(control);
        }

        /// <summary>
        /// Places the window in the middle of the back buffer at its present size.
        /// </summary>
        public void Center()
        {
            PresentationParameters screen = Manager.GraphicsDevice.PresentationParameters;
            SetPosition((screen.BackBufferWidth - Width) / 2, (screen.BackBufferHeight - Height) / 2);
        }

        internal override void DrawControl(SpriteBatch spriteBatch, Rectangle bounds, float opacity)
        {
            DrawRectangle(spriteBatch, bounds, Color, opacity);
        }
    }

    /// <summary>
    /// A face tinted by Color (the layer's image when set, else plain) with the text left-aligned
    /// and vertically centred.
    /// </summary>
    public class Button : Control
    {
        public Button(Manager manager)
            : base(manager)
        {
            Width = 160;
        }

        internal override void DrawControl(SpriteBatch spriteBatch, Rectangle bounds, float opacity)
        {
            Texture2D face = Skin.Layers[0].Image.Resource ?? Manager.WhiteTexture;
            if (Color.A > 0)
            {
                spriteBatch.Draw(face, bounds, Color * opacity);
            }
            DrawText(spriteBatch, bounds, Alignment.MiddleLeft, opacity);
        }
    }

    /// <summary>
    /// Text over a background of Color (transparent unless set).
    /// </summary>
    public class Label : Control
    {
        public Label(Manager manager)
            : base(manager)
        {
            Color = Color.Transparent;
            Width = 160;
        }

        public Alignment Alignment { get; set; }

        internal override void DrawControl(SpriteBatch spriteBatch, Rectangle bounds, float opacity)
        {
            DrawRectangle(spriteBatch, bounds, Color, opacity);
            DrawText(spriteBatch, bounds, Alignment, opacity);
        }
    }

    /// <summary>
    /// An image tinted by Color; its Text is not drawn.
    /// </summary>
    public class ImageBox : Control
    {
        private Texture2D image;
        private SizeMode sizeMode;

        public ImageBox(Manager manager)
            : base(manager)
        {
        }

        /// <summary>
        /// The image; null draws nothing.
        /// </summary>
        public Texture2D Image
        {
            get { return image; }
            set
            {
                image = value;
                FitToImage();
            }
        }

        /// <summary>
        /// Stretched draws the image over the whole control; Auto also sizes the control to the
        /// image when the image or the mode is set.
        /// </summary>
        public SizeMode SizeMode
        {
            get { return sizeMode; }
            set
            {
                sizeMode = value;
                FitToImage();
            }
        }

        private void FitToImage()
        {
            if (sizeMode == SizeMode.Auto && image != null)
            {
                SetSize(image.Width, image.Height);
            }
        }

        internal override void DrawControl(SpriteBatch spriteBatch, Rectangle bounds, float opacity)
        {
            if (image != null && Color.A > 0)
            {
                spriteBatch.Draw(image, bounds, Color * opacity);
            }
        }
    }

    /// <summary>
    /// A bar filled in Color for Value out of Range, over BackColor.
    /// </summary>
    public class ProgressBar : Control
    {
        private int current;

        public ProgressBar(Manager manager)
            : base(manager)
        {
            Width = 160;
            Color = Color.OrangeRed;
            BackColor = Color.DimGray;
            Range = 100;
        }

        public int Range { get; set; }

        /// <summary>
        /// The filled part; values outside 0..Range are held at the nearest end.
        /// </summary>
        public int Value
        {
            get { return current; }
            set { current = MathHelper.Clamp(value, 0, Range); }
        }

        internal override void DrawControl(SpriteBatch spriteBatch, Rectangle bounds, float opacity)
        {
            DrawRectangle(spriteBatch, bounds, BackColor, opacity);
            if (Range > 0)
            {
                Rectangle bar = bounds;
                bar.Width = bounds.Width * MathHelper.Clamp(current, 0, Range) / Range;
                DrawRectangle(spriteBatch, bar, Color, opacity);
            }
        }
    }

    /// <summary>
    /// A container (the game's HUDs); it draws nothing of its own.
    /// </summary>
    public class MainMenu : Control
    {
        public MainMenu(Manager manager)
            : base(manager)
        {
        }
    }
}
