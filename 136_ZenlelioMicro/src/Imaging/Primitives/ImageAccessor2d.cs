/*
 * Gives byte-level access to a 2D image buffer through the owner's ISupportsUnsafeAccess. Each
 * method acquires the raw pointer, works on it, and releases it in a finally block if a pointer
 * was obtained. DoMemoryOperation hands the buffer to a callback in chunks, and Fill, ReadPixels
 * and WritePixels are built on it. GetPixels copies the whole buffer, and
 * DoUnsafeOperationOnDataLines builds one pointer for each row.
 */
using System;
using System.Linq;
using System.Windows;
using Zenlelio.Micro.Win32;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Imaging.Primitives
{
	public class ImageAccessor2d
	{
		/// <summary>
		/// The byte budget for each Fill chunk, before it is rounded to whole rows.
		/// </summary>
		const int MaxChunkSize = 10000;

		IImage2d owner;
		ISupportsUnsafeAccess ownerUnsafe;

		internal ImageAccessor2d(IImage2d owner, ISupportsUnsafeAccess ownerUnsafe)
		{
			this.owner = owner;
			this.ownerUnsafe = ownerUnsafe;
		}

		public IImage2d Owner
		{
			get { return owner; }
		}

		public unsafe bool DoMemoryOperation(MemoryOperation op, object parameter, long offset, long count, int chunkSize, MemoryAccessFlags accessFlags)
		{
			bool haveData = false;

			byte* ptr = null;

			try
			{
				ownerUnsafe.AcquirePointer(ref ptr);
				long bufferOffset = offset;

				// Steps by the full chunkSize each time; example: count 25000, chunk 10000 and a
				// 25000-byte buffer give chunks of 10000, 10000 and 5000.
				while (count > 0)
				{
					int bufferSize = chunkSize < count ? chunkSize : (int)count;
					// Clipped to the bytes left in the buffer, so a chunk past the end gets a size
					// of zero or less and the callback is skipped.
					bufferSize = Math.Min(bufferSize, (int)((long)ownerUnsafe.ByteLength - bufferOffset));

					if (bufferSize > 0)
					{
						op((object)parameter, new IntPtr(ptr + bufferOffset), bufferSize);
						haveData = true;
					}

					bufferOffset += chunkSize;
					count -= chunkSize;
				}
			}
			finally
			{
				if (ptr != null)
					ownerUnsafe.ReleasePointer();
			}

			// True only if the callback ran at least once.
			return haveData;
		}

		public unsafe byte[] GetPixels()
		{
			byte[] pixels = new byte[ownerUnsafe.ByteLength];
			byte* ptr = null;

			try
			{
				ownerUnsafe.AcquirePointer(ref ptr);

				if (ptr != null)
					CopyPrimitives.Copy((IntPtr)ptr, pixels, 0, pixels.Length);
			}
			finally
			{
				if (ptr != null)
					ownerUnsafe.ReleasePointer();
			}

			return pixels;
		}

		public unsafe void DoUnsafeOperationOnDataLines(Action<IntPtr[]> action)
		{
			if (action == null)
				throw new ArgumentNullException("action");

			byte* ptr = null;

			try
			{
				ownerUnsafe.AcquirePointer(ref ptr);

				if (ptr != null)
				{
					int stride = owner.Stride;

					// The row count is the buffer length divided by the stride, so a partial
					// trailing row is left out.
					int dataSlices = (int)((long)ownerUnsafe.ByteLength / stride);
					var dataLines = new IntPtr[dataSlices];

					for (int i = 0; i < dataSlices; ++i)
						dataLines[i] = (IntPtr)ptr + i * stride;

					action(dataLines);
				}
			}
			finally
			{
				if (ptr != null)
					ownerUnsafe.ReleasePointer();
			}
		}

		public void Fill(float red, float green, float blue)
		{
			long byteLength = (long)ownerUnsafe.ByteLength;
			int stride = owner.Stride;
			// Chunks hold whole rows: a stride of 3000 gives 3 rows, or 9000 bytes; a stride of
			// 20000 still gives 1 row of 20000; a stride of zero or less falls back to 10000
			// bytes.
			int chunkSize = stride > 0 ? Math.Max(1, MaxChunkSize / stride) * stride : MaxChunkSize;

			this.DoMemoryOperation(new MemoryOperation(delegate(object parameter, IntPtr buffer, int bufferSize)
			{
				PixelConverter.Fill(buffer, bufferSize, owner.PixelType, red, green, blue);
			}), 0, 0, byteLength, chunkSize, MemoryAccessFlags.Write);
		}

		public void ReadPixels(Array pixels)
		{
			// The length is capped at int.MaxValue and used as the chunk size, so the callback
			// runs at most once for the whole buffer.
			int byteLength = (int)ownerUnsafe.ByteLength;

			if (ownerUnsafe.ByteLength > int.MaxValue)
				byteLength = int.MaxValue;

			this.DoMemoryOperation(new MemoryOperation(delegate(object parameter, IntPtr buffer, int bufferSize)
			{
				ArrayHelper.DoPinnedOperation(pixels, 0, delegate(object unused, IntPtr arrayBuffer, int arrayBufferSize)
				{
					// Copies bufferSize bytes from the image buffer into the pinned array,
					// starting at its index 0.
					CopyPrimitives.Copy(buffer, arrayBuffer, arrayBufferSize);
				}, null, bufferSize);
			}), 0, 0, byteLength, byteLength, MemoryAccessFlags.Read);
		}

		public void WritePixels(Array pixels)
		{
			int byteLength = (int)ownerUnsafe.ByteLength;

			if (ownerUnsafe.ByteLength > int.MaxValue)
				byteLength = int.MaxValue;

			this.DoMemoryOperation(new MemoryOperation(delegate(object parameter, IntPtr buffer, int bufferSize)
			{
				ArrayHelper.DoPinnedOperation(pixels, 0, delegate(object unused, IntPtr arrayBuffer, int arrayBufferSize)
				{
					// The copy runs the other way, from the pinned array into the image buffer.
					CopyPrimitives.Copy(arrayBuffer, buffer, arrayBufferSize);
				}, null, bufferSize);
			}), 0, 0, byteLength, byteLength, MemoryAccessFlags.Write);
		}
	}
}
