/*
 * Gives read-only access to the voxels of one image set in an open document, mapped into the scene
 * through an Extent. Open builds a VoxelStorageImpl, and the reads, Scope, Document and the
 * channel and time queries all go through it. Open must therefore come before them, and Close,
 * which disposes and clears it, ends them. Channels are passed on by their SourceChannelIndex.
 * Zoomed reads are first rewritten by TransformBounds when the extent's cropped XY bounds differ
 * from the image set's, and the write methods and Set methods throw NotSupportedException.
 */
using calnera.analysis.core;
using calnera.analysis.runner;
using calnera.ImageAbstraction;
using System;
using System.Drawing;
using System.Linq;

namespace calnera.analysis.intern
{
    /// <summary>
    /// Provides access to voxel values in scopes and selections read from a document.
    /// </summary>
    internal partial class SelectionVoxelStorage : VoxelStorage, IInternalVoxelStorage
    {

        /// <summary>
        /// Set by Open to whether the extent's cropped XY rectangle differs from the image set's;
        /// only TransformBounds reads it.
        /// </summary>
        protected bool m_transformScaledBounds = false;
        /// <summary>
        /// Null until Open and again after Close; IsClosed tests it, so a new instance counts as
        /// closed.
        /// </summary>
        protected VoxelStorageImpl m_impl = null;

        /// <summary>
        /// Initializes a new instance of a <see cref="SelectionVoxelStorage"/>
        /// </summary>
        /// <param name="extent">Specifies the <see cref="Extent"/> in which the imageset is mapped to the scene. 
        /// The bounds of the <see cref="Extent"/> must have the same resolution as the imageset, but don't 
        /// have to share the same position. This way cropping, padding and temporal offset can be achieved.</param>
        public SelectionVoxelStorage(Extent extent)
        :this(AnalysisCore.Site, extent)
        {
            Extent = extent;
        }

        /// <summary>
        /// Initializes a new instance of a <see cref="SelectionVoxelStorage"/> on the given analysis site.
        /// </summary>
        public SelectionVoxelStorage(IAnalysisSite site, Extent extent)
        {
            Site = site;
            Extent = extent;
        }

        /// <summary>
        /// Gets the analysis site of this voxel storage instance.
        /// </summary>
        public IAnalysisSite Site
        {
            get;
        }

        /// <summary>
        /// Opens the voxel storage and associates this instance with the provided <see cref="IDocument"/> and image set.
        /// </summary>
        /// <param name="document">specifies a <see cref="IDocument"/></param>
        /// <param name="image">specifies the image set</param>
        internal void Open(IDocument document, IImage5D image)
        {
            // Always asks the implementation to acquire the document lock; the three-argument
            // overload lets a caller pass false.
            Open(document, image, true);
        }

        internal void Open(IDocument document, IImage5D image, bool acquireDocumentLock)
        {
            m_impl = new VoxelStorageImpl(Site, "Selection Voxel Storage", document, image, acquireDocumentLock);
            // For example, a crop of (10, 20, 100, 50) on an image set bounded by (0, 0, 200, 100)
            // sets the flag, while identical rectangles leave zoomed reads untouched.
            m_transformScaledBounds = Extent.CroppedBounds.Bounds2D != m_impl.Image.Bounds.Bounds2D;
        }

        /// <summary>
        /// Opens the storage and associates this instance with the given opened document and imageset.
        /// </summary>
        /// <param name="filename">the file name of the opened document</param>
        /// <param name="scopeId">the id of the image set, or null for the default image set</param>
        internal virtual void Open(string filename, string scopeId)
        {
            
            // Only the file name is required; a null scopeId is allowed and selects the default
            // image set below.
            ArgumentNullException.ThrowIfNull(filename, "filename");

            // The document must already be open at the site; this method does not open it and
            // throws instead.
            if (!Site.IsDocumentOpen(filename))
            {
                throw new ArgumentException(string.Format("Failed to open SelectionVoxelStorage: Document '{0}' is not opened.", filename));
            }

            IDocument document = Site.GetDocumentForFile(filename, false);
            IImageContainer imageContainer = document.ImageContainer;
            IImage5D scope = scopeId == null ? imageContainer.DefaultImage : imageContainer.GetImage(scopeId);
            
            // Also null when the container has no default image set, in which case the message
            // shows an empty id because string.Format renders null as empty.
            if (scope == null)
            {
                throw new ArgumentException(string.Format("Failed to open SelectionVoxelStorage: Image set '{0}' not found in document '{1}'.", scopeId, filename));
            }

            // Goes through the two-argument overload, so the document lock is acquired.
            Open(document, scope);
        }

        /// <summary>
        /// Gets the extent of the voxel storage.
        /// </summary>
        public Extent Extent
        {
            get;
            // After construction, only UpdateZTCFromImageSet replaces the extent.
            private set;
        }

        // Documentation in interface
        public virtual bool IsReadOnly
        {
            get
            {
                return true;
            }
        }

        public virtual void ReadChannel(IntPtr dataBuffer, long bufferSize, Rectangle region, int frame, int plane, ChannelIdentifier channel, BorderHandlingMode borderHandling, IReaderWriterMetricFactory metricFactory)
        {
            // Plain reads pass the region through unchanged; only zoomed reads are adjusted by
            // TransformBounds.
            m_impl.ReadChannel(dataBuffer, bufferSize, region, frame, plane, channel.SourceChannelIndex, borderHandling, metricFactory);
        }

        public virtual void ReadChannel(Rectangle region, Array buffer, int index, int frame, int plane, ChannelIdentifier channel, BorderHandlingMode borderHandling, IReaderWriterMetricFactory metricFactory)
        {
            m_impl.ReadChannel(region, buffer, index, frame, plane, channel.SourceChannelIndex, borderHandling, metricFactory);
        }

        public virtual void ReadZoomedChannel(Rectangle scaledBounds, IntPtr dataBuffer, long bufferSize, Rectangle region, int frame, int plane, ChannelIdentifier channel, BorderHandlingMode borderHandling, IReaderWriterMetricFactory metricFactory)
        {
            // Rectangle is a struct passed by value, so TransformBounds rewrites only these local
            // copies and the caller's rectangles stay as they were.
            TransformBounds(ref scaledBounds, ref region);
            m_impl.ReadZoomedChannel(scaledBounds, dataBuffer, bufferSize, region, frame, plane, channel.SourceChannelIndex, borderHandling, metricFactory);
        }

        public virtual void ReadZoomedChannel(Rectangle scaledBounds, Rectangle region, Array buffer, int index, int frame, int plane, ChannelIdentifier channel, BorderHandlingMode borderHandling, IReaderWriterMetricFactory metricFactory)
        {
            TransformBounds(ref scaledBounds, ref region);
            m_impl.ReadZoomedChannel(scaledBounds, region, buffer, index, frame, plane, channel.SourceChannelIndex, borderHandling, metricFactory);
        }

        public virtual void WriteChannelData(Array buffer, int index, Rectangle region, int frame, int plane, ChannelIdentifier channel, IReaderWriterMetricFactory metricFactory)
        {
            throw new NotSupportedException("This is a read only voxel storage");
        }

        public virtual void WriteChannelData(IntPtr dataBuffer, long bufferSize, Rectangle region, int frame, int plane, ChannelIdentifier channel, IReaderWriterMetricFactory metricFactory)
        {
            throw new NotSupportedException("This is a read only voxel storage");
        }

        /// <summary>
        /// Gets the image set which is associated with this voxel storage instance.
        /// </summary>
        public IImage5D Scope
        {
            get
            {
                // Valid only while open; before Open or after Close m_impl is null and this throws
                // NullReferenceException.
                return m_impl.Image;
            }
        }

        /// <summary>
        /// Gets the document which is associated with this voxel storage instance.
        /// </summary>
        public IDocument Document
        {
            get
            {
                return m_impl.Document;
            }
        }

        public bool IsClosed
        {
            get
            {
                return m_impl == null;
            }
        }

        public virtual void Close(IErrorHandler errorHandler, bool revertChanges, bool saveChanges, IProgressMonitor monitor)
        {
            // A second Close, or one before Open, skips disposal. monitor.Done is called in every
            // case, so monitor must not be null. errorHandler, revertChanges and saveChanges are
            // not used here.
            if (!IsClosed)
            {
                m_impl?.Dispose();
                m_impl = null;
            }

            monitor.Done();
        }

        public virtual PixelSize GetPixelSize()
        {
            // Reports the image set's pixel size, not one derived from the extent.
            return Scope.PixelSize;
        }

        public virtual PixelType GetPixelType()
        {
            return Scope.PixelType;
        }

        public ChannelSettings GetChannelSettings(ChannelIdentifier channelIdentifier)
        {
            // An index past the image set's channel count returns null instead of reaching the
            // image set.
            if (channelIdentifier.SourceChannelIndex >= m_impl.Image.Bounds.SizeC)
            {
                return null;
            }

            return m_impl.Image.GetChannelSettings(channelIdentifier.SourceChannelIndex);
        }
        public void SetChannelSettings(ChannelIdentifier channelIdentifier, ChannelSettings settings)
        {
            throw new NotSupportedException("This is a read only voxel storage");
        }

        public bool HasEquidistantFrames
        {
            get
            {
                return Scope.HasEquidistantTime;
            }
        }

        public TimeSpan FrameInterval
        {
            get
            {
                return Scope.GetEquidistantTime();
            }
        }

        public void SetEquidistantFrameTime(DateTime firstFrame, TimeSpan interval)
        {
            throw new NotSupportedException("This is a read only voxel storage");
        }

        public TimeSpan GetFrameTime(int frame)
        {
            return Scope.GetTime(frame);
        }

        public void SetFrameTime(int frame, TimeSpan dateTime)
        {
            throw new NotSupportedException("This is a read only voxel storage");
        }

        /// <summary>
        /// Turns a zoomed read of the extent's crop into a zoomed read of the whole image set at
        /// the same scale. Example: a crop of (10, 20, 100, 50), image set bounds of (0, 0, 200,
        /// 100), scaledBounds of (5, 0, 50, 25) and a region of (5, 0, 10, 10) give a scale of 0.5
        /// on both axes. The result is scaledBounds (0, 0, 100, 50) and region (5, 10, 10, 10).
        /// </summary>
        private void TransformBounds(ref Rectangle scaledBounds, ref Rectangle region)
        {
            if (m_transformScaledBounds)
            {
                // Moves scaledBounds to the origin and shifts region by the same amount, so region
                // becomes relative to the scaled rectangle.
                if (scaledBounds.X != 0)
                { region.X -= scaledBounds.X; scaledBounds.X -= scaledBounds.X; }
                if (scaledBounds.Y != 0)
                { region.Y -= scaledBounds.Y; scaledBounds.Y -= scaledBounds.Y; }

                Rectangle originalCrop = Extent.CroppedBounds.Bounds2D;
                // The scale is the requested size over the crop size, so it maps crop pixels to
                // output pixels.
                double scalingX = scaledBounds.Width / (double)originalCrop.Width;
                double scalingY = scaledBounds.Height / (double)originalCrop.Height;

                Rectangle scopeBounds = Scope.Bounds.Bounds2D;
                // The output rectangle grows to cover the whole image set at that scale, rounded
                // to whole pixels.
                scaledBounds.Width = (int)Math.Round(scopeBounds.Width * scalingX);
                scaledBounds.Height = (int)Math.Round(scopeBounds.Height * scalingY);
                // Region moves by the crop's offset inside the image set, scaled, so it still
                // points at the same crop pixels.
                region.X += (int)Math.Round((originalCrop.X - scopeBounds.X) * scalingX);
                region.Y += (int)Math.Round((originalCrop.Y - scopeBounds.Y) * scalingY);
            }
        }

        public bool AllowsAccessToExtendedBounds { get; set; }

        public Bounds4D GetExtendedBounds(ChannelIdentifier channelIdentifier)
        {
            return Extent.CompleteBounds;
        }

        public void ReadExtendedChannel(Rectangle scaledExtendedBounds, IntPtr dataBuffer, long bufferSize, Rectangle region, int t, int z, ChannelIdentifier channel, BorderHandlingMode borderHandling, IReaderWriterMetricFactory metricFactory)
        {
            // Unlike ReadZoomedChannel, there is no TransformBounds step: the extended bounds go
            // to the implementation as given.
            m_impl.ReadZoomedChannel(scaledExtendedBounds, dataBuffer, bufferSize, region, t, z, channel.SourceChannelIndex, borderHandling, metricFactory);
        }

        // not in interface
        internal void UpdateZTCFromImageSet()
        {
            
            PixelBounds bounds = Scope.Bounds;
            
            // The extent scaled by its zoom must match the image set in XY after rounding, e.g. a
            // complete width of 512 with ZoomX 0.5 needs SizeX 256. Z and T sizes must match
            // unless the image set has a single plane or frame. Scope reads m_impl, so the storage
            // must be open.
            if (Math.Round(Extent.CompleteBounds.Bounds2D.Width * Extent.ZoomX) != bounds.SizeX
                || Math.Round(Extent.CompleteBounds.Bounds2D.Height * Extent.ZoomY) != bounds.SizeY
                || (bounds.SizeZ != 1 && Extent.CompleteBounds.SizeZ != bounds.SizeZ)
                || (bounds.SizeT != 1 && Extent.CompleteBounds.SizeT != bounds.SizeT))
            {
                throw new Exception("Image set not matching selection image set.");
            }

            // Changes go to a clone that is assigned only at the end, so if SetZ, SetT or channel
            // building throws, the current Extent is left unchanged.
            Extent extent = Extent.Clone();
            
            // A single-plane image set moves both bounds to Z 0 with SetZ(0); the T block below
            // does the same for a single frame.
            if (bounds.SizeZ == 1)
            {
                var completeBounds = extent.CompleteBounds.SetZ(0);
                var croppedBounds = extent.CroppedBounds.SetZ(0);

                extent.CompleteBounds = completeBounds;
                extent.CroppedBounds = croppedBounds;
            }

            if (bounds.SizeT == 1)
            {
                var completeBounds = extent.CompleteBounds.SetT(0);
                var croppedBounds = extent.CroppedBounds.SetT(0);

                extent.CompleteBounds = completeBounds;
                extent.CroppedBounds = croppedBounds;
            }

            // Channels are rebuilt from the image set itself, one for each of its SizeC channels,
            // replacing whatever channels the extent held.
            extent.Channels = ChannelIdentifierBuilder.FromImageSet(null, m_impl.Image, Enumerable.Range(0, bounds.SizeC).ToArray(), true);
            Extent = extent;
        }
    }
}
