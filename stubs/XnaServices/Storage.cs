// Stand-in for XNA's Microsoft.Xna.Framework.Storage, written for this game: only what the game calls.
// The storage device is always there; the game saves to isolated storage itself.
using System;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        public bool IsConnected
        {
            get { return true; }
        }

        /// <summary>
        /// Completes at once with a device; the callback runs before this returns.
        /// </summary>
        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            TaskCompletionSource<StorageDevice> source = new TaskCompletionSource<StorageDevice>(state);
            source.SetResult(new StorageDevice());
            if (callback != null)
                callback(source.Task);
            return source.Task;
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }
    }
}
