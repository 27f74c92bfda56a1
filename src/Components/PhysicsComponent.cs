/*
 * Game component on the BilliardGame instance that stores a physics space and simulation
 * parameters. It adds no update logic of its own.
 */
using Microsoft.Xna.Framework;

using BEPUphysics;

namespace Billiards.Components
{
    internal class PhysicsComponent : GameComponent
    {
        #region Private variables

        private Space space;

        private SimParams simParams;

        #endregion        

        public PhysicsComponent(Space space, SimParams simParams) :
            base(BilliardGame.Instance)
        {
            this.space = space;
            this.simParams = simParams;
        }
    }
}
