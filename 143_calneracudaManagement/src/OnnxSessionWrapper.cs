namespace calnera.cudaManagement
{
    using Microsoft.ML.OnnxRuntime;

    /// <summary>
    /// This class wraps the inference session and information about the accounting of the cuda usage.
    /// </summary>
    public class OnnxSessionWrapper : IDisposable
    {
        /// <summary>
        /// identification of the device reservation to be kept alive as long as session lives
        /// </summary>
        private IDeviceLease? deviceLease;

        /// <summary>
        /// internal constructor enforcing use of factory
        /// </summary>
        /// <param name="lease">device reservation lease</param>
        /// <param name="session">the inference session</param>
        /// <param name="gpuSession">flag to indicate if session uses gpu</param>
        internal OnnxSessionWrapper(IDeviceLease? lease, InferenceSession? session, bool gpuSession)
        {
            // Lease is null for CPU sessions.
            deviceLease = lease;
            Session = session;
            IsGPUSession = gpuSession;
        }

        /// <summary>
        /// the onnx runtime inference session
        /// </summary>
        public InferenceSession? Session { get; private set; }

        /// <summary>
        /// flag to indicate if session uses gpu or not
        /// </summary>
        public bool IsGPUSession { get; }

        /// <summary>
        /// Freeing a gpu session will release the underlying device reservation.
        /// </summary>
        public void Dispose()
        {
            // The lease is released before the session is disposed; both fields are nulled so a
            // repeated Dispose does nothing.
            if (deviceLease != null)
            {
                deviceLease.Dispose();
                deviceLease = null;
            }

            if (Session != null)
            {
                Session.Dispose();
                Session = null;
            }
        }
    }
}
