using calnera.ipl;

using Microsoft.ML.OnnxRuntime;

namespace calnera.cudaManagement
{
    /// <summary>
    /// Configuration for exclusive device usage with custom inference session options
    /// and asset provisioning logic.
    /// </summary>
    /// <remarks>
    /// Provides a model byte-array for session creation, but does not specify nor allow
    /// to modify options for the creation of the onnx inference sessions.
    /// This is because we have no proper option to evaluate the resource availability
    /// on the device in regard of this exclusive usage yet.
    /// Therefore, we must stick to the defaults at this point.
    /// </remarks>
    public partial class ExclusiveWrapperOptions
    {
        /// <summary>
        /// function returning reserved assets for both session creation and device allocation
        /// in the context of this exclusive usage
        /// </summary>
        private Func<ExclusiveUsageAssets> assetProvider;

        /// <summary>
        /// optional id of the cuda device to be reserved for exclusive usage
        /// </summary>
        public int? CudaDeviceID { get; }

        /// <summary>
        /// Provide the assets to create onnx inference sessions or IPL-devices.
        /// </summary>
        /// 
        /// <returns>he assets provided for asset creation</returns>
        public ExclusiveUsageAssets UsageAssetProvisioning()
        {
            // Without a provider, empty assets are returned, and the factory then declines to
            // create a wrapper.
            if (assetProvider != null)
                return assetProvider();

            return new ExclusiveUsageAssets();
        }


        /// <summary>
        /// constructor for exclusive wrapper
        /// </summary>
        /// <param name="cudaDeviceID">id of the cuda device for which to request exclusive mode</param>
        /// <param name="assetProvider">provider for the asset used for device management after the exclusive deive reservation was successfull</param>
        public ExclusiveWrapperOptions(int? cudaDeviceID, Func<ExclusiveUsageAssets> assetProvider)
        {
            // Neither value is checked here; a null device id makes CreateExclusiveSessionWrapper
            // return null.
            this.CudaDeviceID = cudaDeviceID;
            this.assetProvider = assetProvider;
        }
    }
}
