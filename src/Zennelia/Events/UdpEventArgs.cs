using System;

namespace Zennelia.Events
{
    /// <summary>
    /// Provides event args for an UDP event.
    /// </summary>
    public class UdpEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the UDP event data.
        /// </summary>
        public byte[] Data;

        /// <summary>
        /// Creates a new instance of UdpEventArgs.
        /// </summary>
        /// <param name="data">Received UDP packet</param>
        public UdpEventArgs(byte[] data)
        {
            // The array is stored as given, so later changes by the sender show through.
            Data = data;
        }
    }
}
