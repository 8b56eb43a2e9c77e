/*
 * Decodes and encodes one 20-byte dimension entry at a given offset in a byte buffer. The entry
 * holds a dimension code, start, size, start coordinate and stored size, and ZoomFactor is derived
 * from size over stored size.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Zenlelio.Micro.Imaging.Codecs
{
	[DebuggerDisplay("DV {Dimension} {Start} {Size}")]
	public class DimensionEntryDV
	{
		public const int FixedSize = 20;
		private const int IndexDimension = 0;
		private const int IndexStart = 4;
		private const int IndexSize = 8; 
		private const int IndexStartCoordinate = 12; 
		private const int IndexStoredSize = 16; 

		public ImageDimension Dimension { get; set; }

		public int Start { get; set; }

		public int Size { get; set; }

		public double StartCoordinate { get; set; }

		public int StoredSize { get; set; }

		public double ZoomFactor
		{
			get
			{
				if (StoredSize == 0)
					return 1.0;

				// Size 1024 over StoredSize 256 gives 4.0; a zero StoredSize yields 1.0 instead of
				// dividing by zero.
				return (double)Size / (double)StoredSize;
			}
		}

		public static DimensionEntryDV Create(byte[] bytes, int offset)
		{
			var result = new DimensionEntryDV();
			result.Size = BitConverter.ToInt32(bytes, offset + IndexSize);
			result.Start = BitConverter.ToInt32(bytes, offset + IndexStart);
			// The coordinate is kept as a 4-byte float in the buffer, so a double set on
			// StartCoordinate loses precision after a write and read.
			result.StartCoordinate = BitConverter.ToSingle(bytes, offset + IndexStartCoordinate);
			result.StoredSize = BitConverter.ToInt32(bytes, offset + IndexStoredSize);
			result.Dimension = ImageDimensionHelper.FromInt32(BitConverter.ToInt16(bytes, offset + IndexDimension));
			return result;
		}

		public void Write(BinaryWriter bw, int offset)
		{
			// Each field is placed by seeking to its own offset, so the order of the writes does
			// not matter.
			bw.Seek(offset + IndexDimension, SeekOrigin.Begin);
			bw.Write((Byte)ImageDimensionHelper.ToInt32(Dimension));
			bw.Seek(offset + IndexSize, SeekOrigin.Begin);
			bw.Write(Size);
			bw.Seek(offset + IndexStart, SeekOrigin.Begin);
			bw.Write(Start);
			bw.Seek(offset + IndexStoredSize, SeekOrigin.Begin);
			bw.Write(StoredSize);
			bw.Seek(offset + IndexStartCoordinate, SeekOrigin.Begin);
			bw.Write((float)StartCoordinate);
		}
	}
}
