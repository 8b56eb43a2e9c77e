/*
 * Shared base for the ITK-backed filters. It keeps the per-component settings, converts managed
 * block bounds into the native bounds struct, and turns a native property query into managed
 * ProcessingProperties.
 */
using calnera.ImageAbstraction;
using calnera.processing.data;
using calnera.processing.execution;

namespace calnera.processing.itk
{
    abstract class ItkProcessingObject : ProcessingObject
    {
        protected abstract int DetermineProperties(IntPtr settingsPtr, ref NativeMethods.ProcessingProperties properties);
        /// <summary>
        /// Each entry wraps native settings. Index 0 serves property queries and scalar processing,
        /// and further entries serve the components of compound images in image-to-image filtering.
        /// </summary>
        public IUnmanagedSettings[] Settings { get; set; }

        public virtual ProcessingProperties DetermineProperties(PixelSize size, PixelType type)
        {
            NativeMethods.ProcessingProperties props = new NativeMethods.ProcessingProperties();
            props.pixelSizeX = size.X;
            props.pixelSizeY = size.Y;
            props.pixelSizeZ = size.Z;

            // For compound types the native side is queried with the component type, matching how
            // compound blocks are handed to native code one component at a time.
            IPixelTypeInformation ptInfo = type.Info();
            if (ptInfo is ICompoundPixelTypeInformation info)
            {
                props.pixelType = (NativeMethods.VoxelType)info.ComponentType;
            }
            else
            {
                props.pixelType = (NativeMethods.VoxelType)type;
            }
            if (Settings[0].Run(settingsPtr => DetermineProperties(settingsPtr, ref props)) != 0)
                throw new Exception("Error while determining properties");

            ProcessingProperties properties = new ProcessingProperties();
            properties.Kernel = new KernelSize(props.kernel.X, props.kernel.Y, props.kernel.Z);
            properties.MinimumResolutionForDimension = props.minimumResolutionForDimension;
            properties.MaximumVoxelSizeDuringProcessing = props.maximumVoxelSizeDuringProcessing;
            properties.OverallVoxelSizeDuringProcessing = props.overallVoxelSizeDuringProcessing;

            // For compound pixel types, the per-voxel maximum is raised to at least the compound
            // size, and the overall per-voxel size grows by twice that size. For example, a
            // compound SizeInBytes of 3 adds 6.
            if (ptInfo.IsCompound)
            {
                properties.MaximumVoxelSizeDuringProcessing = Math.Max(
                    properties.MaximumVoxelSizeDuringProcessing, ptInfo.SizeInBytes);
                properties.OverallVoxelSizeDuringProcessing += ptInfo.SizeInBytes * (2);
            }
            return properties;
        }

        public virtual void Initialize(PixelSize pixelSize, PixelType pixelType)
        {
        }

        public virtual void Finish()
        {

        }

        /// <summary>
        /// Copies the block origin, extent, pixel spacing and time index. Native code receives the
        /// start corner and the sizes, not end coordinates.
        /// </summary>
        protected NativeMethods.BlockBounds TransformToITK(BlockBounds bounds)
        {
            NativeMethods.BlockBounds transformed = new NativeMethods.BlockBounds();
            transformed.x = bounds.X1;
            transformed.y = bounds.Y1;
            transformed.z = bounds.Z1;
            transformed.sizeX = bounds.SizeX;
            transformed.sizeY = bounds.SizeY;
            transformed.sizeZ = bounds.SizeZ;
            transformed.pixelSizeX = bounds.PixelSizeX;
            transformed.pixelSizeY = bounds.PixelSizeY;
            transformed.pixelSizeZ = bounds.PixelSizeZ;
            transformed.t = bounds.T;
            return transformed;
        }
    }
}
