namespace calnera.cudaManagement
{
    /// <summary>
    /// kind of usage of a cuda device
    /// </summary>
    public enum CudaUsageType { IPL, ONNXInference, Exclusive }

    /// <summary>
    /// description of the usage of a cuda device
    /// </summary>
    public record DeviceUsage
    {
        /// <summary>
        /// Pairs a device id with the kind of use, and is the unit passed to TryReserveCudaDevice.
        /// </summary>
        public DeviceUsage(int deviceId, CudaUsageType type)
        {
            this.deviceId = deviceId;
            this.type = type;
        }

        public readonly int deviceId;
        public readonly CudaUsageType type;
    }
}
