using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace calnera.cudaManagement
{
    using calnera.ipl;

    /// <summary>
    /// This class handles device reservations and evaluates options
    /// to create an IplDeviceWrapper to access ipl-devices.
    /// </summary>
    public class IplWrapperFactory : IIplWrapperFactory
    {
        /// <summary>
        /// manages device reservation and usage records
        /// </summary>
        private readonly IDeviceManagement m_deviceUsageManagement;

        /// <summary>
        /// provides application logging and diagnostics
        /// </summary>
        private readonly ILogger m_logger;

        /// <summary>
        /// lock object to coordinat access to the reference counter
        /// </summary>
        private readonly object m_syncRoot = new();

        /// <summary>
        /// count references to the shared ipl-device
        /// </summary>
        private int m_refCount = 0;

        /// <summary>
        /// the device reservation for the shared ipl-device
        /// </summary>
        private IDeviceLease? m_deviceLease;

        /// <summary>
        /// the shared ipl-device
        /// </summary>
        private Device? m_instance = null;

        /// <summary>
        /// internal constructor enforcing use of DI container
        /// </summary>
        /// <param name="manager">service used to reserve cuda devices</param>
        /// <param name="logger">provides application logging and diagnostics</param>
        internal IplWrapperFactory(IDeviceManagement manager, ILogger? logger = null)
        {
            // One factory shares a single GPU device and one lease across all its wrappers.
            m_deviceUsageManagement = manager;
            m_logger = logger ?? NullLogger.Instance;
        }

        /// <summary>
        /// create a wrapper for ipl-device access according to given options
        /// </summary>
        /// <param name="options">Wrapper creation options</param>
        /// <returns>The wrapper instance</returns>
        public IplDeviceWrapper CreateIplDeviceWrapper(IplDeviceWrapperOptions options)
        {
            // A CPU device is created per wrapper and needs no reservation or reference counting.
            if (!options.UseGPU || options.CudaDeviceID == null)
                return new IplDeviceWrapper(new Device(DeviceType.Default), false, null);

            (bool useGpu, Device? device) = GetCreateDevice(options);

            // If the GPU could not be used, the device given out is a private CPU one, so it gets
            // no reference-count callback.
            Action? decrementRefCount = useGpu ? DecrementRefCount : null;
            return new IplDeviceWrapper(device, useGpu, decrementRefCount);
        }

        /// <summary>
        /// create a wrapper for ipl-device access according to given device type and options
        /// </summary>
        /// <param name="deviceType">the type of ipl-device requested</param>
        /// <param name="options">wrapper creation options</param>
        /// <returns>the wrapper instance</returns>
        internal IplDeviceWrapper CreateIplDeviceWrapper(DeviceType deviceType, IplDeviceWrapperOptions options)
        {
            // we have a generic creation method for GPU devices only
            if (deviceType == DeviceType.Cuda)
                return CreateIplDeviceWrapper(options);

            // fall through for all othet device types
            return new IplDeviceWrapper(new Device(deviceType), false, null);
        }


        /// <summary>
        /// free a device after use
        /// </summary>
        internal void DecrementRefCount()
        {
            lock (m_syncRoot)
            {
                // The last release disposes the shared device and frees its lease, so the next
                // request reserves again.
                if (--m_refCount == 0)
                {
                    m_instance?.Dispose();
                    m_instance = null;

                    ReleaseLease();
                }
            }
        }

        /// <summary>
        /// all consumers of this factory wait here for the device to be available
        /// </summary>
        /// <param name="options">input options to create a new ipl-device</param>
        /// <returns>result tuple holding the success flag and the ipl-device instance</returns>
        internal (bool success, Device? device) GetCreateDevice(IplDeviceWrapperOptions options)
        {
            // The lock covers both reuse and creation, so two callers cannot create two shared
            // devices.
            lock (m_syncRoot)
            {
                // re-use the shared device
                if (m_instance != null)
                    m_refCount++;
                else
                {
                    // create a new shared device
                    (bool success, Device? device) creationResult = CreateDeviceCore(options);

                    if (creationResult.success)
                    {
                        // The first successful creation starts the count at one for its caller.
                        m_refCount = 1;
                        m_instance = creationResult.device;
                    }
                    else
                    {
                        // A fallback CPU device is handed back without being shared or counted;
                        // the caller owns it.
                        return (false, creationResult.device);
                    }
                }

                return (true, m_instance);
            }
        }

        /// <summary>
        /// dispatch the device creation
        /// </summary>
        /// <param name="options">input options to create a new ipl-device</param>
        /// <returns>result tuple holding the success flag and the ipl-device instance</returns>
        private (bool success, Device? device) CreateDeviceCore(IplDeviceWrapperOptions options)
        {
            bool success = false;
            Device? device = null;

            // Only reached with a device id from CreateIplDeviceWrapper; the CPU branch always
            // reports failure so its device is never shared.
            if (options.CudaDeviceID != null)
            {
                (bool, Device?) cudaCreationResult = TryCreateCudaDevice(options.CudaDeviceID.Value);
                success = cudaCreationResult.Item1;
                device = cudaCreationResult.Item2;
            }
            else
            {
                try
                {
                    device = new Device(DeviceType.Default);
                }
                catch (Exception ex)
                {
                    device = null;

                    m_logger.LogError(ex, "Creation of cpu ipl-device failed.");
                }

                success = false;
            }

            return (success, device);
        }

        /// <summary>
        /// actual creation of the ipl-device instance
        /// </summary>
        /// <param name="deviceId">cuda device id </param>
        /// <returns>result tuple holding the success flag and the ipl-device instance</returns>
        private (bool, Device?) TryCreateCudaDevice(int deviceId)
        {
            bool success = false;
            Device? device = null;

            DeviceUsage usage = new DeviceUsage(deviceId, CudaUsageType.IPL);

            // The lease is kept in a field because it belongs to the shared device, not to one
            // wrapper.
            m_deviceLease = m_deviceUsageManagement.TryReserveCudaDevice(usage);

            if (m_deviceLease != null)
            {
                try
                {
                    device = new Device(DeviceType.Cuda, deviceId);

                    if (device != null)
                    {
                        success = true;
                    }
                    else
                    {
                        // Release the reservation so a device that did not come up does not hold
                        // it.
                        ReleaseLease();
                    }
                }
                catch (Exception ex)
                {
                    device = null;

                    ReleaseLease();

                    m_logger.LogError(ex, "Creation of cuda ipl-device for device with ID {deviceId} failed.", deviceId);
                }
            }

            // When the reservation is refused or creation fails, a CPU device stands in and the
            // result is reported as not shared.
            if (device == null)
            {
                try
                {
                    device = new Device(DeviceType.Default);
                }
                catch (Exception ex)
                {
                    device = null;

                    m_logger.LogError(ex, "Creation of cpu ipl-device failed.");
                }

                success = false;
            }

            return (success, device);
        }

        /// <summary>
        /// Disposes and clears the lease; calling it again does nothing.
        /// </summary>
        private void ReleaseLease()
        {
            if (m_deviceLease != null)
            {
                m_deviceLease.Dispose();
                m_deviceLease = null;
            }
        }
    }
}
