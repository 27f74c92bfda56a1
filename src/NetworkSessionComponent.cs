/*
 * Wraps an XNA network session for the billiard game. It forwards session events to BilliardGame
 * handlers, pumps the session at a fixed pulse, and passes incoming packets to
 * BilliardGame.ReceiveData. Outgoing messages are built in one shared PacketWriter: a CommandType
 * channel, then a command value, and for data sends a PacketType tag and a payload. The local
 * gamer with the given id then sends them, and a send returns false when that gamer or any remote
 * gamer is missing. A session end, or any exception during a pulse, disposes the component.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

namespace Billiards
{
    public class NetworkSessionComponent : GameComponent
    {
        #region Private variables

        private NetworkSession networkSession;

        /// <summary>
        /// Every send uses this writer. Each packet is written and sent within a single call, so
        /// calls must not interleave.
        /// </summary>
        private PacketWriter packetWriter = new PacketWriter();
        private PacketReader packetReader = new PacketReader();

        private int playerCount;

        /// <summary>
        /// Copied once from TimespanPerPulse at construction, so later changes to that value are
        /// not seen here.
        /// </summary>
        private readonly TimeSpan targetElapsedTime;
        private TimeSpan elapsedTime = TimeSpan.Zero;

        #endregion
            
        public GameType ActiveGameType
        {
            get
            {
                // Reports Multiplayer only when there is a live session with at least one remote
                // gamer. A disposed component reports SinglePlayer.
                if (this.networkSession == null)
                    return GameType.SinglePlayer;
                else if (this.networkSession.RemoteGamers.Count <= 0)
                    return GameType.SinglePlayer;
                else
                    return GameType.Multiplayer;
            }
        }

        public NetworkSessionComponent(NetworkSession networkSession, int playerCount) :
            base(BilliardGame.Instance)
        {
            // The session is dereferenced below to attach handlers, so it must not be null here,
            // even though later members check for null.
            this.networkSession = networkSession;

            this.playerCount = playerCount;

            this.targetElapsedTime = BilliardGame.Instance.TimespanPerPulse;

            // XNA raises these session events from inside networkSession.Update, so the handlers
            // run during a pulse.
            networkSession.GameEnded += new EventHandler<GameEndedEventArgs>(BilliardGame.Instance.HandleGameEnded);
            networkSession.GamerJoined += new EventHandler<GamerJoinedEventArgs>(BilliardGame.Instance.HandleGamerJoined);
            networkSession.GamerLeft += new EventHandler<GamerLeftEventArgs>(BilliardGame.Instance.HandleGamerLeft);
            networkSession.GameStarted += new EventHandler<GameStartedEventArgs>(BilliardGame.Instance.HandleGameStarted);
            networkSession.HostChanged += new EventHandler<HostChangedEventArgs>(BilliardGame.Instance.HandleHostChanged);
            networkSession.SessionEnded += new EventHandler<NetworkSessionEndedEventArgs>(BilliardGame.Instance.HandleSessionEnded);
        }

        public bool SendCommand(GameCommand command, byte gamerId)
        {
            // The gamer is looked up before anything is written, so a failed send leaves no stale
            // bytes in the shared writer.
            LocalNetworkGamer localGamer = this.GetLocalGamer(gamerId);
            if (localGamer == null)
                return false;

            // Packet layout is the CommandType channel, then the command. SendData empties the
            // shared writer, so each packet starts fresh.
            this.packetWriter.Write((int)CommandType.Game);
            this.packetWriter.Write((int)command);
            // Commands always go out as reliable, while the data sends below use the caller's
            // options.
            localGamer.SendData(this.packetWriter, SendDataOptions.Reliable);

            return true;
        }

        public bool SendCommand(PlayerCommand command, byte gamerId)
        {
            LocalNetworkGamer localGamer = this.GetLocalGamer(gamerId);
            if (localGamer == null)
                return false;

            this.packetWriter.Write((int)CommandType.Player);
            this.packetWriter.Write((int)command);
            localGamer.SendData(this.packetWriter, SendDataOptions.Reliable);

            return true;
        }

        private void ReceiveData()
        {
            // Don't try to receive incoming packet if there is no session or no local gamer.
            if (this.networkSession == null || this.networkSession.LocalGamers.Count == 0)
                return;

            foreach (LocalNetworkGamer gamer in this.networkSession.LocalGamers)
            {
                // Drains every queued packet for each local gamer in one pulse. Each ReceiveData
                // call refills the shared reader, so BilliardGame.ReceiveData must read what it
                // needs before returning.
                while (gamer.IsDataAvailable)
                {
                    NetworkGamer sender;
                    gamer.ReceiveData(this.packetReader, out sender);

                    // Drops packets whose sender has left the session (null) or is this same local
                    // gamer.
                    if (sender == null || gamer.Id == sender.Id)
                        continue;

                    // Passes the sender so BilliardGame can tell which remote gamer the packet
                    // came from. According to the send methods, the packet starts with the
                    // CommandType int.
                    BilliardGame.Instance.ReceiveData(this.packetReader, sender);
                }
            }
        }

        /// <summary>
        /// Returns the first local gamer, but only when some gamer outside LocalGamers, a remote
        /// one, exists; otherwise it returns null.
        /// </summary>
        private LocalNetworkGamer GetLocalGamer()
        {
            if (this.networkSession == null)
                return null;

            LocalNetworkGamer localGamer = this.networkSession.LocalGamers.OfType<LocalNetworkGamer>().FirstOrDefault();
            if (localGamer == null)
                return null;

            NetworkGamer remoteGamer = this.networkSession.AllGamers.Except(
                this.networkSession.LocalGamers).FirstOrDefault() as NetworkGamer;
            if (remoteGamer == null)
                return null;

            return localGamer;
        }

        /// <summary>
        /// Matches by session Id; for example, gamerId 3 picks the local gamer whose Id is 3. With
        /// no match, or with no remote gamer in the session, the result is null and the send fails.
        /// </summary>
        private LocalNetworkGamer GetLocalGamer(byte gamerId)
        {
            if (this.networkSession == null)
                return null;

            LocalNetworkGamer localGamer = null;
            foreach (LocalNetworkGamer gamer in this.networkSession.LocalGamers.OfType<LocalNetworkGamer>())
            {
                if (gamer.Id == gamerId)
                {
                    localGamer = gamer;
                    break;
                }
            }

            if (localGamer == null)
                return null;

            NetworkGamer remoteGamer = this.networkSession.AllGamers.Except(
                this.networkSession.LocalGamers).FirstOrDefault() as NetworkGamer;
            if (remoteGamer == null)
                return null;

            return localGamer;
        }

        public override void Initialize()
        {
            base.Initialize();

            Program.WriteLine();
            BilliardGame.Instance.NotifyWhenPlayersJoinOrLeave = true;
        }

        protected override void Dispose(bool disposing)
        {
            Program.WriteLine(disposing);
            if (disposing)
            {
                // Removes itself from the game's components and from the NetworkSession service
                // entry. It then disposes the session and clears the field, so Update,
                // ActiveGameType and the sends treat the component as having no session.
                this.Game.Components.Remove(this);
                this.Game.Services.RemoveService(typeof(NetworkSession));
                if (this.networkSession != null)
                {
                    // Traffic rates are logged before disposal, while the session can still report
                    // them.
                    Program.WriteLine("Bytes per second sent\t: {0}.", this.networkSession.BytesPerSecondSent);
                    Program.WriteLine("Bytes per second received: {0}.", this.networkSession.BytesPerSecondReceived);

                    this.networkSession.Dispose();
                    this.networkSession = null;
                }
            }

            // Base disposal runs on both paths, including the one where disposing is false and
            // only base cleanup happens.
            base.Dispose(disposing);
        }

        public override void Update(GameTime gameTime)
        {
            // After disposal the field is null, so a component that is still being updated does
            // nothing.
            if (this.networkSession == null)
                return;

            // Throttles the pulse: with a 100 ms pulse and 16 ms frames, the seventh frame (112
            // ms) runs a pulse. The remainder is dropped rather than carried over, so pulses are
            // at least one interval apart.
            this.elapsedTime += gameTime.ElapsedGameTime;
            if (this.elapsedTime < this.targetElapsedTime)
                return;

            this.elapsedTime = TimeSpan.Zero;

            try
            {
                this.networkSession.Update();

                // A handler raised by Update may have left the session already (a gamer leaving
                // aborts the game, which disposes this component).
                if (this.networkSession == null)
                    return;

                // If the session has ended, leave it.
                if (this.networkSession.SessionState == NetworkSessionState.Ended)
                {
                    // The game leaves the session through BilliardGame first. Disposal then clears
                    // the session, so later pulses return early.
                    BilliardGame.Instance.LeaveSession();

                    this.Dispose();
                }
                else if (this.networkSession.SessionState == NetworkSessionState.Lobby &&
                    this.networkSession.IsHost && this.networkSession.IsEveryoneReady &&
                    this.networkSession.AllGamers.Count == this.playerCount)
                {
                    // The game starts only on the host, in the lobby, with everyone ready and
                    // exactly playerCount gamers. For example, with a playerCount of 2, a third
                    // gamer joining keeps the game from starting.
                    Program.WriteLine("StartGame");

                    // Start the game once everyone is in the lobby and ready.
                    this.networkSession.StartGame();
                }
                else
                {
                    // Packets are read only on pulses that neither end the session nor start the
                    // game; on those pulses they wait for the next one.
                    ReceiveData();
                }
            }
            catch (Exception e)
            {
                // Any exception from the session or from packet handling ends the game and
                // disposes this component, which also takes it out of Game.Components.
                Program.WriteLine(e.Message);

                BilliardGame.Instance.AbortGame();

                this.Dispose();
            }
        }

        #region Send data

        /// <summary>
        /// Player packets read in order as CommandType.Player, the command, the PacketType,
        /// then the payload. The receiver must parse them in the same order.
        /// </summary>
        public bool SendData(Profile data, PlayerCommand command, byte gamerId, SendDataOptions options)
        {
            LocalNetworkGamer localGamer = this.GetLocalGamer(gamerId);
            if (localGamer == null)
                return false;

            this.packetWriter.Write((int)CommandType.Player);
            this.packetWriter.Write((int)command);
            this.packetWriter.Write((int)PacketType.Profile);
            // The payload follows the three header ints in the same writer, so the header and the
            // data go out as one packet.
            PacketSerializer.Write(data, this.packetWriter);

            localGamer.SendData(this.packetWriter, options);

            return true;
        }

        public bool SendData(PlayerResult data, PlayerCommand command, byte gamerId, SendDataOptions options)
        {
            LocalNetworkGamer localGamer = this.GetLocalGamer(gamerId);
            if (localGamer == null)
                return false;

            this.packetWriter.Write((int)CommandType.Player);
            this.packetWriter.Write((int)command);
            this.packetWriter.Write((int)PacketType.PlayerResult);
            PacketSerializer.Write(data, this.packetWriter);

            localGamer.SendData(this.packetWriter, options);

            return true;
        }

        public bool SendData(Shot data, PlayerCommand command, byte gamerId, SendDataOptions options)
        {
            LocalNetworkGamer localGamer = this.GetLocalGamer(gamerId);
            if (localGamer == null)
                return false;

            this.packetWriter.Write((int)CommandType.Player);
            this.packetWriter.Write((int)command);
            // The Shot, CueCoord, PlayerResult and Profile sends differ only in their PacketType
            // tag and payload type, and the tag is what tells them apart on the wire.
            this.packetWriter.Write((int)PacketType.Shot);
            PacketSerializer.Write(data, this.packetWriter);

            localGamer.SendData(this.packetWriter, options);

            return true;
        }

        public bool SendData(Coord data, PlayerCommand command, byte gamerId, SendDataOptions options)
        {
            LocalNetworkGamer localGamer = this.GetLocalGamer(gamerId);
            if (localGamer == null)
                return false;

            this.packetWriter.Write((int)CommandType.Player);
            this.packetWriter.Write((int)command);
            this.packetWriter.Write((int)PacketType.CueCoord);
            PacketSerializer.Write(data, this.packetWriter);

            localGamer.SendData(this.packetWriter, options);

            return true;
        }

        public bool SendZoomFactor(float data, byte gamerId, SendDataOptions options)
        {
            LocalNetworkGamer localGamer = this.GetLocalGamer(gamerId);
            if (localGamer == null)
                return false;

            this.packetWriter.Write((int)CommandType.Player);
            this.packetWriter.Write((int)PlayerCommand.SetZoomFactor);
            this.packetWriter.Write((int)PacketType.ZoomFactor);
            // The zoom factor is written as a raw float, and the command is fixed to SetZoomFactor
            // instead of being passed in.
            this.packetWriter.Write(data);

            localGamer.SendData(this.packetWriter, options);

            return true;
        }

        public bool SendData(ItemsConfiguration data, GameCommand command, byte gamerId, SendDataOptions options)
        {
            LocalNetworkGamer localGamer = this.GetLocalGamer(gamerId);
            if (localGamer == null)
                return false;

            this.packetWriter.Write((int)CommandType.Game);
            this.packetWriter.Write((int)command);
            this.packetWriter.Write((int)PacketType.ItemsConfiguration);
            // The items configuration travels on the Game channel with a GameCommand, like the
            // layout sends below.
            PacketSerializer.Write(data, this.packetWriter);

            localGamer.SendData(this.packetWriter, options);

            return true;
        }

        public bool SendLayout(GameCommand command, byte gamerId, SendDataOptions options)
        {
            LocalNetworkGamer localGamer = this.GetLocalGamer(gamerId);
            if (localGamer == null)
                return false;

            this.packetWriter.Write((int)CommandType.Game);
            this.packetWriter.Write((int)command);
            this.packetWriter.Write((int)PacketType.Layout);
            // The layout bytes come from BilliardGame.WriteLayout instead of PacketSerializer.
            BilliardGame.Instance.WriteLayout(this.packetWriter);

            localGamer.SendData(this.packetWriter, options);

            return true;
        }

        public bool SendData(RuleTurnStatus data, GameCommand command, byte gamerId, SendDataOptions options)
        {
            LocalNetworkGamer localGamer = this.GetLocalGamer(gamerId);
            if (localGamer == null)
                return false;

            this.packetWriter.Write((int)CommandType.Game);
            this.packetWriter.Write((int)command);
            this.packetWriter.Write((int)PacketType.RuleTurnStatus);
            PacketSerializer.Write(data, this.packetWriter);

            localGamer.SendData(this.packetWriter, options);

            return true;
        }

        public bool SendLayoutBall(ProxyID i, GameCommand command, byte gamerId, SendDataOptions options)
        {
            LocalNetworkGamer localGamer = this.GetLocalGamer(gamerId);
            if (localGamer == null)
                return false;

            this.packetWriter.Write((int)CommandType.Game);
            this.packetWriter.Write((int)command);
            this.packetWriter.Write((int)PacketType.LayoutBall);
            // The ball's index is written before its data, so the receiver knows which ball the
            // following bytes describe.
            this.packetWriter.Write((int)i);
            BilliardGame.Instance.Balls[i].Write(this.packetWriter);

            localGamer.SendData(this.packetWriter, options);

            return true;
        }

        /// <summary>
        /// Unlike the Player-channel overload, this profile goes on the Game channel with
        /// PacketType.Profile.
        /// </summary>
        public bool SendData(Profile data, GameCommand command, byte gamerId, SendDataOptions options)
        {
            LocalNetworkGamer localGamer = this.GetLocalGamer(gamerId);
            if (localGamer == null)
                return false;

            this.packetWriter.Write((int)CommandType.Game);
            this.packetWriter.Write((int)command);
            this.packetWriter.Write((int)PacketType.Profile);
            // The payload is the same as in the Player-channel Profile send; only the channel int
            // and the command type differ.
            PacketSerializer.Write(data, this.packetWriter);

            localGamer.SendData(this.packetWriter, options);

            return true;
        }

        #endregion
    }
}
