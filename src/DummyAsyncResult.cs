/*
 * An IAsyncResult with fixed answers that never reports completion and offers no wait handle or
 * state.
 */
using System;
using System.Threading;

namespace Billiards
{
    public class DummyAsyncResult : IAsyncResult
    {
        #region IAsyncResult Members
        public object AsyncState
        {
            get { return null; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get { return null; }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public bool IsCompleted
        {
            // Pollers of IsCompleted, like QuickStartResponse.Update, can only time out on this
            // result.
            get { return false; }
        }
        #endregion
    }
}
