/*
 * Polls an asynchronous operation once per Update and raises OperationCompleted when it finishes,
 * or OperationExpired when its accumulated time reaches the inherited duration. Both events carry
 * the session type and player count. After either event the status is set and the result is
 * dropped, so later calls return at once.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace Billiards
{
    public class QuickStartResponse : Response
    {
        private NetworkSessionType sessionType;
        private int playerCount;

        public event EventHandler<QuickStartEventArgs> OperationCompleted;
        public event EventHandler<QuickStartEventArgs> OperationExpired;

        public QuickStartResponse(IAsyncResult asyncResult, NetworkSessionType sessionType, int playerCount)
            : base(asyncResult)
        {
            this.sessionType = sessionType;
            this.playerCount = playerCount;
        }

        public override void Update(GameTime gameTime)
        {
            // Null means nothing is pending: none was given, or it already completed or expired.
            if (asyncResult == null) { return; }
            if (!asyncResult.IsCompleted)
            {
                // Time accumulates only across incomplete frames; a result that completes first
                // never expires.
                timeElapsed += gameTime.ElapsedGameTime;
                if (timeElapsed >= duration)
                {
                    if (OperationExpired != null)
                    {
                        OperationExpired(this, new QuickStartEventArgs(asyncResult, sessionType, playerCount));
                    }
                    // reset
                    timeElapsed = TimeSpan.Zero;
                    status = OperationStatus.Expired;
                    // Clearing the result stops polling, so neither event fires again until a new
                    // result is assigned.
                    asyncResult = null;
                }
            }
            else
            {
                // invoke the completed event
                if (OperationCompleted != null)
                {
                    OperationCompleted(this, new QuickStartEventArgs(asyncResult, sessionType, playerCount));
                }
                status = OperationStatus.Completed;
                // Cleared after the event so handlers still see the finished result in their
                // arguments.
                asyncResult = null;
            }
        }
    }
}
