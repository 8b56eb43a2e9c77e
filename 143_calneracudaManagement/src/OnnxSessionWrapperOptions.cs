using Microsoft.ML.OnnxRuntime;

namespace calnera.cudaManagement
{
    /// <summary>
    /// The class is used to collect parameters for the creation of an onnx inference session together with a description of device usage.
    /// </summary>
    public partial class OnnxSessionWrapperOptions
    {
        /// <summary>
        /// optional path to the onnx model
        /// </summary>
        private string? modelPath;

        /// <summary>
        /// optional model byte array
        /// </summary>
        private byte[]? modelData;

        /// <summary>
        /// optional id of the cuda device to be used for the inference
        /// </summary>
        public int? CudaDeviceID { get; }

        /// <summary>
        /// session options for the requested gpu
        /// </summary>
        public SessionOptions? GpuSessionOptions { get; }

        /// <summary>
        /// session options for the cpu platform
        /// </summary>
        public SessionOptions? CpuFallBack { get; }

        /// <summary>
        /// Create a model inference session on the cpu.
        /// The model is specified by its file path or its data.
        /// </summary>
        /// <returns>inference session</returns>
        internal InferenceSession? GetCPUSession()
        {
            // Exactly one model source is set per constructor, so a null path means the byte array
            // is used.
            if (modelPath == null)
                return new InferenceSession(modelData!, this.CpuFallBack!);
            else
                return new InferenceSession(modelPath, this.CpuFallBack!);
        }

        /// <summary>
        /// Create a model inference session on the gpu.
        /// The model is specified by its file path or its data.
        /// </summary>
        /// <returns>inference session</returns>
        internal InferenceSession? GetGPUSession()
        {
            // Throws out of here on failure; OnnxSessionFactory catches it and releases the lease.
            if (modelPath == null)
                return new InferenceSession(modelData!, this.GpuSessionOptions!);
            else
                return new InferenceSession(modelPath, this.GpuSessionOptions!);
        }

        /// <summary>
        /// constructor for models specified by file path
        /// </summary>
        /// <param name="model">path to the onnx file</param>
        /// <param name="cudaDeviceID">cuda device id</param>
        /// <param name="gpuSessionOptions">options for gpu runs</param>
        /// <param name="cpuFallBack">options for cpu runs</param>
        public OnnxSessionWrapperOptions(string model, int? cudaDeviceID, SessionOptions? gpuSessionOptions, SessionOptions? cpuFallBack)
        {
            // Path constructor leaves the model data null so GetCPUSession and GetGPUSession pick
            // the path.
            modelPath = model;
            modelData = null;
            // A null device id disables the GPU path in OnnxSessionFactory.
            CudaDeviceID = cudaDeviceID;
            GpuSessionOptions = gpuSessionOptions;
            // A null CPU option set disables CPU fallback in OnnxSessionFactory.
            CpuFallBack = cpuFallBack;
        }

        /// <summary>
        /// constructor for models specified by byte array
        /// </summary>
        /// <param name="model">model data</param>
        /// <param name="cudaDeviceID">cuda device id</param>
        /// <param name="gpuSessionOptions">options for gpu runs</param>
        /// <param name="cpuFallBack">options for cpu runs</param>
        public OnnxSessionWrapperOptions(byte[] model, int? cudaDeviceID, SessionOptions? gpuSessionOptions, SessionOptions? cpuFallBack=null)
        {
            // Unlike the path constructor, CPU fallback defaults to null here, so byte-array
            // models get no CPU fallback unless it is passed.
            modelData = model;
            modelPath = null;
            CudaDeviceID = cudaDeviceID;
            GpuSessionOptions = gpuSessionOptions;
            CpuFallBack = cpuFallBack;
        }
    }
}
