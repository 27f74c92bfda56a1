/*
 * Event data carrying a Message identifier and two integer parameters, filled in by the
 * constructor.
 */
using System;

namespace Billiards
{
    public class MessageEventArgs : EventArgs
    {
        public Message ID;
        public int Param1;
        public int Param2;

        public MessageEventArgs(Message id, int param1, int param2)
        {
            this.ID = id;
            this.Param1 = param1;
            this.Param2 = param2;
        }
    }
}
