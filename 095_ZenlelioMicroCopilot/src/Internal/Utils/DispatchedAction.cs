using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Extensions.Logging;

namespace Zenlelio.Micro.Copilot.Internal.Utils
{
    /// <summary>
    /// Runs an action on the UI thread of the WPF application, or on the calling thread when
    /// there is no application or the caller is already on its thread.
    /// </summary>
    internal static class DispatchedAction
    {
        /// <summary>
        /// Runs the action and waits for it.
        /// </summary>
        public static void Invoke(Action action)
        {
            Dispatcher? dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
                return;
            }

            dispatcher.Invoke(action);
        }

        /// <summary>
        /// Starts the work without waiting for it; a failure is logged.
        /// </summary>
        public static void InvokeAsync(Func<Task> action, ILogger logger)
        {
            _ = RunAsync(action, logger);
        }

        private static async Task RunAsync(Func<Task> action, ILogger logger)
        {
            try
            {
                Dispatcher? dispatcher = Application.Current?.Dispatcher;
                if (dispatcher == null)
                {
                    await action();
                    return;
                }

                await dispatcher.InvokeAsync(action).Task.Unwrap();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Dispatched action failed");
            }
        }
    }
}
