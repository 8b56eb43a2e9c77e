/*
 * Wraps one image inside a document for channel reads and writes, holding a document lock from
 * construction until Close and watching for the image being removed. The plain reads forward to
 * the zoomed reads with the image's full 2D bounds. The zoomed reads check the frame, apply the
 * border mode to the plane, then pull pixels through a cached 2D reader and zero the target on any
 * miss or failure. Writes go through a cached 2D writer and then tell the site which region
 * changed. Reader and writer are each rebuilt only when a different metric factory instance is
 * passed in.
 */
using System;
using System.Drawing;
using calnera.analysis.core;
using calnera.analysis.runner;
using calnera.ImageAbstraction;
using Microsoft.Extensions.Logging;

namespace calnera.analysis.intern
{
    /// <summary>
    /// Represents an Impl of a <see cref="IPixelData"/> store accessing one <see cref="IImage5D"/> in a <see cref="IDocument"/>
    /// Note that typically a document already provides one, default Scope.
    /// However if you wish to handle more than one Scope in the document all at once
    /// with a single <see cref="IVoxelStorageImpl"/> you should
    /// create a <see cref="IPixelData"/> extending this class.
    /// </summary>
    internal class VoxelStorageImpl : IDisposable
    {
        /// <summary>
        /// Helper mainly for GC managment
        /// </summary>
        private class ReaderWithMetric
        {
            /// <summary>
            /// Reused by GetReader as long as callers pass the same factory instance that built it.
            /// </summary>
            public IPixelReader2D Reader;
            /// <summary>
            /// Compared by reference in GetReader, so a cached null factory also matches later null
            /// arguments and the metric-less reader is reused.
            /// </summary>
            public IReaderWriterMetricFactory Factory; // Can be null
        }

        /// <summary>
        /// Helper mainly for GC managment
        /// </summary>
        private class WriterWithMetric
        {
            public IPixelWriter2D Writer;
            public IReaderWriterMetricFactory Factory; // Can be null
        }

        // main data
        private IDisposable m_documentLock;
        /// <summary>
        /// Cleared by Close, so after Close no read or write has a document to report to.
        /// </summary>
        private IDocument m_document;
        /// <summary>
        /// Set to null by Close and by OnScopeRemoving when the site removes this image from the
        /// document.
        /// </summary>
        private IImage5D m_image;
        // some accessors (for metric, caching and performance)
        ReaderWithMetric m_readerWithMetric;
        /// <summary>
        /// Cached apart from the reader, so switching between reads and writes does not rebuild
        /// either accessor.
        /// </summary>
        WriterWithMetric m_writerWithMetric;

        /// <summary>
        /// A logger is created on each access; it is only used when a read fails.
        /// </summary>
        private ILogger Log => AnalysisCore.LoggerFactory.CreateLogger<VoxelStorageImpl>();

        /// <summary>
        /// Initializes a new instance of the <see cref="VoxelStorageImpl"/> class.
        /// </summary>
        /// <param name="document">The <see cref="IDocument"/> wrapped by this <see cref="IPipelineData"/></param>
        /// <param name="image">An <see cref="IVoxelScope"/> inside the <paramref name="document"/></param>
        public VoxelStorageImpl(
                IAnalysisSite site,
                string label,
                IDocument document, IImage5D image,
                bool acquireDocumentLock = true)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));
            if (image == null)
                throw new ArgumentNullException("scope");
            Site = site ?? throw new ArgumentNullException(nameof(site));

            m_document = document;
            m_image = image;
            // The lock is taken only when requested; Close disposes it only if it was taken.
            if (acquireDocumentLock)
                m_documentLock = Site.AcquireDocumentLock(m_document, label);

            // The matching removal of this listener happens only in Close.
            site.AddScopeRemovingListener(m_document, OnScopeRemoving);
        }

        /// <summary>
        /// Wrapped Scope
        /// </summary>
        public IImage5D Image => m_image;

        /// <summary>
        /// Wrapped document
        /// </summary>
        public IDocument Document => m_document;

        public IAnalysisSite Site { get; }

        /// <summary>
        /// Dispose and Close do the same work, so a using block also releases the lock and the
        /// listener.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
        /// <summary>
        /// Close this impl at the end of its lifetime
        /// </summary>
        public void Close()
        {
            // The listener is removed before m_document is cleared, because the document is needed
            // to find it.
            Site.RemoveScopeRemovingListener(m_document, OnScopeRemoving);
            if (m_documentLock != null)
            {
                m_documentLock.Dispose();
                m_documentLock = null;
            }
            m_document = null;
            m_image = null;
        }

        /// <summary>
        /// Passing the image's own 2D bounds as the zoomed bounds reads the region at native scale.
        /// </summary>
        public void ReadChannel(IntPtr dataBuffer, long bufferSize, Rectangle region, int frame, int plane, int channel, BorderHandlingMode borderHandling, IReaderWriterMetricFactory metricFactory)
        {
            ReadZoomedChannel(m_image.Bounds.Bounds2D, dataBuffer, bufferSize, region, frame, plane, channel, borderHandling, metricFactory);
        }

        public void ReadChannel(Rectangle region, Array buffer, int index, int frame, int plane, int channel, BorderHandlingMode borderHandling, IReaderWriterMetricFactory metricFactory)
        {
            ReadZoomedChannel(m_image.Bounds.Bounds2D, region, buffer, index, frame, plane, channel, borderHandling, metricFactory);
        }

        public void ReadZoomedChannel(Rectangle zoomedScopeBounds, IntPtr dataBuffer, long bufferSize, Rectangle region, int frame, int plane, int channel, BorderHandlingMode borderHandling, IReaderWriterMetricFactory metricFactory)
        {
            // Border handling applies only to planes; a frame outside 0 to SizeT - 1 always
            // throws.
            if (frame < 0 || frame >= m_image.Bounds.SizeT)
                throw new Exception("Reading error: frame out of bounds exception.");

            // Example: with Bounds.SizeZ 10, Nearest turns plane -3 into 0 and plane 12 into 9. A
            // mode value not in the switch leaves the plane unchanged and goes on to the read.
            if ((plane < 0) || (plane >= m_image.Bounds.SizeZ))
            {
                switch (borderHandling)
                {
                    case BorderHandlingMode.None:
                        throw new Exception("Reading error: plane out of bounds exception.");
                    case BorderHandlingMode.Nearest:
                        plane = Math.Max(0, Math.Min(m_image.Bounds.SizeZ - 1, plane));
                        break;
                    case BorderHandlingMode.Zero:
                        // Zero fills region.Width by region.Height pixels of the image's pixel
                        // type with zero and skips the read.
                        ImageBuffer.CreateView(m_image.PixelType, dataBuffer, region.Width, region.Height, 1, 1).Clear();
                        return;
                }
            }

            // A single frame may hold fewer planes than Bounds.SizeZ. Example: Bounds.SizeZ 10,
            // frame with 6 planes, plane 7 passes the first check but reads as zeros here.
            if (plane >= m_image.GetSizeZ(frame))
            {
                ImageBuffer.CreateView(m_image.PixelType, dataBuffer, region.Width, region.Height, 1, 1).Clear();
                return;
            }

            // read data
            if (!GetReader(metricFactory).Read64(zoomedScopeBounds, region, dataBuffer, bufferSize, frame, plane, channel, Interpolation.NearestNeighbor))
            {
                // A failed read is logged, not thrown; the buffer is zeroed so callers see no
                // partial data.
                Log.LogError(AnalysisEventIds.AnalysisCore_VoxelStorageRead64, "Reading error while accessing image file.");

                // clear buffer, maybe we did read partial data
                ImageBuffer.CreateView(m_image.PixelType, dataBuffer, region.Width, region.Height, 1, 1).Clear();
            }
        }

        /// <summary>
        /// Same steps as the pointer overload, but zeroing uses Array.Clear from index, so buffer
        /// must hold at least index + region.Width * region.Height elements.
        /// </summary>
        public void ReadZoomedChannel(Rectangle zoomedScopeBounds, Rectangle region, Array buffer, int index, int frame, int plane, int channel, BorderHandlingMode borderHandling, IReaderWriterMetricFactory metricFactory)
        {
            if (frame < 0 || frame >= m_image.Bounds.SizeT)
                throw new Exception("Reading error: frame out of bounds exception.");

            if ((plane < 0) || (plane >= m_image.Bounds.SizeZ))
            {
                switch (borderHandling)
                {
                    case BorderHandlingMode.None:
                        throw new Exception("Reading error: plane out of bounds exception.");
                    case BorderHandlingMode.Nearest:
                        plane = Math.Max(0, Math.Min(m_image.Bounds.SizeZ - 1, plane));
                        break;
                    case BorderHandlingMode.Zero:
                        Array.Clear(buffer, index, region.Width * region.Height);
                        return;
                }
            }

            if (plane >= m_image.GetSizeZ(frame))
            {
                Array.Clear(buffer, index, region.Width * region.Height);
                return;
            }

            // read data
            if (!GetReader(metricFactory).ReadArray(zoomedScopeBounds, region, buffer, index, frame, plane, channel, Interpolation.NearestNeighbor))
            {
                Log.LogError(AnalysisEventIds.AnalysisCore_VoxelStorageReadArray, "Reading error while accessing image file.");

                // clear buffer, maybe we did read partial data
                Array.Clear(buffer, index, region.Width * region.Height);
            }
        }

        /// <summary>
        /// Unlike the reads, no frame or plane check is made here; the writer receives the values
        /// as given.
        /// </summary>
        public void WriteChannel(IntPtr dataBuffer, long bufferSize, Rectangle region, int frame, int plane, int channel, IReaderWriterMetricFactory metricFactory)
        {
            var writer = GetWriter(metricFactory);

            writer.Write64(region, dataBuffer, bufferSize, frame, plane, channel);

            // Raised after the write so listeners see the new pixels for this frame, plane and
            // region.
            Site.RaiseRegionModified(m_document, m_image, frame, plane, region);
        }

        public void WriteChannelData(Array buffer, int index, Rectangle region, int frame, int plane, int channel, IReaderWriterMetricFactory metricFactory)
        {
            var writer = GetWriter(metricFactory);

            writer.WriteArray(region, buffer, index, frame, plane, channel);

            // Same notification as WriteChannel, for the array overload.
            Site.RaiseRegionModified(m_document, m_image, frame, plane, region);
        }

        /// <summary>
        /// Only this wrapper's image is dropped; the document and its lock stay held until Close.
        /// </summary>
        private void OnScopeRemoving(IImage5D image)
        {
            if (image == m_image)
            {
                m_image = null;
            }
        }

        /// <summary>
        /// Example: two reads with factory A reuse one reader; a read with factory B replaces the
        /// cache, so reads alternating between A and B rebuild the reader every time.
        /// </summary>
        private IPixelReader2D GetReader(IReaderWriterMetricFactory metricFactory)
        {
            if (m_readerWithMetric is not null && m_readerWithMetric.Factory == metricFactory)
            {
                return m_readerWithMetric.Reader;
            }
            else
            {
                IReaderWriterMetric metric = GetMetric(metricFactory);
                m_readerWithMetric = new ReaderWithMetric() { Reader = PixelAccessor.Get2D(m_image, metric), Factory = metricFactory };
            }
            return m_readerWithMetric.Reader;
        }

        /// <summary>
        /// Same caching rule as GetReader, kept apart so a writer's factory does not evict the
        /// reader.
        /// </summary>
        private IPixelWriter2D GetWriter(IReaderWriterMetricFactory metricFactory)
        {
            if (m_writerWithMetric is not null && m_writerWithMetric.Factory == metricFactory)
            {
                return m_writerWithMetric.Writer;
            }
            else
            {
                IReaderWriterMetric metric = GetMetric(metricFactory);
                m_writerWithMetric = new WriterWithMetric() { Writer = PixelAccessor.GetWriter2D(m_image, metric), Factory = metricFactory };
            }
            return m_writerWithMetric.Writer;
        }

        /// <summary>
        /// The metric is keyed by the image container's file name, or "unknown-file" when there is
        /// no container or name. A null factory yields a null metric for PixelAccessor.
        /// </summary>
        private IReaderWriterMetric GetMetric(IReaderWriterMetricFactory metricFactory)
        {
            // try to find a file path, for the metric
            string fileName = m_image.Container?.Filename ?? "unknown-file";

            return metricFactory?.GetReaderWriterMetric(fileName);
        }
    }
}
