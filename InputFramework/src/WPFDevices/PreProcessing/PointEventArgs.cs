using System;
using System.Windows;

namespace InputFramework.WPFDevices.PreProcessing
{
    /// <summary>
    /// One report of a device's contact as a preprocessor sees it.
    /// </summary>
    public class PointEventArgs : EventArgs
    {
        internal PointEventArgs(PointEventKind kind, Point position, Point pointScreen, int timestamp)
        {
            this.Kind = kind;
            this.Position = position;
            this.PointScreen = pointScreen;
            this.Timestamp = timestamp;
        }

        internal PointEventKind Kind { get; }

        /// <summary>Position in the coordinates of the device's window.</summary>
        public Point Position { get; }

        /// <summary>Position in screen pixels.</summary>
        public Point PointScreen { get; }

        /// <summary>Time of the report in milliseconds (Environment.TickCount).</summary>
        public int Timestamp { get; }
    }

    internal enum PointEventKind
    {
        Down,
        Drag,
        Up
    }
}
