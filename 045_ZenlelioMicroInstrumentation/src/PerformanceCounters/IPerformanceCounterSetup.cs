using System;

namespace Zenlelio.Micro.Instrumentation.PerformanceCounters
{
    /// <summary>
    /// Encapsulates the install and uninstall procedure of a specific performance counter category
    /// </summary>
    public interface IPerformanceCounterSetup
    {
        /// <summary>
        /// Is raised to represent the current progress of the registration.
        /// Provides the progress value in the arguments.
        /// </summary>
        event EventHandler<double> ProgressChanged;

        /// <summary>
        /// Registers a specific performance counter category
        /// </summary>
        void Register();

        /// <summary>
        /// Unregisters a specific performance counter category
        /// </summary>
        void Unregister();
    }
}
