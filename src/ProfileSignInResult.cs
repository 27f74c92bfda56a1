/*
 * Reports through IsCompleted whether the active gamer is ready for a given network session type.
 * The answer is recomputed on every read rather than stored.
 */
using System;
using System.Threading;

using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;


namespace Billiards
{
    public class ProfileSignInResult : IAsyncResult
    {
        /// <summary>
        /// Fixed at construction; decides whether Live sign-in and the online-sessions privilege
        /// are also required.
        /// </summary>
        NetworkSessionType sessionType;

        public ProfileSignInResult(NetworkSessionType sessionType)
        {
            this.sessionType = sessionType;
        }

        #region IAsyncResult Members
        public object AsyncState
        {
            get { throw new NotImplementedException(); }
        }

        public WaitHandle AsyncWaitHandle
        {
            get { throw new NotImplementedException(); }
        }

        public bool CompletedSynchronously
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsCompleted
        {
            get 
            { 
                // Read fresh each time, so a result that was false turns true once a gamer signs
                // in.
                SignedInGamer gamer = BilliardGame.Instance.ActiveGamer;
                if (gamer == null)
                {
                    return false;
                }
                
                // Only PlayerMatch and Ranked demand Live sign-in plus AllowOnlineSessions; any
                // other type, such as SystemLink or Local, completes as soon as an active gamer
                // exists.
                switch (sessionType)
                {
                    case NetworkSessionType.PlayerMatch:
                    case NetworkSessionType.Ranked:
                        if (!gamer.IsSignedInToLive)
                        {
                            return false;
                        }
                        if (!gamer.Privileges.AllowOnlineSessions)
                        {
                            return false;
                        }
                        break;
                }
                return true;
            }
        }
        #endregion
    }
}
