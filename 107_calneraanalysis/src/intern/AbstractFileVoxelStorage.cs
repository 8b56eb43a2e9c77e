using System;
using calnera.analysis.core;
using calnera.analysis.runner;
using calnera.ImageAbstraction;
using Microsoft.Extensions.Logging;

namespace calnera.analysis.intern
{
    /// <summary>
    /// Base class for storages that are managed by a file device and a file operation.
    /// </summary>
    internal abstract class AbstractFileVoxelStorage : VoxelStorage, Storage
    {
        /// <summary>
        /// Metric factory is set once on construction and used to create metrics - which can then be used in <see cref="PixelAccessor"/> like reader/writers.
        /// </summary>
        private readonly IReaderWriterMetricFactory m_metricFactory;
        /// <summary>
        /// Stays null until a derived class calls Initialize, and IsClosed reports true until then.
        /// </summary>
        protected VoxelStorageImpl m_impl;

        protected AbstractFileVoxelStorage(IAnalysisSite site, Extent extent, IReaderWriterMetricFactory metricFactory = null)
        {
            // The factory given here is used only by the write methods, as a fallback when the
            // caller passes none; reads use only the caller's factory.
            m_metricFactory = metricFactory;
            Site = site ?? throw new ArgumentNullException(nameof(site));
            Extent = extent ?? throw new ArgumentNullException(nameof(extent));
        }

        /// <summary>
        /// Gets the analysis site.
        /// </summary>
        protected IAnalysisSite Site { get; }

        /// <summary>
        /// Gets the extent of this VoxelStorage.
        /// </summary>
        public Extent Extent { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="VoxelStorage"/> is read-only, or not.
        /// </summary>
        public virtual bool IsReadOnly
        {
            get
            {
                // Derived classes override this to refuse writes; the write methods here do not
                // check it themselves.
                return false;
            }
        }

        /// <summary>
        /// Gets the pixel size in um/pixel.
        /// </summary>
        /// <returns>The pixel size</returns>
        public virtual PixelSize GetPixelSize()
        {
            return this.Scope.PixelSize;
        }

        /// <summary>
        /// Gets the type of pixel represented by this <see cref="VoxelStorage"/>.
        /// </summary>
        /// <returns>The type of one pixel</returns>
        public virtual PixelType GetPixelType()
        {
            return this.Scope.PixelType;
        }

        #region Data IO. Delegates to current valid SINGLE storage WITHOUT double buffering
        public virtual void ReadChannel(IntPtr dataBuffer, long bufferSize, System.Drawing.Rectangle region, int frame, int plane, ChannelIdentifier channel, BorderHandlingMode borderHandling, IReaderWriterMetricFactory metricFactory)
        {
            // Channels are addressed by SourceChannelIndex, the channel's index inside the image,
            // not by its Id.
            m_impl.ReadChannel(dataBuffer, bufferSize, region, frame, plane, channel.SourceChannelIndex, borderHandling, metricFactory);
        }

        public virtual void ReadChannel(System.Drawing.Rectangle region, Array buffer, int index, int frame, int plane, ChannelIdentifier channel, BorderHandlingMode borderHandling, IReaderWriterMetricFactory metricFactory)
        {
            m_impl.ReadChannel(region, buffer, index, frame, plane, channel.SourceChannelIndex, borderHandling, metricFactory);
        }

        public virtual void ReadZoomedChannel(System.Drawing.Rectangle scaledBounds, IntPtr dataBuffer, long bufferSize, System.Drawing.Rectangle region, int frame, int plane, ChannelIdentifier channel, BorderHandlingMode borderHandling, IReaderWriterMetricFactory metricFactory)
        {
            m_impl.ReadZoomedChannel(scaledBounds, dataBuffer, bufferSize, region, frame, plane, channel.SourceChannelIndex, borderHandling, metricFactory);
        }

        public virtual void ReadZoomedChannel(System.Drawing.Rectangle scaledBounds, System.Drawing.Rectangle region, Array buffer, int index, int frame, int plane, ChannelIdentifier channel, BorderHandlingMode borderHandling, IReaderWriterMetricFactory metricFactory)
        {
            m_impl.ReadZoomedChannel(scaledBounds, region, buffer, index, frame, plane, channel.SourceChannelIndex, borderHandling, metricFactory);
        }

        /// <summary>
        /// Writes voxel data to the specified channel.
        /// </summary>
        /// <param name="dataBuffer">A pointer to a buffer with read voxel values.</param>
        /// <param name="bufferSize">The size of the voxel buffer in bytes.</param>
        /// <param name="region">The region to be written.</param>
        /// <param name="frame">The timepoint.</param>
        /// <param name="plane">The plane.</param>
        /// <param name="channel">The channel.</param>
        public virtual void WriteChannelData(IntPtr dataBuffer, long bufferSize, System.Drawing.Rectangle region, int frame, int plane, ChannelIdentifier channel, IReaderWriterMetricFactory metricFactory)
        {
            // A factory from the caller takes precedence; the constructor's factory is used only
            // when the caller passes null.
            m_impl.WriteChannel(dataBuffer, bufferSize, region, frame, plane, channel.SourceChannelIndex, metricFactory ?? m_metricFactory);
        }

        /// <summary>
        /// Writes voxel data to the specified channel.
        /// </summary>
        /// <param name="buffer">A buffer with read voxel values.</param>
        /// <param name="index">The index into the array.</param>
        /// <param name="region">The region to be written.</param>
        /// <param name="frame">The timepoint.</param>
        /// <param name="plane">The plane.</param>
        /// <param name="channel">The channel.</param>
        public virtual void WriteChannelData(Array buffer, int index, System.Drawing.Rectangle region, int frame, int plane, ChannelIdentifier channel, IReaderWriterMetricFactory metricFactory)
        {
            m_impl.WriteChannelData(buffer, index, region, frame, plane, channel.SourceChannelIndex, metricFactory ?? m_metricFactory);
        }
        #endregion

        #region High level reader/writer

        /// <summary>
        /// Returns the current valid Scope
        /// <para>This may change when writing!</para>
        /// </summary>
        public virtual IImage5D Scope
        {
            // Null after the wrapped image has been removed from the document, so the pixel size,
            // pixel type and time members throw then.
            get { return this.m_impl.Image; }
        }

        public virtual IDocument Document
        {
            get { return m_impl.Document; }
        }

        /// <summary>
        /// Derived Close implementations must set m_impl to null for this to report closed.
        /// </summary>
        public virtual bool IsClosed => m_impl == null;

        /// <summary>
        /// Close this Storage at the end of its lifetime.
        /// <para>See <see cref="Pipeline.RevertChanges(IErrorHandler, IProgressMonitor)"/>, <see cref="Pipeline.SaveChanges(IErrorHandler, IProgressMonitor)"/></para>
        /// </summary>
        /// <param name="revertChanges">Value indicating if all changes shall be reverted, or not. Initially <c>false</c>.</param>
        /// <param name="saveChanges">Value indicating if all changes shall be saved, or not. Initially <c>true</c>.</param>
        public abstract void Close(IErrorHandler errorHandler, bool revertChanges, bool saveChanges, IProgressMonitor monitor);

        /// <summary>
        /// Initializes this <see cref="Storage"/>.
        /// </summary>
        /// <param name="document">The <see cref="IDocument"/> wrapped by this <see cref="Storage"/>.</param>
        /// <param name="image">An <see cref="IImage5D"/> inside the <paramref name="document"/>.</param>
        /// <param name="extent">The extent of this VoxelStorage.</param>
        protected void Initialize(IDocument document, IImage5D image, Extent extent)
        {
            // The pixel size from the extent is written to the image before the wrapper is
            // created, so the image carries the extent's size from the start.
            image.SetPixelSize(extent.PixelSize);
            // The wrapper takes the document lock under this label and holds it until it is
            // closed.
            m_impl = new VoxelStorageImpl(Site, "File Voxel Storage", document, image);
        }

        /// <summary>
        /// Returns the settings of the given channel.
        /// </summary>
        public ChannelSettings GetChannelSettings(ChannelIdentifier channelIdentifier)
        {
            return m_impl.Image.GetChannelSettings(channelIdentifier.SourceChannelIndex);
        }

        public void SetChannelSettings(ChannelIdentifier channelIdentifier, ChannelSettings settings)
        {
            m_impl.Image.SetChannelSettings(channelIdentifier.SourceChannelIndex, settings);
            // The change is raised only after the settings have been written to the image.
            this.Site.RaiseChannelSettingsChanged(m_impl.Document, m_impl.Image, channelIdentifier.SourceChannelIndex);
        }
        #endregion

        #region Time

        /// <summary>
        /// Returns true if frames are equidistant.
        /// </summary>
        public bool HasEquidistantFrames
        {
            get
            {
                return Scope.HasEquidistantTime;
            }
        }

        /// <summary>
        /// Returns interval between two equidistant frame times. Valid only
        /// when <see cref="HasEquidistantFrames"/> is true, invalid otherwise.
        /// Use <see cref="GetFrameTime"/> to get the exact time of a each frame.
        /// </summary>
        public TimeSpan FrameInterval
        {
            get
            {
                return Scope.GetEquidistantTime();
            }
        }

        /// <summary>
        /// Sets the first frame time and the interval between two equidistant
        /// frame times.
        /// <example>
        ///        SetTime( new DateTime(), new TimeSpan(10,0)) -> frame 0 happens at 00:00:00, frame 1 at 00:10:00, etc.
        ///        SetTime( new DateTime(2012,1,1,1,12,40), new TimeSpan(12)) ->
        /// frame 0 happens at 2012-1-1 01:12:40, frame 1 at 2012-1-1 01:12:52 , etc.
        /// </example>
        /// </summary>
        /// <param name="firstFrame">Absolute date and time of the first frame</param>
        /// <param name="interval">Interval between frames</param>
        public void SetEquidistantFrameTime(DateTime firstFrame, TimeSpan interval)
        {
            // The start time is set before the interval, so both are in place once this returns.
            Scope.SetStartTime(firstFrame);
            Scope.SetEquidistantTime(interval);
        }

        /// <summary>
        /// Returns the time between start and frame f. Always returns zero when
        /// !HasEquidistantFrames
        /// </summary>
        /// <param name="frame">Frame <c>0 &lt;= f &lt; SizeF</c></param>
        /// <returns>Relative time passed since first frame</returns>
        public TimeSpan GetFrameTime(int frame)
        {
            // Whatever the image returns is passed through unchanged; this class does not check
            // the frame range.
            return Scope.GetTime(frame);
        }

        /// <summary>
        /// Sets the time between the beginning of the time series
        /// (starting with 00:00:00) and the occurance of the frame.
        /// </summary>
        /// <param name="frame">Frame <c>0 &lt;= f &lt; SizeF</c></param>
        /// <param name="timespan">Relative time passed since first frame</param>
        public void SetFrameTime(int frame, TimeSpan timespan)
        {
            Scope.SetTime(frame, timespan);
        }
        #endregion
    }
}
