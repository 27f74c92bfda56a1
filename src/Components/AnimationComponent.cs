/*
 * An empty game component tied to BilliardGame.Instance, adding no behavior.
 */
using Microsoft.Xna.Framework;

namespace Billiards.Components
{
    class AnimationComponent : GameComponent
    {
        public AnimationComponent() : base(BilliardGame.Instance) { }
    }
}
