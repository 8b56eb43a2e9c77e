namespace calnera.cudaManagement
{
    /// <summary>
    /// interface for the creation of IPL-device instances
    /// </summary>
    public interface IIplWrapperFactory
    {
        /// <summary>
        /// create an ipl-device instance wrapper
        /// </summary>
        /// <param name="options">options to be considered in the device creation</param>
        /// <returns>an ipl-device wrapper or null in case creation was not posible</returns>
        public IplDeviceWrapper? CreateIplDeviceWrapper(IplDeviceWrapperOptions options);
    }
}
