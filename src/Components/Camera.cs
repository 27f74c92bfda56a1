/*
 * Game component tied to the shared BilliardGame instance, with no members or behaviour beyond its
 * base class.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Billiards.Components
{
    class Camera : GameComponent
    {
        public Camera()
            : base(BilliardGame.Instance)
        {

        }
    }
}
