/*
 * Drives network play as a chain of asynchronous steps. Each step begins a NetworkSession call,
 * wraps its IAsyncResult in a QuickStartResponse and queues it; Update polls the queue every frame
 * and drops each response once its status leaves Processing. Quick start starts from a
 * ProfileSignInResult and finds PlayerMatch sessions. Finding none leads to creating and hosting a
 * session, while finding some raises SESSIONS FOUND and waits for JoinSession to join the first.
 * Each finished create or join goes through CreateSession, and each failure logs the exception
 * message and aborts the game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Billiards
{
    /// <summary>
    /// Component that finds, creates and joins network sessions.
    /// </summary>
    public sealed class NetworkManager : GameComponent
    {
        #region Variables
        /// <summary>
        /// Built by the static field initializer against BilliardGame.Instance before Instance is
        /// first read. The private constructor keeps other types from creating more.
        /// </summary>
        private static readonly NetworkManager instance =
            new NetworkManager(BilliardGame.Instance);

        /// <summary>
        /// MaxGamers is the player count passed to the find and invite-join steps; MaxLocalGamers
        /// caps how many signed-in profiles ChooseGamers returns.
        /// </summary>
        public readonly int MaxGamers = 2;
        public readonly int MaxLocalGamers = 2;

        /// <summary>
        /// Filled by a finished find and read by JoinSession, which joins entry 0. It is disposed
        /// when a join completes, when the find returns none, or when Initialize runs.
        /// </summary>
        private AvailableNetworkSessionCollection availableSessions;
        #endregion

        #region Properties
        private NetworkSessionType SessionType
        {
            get { return NetworkSessionType.PlayerMatch; }
        }

        List<Response> responseList = new List<Response>();

        public static NetworkManager Instance
        {
            get { return instance; }
        }
        #endregion

        #region Initializer
        private NetworkManager(Game game) : base(game)
        {
        }

        public override void Initialize()
        {
            // Tears down what a previous game left: the session component, the found-session list
            // and any queued responses.
            base.Initialize();

            NetworkSessionComponent sessionComponent =
                BilliardGame.Instance.SessionComponent;

            if (sessionComponent != null)
                sessionComponent.Dispose();

            if (availableSessions != null)
                availableSessions.Dispose();

            ClearResponses();
        }
        #endregion

        #region Life cycle
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            #region Response handling
            if (responseList.Count == 0)
                return;

            // Walking backward lets a finished response be removed without skipping the next one.
            // Any response appended during this loop lands above i, so it is first updated next
            // frame.
            for (int i = responseList.Count - 1; i >= 0; i--)
            {
                Response response = responseList[i];

                response.Update(gameTime);

                if (response.Status != Response.OperationStatus.Processing)
                    responseList.Remove(response);
            }
            #endregion
        }
        #endregion

        #region Methods
        public void AddResponse(Response response)
        {
            responseList.Add(response);
        }

        public void ClearResponses()
        {
            responseList.Clear();
        }

        internal void QuickStartMultiplayer()
        {
            NetworkSessionComponent sessionComponent =
                BilliardGame.Instance.SessionComponent;

            // A session component means a session is already running, so a second quick start is
            // ignored.
            if (sessionComponent != null)
                return;

            ProfileSignInResult signInResult = new ProfileSignInResult(SessionType);
            
            QuickStartResponse findSessions = new QuickStartResponse(signInResult,
                SessionType, MaxGamers);

            findSessions.OperationCompleted += HandleFindSessions;
            AddResponse(findSessions);
        }

        internal void JoinSession(int playerCount)
        {
            try
            {
                // If no find has completed, availableSessions is still null, this throws, and the
                // catch aborts the game.
                AvailableNetworkSession availableSession = availableSessions[0];

                // No callback is passed; completion is picked up by polling the queued response,
                // which carries playerCount on to HandleSessionJoined.
                IAsyncResult result = NetworkSession.BeginJoin(availableSession, null, null);

                QuickStartResponse join = new QuickStartResponse(result, SessionType, playerCount);

                join.OperationCompleted += HandleSessionJoined;
                AddResponse(join);
            }
            catch(Exception e)
            {
                Program.WriteLine(e.Message);
                BilliardGame.Instance.AbortGame();
            }
        }

        private void CreateSession(NetworkSession networkSession, int playerCount, bool isHost)
        {
            try
            {
                // The session is registered as a game service and wrapped in a
                // NetworkSessionComponent added to the game's components, and then every local
                // gamer is marked ready.
                BilliardGame.Instance.Services.AddService(typeof(NetworkSession), networkSession);
                BilliardGame.Instance.Components.Add(new NetworkSessionComponent(networkSession, playerCount));

                foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                {
                    gamer.IsReady = true;
                }

                // FirstOrDefault returns null when there is no local gamer; reading Id then throws
                // into the catch, aborting the game.
                byte localGamer = networkSession.LocalGamers.FirstOrDefault().Id;

                // Slot 0 belongs to the host and slot 1 to the joiner, with 0 marking an empty
                // slot. A host with local Id 3 and remote Id 7 sends {3,0,0,0} and {0,7,0,0},
                // while the joiner, local 7 and remote 3, sends {0,7,0,0} and {3,0,0,0}.
                byte[] localGamerIDs = new byte[4]
                    {
                        isHost ? localGamer : (byte)0,
                        isHost ? (byte)0 : localGamer,
                        (byte)0,
                        (byte)0
                    };

                // The remote gamer is the first gamer that is not local; if none has joined yet,
                // its slot stays 0.
                NetworkGamer netGamer = networkSession.AllGamers.Except(networkSession.LocalGamers).FirstOrDefault() as NetworkGamer;

                byte[] networkGamerIDs = new byte[4]
                    {
                        isHost ? 
                            (byte)0 
                            : (netGamer == null ? (byte)0 : netGamer.Id),
                        isHost ? 
                            (netGamer == null ? (byte)0 : netGamer.Id) 
                            : (byte)0,
                        (byte)0,
                        (byte)0
                    };

                BilliardGame.Instance.HandleSessionCreated(localGamerIDs, networkGamerIDs, isHost);
            }
            catch (Exception e)
            {
                Program.WriteLine(e.Message);
                BilliardGame.Instance.AbortGame();
            }
        }

        public IEnumerable<SignedInGamer> ChooseGamers(NetworkSessionType sessionType)
        {
            List<SignedInGamer> gamers = new List<SignedInGamer>();

            // The gamer hosting the network session is the "primary" local player.
            SignedInGamer primaryGamer = Gamer.SignedInGamers.FirstOrDefault();

            // Each caller in this class catches this and aborts the game.
            if (primaryGamer == null)
                throw new GamerPrivilegeException();

            gamers.Add(primaryGamer);

            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                // The primary gamer already fills one place, so with MaxLocalGamers at 2, at most
                // one more profile is added.
                if (gamers.Count >= MaxLocalGamers)
                    break;

                if (gamer == primaryGamer)
                    continue;

                // For system link games, consider adding any and all local players.
                // For any other type of network session, consider adding only local 
                // players that have a valid Live connection and are Live gold members.

                if ((sessionType != NetworkSessionType.PlayerMatch &&
                    sessionType != NetworkSessionType.Ranked) ||
                    (gamer.IsSignedInToLive && gamer.Privileges.AllowOnlineSessions))
                {
                    // Put signed in guests at the start of the list, ahead of the
                    // normal gamers. The call to NetworkSession.Create expects
                    // the primary (host) gamer to come first in the list, so the
                    // player hosting a network game should never be a guest.
                    if (primaryGamer.IsGuest && !gamer.IsGuest && gamers[0] == primaryGamer)
                        gamers.Insert(0, gamer);
                    else
                        gamers.Add(gamer);
                }
            }

            // For example, a guest primary G followed by a Live-enabled non-guest N yields [N, G].
            return gamers;
        }

        private void HandleCreateSession(object sender, QuickStartEventArgs e)
        {
            try
            {
                Program.WriteLine();

                IEnumerable<SignedInGamer> gamers = ChooseGamers(e.SessionType);

                // The session is created with e.PlayerCount as its maximum gamers and 0 private
                // slots.
                IAsyncResult result = NetworkSession.BeginCreate(
                    e.SessionType, gamers, e.PlayerCount, 0, null, null, null);

                QuickStartResponse create = new QuickStartResponse(result, e.SessionType, e.PlayerCount);
                create.OperationCompleted += HandleSessionCreated;
                AddResponse(create);


                // NETWORK BUSY is raised as soon as creation begins, not when it ends.
                BilliardGame.Instance.OnNotify(Message.NETWORK_BUSY, 0, 0);
            }
            catch(Exception ex)
            {
                Program.WriteLine(ex.Message);
                BilliardGame.Instance.AbortGame();
            }
        }

        private void HandleFindSessions(object sender, QuickStartEventArgs e)
        {
            try
            {
                Program.WriteLine();

                IEnumerable<SignedInGamer> gamers = ChooseGamers(e.SessionType);

                IAsyncResult result = NetworkSession.BeginFind(
                    e.SessionType, gamers, null, null, null);

                QuickStartResponse find = new QuickStartResponse(result, e.SessionType, e.PlayerCount);
                find.OperationCompleted += HandleSessionsFound;
                AddResponse(find);
            }
            catch(Exception ex)
            {
                Program.WriteLine(ex.Message);
                BilliardGame.Instance.AbortGame();
            }
        }

        public void HandleAcceptInvite(object sender, InviteAcceptedEventArgs e)
        {
            // The current session is left before the invite is joined, even if choosing gamers
            // then fails and the game aborts.
            BilliardGame.Instance.LeaveSession();

            try
            {
                IEnumerable<SignedInGamer> gamers = ChooseGamers(NetworkSessionType.PlayerMatch);

                IAsyncResult result = NetworkSession.BeginJoinInvited(
                    gamers, null, null);

                QuickStartResponse join = 
                    new QuickStartResponse(result, NetworkSessionType.PlayerMatch, MaxGamers);

                join.OperationCompleted += HandleInviteAccepted;
                AddResponse(join);
            }
            catch (Exception ex)
            {
                Program.WriteLine(ex.Message);
                BilliardGame.Instance.AbortGame();
            }
        }

        private void HandleSessionCreated(object sender, QuickStartEventArgs e)
        {
            try
            {
                Program.WriteLine();
                // A failed creation surfaces here as an exception, and the catch aborts the game.
                NetworkSession session = NetworkSession.EndCreate(e.AsyncResult);

                CreateSession(session, e.PlayerCount, true);

                // Only OperationExpired is handled on this response, so expiry reruns quick start
                // through HandleSessionExpired, and completion has no effect.
                QuickStartResponse joinInvitation = 
                    new QuickStartResponse(new DummyAsyncResult(), e.SessionType, e.PlayerCount);

                joinInvitation.OperationExpired += HandleSessionExpired;
                AddResponse(joinInvitation);
            }
            catch(Exception ex)
            {
                Program.WriteLine(ex.Message);
                BilliardGame.Instance.AbortGame();
            }
        }

        private void HandleSessionsFound(object sender, QuickStartEventArgs e)
        {
            try
            {
                availableSessions = NetworkSession.EndFind(e.AsyncResult);

                // With no session to join, this machine hosts instead: the list is disposed and
                // the finished find result is requeued with HandleCreateSession as the next step.
                if (availableSessions.Count == 0)
                {
                    availableSessions.Dispose();

                    QuickStartResponse createSession =
                        new QuickStartResponse(e.AsyncResult, e.SessionType, e.PlayerCount);

                    createSession.OperationCompleted += HandleCreateSession;
                    AddResponse(createSession);
                }
                else
                {
                    Program.WriteLine();
                    // Joining pauses here. SESSIONS FOUND carries the player count, and the chain
                    // continues only when JoinSession is called.
                    BilliardGame.Instance.DispatchEvent(new MessageEventArgs(Message.SESSIONS_FOUND, 0, e.PlayerCount));
                }
            }
            catch(Exception ex)
            {
                Program.WriteLine(ex.Message);
                BilliardGame.Instance.AbortGame();
            }
        }

        private void HandleSessionJoined(object sender, QuickStartEventArgs e)
        {
            try
            {
                Program.WriteLine();
                NetworkSession session = NetworkSession.EndJoin(e.AsyncResult);

                CreateSession(session, e.PlayerCount, false);
                // CreateSession has its own catch, so this disposal is reached even when session
                // setup aborts.
                availableSessions.Dispose();
            }
            catch(Exception ex)
            {
                Program.WriteLine(ex.Message);
                BilliardGame.Instance.AbortGame();

            }
        }

        private void HandleSessionExpired(object sender, QuickStartEventArgs e)
        {
            Program.WriteLine();
            // Restarts the whole find-or-create sequence, passing false.
            BilliardGame.Instance.QuickStartMultiplayer(false);
        }

        public void HandleInviteAccepted(object sender, QuickStartEventArgs e)
        {
            try
            {
                Program.WriteLine();
                NetworkSession session = NetworkSession.EndJoinInvited(e.AsyncResult);
                // Joining through an invite makes this machine the non-host.
                CreateSession(session, e.PlayerCount, false);
            }
            catch(Exception ex)
            {
                Program.WriteLine(ex.Message);
                BilliardGame.Instance.AbortGame();
            }
        }
        #endregion

    }
}
