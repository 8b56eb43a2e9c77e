/*
 * Builds the image-processing device wrapper used for inference from the stored CUDA preferences.
 * A CUDA device is looked up only when CUDA is enabled, then passed to the factory together with
 * the GPU-function flag. The result is logged as GPU use, CPU fallback or failure, and callers
 * must handle a null return.
 */
using calnera.cudaManagement;
using Microsoft.Extensions.Logging;

namespace calnera.analysis.operations.cellpose
{
    internal static class InferenceHelper
    {
        public enum CreateMode
        {
            Cpu,
            Gpu,
            CpuFallback
        }
        /// <summary>
        /// Create an IplDeviceWrapper with a first usable cuda device id(if available).
        /// </summary>
        /// <param name="logger"></param>
        /// <returns>IplDeviceWrapper</returns>

        public static IplDeviceWrapper CreateIplDevice(ILogger logger)
        {
            var cudaPreferences = AnalysisCore.Preferences.GetPreferences<preferences.CudaPreferences>();
            var cudaSupportLogger = AnalysisCore.LoggerFactory.CreateLogger(typeof(CudaSupport));

            Guid? cudaUuid = cudaPreferences.CudaDeviceUuid;
            int? cudaDevice = null;
      
            if (cudaPreferences.CudaEnabled)
            {
                // When CUDA is disabled, cudaDevice stays null.
                cudaDevice = CudaSupport.GetFirstOrDefaultCudaDeviceId(cudaUuid, CudaSupport.RequiredONNXComputeCapabilities, cudaSupportLogger);
            }

            // GPU use for the image library is decided apart from the device lookup, so the
            // factory may still end up on the CPU.
            bool useGpuFunctions = cudaPreferences.EffectiveUseCudaIPL();
            // if we use the CPU (not cuda enabled) then do not use GPU IPL either.
            IplDeviceWrapperOptions iplOptions = new IplDeviceWrapperOptions(cudaDevice, useGpuFunctions);
            IplDeviceWrapper iplDevice = CudaManagement.IplWrapperFactory.CreateIplDeviceWrapper(iplOptions);

            // A failed creation is only logged; the null wrapper is still returned.
            if (iplDevice == null)
            {
                logger.Error("Creation of ipl device failed. No device available.");
            }
            else
            {
                if (iplDevice.UseGPU)
                {
                    // The null-forgiving access expects a device id whenever the wrapper reports
                    // GPU use.
                    logger.Info($"Image processing library uses GPU (id: {cudaDevice!.Value}).");
                }

                if (useGpuFunctions && !iplDevice.UseGPU)
                {
                    logger.Warn($"Image processing library could not use GPU (id: {cudaDevice}). Falling back to CPU.");
                }
            }
            return iplDevice;
        }
    }
}
