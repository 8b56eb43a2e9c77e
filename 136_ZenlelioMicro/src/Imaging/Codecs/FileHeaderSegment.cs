/*
 * Reads and writes the file header segment, which both methods place at stream offset 0. After the
 * header comes a 512-byte fixed part with the version, two GUIDs, the file part number, the
 * positions of the sub-block directory, metadata and attachment directory segments, and an
 * update-pending flag. These positions are how the other segments are located. They must be set on
 * this object before WriteToStream for them to be recorded.
 */
using System;
using System.IO;

namespace Zenlelio.Micro.Imaging.Codecs
{
	public class FileHeaderSegment : ZisRawSegment
	{
		// This component holds the data fields in the FileHeader Segment (version 1.0)
		private const int FixedSize = 0x200;
		private const int IndexMajorVersion = 0x00;		// Int32		File version number
		private const int IndexMinorVersion = 0x04;		// Int32		File version number				
		private const int IndexPrimaryFileGuid = 0x10;	// Byte[16]		-guid identifying this files' primary file
		private const int IndexFileGuid = 0x20;			// Byte[16]		-guid identifying this file		
		private const int IndexFilePart = 0x30;			// Int32		-meaning depends on the fileproperties of the primary file		
		private const int IndexDirectoryPosition = 0x34;	// Int64		-file position of the ZISRAW directory segment 	
		private const int IndexMetadataPosition = 0x3C;	// Int64		-file position of the ZISRAWMETADATA segment	
		private const int IndexAttachmentDirectory = 0x48;	// Int64		-file position of the ZISRAWATTDIR segment	
		/// <summary>
		/// The offsets are not in ascending order. Update pending (0x44, 4 bytes) sits between the
		/// metadata position, which ends at 0x44, and the attachment directory position, which
		/// starts at 0x48, so the fields do not overlap.
		/// </summary>
		private const int IndexUpdatePending = 0x44;	// Int32		Boolean: update pending	

		private int majorVersion;
		private int minorVersion;
		private Guid primaryFileGuid;
		private Guid fileGuid;
		private long metadataPosition;
		private long subBlockDirectoryPosition;
		private long attachmentDirectoryPosition;
		private bool updatePending;

		public FileHeaderSegment() : base(SegmentType.FileHeader)
		{
			majorVersion = 1;
			minorVersion = 0;
			// A new header gets a fresh file GUID and uses it as its primary GUID too, so the two
			// are equal until changed.
			fileGuid = Guid.NewGuid();
			primaryFileGuid = fileGuid;
			FilePart = 0;
			metadataPosition = 0;
			subBlockDirectoryPosition = 0;
			attachmentDirectoryPosition = 0;
			// Both sizes equal the 512-byte fixed part that WriteToStream emits after the header.
			UsedSize = FixedSize;
			AllocatedSize = FixedSize;
		}

		public int MajorVersion
		{
			get => majorVersion;
			set => majorVersion = value;
		}

		public int MinorVersion
		{
			get => minorVersion;
			set => minorVersion = value;
		}

		public Guid PrimaryFileGuid
		{
			get => primaryFileGuid;
			set => primaryFileGuid = value;
		}

		/// <summary>
		/// The file GUID has no setter; it comes only from the constructor or from ReadFromStream.
		/// </summary>
		public Guid FileGuid => fileGuid;

		public long SubBlockDirectoryPosition
		{
			get => subBlockDirectoryPosition;
			set => subBlockDirectoryPosition = value;
		}

		public long MetadataPosition
		{
			get => metadataPosition;
			set => metadataPosition = value;
		}

		public long AttachmentDirectoryPosition
		{
			get => attachmentDirectoryPosition;
			set => attachmentDirectoryPosition = value;
		}

		public bool UpdatePending
		{
			get => updatePending;
			set => updatePending = value;
		}

		public void ReadFromStream(Stream stream)
		{
			stream.Seek(0, SeekOrigin.Begin);

			FilePosition = 0;

			ReadHeader(stream);

			// Any other segment type at offset 0 is rejected before the fixed part is read.
			if (this.SegmentType != SegmentType.FileHeader)
				throw new InvalidDataException("Invalid Format");

			byte[] buffer = new byte[FixedSize];
			ZisRawHelpers.ReadFully(stream, buffer, FixedSize);
			majorVersion = BitConverter.ToInt32(buffer, IndexMajorVersion);
			minorVersion = BitConverter.ToInt32(buffer, IndexMinorVersion);
			int guidSize = 16;
			byte[] guid = new byte[guidSize];
			System.Array.Copy(buffer, 0x20, guid, 0, guidSize); // !!! no bug - fileGuid is really at position 0x20, not 0x30 !!! as the spec says.
			fileGuid = new Guid(guid);
			System.Array.Copy(buffer, IndexPrimaryFileGuid, guid, 0, guidSize);
			primaryFileGuid = new Guid(guid);
			FilePart = BitConverter.ToInt32(buffer, IndexFilePart);
			subBlockDirectoryPosition = BitConverter.ToInt64(buffer, IndexDirectoryPosition);
			metadataPosition = BitConverter.ToInt64(buffer, IndexMetadataPosition);
			attachmentDirectoryPosition = BitConverter.ToInt64(buffer, IndexAttachmentDirectory);
			// Any nonzero value counts as pending, while WriteToStream stores true as -1.
			updatePending = BitConverter.ToInt32(buffer, IndexUpdatePending) != 0;
		}

		public void WriteToStream(Stream stream)
		{
			// Seeking to 0 first makes the header overwrite the start of the stream wherever the
			// stream was positioned.
			stream.Seek(0, SeekOrigin.Begin);

			FilePosition = 0;
			WriteHeader(stream);
			byte[] buffer = new byte[FixedSize];
			var bw = new BinaryWriter(new MemoryStream(buffer));
			bw.Seek(IndexMajorVersion, SeekOrigin.Begin);
			bw.Write(majorVersion);
			bw.Seek(IndexMinorVersion, SeekOrigin.Begin);
			bw.Write(minorVersion);
			bw.Seek(IndexPrimaryFileGuid, SeekOrigin.Begin);
			bw.Write(primaryFileGuid.ToByteArray());
			bw.Seek(IndexFileGuid, SeekOrigin.Begin);
			bw.Write(fileGuid.ToByteArray());
			bw.Seek(IndexFilePart, SeekOrigin.Begin);
			bw.Write(FilePart);
			bw.Seek(IndexMetadataPosition, SeekOrigin.Begin);
			bw.Write(metadataPosition);
			bw.Seek(IndexDirectoryPosition, SeekOrigin.Begin);
			bw.Write(subBlockDirectoryPosition);

			bw.Seek(IndexUpdatePending, SeekOrigin.Begin);
			bw.Write(updatePending ? -1 : 0);
			bw.Seek(IndexAttachmentDirectory, SeekOrigin.Begin);
			bw.Write(attachmentDirectoryPosition);
			stream.Write(buffer, 0, buffer.Length);
		}
	}
}
