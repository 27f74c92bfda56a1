/*
 * Empty drawable component attached to the BilliardGame singleton instance.
 */
using Microsoft.Xna.Framework;

namespace Billiards.Components
{
    internal class GuiComponent : DrawableGameComponent
    {
        public GuiComponent() :
            base(BilliardGame.Instance)
        {
        }
    }
}
