using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace calnera.cudaManagement
{
    /// <summary>
    /// Counts the regular usages of each cuda device and hands out leases for them; a device taken
    /// for exclusive use refuses regular usages, and an exclusive claim is refused while regular
    /// usages are ongoing.
    /// </summary>
    internal class DeviceUsageManager : IDeviceManagement
    {
        private readonly object m_syncRoot = new();
        private readonly Dictionary<int, int> m_usageCounts = new();
        private readonly ExclusiveUsageManagerImpl m_exclusiveUsageManager;
        private readonly ILogger m_logger;

        public DeviceUsageManager(ILogger? logger = null)
        {
            m_logger = logger ?? NullLogger.Instance;
            m_exclusiveUsageManager = new ExclusiveUsageManagerImpl(m_logger);
        }

        public event EventHandler<CudaUsageEventArgs>? DeviceUsageChanged;

        public IDeviceLease? TryReserveCudaDevice(DeviceUsage usageRequest)
        {
            int count;
            lock (m_syncRoot)
            {
                if (m_exclusiveUsageManager.IsExclusivelyReserved(usageRequest.deviceId))
                    return null;

                m_usageCounts.TryGetValue(usageRequest.deviceId, out count);
                m_usageCounts[usageRequest.deviceId] = ++count;
            }

            RaiseDeviceUsageChanged(usageRequest, count);
            return new DeviceLease(this, usageRequest);
        }

        /// <summary>
        /// Reserves the device for exclusive use; null while regular usages of it are ongoing or it
        /// is already taken exclusively.
        /// </summary>
        public ExclusiveCudaUsageWrapper? GetExclusiveDeviceUsage(DeviceUsage usageClaim, ExclusiveUsageAssets assets)
        {
            ExclusiveCudaUsageWrapper? wrapper;
            lock (m_syncRoot)
            {
                if (m_usageCounts.TryGetValue(usageClaim.deviceId, out int count) && count > 0)
                    return null;

                wrapper = m_exclusiveUsageManager.TryGetExclusiveDeviceUsage(usageClaim, assets);
            }

            if (wrapper != null)
                RaiseDeviceUsageChanged(usageClaim, 1);
            return wrapper;
        }

        private void Release(DeviceUsage usage)
        {
            int count;
            lock (m_syncRoot)
            {
                m_usageCounts.TryGetValue(usage.deviceId, out count);
                count = Math.Max(0, count - 1);
                if (count == 0)
                    m_usageCounts.Remove(usage.deviceId);
                else
                    m_usageCounts[usage.deviceId] = count;
            }

            RaiseDeviceUsageChanged(usage, count);
        }

        private void RaiseDeviceUsageChanged(DeviceUsage usage, int count)
        {
            m_logger.LogDebug("cuda device {DeviceId}: {UsageType} usage count {Count}", usage.deviceId, usage.type, count);
            DeviceUsageChanged?.Invoke(this, new CudaUsageEventArgs { DeviceId = usage.deviceId, UsageType = usage.type, UsageCount = count });
        }

        private sealed class DeviceLease : IDeviceLease
        {
            private DeviceUsageManager? m_manager;

            public DeviceLease(DeviceUsageManager manager, DeviceUsage usage)
            {
                m_manager = manager;
                DeviceUsage = usage;
            }

            public DeviceUsage DeviceUsage { get; }

            public void Dispose()
            {
                // The first dispose releases the usage; later ones do nothing.
                Interlocked.Exchange(ref m_manager, null)?.Release(DeviceUsage);
            }
        }
    }
}
