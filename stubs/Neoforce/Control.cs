// Small replacement of the TomShane.Neoforce.Controls GUI library, written for this game: only what
// the game calls. This file: the base of all controls (tree, properties, events, drawing helpers).

using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TomShane.Neoforce.Controls
{
    /// <summary>
    /// A control: a rectangle placed relative to its parent, with children drawn over it.
    /// </summary>
    public class Control
    {
        private readonly List<Control> controls = new List<Control>();
        private Control parent;
        private bool isRoot;
        private string text = "";
        private bool visible = true;
        private bool enabled = true;

        public Control(Manager manager)
        {
            Manager = manager;
            Skin = new ControlSkin(manager.Skin.Fonts[SkinFonts.DefaultName]);
            Width = 64;
            Height = 24;
            Color = Color.White;
            TextColor = Color.White;
            BackColor = Color.Transparent;
            Alpha = 255;
        }

        public event EventHandler Click;
        public event EventHandler FocusGained;
        public event EventHandler FocusLost;
        public event EventHandler VisibleChanged;
        public event EventHandler EnabledChanged;
        public event GamePadEventHandler GamePadDown;
        public event GamePadEventHandler GamePadUp;

        internal Manager Manager { get; private set; }

        /// <summary>
        /// The direct children in the order they were added.
        /// </summary>
        public IEnumerable<Control> Controls
        {
            get { return controls; }
        }

        public ControlSkin Skin { get; private set; }

        /// <summary>
        /// The text; never null, lines split by "\r\n".
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value ?? ""; }
        }

        public string Name { get; set; }

        public object Tag { get; set; }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public Color Color { get; set; }

        public Color TextColor { get; set; }

        public Color BackColor { get; set; }

        /// <summary>
        /// Opacity, multiplied into the opacity of every child.
        /// </summary>
        public byte Alpha { get; set; }

        /// <summary>
        /// Drawn after its siblings.
        /// </summary>
        public bool StayOnTop { get; set; }

        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible == value)
                {
                    return;
                }
                visible = value;
                if (VisibleChanged != null)
                {
                    VisibleChanged(this, new EventArgs());
                }
            }
        }

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled == value)
                {
                    return;
                }
                enabled = value;
                if (EnabledChanged != null)
                {
                    EnabledChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Whether this control has the focus; setting true moves the focus here, false drops it.
        /// </summary>
        public bool Focused
        {
            get { return Manager.FocusedControl == this; }
            set
            {
                if (value)
                {
                    Manager.Focus(this);
                }
                else if (Manager.FocusedControl == this)
                {
                    Manager.Focus(null);
                }
            }
        }

        public virtual void Add(Control control)
        {
            control.parent = this;
            controls.Add(control);
        }

        public void SetPosition(int left, int top)
        {
            Left = left;
            Top = top;
        }

        public void SetSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Nothing to do: controls are drawn from their properties every frame.
        /// </summary>
        public void Refresh()
        {
        }

        /// <summary>
        /// Visible, and so is every ancestor up to a control added to the manager.
        /// </summary>
        internal bool IsShown
        {
            get { return visible && (parent != null ? parent.IsShown : isRoot); }
        }

        internal Control Parent
        {
            get { return parent; }
        }

        /// <summary>
        /// The top-level control this one belongs to.
        /// </summary>
        internal Control Root
        {
            get { return parent == null ? this : parent.Root; }
        }

        internal void MakeRoot()
        {
            isRoot = true;
        }

        internal void RaiseClick()
        {
            if (Click != null)
            {
                Click(this, new EventArgs());
            }
        }

        internal void RaiseFocusGained()
        {
            if (FocusGained != null)
            {
                FocusGained(this, new EventArgs());
            }
        }

        internal void RaiseFocusLost()
        {
            if (FocusLost != null)
            {
                FocusLost(this, new EventArgs());
            }
        }

        internal void RaiseGamePadDown(GamePadEventArgs e)
        {
            if (GamePadDown != null)
            {
                GamePadDown(this, e);
            }
        }

        internal void RaiseGamePadUp(GamePadEventArgs e)
        {
            if (GamePadUp != null)
            {
                GamePadUp(this, e);
            }
        }

        /// <summary>
        /// Siblings in drawing order: Add order, those that stay on top last.
        /// </summary>
        internal static IEnumerable<Control> InDrawOrder(IEnumerable<Control> siblings)
        {
            foreach (Control control in siblings)
            {
                if (!control.StayOnTop)
                {
                    yield return control;
                }
            }
            foreach (Control control in siblings)
            {
                if (control.StayOnTop)
                {
                    yield return control;
                }
            }
        }

        /// <summary>
        /// Draws this control and its children if visible; origin is the parent's top-left corner on
        /// screen, opacity the parent's.
        /// </summary>
        internal void Draw(SpriteBatch spriteBatch, Point origin, float parentOpacity)
        {
            if (!visible)
            {
                return;
            }
            Rectangle bounds = new Rectangle(origin.X + Left, origin.Y + Top, Width, Height);
            float opacity = parentOpacity * Alpha / 255f;
            DrawControl(spriteBatch, bounds, opacity);
            foreach (Control child in InDrawOrder(controls))
            {
                child.Draw(spriteBatch, bounds.Location, opacity);
            }
        }

        /// <summary>
        /// Draws the control itself; the base draws nothing.
        /// </summary>
        internal virtual void DrawControl(SpriteBatch spriteBatch, Rectangle bounds, float opacity)
        {
        }

        /// <summary>
        /// Finds the last drawn visible, enabled Button or ImageBox under a point.
        /// </summary>
        internal void FindClickTarget(Point origin, Point point, ref Control found)
        {
            if (!visible)
            {
                return;
            }
            Rectangle bounds = new Rectangle(origin.X + Left, origin.Y + Top, Width, Height);
            if ((this is Button || this is ImageBox) && enabled && bounds.Contains(point))
            {
                found = this;
            }
            foreach (Control child in InDrawOrder(controls))
            {
                child.FindClickTarget(bounds.Location, point, ref found);
            }
        }

        /// <summary>
        /// Adds the visible, enabled buttons of this subtree in child order.
        /// </summary>
        internal void CollectFocusStops(List<Control> stops)
        {
            if (!visible)
            {
                return;
            }
            if (this is Button && enabled)
            {
                stops.Add(this);
            }
            foreach (Control child in controls)
            {
                child.CollectFocusStops(stops);
            }
        }

        internal void DrawRectangle(SpriteBatch spriteBatch, Rectangle bounds, Color color, float opacity)
        {
            if (color.A > 0)
            {
                spriteBatch.Draw(Manager.WhiteTexture, bounds, color * opacity);
            }
        }

        /// <summary>
        /// Draws the text in the layer's font and TextColor, each line placed by the alignment and
        /// the lines together centred vertically.
        /// </summary>
        internal void DrawText(SpriteBatch spriteBatch, Rectangle bounds, Alignment alignment, float opacity)
        {
            if (text.Length == 0 || TextColor.A == 0)
            {
                return;
            }
            SpriteFont font = Skin.Layers[0].Text.Font.Resource;
            string[] lines = text.Replace("\r", "").Split('\n');
            int y = bounds.Y + (bounds.Height - lines.Length * font.LineSpacing) / 2;
            foreach (string line in lines)
            {
                int width = (int)font.MeasureString(line).X;
                int x = bounds.X;
                if (alignment == Alignment.MiddleCenter)
                {
                    x += (bounds.Width - width) / 2;
                }
                else if (alignment == Alignment.MiddleRight)
                {
                    x += bounds.Width - width;
                }
                spriteBatch.DrawString(font, line, new Vector2(x, y), TextColor * opacity);
                y += font.LineSpacing;
            }
        }
    }
}
