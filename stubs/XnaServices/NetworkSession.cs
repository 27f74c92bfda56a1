// Small replacement of XNA's Microsoft.Xna.Framework.Net.NetworkSession, written for this game: only
// what the game calls. A session of two game processes over TCP: the host listens on a port of this
// machine, a joiner connects to the address and port set in BILLIARDS_NET_ADDRESS and
// BILLIARDS_NET_PORT (default 127.0.0.1 and 31415).
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// A game session between this process's gamer and at most one gamer of another process. Messages
    /// arrive on background threads and are acted on, and events raised, in <see cref="Update"/>.
    /// </summary>
    public sealed class NetworkSession : IDisposable
    {
        #region Wire format
        // Every message is a frame: its length (Int32, little-endian), then its kind, then its body.
        private const byte Query = 1;      // finder -> host; answered by Answer (body: 1 if open)
        private const byte Answer = 2;
        private const byte Join = 3;       // joiner -> host; answered by Welcome or Refused
        private const byte Welcome = 4;    // body: host id, joiner id, host ready
        private const byte Refused = 5;
        private const byte Ready = 6;      // body: 1 or 0
        private const byte Start = 7;
        private const byte Data = 8;       // body: one packet

        private const int DefaultPort = 31415;
        private const int TimeoutMilliseconds = 3000;
        private const byte HostId = 1;
        #endregion

        private readonly List<NetworkGamer> allGamers = new List<NetworkGamer>();
        private readonly List<LocalNetworkGamer> localGamers = new List<LocalNetworkGamer>();
        private readonly List<NetworkGamer> remoteGamers = new List<NetworkGamer>();
        private readonly ConcurrentQueue<Action> inbox = new ConcurrentQueue<Action>();
        private readonly DateTime created = DateTime.UtcNow;
        private readonly int maxGamers;
        private TcpListener listener;
        private volatile TcpClient peer;
        private volatile bool slotTaken;
        private volatile bool disposed;
        private volatile NetworkSessionState state = NetworkSessionState.Lobby;
        private long bytesSent;
        private long bytesReceived;
        private int joinCount;

        private NetworkSession(bool isHost, int maxGamers)
        {
            IsHost = isHost;
            this.maxGamers = maxGamers;
            LocalGamers = new ReadOnlyCollection<LocalNetworkGamer>(localGamers);
            AllGamers = new ReadOnlyCollection<NetworkGamer>(allGamers);
            RemoteGamers = new ReadOnlyCollection<NetworkGamer>(remoteGamers);
        }

        #region Events
        /// <summary>
        /// Never raised: the game raises its handler itself.
        /// </summary>
        public event EventHandler<GameEndedEventArgs> GameEnded;

        /// <summary>
        /// Raised for a gamer of another process that joins after the session exists.
        /// </summary>
        public event EventHandler<GamerJoinedEventArgs> GamerJoined;

        public event EventHandler<GamerLeftEventArgs> GamerLeft;

        public event EventHandler<GameStartedEventArgs> GameStarted;

        /// <summary>
        /// Never raised: the host of a two-process session does not change.
        /// </summary>
        public event EventHandler<HostChangedEventArgs> HostChanged;

        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        /// <summary>
        /// Never raised: there are no invitations.
        /// </summary>
        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;
        #endregion

        #region Properties
        public ReadOnlyCollection<LocalNetworkGamer> LocalGamers { get; private set; }

        public ReadOnlyCollection<NetworkGamer> AllGamers { get; private set; }

        public ReadOnlyCollection<NetworkGamer> RemoteGamers { get; private set; }

        public NetworkSessionState SessionState
        {
            get { return state; }
        }

        public bool IsHost { get; private set; }

        public bool IsEveryoneReady
        {
            get { return allGamers.All(gamer => gamer.Ready); }
        }

        public int BytesPerSecondSent
        {
            get { return PerSecond(Interlocked.Read(ref bytesSent)); }
        }

        public int BytesPerSecondReceived
        {
            get { return PerSecond(Interlocked.Read(ref bytesReceived)); }
        }

        private static string Address
        {
            get { return Environment.GetEnvironmentVariable("BILLIARDS_NET_ADDRESS") ?? "127.0.0.1"; }
        }

        private static int Port
        {
            get
            {
                int port;
                return int.TryParse(Environment.GetEnvironmentVariable("BILLIARDS_NET_PORT"), out port) ? port : DefaultPort;
            }
        }
        #endregion

        #region Create, find, join
        /// <summary>
        /// Starts listening on the set port for one gamer of another process.
        /// </summary>
        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
            int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback, object asyncState)
        {
            return Run(() => Host(maxGamers), callback, asyncState);
        }

        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return End<NetworkSession>(result);
        }

        /// <summary>
        /// Asks the set address and port for a session in the lobby with a free slot; a refused or
        /// timed-out connection finds none.
        /// </summary>
        public static IAsyncResult BeginFind(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
            NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            return Run(Find, callback, asyncState);
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return End<AvailableNetworkSessionCollection>(result);
        }

        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
        {
            return Run(() => JoinAt(availableSession), callback, asyncState);
        }

        public static NetworkSession EndJoin(IAsyncResult result)
        {
            return End<NetworkSession>(result);
        }

        /// <summary>
        /// There are no invitations: <see cref="EndJoinInvited"/> throws.
        /// </summary>
        public static IAsyncResult BeginJoinInvited(IEnumerable<SignedInGamer> localGamers, AsyncCallback callback, object asyncState)
        {
            return Run<NetworkSession>(() => { throw new InvalidOperationException("There is no invitation to accept."); }, callback, asyncState);
        }

        public static NetworkSession EndJoinInvited(IAsyncResult result)
        {
            return End<NetworkSession>(result);
        }

        private static IAsyncResult Run<T>(Func<T> work, AsyncCallback callback, object asyncState)
        {
            Task<T> task = Task.Factory.StartNew(state => work(), asyncState, CancellationToken.None,
                TaskCreationOptions.LongRunning, TaskScheduler.Default);
            if (callback != null)
                task.ContinueWith(finished => callback(finished));
            return task;
        }

        private static T End<T>(IAsyncResult result)
        {
            return ((Task<T>)result).GetAwaiter().GetResult();
        }

        private static NetworkSession Host(int maxGamers)
        {
            NetworkSession session = new NetworkSession(true, maxGamers);
            session.AddLocal(new LocalNetworkGamer(session, HostId, true));
            // Listens on loopback only when that is the set address; otherwise other machines must reach it.
            IPAddress address;
            if (!IPAddress.TryParse(Address, out address) || !IPAddress.IsLoopback(address))
                address = IPAddress.Any;
            session.listener = new TcpListener(address, Port);
            session.listener.Start();
            new Thread(session.AcceptLoop) { IsBackground = true, Name = "NetworkSession accept" }.Start();
            return session;
        }

        private static AvailableNetworkSessionCollection Find()
        {
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            string address = Address;
            int port = Port;
            try
            {
                using (TcpClient client = Connect(address, port))
                {
                    WriteFrame(client.GetStream(), Query);
                    byte[] answer = ReadFrame(client.GetStream());
                    if (answer[0] == Answer && answer[1] != 0)
                        found.Add(new AvailableNetworkSession(address, port));
                }
            }
            catch (Exception)
            {
                // Nobody answered there: no session.
            }
            return new AvailableNetworkSessionCollection(found);
        }

        private static NetworkSession JoinAt(AvailableNetworkSession available)
        {
            TcpClient client = Connect(available.Address, available.Port);
            try
            {
                NetworkStream stream = client.GetStream();
                WriteFrame(stream, Join);
                byte[] answer = ReadFrame(stream);
                if (answer[0] != Welcome)
                    throw new InvalidOperationException("The session is full or has started.");
                stream.ReadTimeout = Timeout.Infinite;

                NetworkSession session = new NetworkSession(false, 2);
                NetworkGamer host = new NetworkGamer(answer[1], true) { Ready = answer[3] != 0 };
                session.AddRemote(host, client, false);
                session.AddLocal(new LocalNetworkGamer(session, answer[2], false));
                session.StartReading(client, host);
                return session;
            }
            catch (Exception)
            {
                client.Dispose();
                throw;
            }
        }

        private static TcpClient Connect(string address, int port)
        {
            TcpClient client = new TcpClient { NoDelay = true };
            try
            {
                if (!client.ConnectAsync(address, port).Wait(TimeoutMilliseconds))
                    throw new TimeoutException("No answer from " + address + ":" + port + ".");
                client.GetStream().ReadTimeout = TimeoutMilliseconds;
                return client;
            }
            catch (Exception)
            {
                client.Dispose();
                throw;
            }
        }
        #endregion

        #region Background threads
        /// <summary>
        /// Host: answers finders and takes in one joiner while in the lobby; ends when the listener stops.
        /// </summary>
        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    try
                    {
                        Greet(client);
                    }
                    catch (Exception)
                    {
                        client.Dispose();
                    }
                }
            }
            catch (Exception)
            {
                // The listener was stopped by Dispose.
            }
        }

        private void Greet(TcpClient client)
        {
            client.NoDelay = true;
            NetworkStream stream = client.GetStream();
            stream.ReadTimeout = TimeoutMilliseconds;
            byte[] request = ReadFrame(stream);
            bool open = !disposed && state == NetworkSessionState.Lobby && !slotTaken && maxGamers > 1;
            if (request[0] == Join && open)
            {
                slotTaken = true;
                NetworkGamer gamer = new NetworkGamer((byte)(HostId + 1 + joinCount++ % 254), false);
                WriteFrame(stream, Welcome, HostId, gamer.Id, (byte)(localGamers[0].Ready ? 1 : 0));
                stream.ReadTimeout = Timeout.Infinite;
                peer = client;
                // Queued before any of the joiner's messages, so the gamer exists when they are handled.
                inbox.Enqueue(() => AddRemote(gamer, client, true));
                StartReading(client, gamer);
                return;
            }
            WriteFrame(stream, request[0] == Query ? Answer : Refused, (byte)(open ? 1 : 0));
            client.Dispose();
        }

        /// <summary>
        /// Queues each message of the other process for <see cref="Update"/>, and its loss at the end.
        /// </summary>
        private void StartReading(TcpClient client, NetworkGamer remote)
        {
            NetworkStream stream = client.GetStream();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        byte[] frame = ReadFrame(stream);
                        Interlocked.Add(ref bytesReceived, frame.Length + 4);
                        inbox.Enqueue(() => Receive(remote, frame));
                    }
                }
                catch (Exception)
                {
                    inbox.Enqueue(() => Lose(remote));
                }
            }) { IsBackground = true, Name = "NetworkSession receive" }.Start();
        }
        #endregion

        #region Main thread
        /// <summary>
        /// Acts on what arrived since the last call and raises the session's events, on this thread.
        /// Stops as soon as the session is disposed, even from inside one of its handlers.
        /// </summary>
        public void Update()
        {
            Action action;
            while (!disposed && inbox.TryDequeue(out action))
                action();
        }

        /// <summary>
        /// Leaves the lobby on both sides; GameStarted is raised by the next <see cref="Update"/> here
        /// and by the other process's when the message reaches it.
        /// </summary>
        public void StartGame()
        {
            if (state != NetworkSessionState.Lobby)
                return;
            state = NetworkSessionState.Playing;
            Send(Start);
            inbox.Enqueue(() => Raise(GameStarted, new GameStartedEventArgs()));
        }

        /// <summary>
        /// Closes the connections; nothing is raised afterwards. May be called more than once.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            state = NetworkSessionState.Ended;
            if (listener != null)
                listener.Stop();
            TcpClient client = peer;
            peer = null;
            if (client != null)
                client.Dispose();
        }

        internal void SendReady(bool ready)
        {
            Send(Ready, (byte)(ready ? 1 : 0));
        }

        internal void SendData(byte[] packet)
        {
            Send(Data, packet);
        }

        private void AddLocal(LocalNetworkGamer gamer)
        {
            localGamers.Add(gamer);
            allGamers.Add(gamer);
        }

        private void AddRemote(NetworkGamer gamer, TcpClient client, bool raise)
        {
            peer = client;
            remoteGamers.Add(gamer);
            allGamers.Add(gamer);
            if (raise)
                Raise(GamerJoined, new GamerJoinedEventArgs(gamer));
        }

        private void Receive(NetworkGamer remote, byte[] frame)
        {
            switch (frame[0])
            {
                case Ready:
                    remote.Ready = frame[1] != 0;
                    break;
                case Start:
                    if (state == NetworkSessionState.Lobby)
                    {
                        state = NetworkSessionState.Playing;
                        Raise(GameStarted, new GameStartedEventArgs());
                    }
                    break;
                case Data:
                    byte[] packet = frame[1..];
                    foreach (LocalNetworkGamer gamer in localGamers)
                        gamer.Deliver(remote, packet);
                    break;
            }
        }

        /// <summary>
        /// The other process closed or the link failed: it leaves; when it was the host the session ends.
        /// </summary>
        private void Lose(NetworkGamer remote)
        {
            if (!remoteGamers.Remove(remote))
                return;
            allGamers.Remove(remote);
            TcpClient client = peer;
            peer = null;
            if (client != null)
                client.Dispose();
            slotTaken = false;
            Raise(GamerLeft, new GamerLeftEventArgs());
            if (remote.IsHost && !disposed)
            {
                state = NetworkSessionState.Ended;
                Raise(SessionEnded, new NetworkSessionEndedEventArgs(NetworkSessionEndReason.Disconnected));
            }
        }

        private void Raise<T>(EventHandler<T> handler, T args)
        {
            if (!disposed && handler != null)
                handler(this, args);
        }

        private void Send(byte kind, params byte[] body)
        {
            TcpClient client = peer;
            if (client == null)
                return;
            try
            {
                WriteFrame(client.GetStream(), kind, body);
                Interlocked.Add(ref bytesSent, body.Length + 5);
            }
            catch (Exception)
            {
                // The receiving thread sees the broken link and reports the loss.
            }
        }

        private int PerSecond(long bytes)
        {
            return (int)(bytes / Math.Max(1.0, (DateTime.UtcNow - created).TotalSeconds));
        }
        #endregion

        #region Frames
        private static void WriteFrame(Stream stream, byte kind, params byte[] body)
        {
            byte[] frame = new byte[5 + body.Length];
            BinaryPrimitives.WriteInt32LittleEndian(frame, body.Length + 1);
            frame[4] = kind;
            body.CopyTo(frame, 5);
            stream.Write(frame, 0, frame.Length);
        }

        /// <summary>
        /// Reads one frame: its kind, then its body.
        /// </summary>
        private static byte[] ReadFrame(Stream stream)
        {
            byte[] head = new byte[4];
            stream.ReadExactly(head);
            int length = BinaryPrimitives.ReadInt32LittleEndian(head);
            if (length < 1 || length > 1 << 20)
                throw new InvalidDataException("Bad frame length " + length + ".");
            byte[] frame = new byte[length];
            stream.ReadExactly(frame);
            return frame;
        }
        #endregion
    }
}
