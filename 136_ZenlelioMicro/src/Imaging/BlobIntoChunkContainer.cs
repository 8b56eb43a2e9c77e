/*
 * Packs byte payloads into one chunk buffer laid out as a 16-byte GUID, a 4-byte payload length,
 * and the payload starting at offset 20. The mask overloads read a mask's bitmap bytes and stride,
 * check them, and build a five-part payload: width, height, representation, stride and row data.
 * That matches the 16-byte header BitonalMaskFactory.CreateFromBinaryData reads back. Overloads
 * without a MemoryKind use MemoryKind.Heap, and the byte-array overloads all funnel into the
 * offset/length variant.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro.Imaging
{
	public static class BlobIntoChunkContainer
	{
		public static BinaryData PutMaskIntoChunkContainer(BitonalMask mask)
		{
			return BlobIntoChunkContainer.PutMaskIntoChunkContainer(mask, MemoryKind.Heap);
		}


		public static BinaryData PutMaskIntoChunkContainer(BitonalMask mask, MemoryKind memoryKind)
		{
			byte[] data;
			int stride;

			mask.GetAsBitmapRepresentation(out data, out stride);

			return BlobIntoChunkContainer.PutMaskIntoChunkContainer(mask.Width, mask.Height, stride, data, memoryKind);
		}


		public static BinaryData PutMaskIntoChunkContainer(int width, int height, int stride, byte[] data)
		{
			return BlobIntoChunkContainer.PutMaskIntoChunkContainer(width, height, stride, data, MemoryKind.Heap);
		}


		public static BinaryData PutMaskIntoChunkContainer(int width, int height, int stride, byte[] data, MemoryKind memoryKind)
		{
			// Minimum bytes per row, one bit per pixel rounded up; width 10 gives (10+7)/8 = 2, so
			// any stride of 2 or more passes.
			int rowWidthMask = (width + 7) / 8;

			if (stride < rowWidthMask)
				throw new ArgumentException("Invalid stride.");

			// Only height*stride bytes are copied even if the array is longer; width 10, height 3
			// and stride 4 give 12 data bytes, a 28-byte payload and a 48-byte buffer.
			int totalDataSizeMask = height * stride;

			if (data.Length < totalDataSizeMask)
				throw new ArgumentException("Size of data insufficient.");

			return BlobIntoChunkContainer.PutIntoChunkContainer(
				AttachmentChunkIds.BitonalMask,
				new[]
				{
					new ArrayData() { Array = BitConverter.GetBytes(width), Length = 4, Offset = 0 },
					new ArrayData() { Array = BitConverter.GetBytes(height), Length = 4, Offset = 0 },
					new ArrayData() { Array = BitConverter.GetBytes(BitonalMaskFactory.RepresentionBitmap), Length = 4, Offset = 0 },
					new ArrayData() { Array = BitConverter.GetBytes(stride), Length = 4, Offset = 0 },
					new ArrayData() { Array = data, Length = totalDataSizeMask, Offset = 0 }
				},
				memoryKind);
		}


		public static BinaryData PutIntoChunkContainer(Guid guid, byte[] data)
		{
			return BlobIntoChunkContainer.PutIntoChunkContainer(guid, data, MemoryKind.Heap);
		}


		public static BinaryData PutIntoChunkContainer(Guid guid, byte[] data, MemoryKind memoryKind)
		{
			return BlobIntoChunkContainer.PutIntoChunkContainer(guid, data, 0, data.Length, memoryKind);
		}

		public static BinaryData PutIntoChunkContainer(Guid guid, byte[] data, int offset, int length, MemoryKind memoryKind)
		{
			CheckArraySize(data, offset, length);

			// The buffer holds the 20-byte header plus the payload; integers are written with
			// BitConverter, so byte order follows the running machine.
			BinaryData mem = new BinaryData(memoryKind, length + 20);
			mem.Allocate(length + 20);
			mem.Write(0, guid.ToByteArray(), 0, 16);
			mem.Write(16, BitConverter.GetBytes(length), 0, 4);
			mem.Write(20, data, offset, length);

			return mem;
		}


		public static BinaryData PutIntoChunkContainer(Guid guid, IEnumerable<ArrayData> data, MemoryKind memoryKind)
		{
			//Calculate number of bytes:
			int lengthTotal = data.Sum(arrayData => arrayData.Length);

			//Copy data:
			BinaryData mem = new BinaryData(memoryKind, lengthTotal + 20);
			mem.Allocate(lengthTotal + 20);
			mem.Write(0, guid.ToByteArray(), 0, 16);
			mem.Write(16, BitConverter.GetBytes(lengthTotal), 0, 4);

			int posWrite = 0;

			foreach (ArrayData arrayData in data)
			{
				// Each part is checked only when its turn comes, after the header and earlier
				// parts are written; a failing part throws and no buffer is returned. posWrite
				// places parts back to back in enumeration order.
				CheckArraySize(arrayData.Array, arrayData.Offset, arrayData.Length);

				mem.Write(20 + posWrite, arrayData.Array, arrayData.Offset, arrayData.Length);
				posWrite += arrayData.Length;
			}

			return mem;
		}


		/// <summary>
		/// Rejects a range whose end (offset+length) passes the array end; a range ending exactly
		/// at data.Length is allowed.
		/// </summary>
		private static void CheckArraySize(byte[] data, int offset, int length)
		{
			if (offset + length > data.Length)
				throw new ArgumentException("The data-array is too small.");
		}


		public struct ArrayData
		{
			public byte[] Array;
			public int Offset;
			public int Length;
		}
	} //end of class BlobIntoChunkContainer
} //end of namespace Zenlelio.Micro.Imaging
