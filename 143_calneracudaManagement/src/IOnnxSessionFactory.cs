namespace calnera.cudaManagement
{
    /// <summary>
    /// defines the function to create inference session wrappers
    /// </summary>
    public interface IOnnxSessionFactory
    {
        /// <summary>
        /// create an onnx inference session according to provided options
        /// </summary>
        /// <param name="options">options to be considered for the creation of the onnx inference session</param>
        /// <returns>a wrapper instance holding the session instance or null</returns>
        public OnnxSessionWrapper? CreateInferenceSessionWrapper(OnnxSessionWrapperOptions options);
    }
}
