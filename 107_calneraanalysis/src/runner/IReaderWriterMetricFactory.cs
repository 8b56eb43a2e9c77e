using calnera.ImageAbstraction;

namespace calnera.analysis.runner
{
    /// <summary>
    /// Provides read-write benchmarking measurement
    /// </summary>
    public interface IReaderWriterMetricFactory
    {
        /// <summary>
        /// Creates a new IReaderWriterMetric for a specific storage source.
        /// This means, that measured Readers and Writers on it are all part
        /// of that specific storage source and it is an error, if different
        /// storages would share the same IReaderWriterMetric.
        /// Each storage shall thus be assigned its own IReaderWriterMetric.
        /// </summary>
        /// <param name="source">Name of the storage source</param>
        /// <returns>The requested IReaderWriterMetric</returns>
        IReaderWriterMetric GetReaderWriterMetric(string source);
    }
}
