using System.Diagnostics.CodeAnalysis;
using calnera.ImageAbstraction;

namespace calnera.analysis.core
{
    /// <summary>
    /// Tells voxel storage from object storage; the other names are those the operations give
    /// their ports.
    /// </summary>
    public enum StorageType
    {
        Voxel, Object,
        Memory = Voxel,
        Voxels = Voxel, // the name the spine tracer (092) gives its image ports
        Objects = Object,
        ObjectStorage = Object,
        Segmentation = Object,
        Mask = Object,
        Multiple = Object,
        /// <summary>
        /// A port whose storage is not set.
        /// </summary>
        Undefined = -1
    }

    /// <summary>
    /// Common base of voxel and object storage.
    /// </summary>
    public interface Storage
    {
        /// <summary>
        /// Get the bounds of the source data.
        /// </summary>
        Extent Extent { get; }

        IImage5D Scope { get; }

        IDocument Document { get; }

        bool IsClosed { get; }

        /// <summary>
        /// revertChanges and saveChanges are independent flags; the combination passed decides
        /// whether pending writes are kept.
        /// </summary>
        void Close(IErrorHandler errorHandler, bool revertChanges, bool saveChanges, IProgressMonitor monitor);
    }
}
