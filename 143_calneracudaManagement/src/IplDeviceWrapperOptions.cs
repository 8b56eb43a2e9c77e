namespace calnera.cudaManagement
{
    /// <summary>
    /// This class is used to collect input parameters for the creation of an IplDeviceWrapper together with a description of device usage.
    /// </summary>
    public class IplDeviceWrapperOptions
    {
        /// <summary>
        /// optional id of the cuda device to use
        /// </summary>
        public int? CudaDeviceID { get; }

        /// <summary>
        /// flag indicating if gpu is to be used
        /// </summary>
        public bool UseGPU { get; }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="cudaDeviceID">cuda device id</param>
        /// <param name="useGPU">flag to indicate if gpu should be used</param>
        /// <summary>
        /// Options for a CPU device.
        /// </summary>
        public IplDeviceWrapperOptions()
            : this(null, false)
        {
        }

        /// <summary>
        /// Options for a short evaluation (the auto-calculate jobs of the tracing settings, 100):
        /// a CPU device, as with the default options.
        /// </summary>
        public IplDeviceWrapperOptions(bool evaluationMode)
            : this(null, false)
        {
            this.EvaluationMode = evaluationMode;
        }

        /// <summary>
        /// flag indicating that the device serves a short evaluation rather than an operation run
        /// </summary>
        public bool EvaluationMode { get; }

        public IplDeviceWrapperOptions(int? cudaDeviceID, bool useGPU)
        {
            // A GPU is used only when this flag is true and the device id is not null; otherwise
            // IplWrapperFactory creates a CPU device.
            this.CudaDeviceID = cudaDeviceID;
            this.UseGPU = useGPU;
        }
    }
}
