using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace calnera.cudaManagement
{
    using calnera.ipl;

    /// <summary>
    /// This class wraps access to an ipl-device and provides information about reservation of cuda device usage.
    /// </summary>
    /// <remarks>
    /// Creating an instance and not disposing it will not leak more memory.
    /// It will however keep the corresponding cuda device reservation
    /// alive for the duration of the process.
    /// </remarks>
    public class IplDeviceWrapper : IDisposable
    {
        /// <summary>
        /// callback function to free the reservation of a shared ipl-device
        /// </summary>
        private Action? decrementRefCount;

        /// <summary>
        /// internal constructor enforcing use of factory
        /// </summary>
        /// <param name="deviceInstance">the IPL device instance</param>
        /// <param name="useGpu">flag indicating usage of gpu</param>
        /// <param name="decrementRefCount">function to free the reservation of a shared ipl-device</param>
        internal IplDeviceWrapper(Device? deviceInstance, bool useGpu, Action? decrementRefCount)
        {
            // Set only for shared GPU devices; calling it gives back this wrapper's share.
            this.decrementRefCount = decrementRefCount;

            DeviceInstance = deviceInstance;
            UseGPU = useGpu;
        }

        /// <summary>
        /// access to the wrapped IPL-Device instance
        /// </summary>
        public Device? DeviceInstance { get; private set; }

        /// <summary>
        /// property to indicate if the ipl-device uses gpu or not
        /// </summary>
        public bool UseGPU { get; init; }

        /// <summary>
        /// The kind of device the wrapper gives out: a CUDA device when it uses the GPU, else the
        /// default (CPU) device.
        /// </summary>
        public DeviceType DeviceType => UseGPU ? DeviceType.Cuda : DeviceType.Default;

        /// <summary>
        /// For gpu usage a cuda device reservation is released, for cpu usage
        /// the ipl-device will be disposed.
        /// </summary>
        public void Dispose()
        {
            // A GPU device is shared, so it is never disposed here; only this wrapper's reference
            // is dropped.
            if (UseGPU)
            {
                if (decrementRefCount != null)
                {
                    // The callback is nulled after the call so a second Dispose does not decrement
                    // the count twice.
                    decrementRefCount?.Invoke();
                    decrementRefCount = null;
                }

                this.DeviceInstance = null;
            }
            else
            {
                // A CPU device belongs only to this wrapper and is disposed directly.
                DeviceInstance?.Dispose();
                DeviceInstance = null;
            }
        }
    }
}
