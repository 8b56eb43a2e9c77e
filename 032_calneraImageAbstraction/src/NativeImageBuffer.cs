using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace calnera.ImageAbstraction
{
	/// <summary>
	/// A pixel buffer in native memory that can be resized and reused (e.g. one buffer per worker
	/// for all tiles it reads): width x height x planes x channels pixels of one pixel type.
	/// Memory is allocated by <see cref="Allocate"/> and freed on resize and dispose.
	/// </summary>
	public class NativeImageBuffer : IDisposable
	{
		private IntPtr m_data;
		private long m_allocated;

		public NativeImageBuffer(PixelType pixelType) : this(pixelType, 0, 0, 0, 0)
		{
		}

		public NativeImageBuffer(PixelType pixelType, int width, int height, int planes, int channels)
		{
			PixelType = pixelType;
			SampleSize = ImageBuffer.GetSampleSize(pixelType);
			Resize(width, height, planes, channels);
		}

		public PixelType PixelType { get; }
		public int SampleSize { get; }
		public int Width { get; private set; }
		public int Height { get; private set; }
		public int Planes { get; private set; }
		public int Channels { get; private set; }

		public long PixelCount => (long)Width * Height * Planes;
		public long SampleCount => PixelCount * Channels;
		public long BufferSize => SampleCount * SampleSize;

		public bool IsAllocated => m_data != IntPtr.Zero;
		public IntPtr DataPtr => m_data;

		/// <summary>Sets the size; memory of another size is freed (allocate again before use).</summary>
		public void Resize(int width, int height, int planes, int channels)
		{
			if (width < 0 || height < 0 || planes < 0 || channels < 0)
				throw new ArgumentOutOfRangeException(nameof(width), "A buffer size is not negative.");
			Width = width;
			Height = height;
			Planes = planes;
			Channels = channels;
			if (m_allocated != BufferSize)
				Free();
		}

		/// <summary>Allocates the memory of the current size, unless it is allocated already.</summary>
		public void Allocate()
		{
			if (IsAllocated || BufferSize == 0)
				return;
			m_data = Marshal.AllocHGlobal(new IntPtr(BufferSize));
			m_allocated = BufferSize;
		}

		/// <summary>The buffer's first samples as values of T (T must match the pixel type's components).</summary>
		public unsafe Span<T> AsSpan<T>(int count) where T : unmanaged
		{
			if (!IsAllocated)
				throw new InvalidOperationException("The buffer is not allocated.");
			if ((long)count * sizeof(T) > m_allocated)
				throw new ArgumentOutOfRangeException(nameof(count));
			return new Span<T>((void*)m_data, count);
		}

		private void Free()
		{
			if (m_data != IntPtr.Zero)
				Marshal.FreeHGlobal(m_data);
			m_data = IntPtr.Zero;
			m_allocated = 0;
		}

		public void Dispose()
		{
			Free();
			GC.SuppressFinalize(this);
		}

		~NativeImageBuffer()
		{
			Free();
		}
	}

	public static class NativeImageBufferReading
	{
		/// <summary>
		/// Reads the region of the image scaled to the given bounds into the buffer (which must
		/// hold the region's pixels); false when the image can't give them.
		/// </summary>
		public static bool ReadImage(this IPixelReader2D reader, Rectangle scaledBounds, Rectangle region, NativeImageBuffer buffer, int t, int z, int c)
		{
			if (buffer == null || !buffer.IsAllocated)
				return false;
			return reader.Read64(scaledBounds, region, buffer.DataPtr, buffer.BufferSize, t, z, c);
		}
	}
}
