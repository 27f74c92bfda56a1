/*
 * Represents a remote participant that adds nothing to the base player except its type, an empty
 * sync request, and a profile refresh request made each frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

using BEPUphysics;
using BEPUphysics.Entities;

namespace Billiards
{
    public class BilliardNetworkPlayer : Player
    {
        public BilliardNetworkPlayer(
            BilliardGame game, byte id, string gamertag, PlayerIndex playerIndex) 
            : base(game, id, gamertag, playerIndex)
        {
        }

        public override PlayerType PlayerType
        {
            get
            {
                return PlayerType.Network;
            }
        }

        public override void RequestSync(PlayerDataType type)
        {
        }

        public override void Update(GameTime gameTime)
        {
            // This runs on every frame while the gamertag is null or empty, before the base
            // update.
            if (string.IsNullOrEmpty(this.Profile.Gamertag))
            {
                BilliardGame.Instance.RaisePropertyChanged(
                    GameDataType.NetworkPlayerProfile);
            }
            base.Update(gameTime);
        }
    }
}
