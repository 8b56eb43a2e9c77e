using System;
using System.Runtime.InteropServices;

namespace calnera.ImageAbstraction
{
	/// <summary>
	/// A pixel buffer of width x height x planes x channels samples of one pixel type, either
	/// held natively, held in a managed array, or a view on memory someone else owns.
	/// </summary>
	public partial class ImageBuffer : IDisposable
	{
		private IntPtr m_native;
		private GCHandle m_pin;
		private bool m_ownsNative;
		/// <summary>Allocate gives a managed array (a managed buffer).</summary>
		private bool m_managed;

		protected ImageBuffer(PixelType pixelType, int width, int height, int planes, int channels)
		{
			PixelType = pixelType;
			Width = width;
			Height = height;
			Planes = planes;
			Channels = channels;
			SampleSize = GetSampleSize(pixelType);
		}

		public PixelType PixelType { get; private set; }
		public int Width { get; private set; }
		public int Height { get; private set; }
		public int Planes { get; private set; }
		public int Channels { get; private set; }
		public int SampleSize { get; private set; }

		public long PixelCount => (long)Width * Height * Planes;
		public long SampleCount => PixelCount * Channels;
		public long TotalSampleCount => SampleCount;
		public long BufferSize => SampleCount * SampleSize;

		/// <summary>
		/// The managed array of a managed buffer, else null.
		/// </summary>
		public Array Data { get; private set; }

		public bool IsManaged => Data != null;

		public bool IsAllocated => DataPtr != IntPtr.Zero;

		public IntPtr DataPtr => m_pin.IsAllocated ? m_pin.AddrOfPinnedObject() : m_native;

		public static ImageBuffer CreateNative(PixelType pixelType, int width, int height)
		{
			return CreateNative(pixelType, width, height, 1, 1);
		}

		public static ImageBuffer CreateNative(PixelType pixelType, int width, int height, int planes, int channels)
		{
			var buffer = new ImageBuffer(pixelType, width, height, planes, channels);
			buffer.Allocate();
			return buffer;
		}

		public static ImageBuffer CreateManaged(PixelType pixelType, int width, int height, int planes = 1, int channels = 1)
		{
			var buffer = new ImageBuffer(pixelType, width, height, planes, channels);
			buffer.m_managed = true;
			buffer.Data = CreateArray(pixelType, buffer.SampleCount);
			buffer.m_pin = GCHandle.Alloc(buffer.Data, GCHandleType.Pinned);
			return buffer;
		}

		/// <summary>
		/// A buffer on the given array; the array stays the caller's.
		/// </summary>
		public static ImageBuffer CreateView(PixelType pixelType, Array data, int width, int height, int planes, int channels)
		{
			var buffer = new ImageBuffer(pixelType, width, height, planes, channels);
			buffer.Data = data;
			buffer.m_pin = GCHandle.Alloc(data, GCHandleType.Pinned);
			return buffer;
		}

		/// <summary>
		/// A buffer on native memory; the memory stays the caller's.
		/// </summary>
		public static ImageBuffer CreateView(PixelType pixelType, IntPtr data, int width, int height, int planes, int channels)
		{
			var buffer = new ImageBuffer(pixelType, width, height, planes, channels);
			buffer.m_native = data;
			return buffer;
		}

		public void Allocate()
		{
			if (IsAllocated)
			{
				return;
			}
			if (m_managed)
			{
				Data = CreateArray(PixelType, SampleCount);
				m_pin = GCHandle.Alloc(Data, GCHandleType.Pinned);
				return;
			}
			m_native = Marshal.AllocHGlobal(new IntPtr(BufferSize));
			m_ownsNative = true;
			Clear();
		}

		public unsafe void Clear()
		{
			if (Data != null)
			{
				Array.Clear(Data, 0, Data.Length);
				return;
			}
			byte* p = (byte*)m_native;
			for (long i = 0; i < BufferSize; i++)
			{
				p[i] = 0;
			}
		}

		/// <summary>
		/// Byte offset of the first sample of voxel (x, y, z) in channel c.
		/// </summary>
		public long GetVoxelOffset(int x, int y, int z, int c = 0)
		{
			return ((((long)c * Planes + z) * Height + y) * Width + x) * SampleSize;
		}

		public void Dispose()
		{
			if (m_pin.IsAllocated)
			{
				m_pin.Free();
			}
			if (m_ownsNative && m_native != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(m_native);
			}
			m_native = IntPtr.Zero;
			m_ownsNative = false;
		}

		public static int GetSampleSize(PixelType pixelType)
		{
			switch (pixelType)
			{
				case PixelType.UInt8: return 1;
				case PixelType.UInt16: return 2;
				case PixelType.UInt32:
				case PixelType.Float32: return 4;
				case PixelType.Bgr24: return 3;
				case PixelType.Bgr48: return 6;
				case PixelType.Bgra32: return 4;
				case PixelType.Bgr96Float: return 12;
				case PixelType.Gray64ComplexFloat: return 8;
				case PixelType.Bgr192ComplexFloat: return 24;
				default: throw new NotSupportedException(pixelType.ToString());
			}
		}

		private static Array CreateArray(PixelType pixelType, long count)
		{
			switch (pixelType)
			{
				case PixelType.UInt8: return new byte[count];
				case PixelType.UInt16: return new ushort[count];
				case PixelType.UInt32: return new uint[count];
				case PixelType.Float32: return new float[count];
				default: return new byte[count * GetSampleSize(pixelType)];
			}
		}
	}
}
