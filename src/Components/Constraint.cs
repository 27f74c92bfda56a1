/*
 * An empty game component built on BilliardGame.Instance, with no behavior.
 */
using Microsoft.Xna.Framework;

namespace Billiards.Components
{
    class Constraint : GameComponent
    {
        public Constraint() : base(BilliardGame.Instance) { }
    }
}
