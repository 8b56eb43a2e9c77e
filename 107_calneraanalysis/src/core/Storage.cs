using System.Diagnostics.CodeAnalysis;
using calnera.ImageAbstraction;

namespace calnera.analysis.core
{
    /// <summary>
    /// Tells voxel storage from object storage.
    /// </summary>
    public enum StorageType
    {
        Voxel, Object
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
