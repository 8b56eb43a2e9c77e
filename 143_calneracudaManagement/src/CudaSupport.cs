using System;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;

namespace calnera.cudaManagement
{
    /// <summary>
    /// Whether CUDA can be used on this machine: the NVIDIA driver answers and has a device.
    /// </summary>
    public static partial class CudaSupport
    {
        public enum VerificationResult
        {
            Ok,
            NoMatchingGPU,
            Success = Ok // the name the machine-learning preference page (091) gives Ok
        }

        /// <summary>
        /// Asks the CUDA driver for its devices. logResult false keeps a missing driver out of the
        /// log (the start of the program asks without a user waiting for the answer).
        /// </summary>
        public static VerificationResult Verify(ILogger logger, bool logResult = true)
        {
            try
            {
                if (cuInit(0) == 0 && cuDeviceGetCount(out int count) == 0 && count > 0)
                {
                    if (logResult) logger?.LogInformation("CUDA driver found with {Count} device(s).", count);
                    return VerificationResult.Ok;
                }
                if (logResult) logger?.LogInformation("The CUDA driver reports no device.");
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException || ex is BadImageFormatException)
            {
                if (logResult) logger?.LogInformation("No CUDA driver: {Message}", ex.Message);
            }
            return VerificationResult.NoMatchingGPU;
        }

        [DllImport("nvcuda")]
        private static extern int cuInit(uint flags);

        [DllImport("nvcuda")]
        private static extern int cuDeviceGetCount(out int count);
    }
}
