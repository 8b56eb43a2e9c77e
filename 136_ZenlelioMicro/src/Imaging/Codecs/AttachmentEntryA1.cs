/*
 * Holds one 128-byte attachment record and converts it to and from bytes. The record has a 64-bit
 * file position at 12, a 32-bit part at 20, a 16-byte GUID at 24, an 8-byte content type at 40 and
 * an 80-byte name at 48. Text fields are UTF-8: they are cut to the field width on write and read
 * up to the first zero byte.
 */
using System;
using System.IO;
using System.Text;

namespace Zenlelio.Micro.Imaging.Codecs
{
	public class AttachmentEntryA1
	{
		public const int FixedSize = 128;
		private const int IndexFilePosition = 12;		// Int64
		private const int IndexFilePart = 20;			// Int32
		private const int IndexContentGuid = 24;		// Byte[16]
		private const int IndexContentFileType = 40;	// Byte[8]
		private const int IndexName = 48;				// Byte[80]
		private const int MaxNameBytes = 80;
		private const int MaxContentFileTypeBytes = 8;

		private string contentFileType;
		private string name;
		private long filePosition;
		private int filePart;
		private Guid contentGuid;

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

		public string Name
		{
			get => name;
			set => name = value;
		}

		public string ContentFileType
		{
			get => contentFileType;
			set => contentFileType = value;
		}

		public Guid ContentGuid
		{
			get => contentGuid;
			set => contentGuid = value;
		}

		public void ReadFromStream(Stream stream)
		{
			byte[] buffer = new byte[FixedSize];
			ZisRawHelpers.ReadFully(stream, buffer, FixedSize);
			// Bytes 0 to 11 are not inspected on read; only the fixed offsets are decoded.
			FilePosition = BitConverter.ToInt64(buffer, IndexFilePosition);
			FilePart = BitConverter.ToInt32(buffer, IndexFilePart);
			contentFileType = StringFromUTF8Bytes(buffer, IndexContentFileType, MaxContentFileTypeBytes);
			name = StringFromUTF8Bytes(buffer, IndexName, MaxNameBytes);
			byte[] guid = new byte[16];
			Array.Copy(buffer, IndexContentGuid, guid, 0, 16);
			ContentGuid = new Guid(guid);
		}

		public void WriteToStream(Stream stream)
		{
			byte[] buffer = new byte[FixedSize];

			using (var bw = new BinaryWriter(new MemoryStream(buffer)))
			{
				// BinaryWriter writes these ASCII characters as single UTF-8 bytes by default, so
				// the tag fills bytes 0 and 1. Bytes that are never written stay zero because the
				// buffer is freshly allocated.
				bw.Write('A');
				bw.Write('1');
				bw.Seek(IndexFilePosition, SeekOrigin.Begin);
				bw.Write(FilePosition);
				bw.Seek(IndexFilePart, SeekOrigin.Begin);
				bw.Write(FilePart);

				if (!string.IsNullOrEmpty(contentFileType))
				{
					bw.Seek(IndexContentFileType, SeekOrigin.Begin);
					byte[] typeBytes = Encoding.UTF8.GetBytes(contentFileType);
					bw.Write(typeBytes, 0, Math.Min(MaxContentFileTypeBytes, typeBytes.Length));
				}

				// A null or blank name is stored as "Untitled", so the name field is never left
				// empty.
				byte[] nameBytes = Encoding.UTF8.GetBytes(string.IsNullOrWhiteSpace(name) ? "Untitled" : name);
				bw.Seek(IndexName, SeekOrigin.Begin);
				bw.Write(nameBytes, 0, Math.Min(MaxNameBytes, nameBytes.Length));
				bw.Seek(IndexContentGuid, SeekOrigin.Begin);
				bw.Write(contentGuid.ToByteArray());
			}

			stream.Write(buffer, 0, FixedSize);
		}

		private static string StringFromUTF8Bytes(byte[] bytes, int offset, int maxLength)
		{
			int length = 0;

			// The length stops at the first zero byte, the field width or the buffer end,
			// whichever comes first. A name that fills all 80 bytes has no terminator and is read
			// in full.
			for (int i = offset; i < bytes.Length && i < offset + maxLength && bytes[i] != 0; i++)
				length++;

			if (length <= 0)
				return string.Empty;

			byte[] buffer = new byte[length];
			Array.Copy(bytes, offset, buffer, 0, length);
			return Encoding.UTF8.GetString(buffer);
		}
	}
}
