/*
 * Base for a timed async operation. Each instance starts as Processing and gets a random lifetime
 * that a subclass's Update can compare with timeElapsed to mark it Completed or Expired.
 */
using System;

using Microsoft.Xna.Framework;

namespace Billiards
{
    public abstract class Response : IUpdateable
    {
        public enum OperationStatus
        {
            Processing = 0,
            Completed,
            Expired
        };

        protected IAsyncResult asyncResult;
        protected OperationStatus status;
        protected TimeSpan timeElapsed;
        protected readonly TimeSpan duration;

        public OperationStatus Status
        {
            get { return this.status; }
            set { this.status = value; }
        }

        public Response(IAsyncResult asyncResult) 
        {
            this.asyncResult = asyncResult;
            this.status = OperationStatus.Processing;
            this.timeElapsed = TimeSpan.Zero;

            // Seeding with the hash code gives each instance its own sequence, and Next(15, 30)
            // yields a lifetime of 15 to 29 whole seconds.
            Random r = new Random(this.GetHashCode());
            this.duration = TimeSpan.FromSeconds(r.Next(15, 30));

            Program.WriteLine("Duration = " + this.duration);
        }
        public abstract void Update(GameTime gameTime);

        #region IUpdateable Members

        /// <summary>
        /// This is always enabled and always at update order 0.
        /// </summary>
        public bool Enabled
        {
            get { return true; }
        }

        public event EventHandler<EventArgs> EnabledChanged;

        public int UpdateOrder
        {
            get { return 0; }
        }

        public event EventHandler<EventArgs> UpdateOrderChanged;

        #endregion
    }
}
