/*
 * Describes what a filter needs to process data, namely kernel extent, bytes per voxel, 3D support
 * and GPU figures, and tracks whether state derived from settings and input can be reused.
 * ProcessingPropertiesBufferingState is invalidated by SettingsChanged and revalidated by Update;
 * IsUpToDate reports whether the last recorded pixel size and type still match.
 */
using System;
using calnera.ImageAbstraction;

namespace calnera.processing.execution
{
    public class ProcessingPropertiesBufferingState
    {
        /// <summary>
        /// Starts true, so IsUpToDate reports false until the first Update.
        /// </summary>
        private bool m_settingsChanged = true;
        private PixelSize m_bufferedPixelSize = PixelSize.Default;
        private PixelType m_bufferedPixelType = (PixelType)(-1);

        /// <summary>
        /// Checks if the buffered state is available for specified settings and input.
        /// </summary>
        public bool IsUpToDate(PixelSize pixelSize, PixelType pixelType)
        {
            if (m_settingsChanged)
                return false;

            if (m_bufferedPixelType != pixelType)
                return false;

            // Each axis is compared exactly; a difference in any of X, Y or Z makes the buffered
            // state stale.
            if (m_bufferedPixelSize.X != pixelSize.X ||
                m_bufferedPixelSize.Y != pixelSize.Y ||
                m_bufferedPixelSize.Z != pixelSize.Z)
                return false;

            return true;
        }

        public void SettingsChanged()
        {
            m_settingsChanged = true;
        }

        /// <summary>
        /// Updates the buffered state to newly specified settings and input.
        /// </summary>
        public void Update(PixelSize pixelSize, PixelType pixelType)
        {
            m_settingsChanged = false;
            m_bufferedPixelSize = pixelSize;
            m_bufferedPixelType = pixelType;
        }
    }

    public class ProcessingProperties
    {
        public KernelSize Kernel;
        public bool Supports3D = true;
        public int MinimumResolutionForDimension; // This is the power of two of the minimum size of the biggest dimension. (0 .. no limit, 1..2^1, 2..2^2 , 3..2^3, ...
        public int MaximumVoxelSizeDuringProcessing;
        public int OverallVoxelSizeDuringProcessing;
        public bool GPUisUsed;
        public ulong GPUMemoryAvailable;
        public int GPUMaximumVoxelSizeDuringProcessing;
        public int GPUOverallVoxelSizeDuringProcessing;
        /// <summary>
        /// Stays int.MaxValue unless set; the copy constructor does not copy it, so a copy keeps
        /// this default.
        /// </summary>
        public int MaximumAllowedTileWidth = int.MaxValue;

        public ProcessingProperties() { }

        public ProcessingProperties(int kernelRadius, int maximumVoxelSizeDuringProcessing, int overallVoxelSizeDuringProcessing)
        {
            // The radius is doubled into a size: radius 3 gives size 6, whose RadiusX is 3 again.
            // Radius 0 gives a zero kernel, and a negative radius makes KernelSize throw.
            Kernel = new KernelSize(2 * kernelRadius);
            MaximumVoxelSizeDuringProcessing = maximumVoxelSizeDuringProcessing;
            OverallVoxelSizeDuringProcessing = overallVoxelSizeDuringProcessing;
        }

        public ProcessingProperties(int kernelRadiusX, int kernelRadiusY, int kernelRadiusZ, int maximumVoxelSizeDuringProcessing, int overallVoxelSizeDuringProcessing)
        {
            Kernel = new KernelSize(2 * kernelRadiusX, 2 * kernelRadiusY, 2 * kernelRadiusZ);
            MaximumVoxelSizeDuringProcessing = maximumVoxelSizeDuringProcessing;
            OverallVoxelSizeDuringProcessing = overallVoxelSizeDuringProcessing;
        }

        public ProcessingProperties(params PixelType[] pixelTypes)
        {
            // Default struct value with all sizes zero, so IsZero is true.
            Kernel = new KernelSize();
            MaximumVoxelSizeDuringProcessing = 0;
            OverallVoxelSizeDuringProcessing = 0;

            // The maximum is the largest single pixel size and the overall value the sum: types of
            // 2 and 4 bytes give 4 and 6. With no types both stay 0.
            foreach (var pixelType in pixelTypes)
            {
                var typeInfo = pixelType.Info();
                int sizeInBytes = typeInfo.SizeInBytes;

                MaximumVoxelSizeDuringProcessing = Math.Max(MaximumVoxelSizeDuringProcessing, sizeInBytes);
                OverallVoxelSizeDuringProcessing += sizeInBytes;
            }
        }

        public ProcessingProperties(ProcessingProperties props)
        {
            this.Supports3D = props.Supports3D;
            this.Kernel = props.Kernel;
            this.MinimumResolutionForDimension = props.MinimumResolutionForDimension;
            this.MaximumVoxelSizeDuringProcessing = props.MaximumVoxelSizeDuringProcessing;
            this.OverallVoxelSizeDuringProcessing = props.OverallVoxelSizeDuringProcessing;

            this.GPUisUsed = props.GPUisUsed;
            this.GPUMaximumVoxelSizeDuringProcessing = props.GPUMaximumVoxelSizeDuringProcessing;
            this.GPUMemoryAvailable = props.GPUMemoryAvailable;
            this.GPUOverallVoxelSizeDuringProcessing = props.GPUOverallVoxelSizeDuringProcessing;
        }
    }
}
