using System;
using System.Linq;

namespace calnera.cudaManagement
{
    public static partial class CudaSupport
    {
        /// <summary>
        /// Whether every CUDA device of the driver has at least the given compute capability
        /// (true when there is no device).
        /// </summary>
        public static bool AllDevicesAreCompatible(Version requiredComputeCapability)
        {
            return EnumerateDevices(null, null).All(device => device.ComputeCapability >= requiredComputeCapability);
        }
    }
}
