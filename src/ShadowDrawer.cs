/*
 * Draws a flat round shadow beneath a ball. The constructor builds one fan of 16 triangles around
 * a centre point, sized from the ball radius, and uploads it once to a vertex buffer. Draw then
 * translates that same buffer to a given position and renders it with a BasicEffect, using the
 * game's view matrix and a projection built on each call. Construction reads the radius from
 * BilliardGame.Instance.Proxy, so that object must already exist.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Graphics = Microsoft.Xna.Framework.Graphics;


namespace Billiards
{
    class ShadowDrawer
    {
        /// <summary>
        /// Three vertices per triangle gives 48 vertices for the 16 triangles in triangleCount; the
        /// offset array must hold at least this many entries.
        /// </summary>
        private const int vertexCount = (32 + 16);
        private const int triangleCount = 16;
        GraphicsDevice device;
        VertexBuffer vertexBuffer;
        /// <summary>
        /// CPU copy of the vertices, filled once in the constructor and uploaded to vertexBuffer.
        /// </summary>
        VertexPositionColor[] vertexData;
        BasicEffect basicEffect;

        /// <summary>
        /// Ball radius from the simulation parameters; it scales every offset.
        /// </summary>
        readonly float extend = 0;
        Vector3[] offset;

        public ShadowDrawer(GraphicsDevice device)
        {
            this.device = device;

            vertexBuffer = new VertexBuffer(device, typeof(VertexPositionColor), vertexCount, BufferUsage.None);
            vertexData = new VertexPositionColor[vertexCount];
            basicEffect = new BasicEffect(device);
            basicEffect.VertexColorEnabled = true;
            // Each triangle in the offsets below is the centre plus two neighbouring rim points.
            // The rim lies at radius √2·extend, since 1.303² + 0.55² ≈ 2 = 1.414², which gives a
            // 16-sided disc. All vertices share y = 0.1 − extend, one ball radius below the
            // translated position, raised by 0.1.
            extend = BilliardGame.Instance.Proxy.SimParams.BallRadius;

            // Initialize the offset vector
            offset = new Vector3[]
            {
                new Vector3(-0 * extend, 0.1f - extend, 0 * extend),
                new Vector3(-1.414f * extend, 0.1f - extend, 0 * extend),
                new Vector3(-1.303f * extend, 0.1f - extend, 0.55f * extend),

                new Vector3(-0 * extend, 0.1f - extend, 0 * extend),
                new Vector3(-1.303f * extend, 0.1f - extend, 0.55f * extend),
                new Vector3(-1 * extend, 0.1f - extend, 1 * extend),

                new Vector3(-0 * extend, 0.1f - extend, 0 * extend),
                new Vector3(-1 * extend, 0.1f - extend, 1 * extend),
                new Vector3(-0.55f * extend, 0.1f - extend, 1.303f * extend),

                new Vector3(-0 * extend, 0.1f - extend, 0 * extend),
                new Vector3(-0.55f * extend, 0.1f - extend, 1.303f * extend),
                new Vector3(0 * extend, 0.1f - extend, 1.414f * extend),

                new Vector3(-0 * extend, 0.1f - extend, 0 * extend),
                new Vector3(0 * extend, 0.1f - extend, 1.414f * extend),
                new Vector3(0.55f * extend, 0.1f - extend, 1.303f * extend),

                new Vector3(-0 * extend, 0.1f - extend, 0 * extend),
                new Vector3(0.55f * extend, 0.1f - extend, 1.303f * extend),
                new Vector3(1 * extend, 0.1f - extend, 1 * extend),

                new Vector3(-0 * extend, 0.1f - extend, 0 * extend),
                new Vector3(1 * extend, 0.1f - extend, 1 * extend),
                new Vector3(1.303f * extend, 0.1f - extend, 0.55f * extend),

                new Vector3(-0 * extend, 0.1f - extend, 0 * extend),
                new Vector3(1.303f * extend, 0.1f - extend, 0.55f * extend),
                new Vector3(1.414f * extend, 0.1f - extend, 0 * extend),

                new Vector3(-0 * extend, 0.1f - extend, 0 * extend),
                new Vector3(1.414f * extend, 0.1f - extend, 0 * extend),
                new Vector3(1.303f * extend, 0.1f - extend, -0.55f * extend),

                new Vector3(-0 * extend, 0.1f - extend, 0 * extend),
                new Vector3(1.303f * extend, 0.1f - extend, -0.55f * extend),
                new Vector3(1 * extend, 0.1f - extend, -1 * extend),

                new Vector3(-0 * extend, 0.1f - extend, 0 * extend),
                new Vector3(1 * extend, 0.1f - extend, -1 * extend),
                new Vector3(0.55f * extend, 0.1f - extend, -1.303f * extend),

                new Vector3(-0 * extend, 0.1f - extend, 0 * extend),
                new Vector3(0.55f * extend, 0.1f - extend, -1.303f * extend),
                new Vector3(0 * extend, 0.1f - extend, -1.414f * extend),

                new Vector3(-0 * extend, 0.1f - extend, 0 * extend),
                new Vector3(0 * extend, 0.1f - extend, -1.414f * extend),
                new Vector3(-0.55f * extend, 0.1f - extend, -1.303f * extend),

                new Vector3(-0 * extend, 0.1f - extend, 0 * extend),
                new Vector3(-0.55f * extend, 0.1f - extend, -1.303f * extend),
                new Vector3(-1 * extend, 0.1f - extend, -1 * extend),

                new Vector3(-0 * extend, 0.1f - extend, 0 * extend),
                new Vector3(-1 * extend, 0.1f - extend, -1 * extend),
                new Vector3(-1.303f * extend, 0.1f - extend, -0.55f * extend),

                new Vector3(-0 * extend, 0.1f - extend, 0 * extend),
                new Vector3(-1.303f * extend, 0.1f - extend, -0.55f * extend),
                new Vector3(-1.414f * extend, 0.1f - extend, 0 * extend),
            };

            // Initial vertex to create the shadow
            for (int i = 0; i < vertexCount; i++)
                vertexData[i] = new VertexPositionColor(offset[i], (i % 3) == 0 ? Color.Black : Color.Transparent);
            // The loop above colours indices 0, 3, 6 and so on (each triangle's centre) black and
            // the rim vertices Transparent, so the colour interpolates outward from the centre.
            // The data is uploaded once here and reused by every Draw.
            vertexBuffer.SetData<VertexPositionColor>(vertexData);
        }

        /// <summary>
        /// position is added to every offset through the world matrix, so passing a ball's centre
        /// places the disc one radius below it.
        /// </summary>
        public void Draw(Vector3 position)
        {
            // Set BasicEffect
            device.SetVertexBuffer(vertexBuffer);
            // The projection is rebuilt on each call from the current viewport, with a 45° field
            // of view, near plane 1 and far plane 10000. Example: a 1280×720 viewport gives an
            // aspect ratio of about 1.78.
            float aspectRatio = device.Viewport.Width / (float)device.Viewport.Height;
            basicEffect.World = Matrix.CreateTranslation(position);
            basicEffect.View = BilliardGame.Instance.View;
            basicEffect.Projection = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.PiOver4, aspectRatio, 1, 10000);

            // Draw the shadow, using BasicEffect.
            foreach (EffectPass pass in basicEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Draws triangleCount triangles starting at vertex 0 of the buffer set above.
                device.DrawPrimitives(PrimitiveType.TriangleList, 0, triangleCount);
            }
        }     
    }
}
