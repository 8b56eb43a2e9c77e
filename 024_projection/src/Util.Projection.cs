using System;
using System.Drawing;
using calnera.browser;
using calnera.browser.image;
using calnera.ImageAbstraction;

namespace projection
{
	internal partial class Util
	{
		/// <summary>
		/// Reads one channel of the zoomed region of a plane into the buffer, which must be sized for
		/// the region. A frame or plane the scope doesn't have reads nothing and returns false.
		/// </summary>
		public static unsafe bool ReadChannelData(DataBuffer* dataBuffer, IImage5D scopeBase, Rectangle zoomedScopeBounds, Rectangle region, int frame, int plane, int channel)
		{
			if (dataBuffer == null || scopeBase == null || frame < 0 || plane < 0 || !checkPlaneFrame(scopeBase, plane, frame))
				return false;
			ScopeBasePtr scope = scopeBase.TryGetScope();
			if (scope.IsNull)
				return false;
			return scope.readChannelData(zoomedScopeBounds, region, dataBuffer->Data, frame, plane, channel);
		}

		/// <summary>
		/// Writes the largest value of the scope's pixel type into the region of one plane.
		/// </summary>
		private static unsafe void FillMaxChannelData(IImage5D scopeBase, Rectangle bounds, int frame, int plane, int channel)
		{
			if (!checkPlaneFrame(scopeBase, plane, frame))
				return;
			DataBuffer* buffer = DataBuffer.Create(bounds.Width, bounds.Height, scopeBase.PixelType);
			try
			{
				long count = (long)bounds.Width * bounds.Height;
				double max = MaxValue(buffer->PixelType);
				for (long i = 0; i < count; i++)
				{
					SetSample(buffer, i, max);
				}
				scopeBase.TryGetScope().writeChannelData(buffer->Data, bounds, frame, plane, channel);
			}
			finally
			{
				DataBuffer.Free(buffer);
			}
		}

		/// <summary>
		/// Projects the source along X: row y of the source is reduced to its maximum (or minimum)
		/// and combined with sample y of row targetRow of the target.
		/// </summary>
		public static unsafe void MinMaxIntensityProjectionX(DataBuffer* source, DataBuffer* target, int targetRow, bool useMinimum)
		{
			long rowStart = (long)targetRow * target->Width;
			int height = Math.Min(source->Height, target->Width);
			for (int y = 0; y < height; y++)
			{
				double value = GetSample(target, rowStart + y);
				long sourceRow = (long)y * source->Width;
				for (int x = 0; x < source->Width; x++)
				{
					value = Combine(value, GetSample(source, sourceRow + x), useMinimum);
				}
				SetSample(target, rowStart + y, value);
			}
		}

		/// <summary>
		/// Projects the source along Y: column x of the source is reduced to its maximum (or minimum)
		/// and combined with sample x of row targetRow of the target.
		/// </summary>
		public static unsafe void MinMaxIntensityProjectionY(DataBuffer* source, DataBuffer* target, int targetRow, bool useMinimum)
		{
			long rowStart = (long)targetRow * target->Width;
			int width = Math.Min(source->Width, target->Width);
			for (int x = 0; x < width; x++)
			{
				double value = GetSample(target, rowStart + x);
				for (int y = 0; y < source->Height; y++)
				{
					value = Combine(value, GetSample(source, (long)y * source->Width + x), useMinimum);
				}
				SetSample(target, rowStart + x, value);
			}
		}

		/// <summary>
		/// Combines two buffers of the same size pixel by pixel, keeping the maximum (or minimum) in
		/// the target.
		/// </summary>
		public static unsafe void MinMaxIntensityProjection(DataBuffer* source, DataBuffer* target, bool useMinimum)
		{
			long count = Math.Min((long)source->Width * source->Height, (long)target->Width * target->Height);
			for (long i = 0; i < count; i++)
			{
				SetSample(target, i, Combine(GetSample(target, i), GetSample(source, i), useMinimum));
			}
		}

		private static double Combine(double a, double b, bool useMinimum)
		{
			return useMinimum ? Math.Min(a, b) : Math.Max(a, b);
		}

		private static double MaxValue(PixelType pixelType)
		{
			switch (pixelType)
			{
				case PixelType.UInt8: return byte.MaxValue;
				case PixelType.UInt16: return ushort.MaxValue;
				case PixelType.UInt32: return uint.MaxValue;
				case PixelType.Float32: return float.MaxValue;
				case PixelType.Float64: return double.MaxValue;
				default: throw new NotSupportedException("No intensity projection for pixel type " + pixelType);
			}
		}

		internal static unsafe double GetSample(DataBuffer* buffer, long index)
		{
			switch (buffer->PixelType)
			{
				case PixelType.UInt8: return ((byte*)buffer->Data)[index];
				case PixelType.UInt16: return ((ushort*)buffer->Data)[index];
				case PixelType.UInt32: return ((uint*)buffer->Data)[index];
				case PixelType.Float32: return ((float*)buffer->Data)[index];
				case PixelType.Float64: return ((double*)buffer->Data)[index];
				default: throw new NotSupportedException("No intensity projection for pixel type " + buffer->PixelType);
			}
		}

		internal static unsafe void SetSample(DataBuffer* buffer, long index, double value)
		{
			switch (buffer->PixelType)
			{
				case PixelType.UInt8: ((byte*)buffer->Data)[index] = (byte)value; break;
				case PixelType.UInt16: ((ushort*)buffer->Data)[index] = (ushort)value; break;
				case PixelType.UInt32: ((uint*)buffer->Data)[index] = (uint)value; break;
				case PixelType.Float32: ((float*)buffer->Data)[index] = (float)value; break;
				case PixelType.Float64: ((double*)buffer->Data)[index] = value; break;
				default: throw new NotSupportedException("No intensity projection for pixel type " + buffer->PixelType);
			}
		}
	}
}
