using System;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;

namespace calnera.cudaManagement
{
    public static partial class CudaSupport
    {
        /// <summary>
        /// The text a preference page shows for a verification result; with a required compute
        /// capability, a missing device names it.
        /// </summary>
        public static string GetVerificationMessage(VerificationResult result, Version requiredComputeCapability)
        {
            if (result == VerificationResult.Ok)
                return "A CUDA device is available.";
            return requiredComputeCapability == null
                ? "No CUDA device was found."
                : $"No CUDA device with compute capability {requiredComputeCapability} or higher was found.";
        }

        /// <summary>
        /// Whether the CUDA provider of the ONNX runtime lies beside the program (or on the PATH).
        /// </summary>
        public static bool CheckOnnxCudaRuntimeAvailable(ILogger logger)
        {
            bool found = FindLibrary("onnxruntime_providers_cuda");
            if (!found) logger?.LogInformation("The CUDA provider of the ONNX runtime is not installed.");
            return found;
        }

        /// <summary>
        /// Whether the CUDA runtime libraries the ONNX CUDA provider loads (cudart, cublas, cudnn)
        /// lie beside the program (or on the PATH).
        /// </summary>
        public static bool CheckCudaDllsCompatibility(ILogger logger)
        {
            string[] missing = new[] { "cudart", "cublas", "cudnn" }.Where(name => !FindLibrary(name)).ToArray();
            if (missing.Length > 0) logger?.LogInformation("CUDA libraries not found: {Missing}.", string.Join(", ", missing));
            return missing.Length == 0;
        }

        /// <summary>
        /// Whether the device with the given uuid (else the first device) has at least the
        /// required compute capability; false when there is no device.
        /// </summary>
        public static bool CheckCudaComputeCompatibility(Guid? deviceUuid, Version requiredComputeCapability, ILogger logger)
        {
            var devices = EnumerateDevices(null, logger).ToList();
            if (devices.Count == 0)
                return false;
            var device = devices.FirstOrDefault(d => deviceUuid.HasValue && d.Uuid == deviceUuid.Value);
            if (device.ComputeCapability == null)
                device = devices[0];
            return requiredComputeCapability == null || device.ComputeCapability >= requiredComputeCapability;
        }

        /// <summary>A library file whose name starts with the stem (or "lib" + stem), beside the program or on the PATH.</summary>
        private static bool FindLibrary(string stem)
        {
            var folders = new[] { AppDomain.CurrentDomain.BaseDirectory }
                .Concat((Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator))
                .Where(folder => !string.IsNullOrEmpty(folder) && Directory.Exists(folder));
            foreach (string folder in folders)
            {
                try
                {
                    if (Directory.EnumerateFiles(folder).Select(Path.GetFileName).Any(file =>
                        (file.StartsWith(stem, StringComparison.OrdinalIgnoreCase) || file.StartsWith("lib" + stem, StringComparison.OrdinalIgnoreCase))
                        && (file.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || file.Contains(".so"))))
                        return true;
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                }
            }
            return false;
        }
    }
}
