using System.Threading;

namespace calnera.ImageAbstraction
{
    /// <summary>A monitor only for checking cancellation</summary>
    public class CancelMonitor : ICancelMonitor
    {
        private CancellationToken m_token;

        /// <summary>Initializes a new instance of the <see cref="CancelMonitor" /> class.</summary>
        /// <param name="token">The CancellationToken.</param>
        public CancelMonitor(CancellationToken token)
        {
            m_token = token;
        }

        /// <summary>Initializes a new instance of the <see cref="CancelMonitor" /> class.</summary>
        /// <param name="parent">The parent.</param>
        public CancelMonitor(ICancelMonitor parent)
        {
            // A null parent leaves the default token, which can never be cancelled, so IsCanceled
            // stays false.
            if (parent != null)
            {
                m_token = parent.Token;
            }
        }

        /// <summary>Gets a value indicating whether this instance is canceled.</summary>
        public bool IsCanceled => m_token.IsCancellationRequested;

        /// <summary>Gets the token.</summary>
        public CancellationToken Token => m_token;
    }
}
