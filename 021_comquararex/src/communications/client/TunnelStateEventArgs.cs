namespace com.quararex.communications.client
{
    using System;

    /// <summary>
    /// Passed to TunnelStateChanged subscribers and filled by TunnelManager from the native tunnel
    /// callback. The setters are internal, so subscribers can only read the values. Started tells
    /// an opening tunnel from a closing one; the byte counts apply to this one tunnel only.
    /// </summary>
    public class TunnelStateEventArgs : EventArgs
    {
        /// <summary>
        /// Indicates if the tunnel was just started (true) or was just stopped (false).
        /// </summary>
        public bool Started { get; internal set; }

        /// <summary>
        /// Unique tunnel identifier
        /// </summary>
        public string TunnelId { get; internal set; }

        /// <summary>
        /// The remote VirtualThing's name
        /// </summary>
        public string ThingName { get; internal set; }

        /// <summary>
        /// The remote client name
        /// </summary>
        public string PeerName { get; internal set; }

        /// <summary>
        /// The connected peer's host
        /// </summary>
        public string Host { get; internal set; }

        /// <summary>
        /// The connected peer's port
        /// </summary>
        public short Port { get; internal set; }

        /// <summary>
        /// The tunnel start time (in milliseconds since the Chime Epoch: 1/1/2000)
        /// </summary>
        public ulong StartTime { get; internal set; }

        /// <summary>
        /// The tunnel end time (in milliseconds since the Chime Epoch: 1/1/2000)
        /// </summary>
        public ulong EndTime { get; internal set; }

        /// <summary>
        /// Count of the number of bytes sent over this particular tunnel
        /// </summary>
        public ulong BytesSent { get; internal set; }

        /// <summary>
        /// Count of the number of bytes received over this particular tunnel
        /// </summary>
        public ulong BytesReceived { get; internal set; }

        /// <summary>
        /// Designates whether the client is a connecting tunnel client or a remote-facing FDC client
        /// </summary>
        public string Type { get; internal set; }
    }
}
