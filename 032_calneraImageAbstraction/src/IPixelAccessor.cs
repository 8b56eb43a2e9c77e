using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;

namespace calnera.ImageAbstraction
{
    public interface IPixelAccessor
    {
        PixelBounds Bounds { get; }

        /// <summary>
        /// The pixel type is the native pixel type of the reader/writer. If the hosting
        /// image has adopted a pixel type upon creation the native pixel type is fixed,
        /// otherwise the image creator has chosen a reader and writer which has set the
        /// desired pixel type.
        /// </summary>
        PixelType PixelType { get; }
    }

    public interface IPixelReader2D : IPixelAccessor
    {
        /// <summary>
        /// Reads (scaled) region of interest to data buffer.
        ///
        /// The caller must supply a data buffer with matching element type and size for the read
        /// region and must verify result to be true.
        ///
        /// The <see cref="Interpolation"/> parameter defaults to <see cref="Interpolation.Nearest"/>.
        /// </summary>
        /// <param name="scaledBounds">
        /// The bounding rectangle of the scaled raw data,
        /// e.g. <c>Rectangle.FromLTRB(0, 0, width * scale, height * scale);</c>
        /// </param>
        /// <param name="region">The rectangle of (interest) to retrieve</param>
        /// <param name="data">The storage for the requested pixel data region.</param>
        /// <param name="t">Time coordinate</param>
        /// <param name="z">Focus plane coordinate</param>
        /// <param name="c">Channel coordinate</param>
        /// <param name="interpolation">
        /// Sampling algorithm for up/down scaling the data -
        /// defaults to <see cref="Interpolation.Nearest"/>
        /// </param>
        /// <returns>True on success, otherwise false</returns>
        bool Read<T>(Rectangle scaledBounds, Rectangle region, Span<T> data, int t, int z, int c, Interpolation interpolation = Interpolation.Nearest) where T : unmanaged;

        /// <summary>
        /// Reads (scaled) region of interest to data buffer.
        ///
        /// The caller must supply a data buffer with matching element type and size for the read
        /// region and must verify result to be true.
        ///
        /// The <see cref="Interpolation"/> parameter defaults to <see cref="Interpolation.Nearest"/>.
        /// </summary>
        /// <param name="scaledBounds">
        /// The bounding rectangle of the scaled raw data,
        /// e.g. <c>Rectangle.FromLTRB(0, 0, width * scale, height * scale);</c>
        /// </param>
        /// <param name="region">The rectangle of (interest) to retrieve</param>
        /// <param name="data">
        /// The storage for the requested pixel data region. Refer to <see cref="Memory.Unmanaged{T}(nint, long)"/>
        /// for an example how to optain a pointer nint pointer from <b>byte[]</b> and if using 64-bit +
        /// larger data sizes if you do not have large memory spaces yet.
        /// </param>
        /// <param name="dataSize">Size of the passed data buffer!</param>
        /// <param name="t">Time coordinate</param>
        /// <param name="z">Focus plane coordinate</param>
        /// <param name="c">Channel coordinate</param>
        /// <param name="interpolation">
        /// Sampling algorithm for up/down scaling the data -
        /// defaults to <see cref="Interpolation.Nearest"/>
        /// </param>
        /// <returns>True on success, otherwise false</returns>
        bool Read64(Rectangle scaledBounds, Rectangle region, nint data, long dataSize, int t, int z, int c, Interpolation interpolation = Interpolation.Nearest);
    }

    public interface IPixelWriter2D : IPixelAccessor
    {
        /// <summary>
        /// Writes (scaled) region of interest to data buffer
        /// </summary>
        /// <param name="region">The rectangle of (interest) to retrieve</param>
        /// <param name="data">The storage for the requested pixel data region.</param>
        /// <param name="t">Time coordinate</param>
        /// <param name="z">Focus plane coordinate</param>
        /// <param name="c">Channel coordinate</param>
        /// <returns>True on success, otherwise false</returns>
        bool Write<T>(Rectangle region, Span<T> data, int t, int z, int c) where T : unmanaged;

        /// <summary>
        /// Reads (scaled) region of interest to data buffer.
        ///
        /// The caller must supply a data buffer with matching element type and size for the read
        /// region and must verify result to be true.
        ///
        /// The <see cref="Interpolation"/> parameter defaults to <see cref="Interpolation.Nearest"/>.
        /// </summary>
        /// <param name="scaledBounds">
        /// The bounding rectangle of the scaled raw data,
        /// e.g. <c>Rectangle.FromLTRB(0, 0, width * scale, height * scale);</c>
        /// </param>
        /// <param name="region">The rectangle of (interest) to retrieve</param>
        /// <param name="data">
        /// The storage for the requested pixel data region. Refer to <see cref="Memory.Unmanaged{T}(nint, long)"/>
        /// for an example how to optain a pointer nint pointer from <b>byte[]</b> and if using 64-bit +
        /// larger data sizes if you do not have large memory spaces yet.
        /// </param>
        /// <param name="dataSize">Size of the passed data buffer!</param>
        /// <param name="t">Time coordinate</param>
        /// <param name="z">Focus plane coordinate</param>
        /// <param name="c">Channel coordinate</param>
        /// <returns>True on success, otherwise false</returns>
        bool Write64(Rectangle region, nint data, long dataSize, int t, int z, int c);
    }

    /// <summary>
    /// Decorator that times each read of the wrapped reader and reports the bytes and elapsed time
    /// to the metric.
    /// </summary>
    internal class PixelReader2DWithMetric : IPixelReader2D, IPixelAccessor
    {
        private readonly IPixelReader2D m_inner;
        private readonly IReaderWriterMetric m_metric;
        private readonly long m_bytesPerSample;

        public PixelReader2DWithMetric(IPixelReader2D inner, IReaderWriterMetric metric)
        {
            m_inner = inner;
            m_metric = metric;
            // The sample size is taken once from the inner pixel type; the type is assumed not to
            // change afterwards.
            m_bytesPerSample = inner.PixelType.Info().SizeInBytes;
        }

        // IPixelAccessor impl. --------------------------------------------------
        public PixelBounds Bounds => m_inner.Bounds;

        public PixelType PixelType => m_inner.PixelType;

        // --------------------------------------------- End Of IPixelAccessor ---

        public bool Read<T>(Rectangle scaledBounds, Rectangle region, Span<T> data, int t, int z, int c, Interpolation interpolation = Interpolation.Nearest) where T : unmanaged
        {
            // Bytes are counted from the region and pixel type, not from the buffer. For example,
            // a 100 x 50 region of 2-byte samples counts 10000 bytes.
            var byteCount = m_bytesPerSample * region.Width * region.Height;

            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            var ret = m_inner.Read(scaledBounds, region, data, t, z, c, interpolation);
            stopwatch.Stop();

            // Reads are tracked whether they succeed or fail, so failed calls also add to the
            // totals.
            m_metric.TrackRead(byteCount, stopwatch.Elapsed);

            return ret;
        }

        public bool Read64(Rectangle scaledBounds, Rectangle region, nint data, long dataSize, int t, int z, int c, Interpolation interpolation = Interpolation.Nearest)
        {
            // dataSize is not used in the count, so it matches Read<T> for the same region.
            var byteCount = m_bytesPerSample * region.Width * region.Height;

            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            var ret = m_inner.Read64(scaledBounds, region, data, dataSize, t, z, c, interpolation);
            stopwatch.Stop();

            m_metric.TrackRead(byteCount, stopwatch.Elapsed);

            return ret;
        }
    }

    /// <summary>
    /// Decorator that times each write of the wrapped writer and reports it to the metric the same
    /// way as the reader.
    /// </summary>
    internal class PixelWriter2DWithMetric : IPixelWriter2D, IPixelAccessor
    {
        private readonly IPixelWriter2D m_inner;
        private readonly IReaderWriterMetric m_metric;
        private readonly long m_bytesPerSample;

        public PixelWriter2DWithMetric(IPixelWriter2D inner, IReaderWriterMetric metric)
        {
            m_inner = inner;
            m_metric = metric;
            m_bytesPerSample = inner.PixelType.Info().SizeInBytes;
        }

        // IPixelAccessor impl. --------------------------------------------------
        public PixelBounds Bounds => m_inner.Bounds;

        public PixelType PixelType => m_inner.PixelType;

        // --------------------------------------------- End Of IPixelAccessor ---

        public bool Write<T>(Rectangle region, Span<T> data, int t, int z, int c) where T : unmanaged
        {
            var byteCount = m_bytesPerSample * region.Width * region.Height;

            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            var ret = m_inner.Write(region, data, t, z, c);
            stopwatch.Stop();

            // Writes are tracked whether they succeed or fail.
            m_metric.TrackWrite(byteCount, stopwatch.Elapsed);

            return ret;
        }

        public bool Write64(Rectangle region, nint data, long dataSize, int t, int z, int c)
        {
            var byteCount = m_bytesPerSample * region.Width * region.Height;

            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            var ret = m_inner.Write64(region, data, dataSize, t, z, c);
            stopwatch.Stop();

            m_metric.TrackWrite(byteCount, stopwatch.Elapsed);

            return ret;
        }
    }
}
