/*
 * A drawable game component created against BilliardGame.Instance for one ball's ProxyID. Its
 * LoadContent override is empty, so nothing here loads the texture, model or map fields it
 * declares.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Billiards.Components
{
    class MeshRenderer : DrawableGameComponent
    {
        const float safeAreaProportion = 0.9f;
        ProxyID id;
        Texture2D defaultTexture;
        Texture2D customTexture;
        Color textureColorKey;

        /// <summary>
        /// Static, so one repository is shared by every renderer instance.
        /// </summary>
        static Dictionary<TextureID, Texture2D> textureRepository =
            new Dictionary<TextureID, Texture2D>();
        TextureCube environmentalMap;

        Model model;

        ShadowDrawer shadowDrawer;
        Vector3 highlightColor = Vector3.Zero;

        static int displayWidth;
        static int displayHeight;
        Matrix projectionMatrix;

        public MeshRenderer(ProxyID id)
            : base(BilliardGame.Instance)
        {
            this.id = id;
        }

        protected override void LoadContent()
        {
        }
    }
}
