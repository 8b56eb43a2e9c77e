namespace calnera.cudaManagement
{
    /// <summary>
    /// What an exclusive usage is provisioned with: the reserved assets (for example the model data
    /// of the inference sessions) and the device manager that tracks the exclusive reservation.
    /// Without assets no exclusive wrapper is created.
    /// </summary>
    public class ExclusiveUsageAssets
    {
        public object? Assets { get; init; }

        internal DeviceUsageManager DeviceManager { get; init; } = CudaManagement.DeviceManager;
    }

    /// <summary>
    /// One exclusive reservation of a device: its assets and the wrapper that owns it.
    /// </summary>
    internal class ExclusiveUsageReservationInfo
    {
        public ExclusiveUsageReservationInfo(ExclusiveUsageAssets assets)
        {
            Assets = assets?.Assets != null ? assets : null;
        }

        public ExclusiveUsageAssets? Assets { get; }

        public ExclusiveCudaUsageWrapper? Handle { get; set; }
    }
}
