using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Billiards.Components
{
    #region MusicFile

    /// <summary>
    /// An enumeration type of the game musics' file names.
    /// </summary>
    public enum GameMusicFile
    {
        /// <summary>
        /// Members follow alphabetical order, and each value is that file's index.
        /// </summary>
        AwakeningVision,
        DancingWater,
        DeeperJourney,
        DifferentWorlds,
        HeartStrings,
        InTheStorm,
        JustAHope,
        PartingWays,
        SignOfTheCross,
        SixStringChild,
        SmileKitty,
        Synthesis,
        /// <summary>
        /// Count is 12, the number of tracks.
        /// </summary>
        Count
    }
}
#endregion
