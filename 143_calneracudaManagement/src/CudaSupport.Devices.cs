using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Extensions.Logging;

namespace calnera.cudaManagement
{
    public static partial class CudaSupport
    {
        /// <summary>Lowest compute capability the ONNX runtime's CUDA provider runs on.</summary>
        public static readonly Version RequiredONNXComputeCapabilities = new Version(5, 2);

        /// <summary>Lowest compute capability of the IPL CUDA path.</summary>
        public static readonly Version RequiredDefaultComputeCapabilities = new Version(5, 2);

        /// <summary>Lowest compute capability for training deep-learning models locally.</summary>
        public static readonly Version RequiredDLLocalTrainingComputeCapabilities = new Version(7, 0);

        /// <summary>A CUDA device as the driver reports it.</summary>
        public struct CudaDevice
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public Guid Uuid { get; set; }
            public long GlobalMemory { get; set; }
            public Version ComputeCapability { get; set; }
        }

        /// <summary>
        /// The devices of the CUDA driver whose compute capability is at least the required one;
        /// none when there is no driver.
        /// </summary>
        public static IEnumerable<CudaDevice> EnumerateDevices(Version requiredComputeCapability, ILogger logger)
        {
            var devices = new List<CudaDevice>();
            try
            {
                if (cuInit(0) != 0 || cuDeviceGetCount(out int count) != 0)
                {
                    return devices;
                }
                for (int ordinal = 0; ordinal < count; ordinal++)
                {
                    if (cuDeviceGet(out int device, ordinal) != 0) { continue; }
                    cuDeviceGetAttribute(out int major, 75, device);
                    cuDeviceGetAttribute(out int minor, 76, device);
                    var capability = new Version(major, minor);
                    if (requiredComputeCapability != null && capability < requiredComputeCapability)
                    {
                        logger?.LogInformation("CUDA device {Ordinal} has compute capability {Capability}, below {Required}.", ordinal, capability, requiredComputeCapability);
                        continue;
                    }
                    var name = new byte[256];
                    cuDeviceGetName(name, name.Length, device);
                    var uuid = new byte[16];
                    cuDeviceGetUuid(uuid, device);
                    cuDeviceTotalMem_v2(out UIntPtr memory, device);
                    devices.Add(new CudaDevice
                    {
                        Id = ordinal,
                        Name = Encoding.ASCII.GetString(name).TrimEnd('\0'),
                        Uuid = new Guid(uuid),
                        GlobalMemory = (long)memory.ToUInt64(),
                        ComputeCapability = capability
                    });
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException || ex is BadImageFormatException)
            {
                logger?.LogInformation("No CUDA driver: {Message}", ex.Message);
            }
            return devices;
        }

        /// <summary>
        /// The id of the device with the given uuid, else of the first device that is capable
        /// enough; null when there is none.
        /// </summary>
        public static int? GetFirstOrDefaultCudaDeviceId(Guid? deviceUuid, Version requiredComputeCapability, ILogger logger)
        {
            var devices = EnumerateDevices(requiredComputeCapability, logger).ToList();
            if (devices.Count == 0)
            {
                return null;
            }
            var selected = devices.Where(d => deviceUuid.HasValue && d.Uuid == deviceUuid.Value).ToList();
            return selected.Count > 0 ? selected[0].Id : devices[0].Id;
        }

        [DllImport("nvcuda")]
        private static extern int cuDeviceGet(out int device, int ordinal);

        [DllImport("nvcuda")]
        private static extern int cuDeviceGetAttribute(out int value, int attribute, int device);

        [DllImport("nvcuda")]
        private static extern int cuDeviceGetName(byte[] name, int length, int device);

        [DllImport("nvcuda")]
        private static extern int cuDeviceGetUuid(byte[] uuid, int device);

        [DllImport("nvcuda")]
        private static extern int cuDeviceTotalMem_v2(out UIntPtr bytes, int device);
    }
}
