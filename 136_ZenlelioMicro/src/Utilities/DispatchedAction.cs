using System;
using System.Windows;
using System.Windows.Threading;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// Runs an action on the thread of the WPF application, or at once on the calling thread when
    /// there is no application or the caller is already on its thread.
    /// </summary>
    public static partial class DispatchedAction
    {
        /// <summary>Queues the action on the application's thread; runs it at once where that is the calling thread or there is none.</summary>
        public static void InvokeAsync(Action action)
        {
            Dispatcher dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
                return;
            }

            dispatcher.InvokeAsync(action);
        }
    }

    /// <summary>Comparisons of doubles with zero.</summary>
    public static class DoubleExtensions
    {
        /// <summary>True unless the value is zero (within the rounding of doubles).</summary>
        public static bool IsNonZero(this double value)
        {
            return !DoubleUtility.IsZero(value);
        }

        /// <summary>True when the value is zero (within the rounding of doubles).</summary>
        public static bool IsZero(this double value)
        {
            return DoubleUtility.IsZero(value);
        }
    }
}
