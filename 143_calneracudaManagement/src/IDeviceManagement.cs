namespace calnera.cudaManagement
{
    /// <summary>
    /// model the usage of a cuda device
    /// </summary>
    public interface IDeviceLease : IDisposable
    {
        /// <summary>
        /// description of the device usage the device is reserved for
        /// </summary>
        public DeviceUsage DeviceUsage { get; }
    }

    /// <summary>
    /// Interface for device management interactions.
    /// </summary>
    public interface IDeviceManagement
    {
        /// <summary>
        /// Try to reserve a cuda device for the purpose ddescribed by the usage claim
        /// </summary>
        /// <param name="usageRequest">Description of the intented cuda device usage</param>
        /// <returns>The device reservation or null</returns>
        public IDeviceLease? TryReserveCudaDevice(DeviceUsage usageRequest);

        /// <summary>
        /// eventing on device usage changes
        /// </summary>
        public event EventHandler<CudaUsageEventArgs>? DeviceUsageChanged;
    }
}
