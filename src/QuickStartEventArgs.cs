/*
 * Carries the pending async handle, session type and player count for a quick-start session
 * request.
 */
using System;

using Microsoft.Xna.Framework.Net;

namespace Billiards
{
    public class QuickStartEventArgs : EventArgs
    {
        public IAsyncResult AsyncResult;
        public NetworkSessionType SessionType;
        public int PlayerCount;

        public QuickStartEventArgs(IAsyncResult asyncResult,
            NetworkSessionType sessionType, int playerCount)
        {
            this.AsyncResult = asyncResult;
            this.SessionType = sessionType;
            this.PlayerCount = playerCount;
        }
    }
}
