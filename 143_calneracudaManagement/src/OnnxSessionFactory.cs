using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

using Microsoft.ML.OnnxRuntime;

namespace calnera.cudaManagement
{
    /// <summary>
    /// Hands out ONNX inference sessions, preferring a reserved GPU and falling back to the CPU
    /// only when the options allow it.
    /// </summary>
    public class OnnxSessionFactory : IOnnxSessionFactory
    {
        /// <summary>
        /// manages device reservation and usage records
        /// </summary>
        private readonly IDeviceManagement m_deviceUsageManagement;

        /// <summary>
        /// provides application logging and diagnostics
        /// </summary>
        private readonly ILogger m_logger;

        /// <summary>
        /// internal constructor enforces use of DI container
        /// </summary>
        /// <param name="manager">service used to reserve cuda devices</param>
        /// <param name="logger">provides application logging and diagnostics</param>
        internal OnnxSessionFactory(IDeviceManagement manager, ILogger? logger = null)
        {
            m_deviceUsageManagement = manager;
            m_logger = logger ?? NullLogger.Instance;
        }

        /// <summary>
        /// create an ONNX runtime inference session according to provided options
        /// </summary>
        /// <param name="options">session creation input parameters</param>
        /// <returns>session wrapper or null if creation was not possible</returns>
        public OnnxSessionWrapper? CreateInferenceSessionWrapper(OnnxSessionWrapperOptions options)
        {
            // GPU is tried first so a CPU session is only built when the GPU path yields nothing.
            OnnxSessionWrapper? gpuSession = TryCreateGPUSession(options);
            if (gpuSession != null)
                return gpuSession;

            // Reached when there is no device id, no GPU options, the reservation is refused or
            // the GPU session throws.
            OnnxSessionWrapper? cpuSession = TryCreateCPUSession(options);
            if (cpuSession != null)
                return cpuSession;

            // Null when neither path succeeded; callers must handle it.
            return null;
        }

        /// <summary>
        /// attempt to create a cpu session
        /// </summary>
        /// <param name="options">session creation input parameters</param>
        /// <returns>CPU session wrapper or null if creation fails</returns>
        private OnnxSessionWrapper? TryCreateCPUSession(OnnxSessionWrapperOptions options)
        {
            // No CPU options means the caller opted out of CPU fallback.
            if (options.CpuFallBack == null)
                return null;

            try
            {
                InferenceSession session = options.GetCPUSession()!;
                // A CPU session holds no device lease, so the wrapper gets null for it.
                return new OnnxSessionWrapper(null, session, false);
            }
            catch (Exception ex)
            {
                m_logger.LogError(ex, "Creation of CPU onnx session failed.");
                return null;
            }
        }

        /// <summary>
        /// attempt to create a gpu session
        /// </summary>
        /// <param name="options">session creation input parameters</param>
        /// <returns>GPU session wrapper or null if creation fails</returns>
        private OnnxSessionWrapper? TryCreateGPUSession(OnnxSessionWrapperOptions options)
        {
            InferenceSession? session = null;
            IDeviceLease? deviceLease = null;

            // Both a device id and GPU options are needed; missing either skips the GPU path
            // without touching the device manager.
            if (!options.CudaDeviceID.HasValue || options.GpuSessionOptions == null)
                return null;

            int deviceId = options.CudaDeviceID.Value;
            DeviceUsage usage = new DeviceUsage(deviceId, CudaUsageType.ONNXInference);

            // A null lease means the reservation was refused, and no session is created.
            deviceLease = m_deviceUsageManagement.TryReserveCudaDevice(usage);

            if (deviceLease != null)
            {
                // attempt to create the gpu session
                try
                {
                    session = options.GetGPUSession();
                }
                catch (Exception ex)
                {
                    // need to free the lease as we will not track it further
                    if (deviceLease != null)
                        deviceLease.Dispose();

                    // Nulling both makes the cleanup below see a plain failure and not dispose the
                    // lease a second time.
                    deviceLease = null;
                    session = null;
                    m_logger.LogError(ex, "Creation of GPU onnx session for device with ID {deviceID} failed.", deviceId);
                }
            }

            // A GPU session is only returned when both a session and a lease exist; a partial
            // result is torn down here.
            if (session == null || deviceLease == null)
            {
                // if a step failed release any remaining resources
                if (deviceLease != null)
                    deviceLease.Dispose();

                if (session != null)
                    session.Dispose();

                return null;
            }

            // The wrapper now owns the lease and releases it when it is disposed.
            return new OnnxSessionWrapper(deviceLease, session, true);
        }
    }
}
