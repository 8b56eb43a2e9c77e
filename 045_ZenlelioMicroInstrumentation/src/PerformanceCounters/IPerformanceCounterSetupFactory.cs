namespace Zenlelio.Micro.Instrumentation.PerformanceCounters
{
    /// <summary>
    /// Interface for performance counter setup creation.
    /// </summary>
    /// <remarks>
    /// Its purpose is mainly to create data independent mock objects to avoid problematics like cyclic references or too complex probed results for unit tests.
    /// </remarks>
    public interface IPerformanceCounterSetupFactory
    {
        /// <summary>
        /// Create install and uninstall procedure for performance counter categories
        /// </summary>
        IPerformanceCounterSetup Create();
    }
}
