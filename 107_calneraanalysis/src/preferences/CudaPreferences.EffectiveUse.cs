namespace calnera.analysis.preferences
{
    public partial class CudaPreferences
    {
        /// <summary>
        /// Whether the IPL filters are to run on CUDA; the device wrappers fall back to the CPU
        /// when no CUDA device can be had.
        /// </summary>
        public bool EffectiveUseCudaIPL()
        {
            return CudaEnabled;
        }

        /// <summary>
        /// Whether ONNX inference is to run on CUDA; the session wrappers fall back to the CPU
        /// when no CUDA device can be had.
        /// </summary>
        public bool EffectiveUseCudaONNX()
        {
            return CudaEnabled;
        }
    }
}
