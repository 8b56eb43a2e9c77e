using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace Zenlelio.PA.App.UI.ViewModels.Utility
{
    /// <summary>
    /// The default error handler of AsyncCommand: a fault of a command run is logged and counts
    /// as handled.
    /// </summary>
    public class AsyncCommandLogHandler : IErrorHandler
    {
        private static readonly NLog.ILogger Log = NLog.LogManager.GetLogger(nameof(AsyncCommandLogHandler));

        public bool HandleError(Exception error)
        {
            Log.Error(error, "An asynchronous command failed: {Message}", error.Message);
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
        }
    }
}
