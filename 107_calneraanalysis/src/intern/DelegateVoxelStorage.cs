using System;
using System.Drawing;
using calnera.analysis.core;
using calnera.analysis.runner;
using calnera.ImageAbstraction;

namespace calnera.analysis.intern
{
    /// <summary>
    /// This class delegates all but two methods (IsReadOnly and Close)
    /// to an instance of <see cref="VoxelStorage"/> parameter that
    /// has to be set by the derived class with <see cref="Open(VoxelStorage, bool)"/>.
    /// 
    /// Use this class when you want to extend or change an existing VoxelStorage
    /// without changing the existing voxels in it.
    /// </summary>
    internal class DelegateVoxelStorage : VoxelStorage, Storage
    {
        protected VoxelStorage m_voxelStorage;
        /// <summary>
        /// Fixed when Open is called; it does not follow later changes in the read-only state of
        /// the wrapped storage.
        /// </summary>
        private bool m_readOnly;

        public virtual Extent Extent
        {
            get
            {
                return m_voxelStorage.Extent;
            }
        }

        /// <summary>
        /// Attaches a <see cref="VoxelStorage"/> to this delegator.
        /// </summary>
        /// <param name="storage">Base to delegate all operations to</param>
        /// <param name="readOnly">(initial) mode of this delegater. (The base may redefine the mode)</param>
        internal void Open(VoxelStorage storage, bool readOnly)
        {
            m_voxelStorage = storage;

            // Read-only if either the wrapped storage or the caller asks for it; a caller cannot
            // make a read-only base writable.
            m_readOnly = m_voxelStorage.IsReadOnly | readOnly;
        }

        public virtual bool IsReadOnly
        {
            get
            {
                // This flag is not checked by the write methods below, which always pass the call
                // to the wrapped storage.
                return m_readOnly;
            }
        }

        #region Data IO. Delegates to current valid SINGLE storage WITHOUT double buffering

        /// <summary>
        /// Every data member throws if called before Open or after Close, because m_voxelStorage is
        /// null then.
        /// </summary>
        public virtual void ReadChannel(IntPtr dataBuffer, long bufferSize, Rectangle region, int frame, int plane, core.ChannelIdentifier channel, core.BorderHandlingMode borderHandling, IReaderWriterMetricFactory metricFactory) => m_voxelStorage.ReadChannel(dataBuffer, bufferSize, region, frame, plane, channel, borderHandling, metricFactory);

        public virtual void ReadChannel(Rectangle region, Array buffer, int index, int frame, int plane, core.ChannelIdentifier channel, core.BorderHandlingMode borderHandling, IReaderWriterMetricFactory metricFactory) => m_voxelStorage.ReadChannel(region, buffer, index, frame, plane, channel, borderHandling, metricFactory);

        public virtual void ReadZoomedChannel(Rectangle zoomedScopeBounds, IntPtr dataBuffer, long bufferSize, Rectangle region, int frame, int plane, core.ChannelIdentifier channel, core.BorderHandlingMode borderHandling, IReaderWriterMetricFactory metricFactory) => m_voxelStorage.ReadZoomedChannel(zoomedScopeBounds, dataBuffer, bufferSize, region, frame, plane, channel, borderHandling, metricFactory);

        public virtual void ReadZoomedChannel(Rectangle zoomedScopeBounds, Rectangle region, Array buffer, int index, int frame, int plane, core.ChannelIdentifier channel, core.BorderHandlingMode borderHandling, IReaderWriterMetricFactory metricFactory)
            => m_voxelStorage.ReadZoomedChannel(zoomedScopeBounds, region, buffer, index, frame, plane, channel, borderHandling, metricFactory);

        public void WriteChannelData(IntPtr dataBuffer, long bufferSize, Rectangle region, int frame, int plane, core.ChannelIdentifier channel, IReaderWriterMetricFactory metricFactory) => m_voxelStorage.WriteChannelData(dataBuffer, bufferSize, region, frame, plane, channel, metricFactory);

        public void WriteChannelData(Array buffer, int index, Rectangle region, int frame, int plane, core.ChannelIdentifier channel, IReaderWriterMetricFactory metricFactory) => m_voxelStorage.WriteChannelData(buffer, index, region, frame, plane, channel, metricFactory);

        #endregion

        #region High level reader/writer

        /// <summary>
        /// Returns the current valid Scope
        /// <para>This may change when writing!</para>
        /// </summary>
        public virtual IImage5D Scope
        {
            get
            {
                return m_voxelStorage.Scope;
            }
        }

        public virtual IDocument Document
        {
            get
            {
                return m_voxelStorage.Document;
            }
        }

        /// <summary>
        /// Also true before Open, since m_voxelStorage starts as null.
        /// </summary>
        public virtual bool IsClosed => m_voxelStorage == null || m_voxelStorage.IsClosed;

        /// <summary>
        /// Close this Storage at the end of its lifetime.
        /// <para>See <see cref="Pipeline.RevertChanges(IErrorHandler, IProgressMonitor)"/>, <see cref="Pipeline.SaveChanges(IErrorHandler, IProgressMonitor)"/></para>
        /// </summary>
        /// <param name="revertChanges">Value indicating if all changes shall be reverted, or not. Initially <c>false</c>.</param>
        /// <param name="saveChanges">Value indicating if all changes shall be saved, or not. Initially <c>true</c>.</param>
        public void Close(IErrorHandler errorHandler, bool revertChanges, bool saveChanges, IProgressMonitor monitor)
        {
            // Only lets go of the reference; the wrapped storage is not closed here and the revert
            // and save flags have no effect.
            if (!IsClosed)
            {
                m_voxelStorage = null;
            }
            // The monitor is marked done even when the storage was already closed, so monitor must
            // not be null.
            monitor.Done();
        }

        /// <summary>
        /// Returns pixel size of current valid Scope
        /// <para>This may change when writing!</para>
        /// </summary>
        public virtual PixelSize GetPixelSize()
        {
            // Reads through Scope, so the value follows whatever image the wrapped storage
            // currently exposes.
            return Scope.PixelSize;
        }

        /// <summary>
        /// Returns pixel type of current valid Scope
        /// <para>This may change when writing!</para>
        /// </summary>
        public PixelType GetPixelType()
        {
            return Scope.PixelType;
        }

        #endregion

        #region ChannelSettings

        /// <summary>
        /// Channel settings and the timing members below pass straight to the wrapped storage
        /// without checking the read-only flag.
        /// </summary>
        public ChannelSettings GetChannelSettings(core.ChannelIdentifier channelIdentifier) => m_voxelStorage.GetChannelSettings(channelIdentifier);

        public void SetChannelSettings(core.ChannelIdentifier channelIdentifier, ChannelSettings settings) => m_voxelStorage.SetChannelSettings(channelIdentifier, settings);

        #endregion

        #region Time

        /// <summary>
        /// Returns true if frames are equidistant.
        /// </summary>
        public bool HasEquidistantFrames => m_voxelStorage.HasEquidistantFrames;

        /// <summary>
        /// Returns interval between two equidistant frame times. Valid only
        /// when <see cref="HasEquidistantFrames"/> is true, invalid otherwise.
        /// Use <see cref="GetFrameTime"/> to get the exact time of a each frame.
        /// </summary>
        public TimeSpan FrameInterval => m_voxelStorage.FrameInterval;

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
        public void SetEquidistantFrameTime(DateTime firstFrame, TimeSpan interval) => m_voxelStorage.SetEquidistantFrameTime(firstFrame, interval);

        /// <summary>
        /// Returns the time between start and frame f. Always returns zero when
        /// !HasEquidistantFrames
        /// </summary>
        /// <param name="frame">Frame <c>0 &lt;= f &lt; SizeF</c></param>
        /// <returns>Relative time passed since first frame</returns>
        public TimeSpan GetFrameTime(int frame) => m_voxelStorage.GetFrameTime(frame);

        /// <summary>
        /// Sets the time between the beginning of the time series
        /// (starting with 00:00:00) and the occurance of the frame.
        /// </summary>
        /// <param name="frame">Frame <c>0 &lt;= f &lt; SizeF</c></param>
        /// <param name="dateTime">Relative time passed since first frame</param>
        public void SetFrameTime(int frame, TimeSpan dateTime) => m_voxelStorage.SetFrameTime(frame, dateTime);

        #endregion
    }
}
