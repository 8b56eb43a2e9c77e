/*
 * Defines the fields shared by sub-block directory entries and picks the concrete entry type from
 * a two-byte tag.
 */
namespace Zenlelio.Micro.Imaging.Codecs
{
	public abstract class SubBlockDirectoryEntryBase
	{
		private ZisRawCompression compression;	// int32
		private long filePosition;	// int64
		private int filePart;
		private int pixelType;
		private byte pyramidType; // PyramidType
		private long key;

		/// <summary>
		/// Subclasses supply the binary layout, the setup from an ImageSubBlock and the bounds; the
		/// base only stores the common values.
		/// </summary>
		public abstract int GetBinarySize();
		public abstract byte[] ToByteArray();
		public abstract void FromByteArray(byte[] bytes, int offset);
		public abstract void Initialize(ImageSubBlock subBlock);
		public abstract SubsetBounds GetBounds();
		public abstract SubsetBounds GetPixelBounds();

		public long Key
		{
			get => key;
			set => key = value;
		}

		public long FilePosition
		{
			get => filePosition;
			set => filePosition = value;
		}

		public int FilePart
		{
			get => filePart;
			set => filePart = value;
		}

		public ZisRawCompression Compression
		{
			get => compression;
			set => compression = value;
		}

		public PyramidType PyramidType
		{
			get => (PyramidType)this.pyramidType;
			// The pyramid type is held in a byte, so only values from 0 to 255 round-trip
			// unchanged.
			set => this.pyramidType = (byte)value;
		}

		public int PixelType
		{
			get => pixelType;
			set => pixelType = value;
		}

		public static SubBlockDirectoryEntryBase Create(byte[] data, int offset)
		{
			SubBlockDirectoryEntryBase entry = null;

			// Fewer than two bytes from offset, or a tag other than "DV" or "DE", returns null.
			// The subclass parses from the same offset, tag included.
			if (data.Length - offset < 2)
				return null;

			if (data[offset] == 'D' && data[offset + 1] == 'V')
			{
				entry = new SubBlockDirectoryEntryDV();
			}
			else if (data[offset] == 'D' && data[offset + 1] == 'E')
			{
				entry = new SubBlockDirectoryEntryDE();
			}

			if (entry != null)
			{
				entry.FromByteArray(data, offset);
			}

			return entry;
		}
	}
}
