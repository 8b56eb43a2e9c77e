/*
 * Exception type that carries the URL of a failed connection attempt alongside the usual message
 * and inner exception. The factory throws it with both a message and the URL when no transport can
 * connect.
 */
namespace Zenlelio.PA.Infrastructure.SignalR.Client.Core
{
    using Zenlelio.PA.Toolkit.Common;
    using System;
    using System.Runtime.Serialization;

    public class ConnectionException : Exception
    {
        public ConnectionException(string connectionUrl)
        {
            ConnectionUrl = connectionUrl;
        }

        public ConnectionException(string message, string connectionUrl) : base(message)
        {
            ConnectionUrl = connectionUrl;
        }

        public ConnectionException(string message, Exception innerException, string connectionUrl) : base(message, innerException)
        {
            ConnectionUrl = connectionUrl;
        }

        /// <summary>
        /// The URL comes only from the extra argument; nothing is read back from the serialization
        /// info for it.
        /// </summary>
        protected ConnectionException([NotNull] SerializationInfo info, StreamingContext context, string connectionUrl) : base(info, context)
        {
            ConnectionUrl = connectionUrl;
        }

        public string ConnectionUrl { get; set; }
    }
}
