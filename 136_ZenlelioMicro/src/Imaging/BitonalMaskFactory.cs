using System;

namespace Zenlelio.Micro.Imaging
{
	/// <summary>
	/// This class can be used to create instances of "BitonalMask".
	/// </summary>
	public static class BitonalMaskFactory
	{
		/// <summary>
		/// Constant value as expected from "CreateInBitmapRepresentation()".
		/// </summary>
		public const int RepresentionBitmap = 0;


		/// <summary>
		/// Create a bitonal mask in bitmap representation.
		/// </summary>
		public static BitonalMask CreateInBitmapRepresentation(int width, int height)
		{
			return new BitonalMaskImp(width, height);
		}


		/// <summary>
		/// Create a bitonal mask in bitmap representation and with stride.
		/// </summary>
		public static BitonalMask CreateInBitmapRepresentation(int width, int height, int strideMask, byte[] dataBuffer)
		{
			return new BitonalMaskImp(width, height, strideMask, dataBuffer);
		}


		/// <summary>
		/// Create a bitonal mask from an instance of "ChunksOnBinaryData" (if the chunk-data is present, null otherwise).
		/// </summary>
		public static BitonalMask CreateFromChunks(ChunksOnBinaryData chunks)
		{
			ChunksOnBinaryData.ChunkDataInfo info = new ChunksOnBinaryData.ChunkDataInfo();

			// Returns null when the container holds no bitonal mask chunk.
			if (!chunks.TryFindChunk(AttachmentChunkIds.BitonalMask, ref info))
				return null;

			return CreateFromBinaryData(chunks.BinaryData, info.Offset, info.Size);
		}


		/// <summary>
		/// Create a bitonal mask from a chunk of an instance of the class "BinaryData".
		/// </summary>
		public static BitonalMask CreateFromBinaryData(BinaryData bd, int offset, int size)
		{
			// The header is four 32-bit integers: width, height, representation and stride, 16
			// bytes in all.
			if (size < 16)
				throw new ArgumentException(@"The parameter ""size"" is too small.");

			int width = BitConverter.ToInt32(bd.GetBytes(offset + 0, 4), 0);
			int height = BitConverter.ToInt32(bd.GetBytes(offset + 4, 4), 0);
			int representation = BitConverter.ToInt32(bd.GetBytes(offset + 8, 4), 0);

			if (representation != BitonalMaskFactory.RepresentionBitmap)
				throw new NotImplementedException(@"A representation other than ""Bitmap"" is not supported currently.");

			if (width < 0 || height < 0)
				throw new ArgumentException("The width or height of the mask is invalid.");

			int strideMask = BitConverter.ToInt32(bd.GetBytes(offset + 12, 4), 0);
			// Bits are packed eight per byte, so a width of 10 needs at least 2 bytes per row.
			long expectedMinimalStride = ((long)width + 7) / 8;

			if (strideMask < expectedMinimalStride)
				throw new ArgumentException("The stride is too small.");

			// The product is computed in long so that a large stride times height cannot overflow
			// before the size check.
			if ((long)strideMask * height > (long)size - 16)
				throw new ArgumentException(@"The parameter ""size"" is too small for the mask data.");

			byte[] bitoneMask = bd.GetBytes(offset + 16, strideMask * height);

			return new BitonalMaskImp(width, height, strideMask, bitoneMask);
		}
	} //end of class BitonalMaskFactory
} //end of namespace Zenlelio.Micro.Imaging
