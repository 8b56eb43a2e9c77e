namespace DeepLearningTrainer.statistics
{
    using System;

    using calnera.cudaManagement;

    using Microsoft.Extensions.Logging;

    using Vision.ProductUsage;

    /// <summary>
    /// Represents product usage statistics info for a trainer start.
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    internal class TrainingLogEntry : IDisposable
    {
        private readonly UsageLogEntry m_entry;

        /// <summary>
        /// Initializes a new instance of the <see cref="TrainingLogEntry"/> class.
        /// </summary>
        /// <param name="tariningId">The training instance id.</param>
        /// <param name="trainingSummary">The training summary settings.</param>
        /// <param name="trainingType">The training type.</param>
        /// <param name="guDeviceId">The id of the selected GPU device, if any.</param>
        /// <param name="log">Optional product usage log to publish to.</param>
        public TrainingLogEntry(
            string               tariningId,
            TrainingSummaryData  trainingSummary,
            string               trainingType,
            int?                 guDeviceId,
            IProductUsageLog     log = null)
        {
            // The usage entry is keyed by the training id; the event name and source are fixed for
            // every trainer run.
            m_entry = new UsageLogEntry(log) { ComponentId = tariningId, EventName = "dl_trainer_run", EventSource = "dl_trainer" };

            // GPU stays null when no device id is given or no matching device is found.
            m_entry.AddData(new TrainingStatisticsData
            { 
                Type     = trainingType,
                Summary  = trainingSummary,
                GPU      = ResolveGPU(guDeviceId),
            });
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // The entry is published when it is disposed, so SetTrainingState must be called
            // before this.
            m_entry.Dispose();
        }

        /// <summary>
        /// Set the training result.
        /// </summary>
        /// <param name="state">The training result state.</param>
        public void SetTrainingState(TrainingResultState state)
        {
            // The anonymous type makes the added field name "state".
            m_entry.AddData(new { state });
        }

        /// <summary>
        /// Resolves the GPU related to the given CUDA device index if it is present.
        /// </summary>
        /// <param name="gpuIndex">The CUDA device index or <see langword="null"/> if there is no GPU related to the CUDA device.</param>
        /// <returns>The resolved GPU info or null if none is resolved.</returns>
        private static GPUData ResolveGPU(int? gpuIndex)
        {
            if (gpuIndex == null)
            {
                return null;
            }

            var logger      = LogManager.GetLogger(typeof(CudaSupport));
            // Only devices meeting the local-training compute capability are listed, so a selected
            // device below it resolves to null.
            foreach (var gpuInfo in CudaSupport.EnumerateDevices(CudaSupport.RequiredDLLocalTrainingComputeCapabilities, logger))
            {
                if (gpuInfo.Id == gpuIndex.Value)
                {
                    // Converts bytes to MiB and truncates, for example 8589934592 / 1048576 =
                    // 8192.
                    return new GPUData
                    {
                        Name = gpuInfo.Name,
                        GlobalMemoryInMB = (int)(gpuInfo.GlobalMemory / 1048576),
                    };
                }
            }

            return null;
        }
    }
}
