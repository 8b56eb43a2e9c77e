/*
 * Reads and writes an attachment directory segment. It holds a header, a 256-byte fixed part whose
 * first four bytes give the entry count, and one 128-byte AttachmentEntryA1 record per entry.
 * Reading turns each record into an AttachmentSegment that carries the record's file position and
 * part, so the attachment can be found later.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;

namespace Zenlelio.Micro.Imaging.Codecs
{
	public class AttachmentDirectorySegment : ZisRawSegment
	{
		private const int FixedPartSize = 256;
		private const int DirectoryEntrySize = 128;
		private const int IndexEntryCount = 0;

		private AttachmentSegmentCollection entries = new AttachmentSegmentCollection();

		public AttachmentDirectorySegment() : base(SegmentType.AttachmentDirectory) { }

		public AttachmentSegmentCollection Entries => entries;

		public void ReadFromStream(Stream stream)
		{
			ReadHeader(stream);

			// An empty segment returns early and leaves the current Entries untouched.
			if (UsedSize == 0)
				return;

			byte[] buffer = new byte[FixedPartSize];

			ZisRawHelpers.ReadFully(stream, buffer, buffer.Length);

			int entryCount = BitConverter.ToInt32(buffer, 0);

			// Each entry needs 128 bytes, so the count may not exceed the bytes left divided by
			// 128; with 1000 bytes left, at most 7 entries pass.
			if (entryCount < 0 || entryCount > (stream.Length - stream.Position) / DirectoryEntrySize)
				throw new InvalidDataException("Invalid Format");

			// Entries go into a new list that replaces the field only at the end, so a read that
			// throws keeps the previous list.
			var entries = new AttachmentSegmentCollection();

			for (int i = 0; i < entryCount; i++)
			{
				var segment = new AttachmentSegment();
				segment.DirectoryEntry.ReadFromStream(stream);
				segment.FilePosition = segment.DirectoryEntry.FilePosition;
				segment.FilePart = segment.DirectoryEntry.FilePart;
				entries.Add(segment);
			}

			this.entries = entries;
		}

		public void WriteToStream(Stream stream)
		{
			// For three entries this asks for 256 + 384 + 10 = 650 bytes before the header is
			// written.
			long allocSize = FixedPartSize + (entries.Count * DirectoryEntrySize) + 10;
			EnsureStreamStorage(stream, allocSize);
			WriteHeader(stream);

			var buffer = new byte[FixedPartSize];
			var bw = new BinaryWriter(new MemoryStream(buffer));

			bw.Seek(0, SeekOrigin.Begin);
			bw.Write(entries.Count);
			stream.Write(buffer, 0, FixedPartSize);

			for (int i = 0; i < entries.Count; i++)
				entries[i].DirectoryEntry.WriteToStream(stream);

			EnsureStreamAlignment(stream);
		}

		public class AttachmentSegmentCollection : Collection<AttachmentSegment>
		{
			public AttachmentSegmentCollection() { }
		}
	}
}
