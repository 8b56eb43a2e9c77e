using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace calnera.cudaManagement
{
    /// <summary>
    /// Tracks at most one exclusive reservation per device id; the dictionary has no lock, so
    /// callers coordinate access.
    /// </summary>
    internal class ExclusiveUsageManagerImpl
    {
        /// <summary>
        /// provides application logging and diagnostics
        /// </summary>
        private readonly ILogger m_logger;

        /// <summary>
        /// dictionary to track the status of a device with regard to exclusive usage
        /// </summary>
        private Dictionary<int, ExclusiveUsageReservationInfo> m_exclusiveDeviceReservations = new Dictionary<int, ExclusiveUsageReservationInfo>();

        /// <summary>
        /// constructor used for creation by DI container
        /// </summary>
        /// <param name="logger">provides application logging and diagnostics</param>
        public ExclusiveUsageManagerImpl(ILogger? logger = null)
        {
            m_logger = logger ?? NullLogger.Instance;
        }

        /// <summary>
        /// the number of devices taken for exclusive use
        /// </summary>
        public int ExclusiveReservations
        {
            // Counts devices, not callers, because each device id has at most one entry.
            get { return m_exclusiveDeviceReservations.Count; }
        }

        /// <summary>
        /// check if a device is taken for exclusive use
        /// </summary>
        /// <param name="deviceId">id of the device</param>
        /// <returns>true in case the device is in exclusive use</returns>
        public bool IsExclusivelyReserved(int deviceId)
        {
            return m_exclusiveDeviceReservations.ContainsKey(deviceId);
        }

        /// <summary>
        /// Attempt to reserve a cuda device for the provided type of usage.
        /// This claim can be rejected id the device is in exclusive usage
        /// or the exclusive use claim is rejected because there are ongoing
        /// regular usages.
        /// </summary>
        /// <param name="usageClaim">description of intended device usage</param>
        /// <returns>a lease to identify the device usage or null if not granted</returns>
        public ExclusiveCudaUsageWrapper? TryGetExclusiveDeviceUsage(DeviceUsage usageClaim, ExclusiveUsageAssets assets)
        {
            // we do not interfere ongoing exclusive usage
            if (IsExclusivelyReserved(usageClaim.deviceId))
                return null;

            // try to get an exclusive usage reservation
            ExclusiveUsageReservationInfo? exclusiveReservationInfo;
            // The entry is stored before the assets are checked, so the device reads as reserved
            // during the check.
            m_exclusiveDeviceReservations[usageClaim.deviceId] = exclusiveReservationInfo = new ExclusiveUsageReservationInfo(assets);

            // evaluate the result and create the exclusive usage wrapper
            if (exclusiveReservationInfo.Assets != null)
            {
                ExclusiveCudaUsageWrapper exclusiveInstance = new ExclusiveCudaUsageWrapper(m_logger, usageClaim.deviceId, this, exclusiveReservationInfo.Assets);
                // The handle is stored so the tracked entry refers back to the wrapper that owns
                // the reservation.
                m_exclusiveDeviceReservations[usageClaim.deviceId].Handle = exclusiveInstance;
                return exclusiveInstance;
            }

            // return with the reservation removed from tracking
            m_exclusiveDeviceReservations.Remove(usageClaim.deviceId);
            return null;
        }

        /// <summary>
        /// free the exclusive device usage for re-use
        /// </summary>
        /// <param name="deviceId">identifier of the device to free</param>
        public void ReleaseExclusiveDeviceUsage(int deviceId)
        {
            // Removing an id that is not present does nothing, so repeated releases are harmless.
            m_exclusiveDeviceReservations.Remove(deviceId);
        }
    }
}
