/*
 * Routes SignalR client tracing into NLog at a configured level when it is bound to a hub
 * connection.
 */
namespace Zenlelio.PA.Infrastructure.SignalR.Client.Extensions
{
    using Microsoft.AspNet.SignalR.Client;
    using System;
    using System.IO;
    using Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction;
    using Zenlelio.PA.Infrastructure.SignalR.Client.Core;
    using Zenlelio.PA.Toolkit.Common;
    using Zenlelio.PA.Toolkit.Common.Logging;

    public class LogBinder : IHubConnectionBinder
    {
        public LogBinder(TraceLevel traceLevel)
        {
            TraceLevel = traceLevel;
        }

        public TraceLevel TraceLevel { get; }

        /// <inheritdoc />
        public void Bind([NotNull] HubConnection connection)
        {
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));

            // The level is translated by name: its ToString text is parsed as a SignalR
            // TraceLevels value, and text with no match raises NotSupportedException instead of
            // binding.
            if (!Enum.TryParse(TraceLevel.ToString(), out TraceLevels traceLevel))
                throw new NotSupportedException($"There was no enum translation found to convert from value {TraceLevel} to target type {typeof(TraceLevels)}");

            connection.TraceLevel = traceLevel;
            // Trace text is written through a StreamWriter that wraps NLogStream.
            connection.TraceWriter = new StreamWriter(new NLogStream());
        }
    }
}
