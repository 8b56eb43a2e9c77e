namespace calnera.cudaManagement
{
    using calnera.ipl;

    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Logging.Abstractions;

    using Microsoft.ML.OnnxRuntime;

    /// <summary>
    /// This class handles the exclusive use of a device.
    /// </summary>
    /// <remarks>
    /// This is an instrument to prevent over consumption
    /// of resources in specific situations.
    /// As long as there is an open usage for a device,
    /// all request for device reservation for that device
    /// specified by this usage will be rejected.
    /// This includes other exclusive usages but also every
    /// other device reservation request on the same device.
    /// However unrelated reservation requests for other
    /// devices can be granted.
    /// If there are already open device reservations in
    /// place for that device, the request for an exclusive
    /// usage will be rejected.
    /// </remarks>
    public partial class ExclusiveCudaUsageWrapper : IDisposable, IIplWrapperFactory, IOnnxSessionFactory
    {
        /// <summary>
        /// instance of the device manager resonsible for this reservation
        /// </summary>
        private ExclusiveUsageManagerImpl? m_manager;

        /// <summary>
        /// provides application logging and diagnostics
        /// </summary>
        private readonly ILogger m_logger;

        /// <summary>
        /// id or the cuda device reserved by this instance
        /// </summary>
        private int m_deviceId;

        // the nuget dependencies come in a version which does not properly function when used
        // as a bound factory inside another packages DI service collection.
        // so here we create within our reserved device the factories of these two dependencies

        /// <summary>
        /// instance of an inference session factory
        /// </summary>
        private OnnxSessionFactory m_sessionFactory;

        /// <summary>
        /// instance of an IPL-device factory
        /// </summary>
        private IplWrapperFactory m_deviceFactory;

        /// <summary>
        /// assets provided for the creation of the factories for ipl-devices and inference sessions
        /// </summary>
        private ExclusiveUsageAssets m_assets;

        /// <summary>
        /// internal constructor enforcing use of manager
        /// </summary>
        /// <param name="deviceId">id of the reserved device</param>
        /// <param name="parent">the instance of the ExclusiveUsagemanager responsible for this exclusive usage</param>
        /// <param name="logger">provides application logging and diagnostics</param>
        /// <param name="assets">assets provided for the creation of the factories for ipl-devices and inference sessions</param> 
        internal ExclusiveCudaUsageWrapper(ILogger? logger, int deviceId, ExclusiveUsageManagerImpl parent, ExclusiveUsageAssets assets)
        {
            // The wrapper holds its own factories built on the device manager from the assets, so
            // sessions and devices made through it use that manager.
            m_logger = logger ?? NullLogger.Instance;
            m_deviceId = deviceId;
            m_manager = parent;

            m_assets = assets;

            // Casting the asset's device manager to IDeviceManagement throws when it does not
            // implement that interface.
            m_sessionFactory = new OnnxSessionFactory((IDeviceManagement)assets.DeviceManager, m_logger);
            m_deviceFactory = new IplWrapperFactory((IDeviceManagement)assets.DeviceManager, m_logger);
        }

        /// <summary>
        /// create an inference session wrapper for exclusive device usage according to provided options
        /// </summary>
        /// <remarks>options parameter other than those needed to specify the model path will be ignored</remarks>
        /// <param name="options">session creation options</param>
        /// <returns>an instance of an session wrapper or null in case creation was not posible</returns>
        public OnnxSessionWrapper? CreateInferenceSessionWrapper(OnnxSessionWrapperOptions options)
        {
            // Null after Dispose, so calls made later return null.
            if (m_sessionFactory != null)
                return m_sessionFactory.CreateInferenceSessionWrapper(options);

            return null;
        }

        /// <summary>
        /// create an ipl-device instance wrapper ccording to provided options on this exclusive usage
        /// </summary>
        /// <remarks>options parameter other than those to specify usage of gpu or cpu will be ignored</remarks>
        /// <param name="options">wrapper creation options</param>
        /// <returns>an ipl-device wrapper or null in case creation was not posible</returns>
        public IplDeviceWrapper? CreateIplDeviceWrapper(IplDeviceWrapperOptions options)
        {
            // Null after Dispose, so calls made later return null.
            if(m_deviceFactory != null)
                return m_deviceFactory.CreateIplDeviceWrapper(options);

            return null;
        }

        /// <summary>
        /// id of the reserved device
        /// </summary>
        public int DeviceId
        {
            get { return this.m_deviceId; }
        }

        /// <summary>
        /// instance of an inference session factory
        /// </summary>
        public IOnnxSessionFactory? SessionFactory
        {
            get { return this.m_sessionFactory; }
        }

        /// <summary>
        /// the IPL-device factory
        /// </summary>
        public IIplWrapperFactory? DeviceFactory
        {
            get { return this.m_deviceFactory; }
        }

        /// <summary>
        /// free the cuda device reservation by giving control back to the manager
        /// </summary>
        public void Dispose()
        {
            DisposeReservedAssets();
            // Ends the exclusive claim first; the manager is nulled so a second Dispose does not
            // release again.
            if (m_manager != null)
            {
                m_manager.ReleaseExclusiveDeviceUsage(this.m_deviceId);
                m_manager = null;
            }

            // Dropping the factories does not free sessions or devices already created through
            // them; those must be disposed by their users.
            if (this.m_sessionFactory != null)
            {
                // session factories do not have a dispose function, all IPl-devices used by the sessions have been freed by the user.
                this.m_sessionFactory = null!;
            }

            if (this.m_deviceFactory != null)
            {
                m_deviceFactory = null!;
            }
        }
    }
}
