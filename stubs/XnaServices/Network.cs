// Small replacement of XNA's Microsoft.Xna.Framework.Net types around NetworkSession, written for this
// game: only what the game calls. Gamers, packet reader and writer, found sessions, enums and event args.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        PlayerMatch,
        Ranked
    }

    public enum NetworkSessionState
    {
        Lobby,
        Playing,
        Ended
    }

    public enum NetworkSessionEndReason
    {
        ClientSignedOut,
        Disconnected
    }

    /// <summary>
    /// Accepted and ignored: every packet goes over TCP, reliable and in order.
    /// </summary>
    [Flags]
    public enum SendDataOptions
    {
        None = 0,
        Reliable = 1,
        InOrder = 2
    }

    /// <summary>
    /// Search properties; the game passes none.
    /// </summary>
    public sealed class NetworkSessionProperties
    {
    }

    public class GameStartedEventArgs : EventArgs
    {
    }

    public class GameEndedEventArgs : EventArgs
    {
    }

    public class HostChangedEventArgs : EventArgs
    {
    }

    public class GamerLeftEventArgs : EventArgs
    {
    }

    public class InviteAcceptedEventArgs : EventArgs
    {
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        public GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
        public NetworkSessionEndedEventArgs(NetworkSessionEndReason endReason)
        {
            EndReason = endReason;
        }

        public NetworkSessionEndReason EndReason { get; private set; }
    }

    /// <summary>
    /// A gamer in a session, on this machine or the other end.
    /// </summary>
    public class NetworkGamer
    {
        /// <summary>
        /// Whether the gamer is ready to start; kept by the session.
        /// </summary>
        internal bool Ready;

        internal NetworkGamer(byte id, bool isHost)
        {
            Id = id;
            IsHost = isHost;
        }

        /// <summary>
        /// Unique in the session, never 0.
        /// </summary>
        public byte Id { get; private set; }

        public bool IsHost { get; private set; }
    }

    /// <summary>
    /// The gamer of this process in a session: sends packets to the other gamers and receives theirs.
    /// </summary>
    public sealed class LocalNetworkGamer : NetworkGamer
    {
        private readonly NetworkSession session;
        private readonly Queue<KeyValuePair<NetworkGamer, byte[]>> packets = new Queue<KeyValuePair<NetworkGamer, byte[]>>();

        internal LocalNetworkGamer(NetworkSession session, byte id, bool isHost) : base(id, isHost)
        {
            this.session = session;
        }

        /// <summary>
        /// Setting it tells the other gamers.
        /// </summary>
        public bool IsReady
        {
            get { return Ready; }
            set
            {
                Ready = value;
                session.SendReady(value);
            }
        }

        /// <summary>
        /// True while received packets wait; they arrive during <see cref="NetworkSession.Update"/>.
        /// </summary>
        public bool IsDataAvailable
        {
            get { return packets.Count > 0; }
        }

        /// <summary>
        /// Sends the writer's bytes as one packet to every other gamer, then empties the writer.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            session.SendData(data.TakeBytes());
        }

        /// <summary>
        /// Puts the oldest waiting packet, whole, in the reader at position 0 and returns its size.
        /// </summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            KeyValuePair<NetworkGamer, byte[]> packet = packets.Dequeue();
            data.Fill(packet.Value);
            sender = packet.Key;
            return packet.Value.Length;
        }

        internal void Deliver(NetworkGamer sender, byte[] packet)
        {
            packets.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(sender, packet));
        }
    }

    /// <summary>
    /// Builds one packet: little-endian numbers, 1-byte bools, length-prefixed UTF-8 strings.
    /// </summary>
    public class PacketWriter : BinaryWriter
    {
        public PacketWriter() : base(new MemoryStream())
        {
        }

        public void Write(Vector3 value)
        {
            Write(value.X);
            Write(value.Y);
            Write(value.Z);
        }

        public void Write(Quaternion value)
        {
            Write(value.X);
            Write(value.Y);
            Write(value.Z);
            Write(value.W);
        }

        /// <summary>
        /// The bytes written so far; the writer is left empty.
        /// </summary>
        internal byte[] TakeBytes()
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            byte[] bytes = stream.ToArray();
            stream.SetLength(0);
            return bytes;
        }
    }

    /// <summary>
    /// Reads one received packet, in the order <see cref="PacketWriter"/> wrote it.
    /// </summary>
    public class PacketReader : BinaryReader
    {
        public PacketReader() : base(new MemoryStream())
        {
        }

        public int Length
        {
            get { return (int)BaseStream.Length; }
        }

        public int Position
        {
            get { return (int)BaseStream.Position; }
            set { BaseStream.Position = value; }
        }

        public Vector3 ReadVector3()
        {
            return new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        }

        public Quaternion ReadQuaternion()
        {
            return new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        }

        internal void Fill(byte[] packet)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(packet, 0, packet.Length);
            stream.Position = 0;
        }
    }

    /// <summary>
    /// A session found by <see cref="NetworkSession.BeginFind"/>: the address and port it listens on.
    /// </summary>
    public sealed class AvailableNetworkSession
    {
        internal AvailableNetworkSession(string address, int port)
        {
            Address = address;
            Port = port;
        }

        internal string Address { get; private set; }

        internal int Port { get; private set; }
    }

    public sealed class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions) : base(sessions)
        {
        }

        /// <summary>
        /// Holds nothing to release; may be called any number of times.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
