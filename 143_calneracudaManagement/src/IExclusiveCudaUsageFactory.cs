namespace calnera.cudaManagement
{
    /// <summary>
    /// defines the function to create instances of an exclusive usage wrapper
    /// </summary>
    public interface IExclusiveCudaUsageFactory
    {
        /// <summary>
        /// create an exclusive usage wrapper according to provided options
        /// </summary>
        /// <param name="options">options to be considered for the creation of the wrapper</param>
        /// <returns>a wrapper for exclusive use of a cuda device or null</returns>
        public ExclusiveCudaUsageWrapper? CreateExclusiveSessionWrapper(ExclusiveWrapperOptions options);
    }
}
