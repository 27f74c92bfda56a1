/*
 * Names the menu screens; Off is the last member, with value 9.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Billiards
{
    public enum Menu
    {
        SelectItems,
        SelectGame,
        Options,
        Help,
        Results,
        LuckyDraw,
        LevelUp,
        Message,
        Credits,
        Off,
    }
}
