// Small replacement of the TomShane.Neoforce.Controls GUI library, written for this game: only what
// the game calls. This file: the skin, which is only fonts read from the content (asset names
// "Skins/<skin>/<font>", e.g. "Skins/Default/Heading1"), and the per-control skin layers.

using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace TomShane.Neoforce.Controls
{
    /// <summary>
    /// The skin named in the Application's constructor: its fonts, loaded on first use.
    /// </summary>
    public class Skin
    {
        internal Skin(ContentManager content, string name)
        {
            Fonts = new SkinFonts(content, "Skins/" + name + "/");
        }

        /// <summary>
        /// The skin's fonts by name: Default, Heading1 (largest) ... Heading5.
        /// </summary>
        public SkinFonts Fonts { get; private set; }
    }

    /// <summary>
    /// The fonts of a skin by name; a font's content is loaded the first time it is read.
    /// </summary>
    public class SkinFonts
    {
        /// <summary>
        /// The font every control starts with.
        /// </summary>
        internal const string DefaultName = "Default";

        private readonly ContentManager content;
        private readonly string folder;
        private readonly Dictionary<string, SkinFont> fonts = new Dictionary<string, SkinFont>();

        internal SkinFonts(ContentManager content, string folder)
        {
            this.content = content;
            this.folder = folder;
        }

        public SkinFont this[string name]
        {
            get
            {
                SkinFont font;
                if (!fonts.TryGetValue(name, out font))
                {
                    font = new SkinFont(content, folder + name);
                    fonts.Add(name, font);
                }
                return font;
            }
        }
    }

    /// <summary>
    /// A font of the skin, or one set by the game on a control's layer.
    /// </summary>
    public class SkinFont
    {
        private ContentManager content;
        private string assetName;
        private SpriteFont resource;

        internal SkinFont(ContentManager content, string assetName)
        {
            this.content = content;
            this.assetName = assetName;
        }

        internal SkinFont(SkinFont source)
        {
            content = source.content;
            assetName = source.assetName;
            resource = source.resource;
        }

        /// <summary>
        /// The SpriteFont, loaded from the content on first read unless one was set.
        /// </summary>
        public SpriteFont Resource
        {
            get
            {
                if (resource == null && assetName != null)
                {
                    resource = content.Load<SpriteFont>(assetName);
                }
                return resource;
            }
            set
            {
                resource = value;
                assetName = null;
            }
        }
    }

    /// <summary>
    /// A control's own skin: one layer, owned by that control alone.
    /// </summary>
    public class ControlSkin
    {
        internal ControlSkin(SkinFont font)
        {
            Layers = new SkinLayer[] { new SkinLayer(font) };
        }

        /// <summary>
        /// The layers; Layers[0] gives the control its font and, for a Button, its face image.
        /// </summary>
        public SkinLayer[] Layers { get; private set; }
    }

    /// <summary>
    /// A skin layer: the font of the text and an image.
    /// </summary>
    public class SkinLayer
    {
        internal SkinLayer(SkinFont font)
        {
            Text = new SkinText(new SkinFont(font));
            Image = new SkinImage();
        }

        /// <summary>
        /// A deep copy: changing the copy's font or image leaves the source alone.
        /// </summary>
        public SkinLayer(SkinLayer source)
        {
            Text = new SkinText(new SkinFont(source.Text.Font));
            Image = new SkinImage();
            Image.Resource = source.Image.Resource;
        }

        public SkinText Text { get; private set; }

        public SkinImage Image { get; private set; }
    }

    /// <summary>
    /// The text part of a layer.
    /// </summary>
    public class SkinText
    {
        internal SkinText(SkinFont font)
        {
            Font = font;
        }

        public SkinFont Font { get; private set; }
    }

    /// <summary>
    /// The image part of a layer; null draws the plain face.
    /// </summary>
    public class SkinImage
    {
        public Texture2D Resource { get; set; }
    }
}
