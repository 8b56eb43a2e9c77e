using calnera.analysis.core;
using calnera.analysis.runner;
using calnera.ImageAbstraction;
using System;
using System.Drawing;

namespace calnera.analysis.intern
{
    /// <summary>
    /// This type provides access to voxel values in IScopes.
    /// </summary>
    internal class WriteVoxelStorage : SelectionVoxelStorage
    {
        /// <summary>
        /// Initializes a new instance of a <see cref="WriteVoxelStorage"/>
        /// </summary>
        /// <param name="extent">Specifies the <see cref="Extent"/> in which the imageset is mapped to the scene. 
        /// The bounds of the <see cref="Extent"/> must have the same resolution as the imageset, but don't 
        /// have to share the same position. This way cropping, padding and temporal offset can be achieved.</param>
        public WriteVoxelStorage(Extent extent) : base(extent)
        { 
        }

        /// <summary>
        /// Opens the storage and associates this instance with the given opened document and imageset.
        /// </summary>
        /// <param name="filename">the file name of the opened document</param>
        /// <param name="scopeId">the id of the image set, or null for the default image set</param>
        internal override void Open(string filename, string scopeId)
        {
            // Same checks as the base Open, plus a pixel-write permission check; the document lock
            // is always acquired.
            ArgumentNullException.ThrowIfNull(filename, "filename");

            if (!AnalysisCore.Site.IsDocumentOpen(filename))
            {
                throw new ArgumentException(string.Format("Failed to open WriteVoxelStorage: Document '{0}' is not opened.", filename));
            }

            IDocument document = Site.GetDocumentForFile(filename, false);
            IImageContainer imageContainer = document.ImageContainer;
            IImage5D scope = scopeId == null ? imageContainer.DefaultImage : imageContainer.GetImage(scopeId);

            if (scope == null)
            {
                throw new ArgumentException(string.Format("Failed to open WriteVoxelStorage: Scope '{0}' not found in document '{1}'.", scopeId, filename));
            }

            // Permission is checked before the impl is created, so a refused open leaves m_impl
            // untouched.
            if (!imageContainer.IsModificationAllowed(Modifications.Pixel))
            {
                throw new InvalidOperationException("Image stack is not writable.");
            }

            // As in the base Open, zoomed reads are transformed when the extent is cropped or
            // offset against the image set.
            m_impl = new VoxelStorageImpl(Site, "Write Voxel Storage", document, scope, true);
            m_transformScaledBounds = Extent.CroppedBounds.Bounds2D != m_impl.Image.Bounds.Bounds2D;
        }

        /// <summary>
        /// Opens the storage and associates this instance with the given <see cref="IDocument"/> and imageset.
        /// </summary>
        /// <param name="document">specifies a <see cref="IDocument"/></param>
        /// <param name="scopeId">the id of the image set, or null for the default image set</param>
        public void Open(IDocument document, string scopeId)
        {
            // No null check on document; a null argument fails at this first access.
            IImageContainer imageContainer = document.ImageContainer;
            IImage5D scope = scopeId == null ? imageContainer.DefaultImage : imageContainer.GetImage(scopeId);

            if (scope == null)
            {
                throw new ArgumentException(string.Format("Failed to open WriteVoxelStorage: Scope '{0}' not found in document '{1}'.", scopeId, document.FilePath));
            }

            if (!imageContainer.IsModificationAllowed(Modifications.Pixel))
            {
                throw new InvalidOperationException("Image stack is not writable.");
            }

            m_impl = new VoxelStorageImpl(Site, "Write Voxel Storage", document, scope, true);
            m_transformScaledBounds = Extent.CroppedBounds.Bounds2D != m_impl.Image.Bounds.Bounds2D;
        }

        /// <summary>
        /// Like the base class, an already closed storage still calls monitor.Done.
        /// </summary>
        public override void Close(IErrorHandler errorHandler, bool revertChanges, bool saveChanges, IProgressMonitor monitor)
        {
            if (IsClosed)
            {
                monitor.Done();
                return;
            }

            m_impl?.Dispose();
            m_impl = null;
            
            monitor.Done();
        }

        // Documentation in interface
        public override bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public override void WriteChannelData(IntPtr dataBuffer, long bufferSize, Rectangle region, int frame, int plane, ChannelIdentifier channel, IReaderWriterMetricFactory metricFactory)
        {
            m_impl.WriteChannel(dataBuffer, bufferSize, region, frame, plane, channel.SourceChannelIndex, metricFactory);
        }

        public override void WriteChannelData(Array buffer, int index, Rectangle region, int frame, int plane, ChannelIdentifier channel, IReaderWriterMetricFactory metricFactory)
        {
            m_impl.WriteChannelData(buffer, index, region, frame, plane, channel.SourceChannelIndex, metricFactory);
        }
    }

}
