/*
 * Reads and writes an attachment segment. It holds a header, a 16-byte block whose first eight
 * bytes give the data length, a 128-byte AttachmentEntryA1 record and 112 zero bytes, then the
 * payload. Writing fills the record from the BinaryData and the segment's own position. Reading
 * loads the fixed part once on demand, then the payload.
 */
using System;
using System.IO;

namespace Zenlelio.Micro.Imaging.Codecs
{
	public class AttachmentSegment : ZisRawSegment
	{
		private const int FixedSize1 = 16;
		private const int DirectorySize = 16;
		private const int MinFixedSize = 256;
		private const int IndexDataSize = 0;
		private const int IndexDirectoryEntry = 16;

		private AttachmentEntryA1 directoryEntry = new AttachmentEntryA1();
		private long dataSize;
		private bool isInfoValid;

		public AttachmentSegment() : base(SegmentType.Attachment) { }

		public AttachmentEntryA1 DirectoryEntry => directoryEntry;

		public long DataSize
		{
			get => dataSize;
			set => dataSize = value;
		}

		public void ReadInfoFromStream(Stream stream)
		{
			ReadHeader(stream);
			byte[] buffer = new byte[16];
			ZisRawHelpers.ReadFully(stream, buffer, buffer.Length);
			dataSize = BitConverter.ToInt64(buffer, 0);
			directoryEntry.ReadFromStream(stream);
		}

		public void WriteDataToStream(Stream stream, BinaryData data)
		{
			// The fixed part is 16 + 128 + 112 = 256 bytes, matching MinFixedSize and the offset
			// ReadDataFromStream skips to reach the payload.
			long allocSize = MinFixedSize + data.Length;
			EnsureStreamStorage(stream, allocSize);
			WriteHeader(stream);
			byte[] buffer = new byte[16];
			var bw = new BinaryWriter(new MemoryStream(buffer));
			bw.Seek(0, SeekOrigin.Begin);
			bw.Write(data.Length);
			stream.Write(buffer, 0, buffer.Length);

			if (!string.IsNullOrEmpty(data.DataFormat))
				directoryEntry.ContentFileType = data.DataFormat;
			directoryEntry.ContentGuid = data.Guid;

			// An empty GUID from the data is replaced by a new one, so each written attachment
			// carries a nonzero GUID.
			if (directoryEntry.ContentGuid == Guid.Empty)
				DirectoryEntry.ContentGuid = Guid.NewGuid();

			directoryEntry.Name = data.Name;
			directoryEntry.FilePosition = FilePosition;
			directoryEntry.FilePart = FilePart;
			directoryEntry.WriteToStream(stream);
			byte[] mem = new byte[112];
			stream.Write(mem, 0, mem.Length);
			data.WriteToStream(stream);
			EnsureStreamAlignment(stream);
		}

		public void ReadDataFromStream(Stream stream, BinaryData data)
		{
			EnsureValidInfo(stream);

			data.DataFormat = DirectoryEntry.ContentFileType;
			data.Guid = DirectoryEntry.ContentGuid;

			if (DataSize > 0)
			{
				stream.Seek(FilePosition + 32 + MinFixedSize, SeekOrigin.Begin);

				// A stored length larger than what remains after the payload offset is rejected
				// before any payload is read.
				if (DataSize > stream.Length - stream.Position)
					throw new InvalidDataException("Invalid Format");

				data.Name = null; // resets the data object, but be sure to keep the name from the directory ;
				data.ReadFromStream(stream, DataSize);
			}

			data.Name = DirectoryEntry.Name; // must be set after !
		}

		private void EnsureValidInfo(Stream stream)
		{
			// The info is read once per instance; later calls reuse the cached DataSize and
			// DirectoryEntry and do not move the stream.
			if (!isInfoValid)
			{
				stream.Seek(FilePosition, SeekOrigin.Begin);
				this.ReadInfoFromStream(stream);
				isInfoValid = true;
			}
		}
	}
}
