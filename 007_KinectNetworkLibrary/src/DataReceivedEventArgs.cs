/*
 * Carries one received payload, as an untyped settable object, in event arguments.
 */
using System;

namespace KinectNetworkLibrary
{
    public class DataReceivedEventArgs : EventArgs
    {
        public object Data { get; set; }

        public DataReceivedEventArgs(object data)
        {
            Data = data;
        }
    }
}
