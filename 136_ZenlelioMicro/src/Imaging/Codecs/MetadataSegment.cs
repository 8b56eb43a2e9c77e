/*
 * Reads and writes a metadata segment. It holds a header, a 256-byte fixed part with the XML byte
 * size at offset 0 and the attachment byte size at offset 4, then the UTF-8 XML and the raw
 * attachment bytes. Writing derives both sizes from Xml and Attachments. Reading takes them from
 * the stream, checks them against the remaining length, and sets Xml or Attachments to null when
 * its size is zero.
 */
using System;
using System.Buffers;
using System.IO;
using System.Text;

namespace Zenlelio.Micro.Imaging.Codecs
{
	public class MetadataSegment : ZisRawSegment
	{
		public const int FixedSize = 256;
		private const int IndexXmlSize = 0;		// int32
		private const int IndexAttachmentSize = 4;	// int32

		private int xmlSize;
		private int attachmentSize;
		private string xml;
		private byte[] attachments;

		public MetadataSegment() : base(SegmentType.Metadata) { }

		public int XmlSize => xmlSize;

		public int AttachmentSize => attachmentSize;

		public byte[] Attachments
		{
			get => attachments;
			set => attachments = value;
		}

		public string Xml
		{
			get => xml;
			set => xml = value;
		}

		public void WriteToStream(Stream stream)
		{
			if (string.IsNullOrEmpty(xml))
				this.xmlSize = 0;
			else
				this.xmlSize = Encoding.UTF8.GetByteCount(xml);

			var sharedArray = ArrayPool<byte>.Shared;
			// Rent may return a larger array than requested, so only the first xmlSize bytes are
			// ever written.
			byte[] xmlBytes = sharedArray.Rent(this.xmlSize);

			try
			{
				if (!string.IsNullOrEmpty(xml))
				{
					int count = Encoding.UTF8.GetBytes(xml, 0, xml.Length, xmlBytes, 0);
				}

				attachmentSize = attachments == null ? 0 : attachments.Length;
				// For 1000 bytes of XML and no attachments, this asks for 256 + 0 + 1000 = 1256
				// bytes.
				long allocSize = FixedSize + AttachmentSize + XmlSize;
				EnsureStreamStorage(stream, allocSize);
				WriteHeader(stream);

				var buffer = sharedArray.Rent(FixedSize);
				Array.Clear(buffer, 0, FixedSize);

				try
				{
					using (var bw = new BinaryWriter(new MemoryStream(buffer)))
					{
						bw.Seek(IndexXmlSize, SeekOrigin.Begin);
						bw.Write(xmlSize);
						bw.Seek(IndexAttachmentSize, SeekOrigin.Begin);
						bw.Write(attachmentSize);
					}

					// The rented buffer is cleared first, so the bytes beyond the two
					// sizes are zero, and all 256 bytes are written.
					stream.Write(buffer, 0, FixedSize);
				}
				finally
				{
					sharedArray.Return(buffer);
				}

				if (XmlSize > 0)
					stream.Write(xmlBytes, 0, xmlSize);
			}
			finally
			{
				sharedArray.Return(xmlBytes);
			}

			if (AttachmentSize > 0)
				stream.Write(attachments, 0, attachments.Length);

			EnsureStreamAlignment(stream);
		}

		public void ReadFromStream(Stream stream)
		{
			ReadHeader(stream);

			var sharedArray = ArrayPool<byte>.Shared;
			var buffer = sharedArray.Rent(FixedSize);

			try
			{
				ZisRawHelpers.ReadFully(stream, buffer, FixedSize);
				xmlSize = BitConverter.ToInt32(buffer, IndexXmlSize);
				attachmentSize = BitConverter.ToInt32(buffer, IndexAttachmentSize);
			}
			finally
			{
				sharedArray.Return(buffer);
			}

			// The sum is taken as long so two large sizes cannot overflow int and slip past the
			// check; negative sizes are rejected too.
			if (xmlSize < 0 || attachmentSize < 0 || (long)xmlSize + attachmentSize > stream.Length - stream.Position)
				throw new InvalidDataException("Invalid Format");

			if (XmlSize > 0)
			{
				var xmlBytes = sharedArray.Rent(XmlSize);

				try
				{
					ZisRawHelpers.ReadFully(stream, xmlBytes, XmlSize);
					// Decoding is limited to XmlSize because the rented array may be longer and
					// hold leftover bytes.
					xml = Encoding.UTF8.GetString(xmlBytes, 0, XmlSize);

					// Only one trailing zero character is dropped; any further ones stay in Xml.
					if (xml.Length > 0 && xml[xml.Length - 1] == '\0')
						xml = xml.Substring(0, xml.Length - 1);
				}
				finally
				{
					ArrayPool<byte>.Shared.Return(xmlBytes);
				}
			}
			else
				xml = null;

			if (AttachmentSize > 0)
			{
				byte[] attachments = new byte[AttachmentSize];
				ZisRawHelpers.ReadFully(stream, attachments, attachments.Length);
				this.attachments = attachments;
			}
			else
				this.attachments = null;
		}
	}
}
