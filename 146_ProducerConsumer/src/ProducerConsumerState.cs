namespace ProducerConsumer
{
    /// <summary>
    /// Class to provide access to additional settings relating to the producer consumer nework.
    /// </summary>
    public class ProducerConsumerState
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ProducerConsumerState()
        {

        }

        /// <summary>
        /// The cancellation token for the network.
        /// </summary>
        public required CancellationToken CancellationToken { init; get; }

        /// <summary>
        /// Cancellation token associated with the source failing.
        /// </summary>
        public CancellationToken SourceFailed { get => m_sourceFailed.Token; }
        /// <summary>
        /// Invoked when the source fails.
        /// </summary>
        public void NotifySourceFailed()
        {
            // Cancelling fires every callback registered on SourceFailed, such as the
            // CompleteAdding registrations that wake blocked sources.
            m_sourceFailed.Cancel();
        }
        /// <summary>
        /// Source failed cancellation source.
        /// </summary>
        private CancellationTokenSource m_sourceFailed = new();
    }
}
