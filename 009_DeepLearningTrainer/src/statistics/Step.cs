namespace DeepLearningTrainer.statistics
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// An instance of this class measures the execution time of a training step and reports it upon disposal.
    /// </summary>
    internal abstract class Step : IDisposable
    {
        private Stopwatch m_stopwatch;

        /// <summary>
        /// Initializes a new instance of the <see cref="Step"/> class.
        /// </summary>
        public Step()
        {
            // Timing starts when the object is constructed, so a step is meant to be created right
            // where it begins.
            m_stopwatch = Stopwatch.StartNew();
        }

        /// <summary>
        /// Reports the step.
        /// </summary>
        /// <param name="elapsedSeconds">The elapsed time in seconds.</param>
        protected abstract void Report(double elapsedSeconds);

        /// <inheritdoc />
        public void Dispose()
        {
            // Reports before stopping, so the reported time also covers the start of the Dispose
            // call; calling Dispose twice reports twice.
            Report(ElapsedSeconds);

            m_stopwatch.Stop();
        }

        /// <summary>
        /// Gets the elapsed time in seconds.
        /// </summary>
        public double ElapsedSeconds => m_stopwatch.Elapsed.TotalSeconds;
    }
}
