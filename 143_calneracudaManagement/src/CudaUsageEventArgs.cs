using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace calnera.cudaManagement
{
    /// <summary>
    /// event args for the device usage changed event
    /// </summary>
    public class CudaUsageEventArgs : EventArgs
    {
        /// <summary>
        /// the native device identifitcation number
        /// </summary>
        public int DeviceId { get; set; }

        /// <summary>
        /// the type of usage ('old' value, i.e. before the reservation or reservation cancellation)
        /// </summary>
        public CudaUsageType UsageType { get; set; }

        /// <summary>
        /// the number of references to the usage type ('old' value, i.e. before the reservation or reservation cancellation)
        /// </summary>
        public int UsageCount { get; set; }
    }
}
