namespace calnera.cudaManagement
{
    using calnera.ipl;

    using Microsoft.ML.OnnxRuntime;

    /// <summary>
    /// The session and IPL device the classifier and the deep-learning runners take from an
    /// exclusive reservation: both are made on the reserved device when first asked for, from the
    /// session options the reservation's assets carry.
    /// </summary>
    public partial class ExclusiveCudaUsageWrapper
    {
        private OnnxSessionWrapper? m_reservedSession;

        private IplDeviceWrapper? m_reservedDevice;

        public InferenceSession? Session
        {
            get
            {
                if (m_reservedSession == null && m_assets?.Assets is OnnxSessionWrapperOptions options)
                {
                    m_reservedSession = CreateInferenceSessionWrapper(options);
                }
                return m_reservedSession?.Session;
            }
        }

        public Device? IplDevice
        {
            get
            {
                if (m_reservedDevice == null)
                {
                    m_reservedDevice = CreateIplDeviceWrapper(new IplDeviceWrapperOptions(m_deviceId, true));
                }
                return m_reservedDevice?.DeviceInstance;
            }
        }

        private void DisposeReservedAssets()
        {
            m_reservedSession?.Dispose();
            m_reservedSession = null;
            m_reservedDevice?.Dispose();
            m_reservedDevice = null;
        }
    }

    public partial class ExclusiveWrapperOptions
    {
        /// <summary>
        /// Reserves the device for a session of the given model with the given GPU options.
        /// </summary>
        public ExclusiveWrapperOptions(byte[] model, int cudaDeviceID, SessionOptions gpuOptions)
            : this(cudaDeviceID, () => new ExclusiveUsageAssets { Assets = new OnnxSessionWrapperOptions(model, cudaDeviceID, gpuOptions) })
        {
        }

        public ExclusiveWrapperOptions(string model, int cudaDeviceID, SessionOptions gpuOptions)
            : this(cudaDeviceID, () => new ExclusiveUsageAssets { Assets = new OnnxSessionWrapperOptions(model, cudaDeviceID, gpuOptions, null) })
        {
        }
    }

    public partial class OnnxSessionWrapperOptions
    {
        /// <summary>
        /// A CPU session: no CUDA device, so the factory takes the CPU options.
        /// </summary>
        public OnnxSessionWrapperOptions(byte[] model, SessionOptions sessionOptions, SessionOptions cpuOptions)
            : this(model, null, sessionOptions, cpuOptions)
        {
        }

        public OnnxSessionWrapperOptions(string model, SessionOptions sessionOptions, SessionOptions cpuOptions)
            : this(model, null, sessionOptions, cpuOptions)
        {
        }
    }
}
