using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace calnera.cudaManagement
{
    /// <summary>
    /// Entry point of the cuda device management: one device manager for the application and the
    /// factories for IPL devices, inference sessions and exclusive usages built on it.
    /// </summary>
    public static class CudaManagement
    {
        private static ILoggerFactory m_loggerFactory = NullLoggerFactory.Instance;
        private static Lazy<DeviceUsageManager> m_deviceManager = new(() => new DeviceUsageManager(CreateLogger<DeviceUsageManager>()));
        private static Lazy<IplWrapperFactory> m_iplWrapperFactory = new(() => new IplWrapperFactory(DeviceManager, CreateLogger<IplWrapperFactory>()));
        private static Lazy<OnnxSessionFactory> m_inferenceSessionFactory = new(() => new OnnxSessionFactory(DeviceManager, CreateLogger<OnnxSessionFactory>()));
        private static Lazy<ExclusiveCudaUsageFactory> m_exclusiveCudaUsageFactory = new(() => new ExclusiveCudaUsageFactory(CreateLogger<ExclusiveCudaUsageFactory>()));

        /// <summary>
        /// Sets the logger factory of the objects created afterwards.
        /// </summary>
        public static void UseLoggerFactory(ILoggerFactory loggerFactory)
        {
            m_loggerFactory = loggerFactory ?? NullLoggerFactory.Instance;
        }

        public static IDeviceManagement DeviceUsageManagement => DeviceManager;

        public static IIplWrapperFactory IplWrapperFactory => m_iplWrapperFactory.Value;

        public static IOnnxSessionFactory InferenceSessionFactory => m_inferenceSessionFactory.Value;

        public static IExclusiveCudaUsageFactory ExclusiveCudaUsageFactory => m_exclusiveCudaUsageFactory.Value;

        internal static DeviceUsageManager DeviceManager => m_deviceManager.Value;

        private static ILogger CreateLogger<T>() => m_loggerFactory.CreateLogger<T>();
    }
}
