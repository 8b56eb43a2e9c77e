using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

using Microsoft.ML.OnnxRuntime;

namespace calnera.cudaManagement
{
    /// <summary>
    /// Builds exclusive usage wrappers through the device manager supplied with the provisioned
    /// assets.
    /// </summary>
    public class ExclusiveCudaUsageFactory : IExclusiveCudaUsageFactory
    {
        /// <summary>
        /// provides application logging and diagnostics
        /// </summary>
        private readonly ILogger m_logger;

        /// <summary>
        /// internal constructor to enforce use of DI container
        /// </summary>
        /// <param name="logger">provides application logging and diagnostics</param>
        internal ExclusiveCudaUsageFactory(ILogger? logger = null)
        {
            m_logger = logger ?? NullLogger.Instance;
        }

        /// <summary>
        /// Create an exclusive usage wrapper according to provided options
        /// </summary>
        /// <param name="options">wrapper creation options</param>
        /// <returns>a wrapper for exclusive cuda device usage or null in case creation is not possible</returns>
        public ExclusiveCudaUsageWrapper? CreateExclusiveSessionWrapper(ExclusiveWrapperOptions options)
        {
            // with no device it does not make sense to instantiate the wrapper
            if (!options.CudaDeviceID.HasValue)
                return null;

            int deviceId = options.CudaDeviceID.Value;

            // The provider runs only after the device id check, so no assets are produced for an
            // options object without a device.
            ExclusiveUsageAssets provisionAssets = options.UsageAssetProvisioning();

            // with no assets it does not make sense to instantiate the wrapper
            if (provisionAssets.Assets == null)
                return null;

            // The manager comes from the assets, not from this factory, so each exclusive usage is
            // tracked by the manager that supplied them.
            var deviceManager = provisionAssets.DeviceManager;

            // May still be null when the manager refuses the exclusive claim.
            ExclusiveCudaUsageWrapper? wrapper = deviceManager.GetExclusiveDeviceUsage(new DeviceUsage(deviceId, CudaUsageType.Exclusive), provisionAssets);

            return wrapper;
        }
    }
}
