/*
 * Reads and writes one sub-block segment of a ZIS file. The segment has a header, a fixed block of
 * at least 256 bytes, then the metadata XML, the pixel data and the attachment bytes in that
 * order. The fixed block holds three size fields and the directory entry. ReadInfoFromStream
 * parses those sizes and computes segmentBaseSize, which every later read, map and metadata update
 * uses to find its area, and EnsureValidInfo makes that parse happen once before first use. The
 * write methods reserve the whole segment, rebuild the directory entry and keep metadataSize,
 * attachmentSize and dataSize, so a later in-place update can reuse the same areas.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32;
using static Zenlelio.Micro.Imaging.Codecs.ZisRawHelpers;

namespace Zenlelio.Micro.Imaging.Codecs
{
    /// <summary>
    /// Subblock segment inside ZIS file.
    /// </summary>
    public class SubBlockSegment : ZisRawSegment
    {
        private const int MinFixedSize = 256; // because of ZisBackupHeader compatibility, we must ensure 256 bytes starting 32 bytes + 16 byte for indexes

        /// <summary>
        /// Byte offsets inside the fixed block that follows the segment header: an int32 metadata
        /// size at 0, an int32 attachment size at 4, an int64 data size at 8, and the serialized
        /// directory entry from 16 on.
        /// </summary>
        private const int IndexMetadataSize = 0;
        private const int IndexAttachmentSize = 4;
        private const int IndexDataSize = 8;
        private const int IndexDirectoryEntry = 16;

        /// <summary>
        /// Used both when encoding pixels in WriteSubBlockToStream and when decoding them in
        /// ReadSubBlockPixelsFromStream.
        /// </summary>
        private readonly BackgroundDispatcherTaskScheduler encodingTaskScheduler;
        /// <summary>
        /// Null until it is assigned, read from a stream or first requested through DirectoryEntry,
        /// which then creates an empty DV entry.
        /// </summary>
        private SubBlockDirectoryEntryBase directoryEntry;
        /// <summary>
        /// Set by ReadInfoFromStream and by EnsureValidInfo, and never cleared, so the size fields
        /// and segmentBaseSize are parsed at most once per instance.
        /// </summary>
        private bool isInfoValid;
        private int metadataSize;
        private int attachmentSize;
        private long dataSize;
        /// <summary>
        /// Length of the fixed block, 16 plus the directory entry size plus zero padding, never
        /// less than MinFixedSize; metadata starts at FilePosition + 32 + segmentBaseSize.
        /// </summary>
        private int segmentBaseSize;
        /// <summary>
        /// Raw text from the last ReadSubBlockMetadataFromStream, or the placeholder that method
        /// sets when the stored bytes do not look like XML; null before any read.
        /// </summary>
        private string metadataXml;

        /// <summary>
        /// Default constructor
        /// </summary>
        public SubBlockSegment() : this(BackgroundDispatcherTaskScheduler.Default)
        {
        }

        /// <summary>
        /// Constructor taking task scheduler for encoding.
        /// </summary>
        /// <param name="encodingTaskScheduler"></param>
        public SubBlockSegment([DisallowNull] BackgroundDispatcherTaskScheduler encodingTaskScheduler) : base(SegmentType.SubBlock)
        {
            // Rejects null at run time as well, because the attribute only guides nullable
            // analysis and a null scheduler would fail later inside the encoder or decoder.
            if (encodingTaskScheduler == null)
            {
                throw new ArgumentNullException(nameof(encodingTaskScheduler));
            }

            this.encodingTaskScheduler = encodingTaskScheduler;
        }

        /// <summary>
        /// Metadata size in bytes.
        /// </summary>
        public int MetadataSize => metadataSize;

        /// <summary>
        /// Retrieves raw metadata as ANSI xml text.
        /// </summary>
        public string MetadataXml => metadataXml;

        /// <summary>
        /// Retrieves metadata as formatted xml text.
        /// </summary>
        public string FormattedMetadataXml => XmlDomHelper.GetFormattedXml(metadataXml);

        /// <summary>
        /// Attachment size in bytes.
        /// </summary>
        public int AttachmentSize => attachmentSize;

        /// <summary>
        /// Data size in byte.
        /// </summary>
        public long DataSize => dataSize;

        /// <summary>
        /// Gets or sets the directory entry.
        /// </summary>
        public SubBlockDirectoryEntryBase DirectoryEntry
        {
            get
            {
                // Lazy default, so callers such as Initialize always get an entry object;
                // Compression reads the field directly and does not trigger this.
                if (directoryEntry == null)
                {
                    directoryEntry = new SubBlockDirectoryEntryDV();
                }

                return directoryEntry;
            }
            set
            {
                directoryEntry = value;
            }
        }

        ///<summary>
        /// Gets or sets the compression.
        /// </summary>
        ///<value>
        /// The compression.
        /// </value>
        public ZisRawCompression Compression
        {
            // Reads the field rather than the property, so an entry must already exist from
            // Initialize, a read, a write or the DirectoryEntry getter; otherwise the access fails
            // with a null reference.
            get { return directoryEntry.Compression; }
            set { directoryEntry.Compression = value; }
        }

        /// <summary>
        /// Initializes the specified sub block.
        /// </summary>
        /// <param name="subBlock">The sub block.</param>
        public void Initialize(ImageSubBlock subBlock)
        {
            // Goes through the property, so a missing entry is created as a DV entry before it is
            // filled from the sub-block.
            DirectoryEntry.Initialize(subBlock);
        }

        /// <summary>
        /// Reads type and size and the segment header.
        /// </summary>
        /// <param name="stream">Input stream.</param>
        public void ReadInfoFromStream(Stream stream)
        {
            // Expects the stream positioned at FilePosition, as EnsureValidInfo arranges, and
            // leaves it after the header.
            ReadHeader(stream);

            // 512 bytes always covers the 16 size bytes plus the largest directory entry parsed
            // here, even though the fixed block can be only 256 bytes; later reads never rely on
            // the resulting stream position.
            byte[] buffer = new byte[512];

            // read basic information
            ReadFully(stream, buffer, buffer.Length);
            metadataSize = BitConverter.ToInt32(buffer, IndexMetadataSize);
            attachmentSize = BitConverter.ToInt32(buffer, IndexAttachmentSize);
            dataSize = BitConverter.ToInt64(buffer, IndexDataSize);

            // Kept so that, for the legacy layout handled below, an entry set before the read is
            // preferred over the one parsed from the buffer.
            var oldDirectoryEntry = directoryEntry;
            directoryEntry = SubBlockDirectoryEntryBase.Create(buffer, IndexDirectoryEntry);
            // Falls back to an empty DV entry when the buffer does not yield a known entry, so
            // GetBinarySize below always has an object.
            if (directoryEntry == null)
            {
                directoryEntry = new SubBlockDirectoryEntryDV();
            }

            int directoryEntrySize = directoryEntry.GetBinarySize();

            // Previous versions didn't align the segment size to a multiple of 32 bytes. The corrected segment size is stored in the PixelType member.
            // Therefore the value in PixelType is the segment size after saving, otherwise 0
            if ((IndexDirectoryEntry + directoryEntrySize) > MinFixedSize && directoryEntry is SubBlockDirectoryEntryDV dv && dv.DimensionEntries.Count() > 11 && dv.DimensionEntries.ElementAt(11).Dimension == 0)
            {
                // Same as setting the size to 240; e.g. a parsed size of 272 becomes 240, so
                // segmentBaseSize becomes 256 and the metadata offset matches the legacy layout.
                directoryEntrySize -= directoryEntrySize - 240; // DimensionEntry's 11 & 12 hold only the Start & Stop values

                if (oldDirectoryEntry is not null)
                {
                    directoryEntry = oldDirectoryEntry;
                }
            }

            // Pads the fixed block up to 256 bytes; e.g. an entry of 200 bytes gives fill 40 and
            // segmentBaseSize 256, while an entry of 272 bytes gives fill 0 and segmentBaseSize
            // 288.
            int fill = Math.Max(MinFixedSize - directoryEntrySize - IndexDirectoryEntry, 0);
            segmentBaseSize = IndexDirectoryEntry + directoryEntrySize + fill;

            // mantis 13635, x,y=0 kills whole imagedata if nothing is written into the file
            if (dataSize == 0)
            {
                // With no pixel bytes stored, the stored sizes of a DE entry are reset to zero so
                // the entry claims no pixels.
                if (directoryEntry is SubBlockDirectoryEntryDE entryDE)
                {
                    entryDE.SizeXStored = 0;
                    entryDE.SizeYStored = 0;
                }
            }

            isInfoValid = true;
        }

        /// <summary>
        /// Writes the sub block data to stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="bounds">The logical bounds.</param>
        /// <param name="pixelBounds">The pixel bounds.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="compression">Data compression method.</param>
        /// <param name="metadata">The metadata.</param>
        /// <param name="dataFileOffset">The data file offset.</param>
        /// <param name="data">The data.</param>
        /// <param name="dataSize">Size of the data.</param>
        /// <param name="attachmentFileOffset">The attachment file offset.</param>
        /// <param name="attachments">The attachments.</param>
        /// <param name="attachmentSize">Size of the attachments.</param>
        public unsafe void WriteSubBlockDataToStream(Stream stream, SubsetBounds bounds, SubsetBounds pixelBounds,
            PixelType pixelType, ZisRawCompression compression, string metadata, long dataFileOffset, IntPtr data,
            long dataSize, long attachmentFileOffset, nint attachments, int attachmentSize)
        {
            // Stays null when no new metadata text is given, in which case no metadata bytes are
            // written and the existing area is left as it is.
            byte[] metadataBuffer = null;

            int finalMetadataSize = this.metadataSize;

            if (!String.IsNullOrEmpty(metadata))
            {
                metadataBuffer = Encoding.UTF8.GetBytes(metadata);

                finalMetadataSize = metadataBuffer.Length;
                // An existing metadata area has a fixed length in the file, so new text may be
                // shorter and is zero-padded below, but never longer; with no area yet, the new
                // length becomes the area size.
                if (this.metadataSize > 0)
                {
                    if (finalMetadataSize > this.metadataSize)
                    {
                        throw new ArgumentException("MetadataSize exceeds previously used area");
                    }
                }
                else if (this.metadataSize == 0)
                {
                    this.metadataSize = finalMetadataSize;
                }
            }

            // A negative dataSize or attachmentSize means reusing the size already recorded in
            // this instance.
            long finalDataSize = dataSize;
            int finalAttachmentSize = attachmentSize;
            if (finalDataSize < 0)
            {
                finalDataSize = this.DataSize;
            }
            if (finalAttachmentSize < 0)
            {
                finalAttachmentSize = this.AttachmentSize;
            }

            // prepare directory entry
            var de = new SubBlockDirectoryEntryDV();
            // The segment always gets a fresh DV entry built from the bounds, without a pyramid,
            // replacing any entry read before.
            de.Initialize(bounds, pixelBounds, pixelType, PyramidType.None, 0);
            de.Compression = compression;
            directoryEntry = de;
            int dirEntrySize = de.GetBinarySize();

            // 2016-05-09: Increased minimum size to 240 bytes (256 - 16)
            dirEntrySize = Math.Max(dirEntrySize, MinFixedSize - IndexDirectoryEntry);

            // Space is reserved from the recorded area sizes, not from the final ones; e.g. an
            // entry padded to 240, 1000 metadata bytes, no attachment and 65536 data bytes give 16
            // + 240 + 1000 + 0 + 65536 = 66792.
            UsedSize = IndexDirectoryEntry + dirEntrySize + MetadataSize + AttachmentSize + DataSize;
            EnsureStreamStorage(stream, UsedSize);

            WriteHeader(stream);

            byte[] buffer = new byte[IndexDirectoryEntry];
            BinaryWriter wr = new BinaryWriter(new MemoryStream(buffer));
            wr.Seek(IndexMetadataSize, SeekOrigin.Begin);
            // The header stores the recorded area sizes, which the offset checks below treat as
            // the pre-allocated limits.
            wr.Write(metadataSize);
            wr.Seek(IndexAttachmentSize, SeekOrigin.Begin);
            wr.Write(this.attachmentSize);
            wr.Seek(IndexDataSize, SeekOrigin.Begin);
            wr.Write(this.dataSize);
            stream.Write(buffer, 0, buffer.Length);

            // write directory entry
            de.FilePosition = FilePosition;
            de.FilePart = 0;
            byte[] buffer3 = directoryEntry.ToByteArray();
            stream.Write(buffer3, 0, buffer3.Length);

            // fill to fixed length
            int fill = MinFixedSize - (IndexDirectoryEntry + buffer3.Length);
            if (fill > 0)
            {
                byte[] buffer2 = new byte[fill];
                stream.Write(buffer2, 0, fill);
            }

            // Start of the metadata area; the data and attachment offsets below are measured from
            // here.
            long pos = stream.Position;

            // write metadata
            if (finalMetadataSize > 0 && metadataBuffer != null)
            {
                stream.Write(metadataBuffer, 0, finalMetadataSize);
                if (this.metadataSize > finalMetadataSize)
                {
                    stream.Write(new byte[this.metadataSize - finalMetadataSize], 0, this.metadataSize - finalMetadataSize);
                }
            }

            // Partial writes are allowed; e.g. with DataSize 65536, offset 60000 plus 8192 bytes
            // gives 68192 and throws. These checks run after the header and metadata are already
            // written.
            if (dataFileOffset + finalDataSize > this.DataSize)
            {
                throw new ArgumentException("Exceeding pre-allocated data size");
            }
            if (attachmentFileOffset + finalAttachmentSize > this.AttachmentSize)
            {
                throw new ArgumentException("Exceeding pre-allocated attachment size");
            }
            if (finalDataSize > 0)
            {
                // The data area begins after the full metadata area, so the offset is added to pos
                // plus MetadataSize even when no metadata was written in this call.
                stream.Seek(pos + dataFileOffset + MetadataSize, SeekOrigin.Begin);
                // The cast to int limits a single copy to int.MaxValue bytes; data must point at
                // at least finalDataSize readable bytes.
                using (var src = new UnmanagedMemoryStream((byte*)data, (int)finalDataSize))
                {
                    src.CopyTo(stream);
                }
            }
            if (finalAttachmentSize > 0)
            {
                // Attachments follow the whole pre-allocated data area, not the end of the bytes
                // just written.
                stream.Seek(pos + attachmentFileOffset + MetadataSize + DataSize, SeekOrigin.Begin);
                using (var src = new UnmanagedMemoryStream((byte*)attachments, finalAttachmentSize))
                {
                    src.CopyTo(stream);
                }
            }

            // Pads the stream after the last write to the segment alignment.
            EnsureStreamAlignment(stream);
        }

        /// <summary>
        /// Write a subblock to file.
        /// </summary>
        /// <param name="stream">The file stream.</param>
        /// <param name="subBlock">The subblock.</param>
        /// <param name="compression">The compression Method</param>
        /// <param name="alreadyEncoded">If true, do not encode the pixel data.</param>
        /// <param name="quality">The compression quality.</param>
        /// <param name="encoder">Optional. Encoding function.</param>
        public void WriteSubBlockToStream(Stream stream, ImageSubBlock subBlock, ZisRawCompression compression,
            bool alreadyEncoded, int quality, SubBlockEncoder encoder = null)
        {
            // get compressed pixel data stream
            Stream compressedStream = null;
            // -1 marks that no encoded stream exists, so the raw pixel size is used for dataSize
            // below.
            long compressedSize = -1;
            // Encoding is skipped for pre-encoded and uncompressed pixels; in both cases the
            // sub-block writes its own bytes later.
            if (!alreadyEncoded && compression != ZisRawCompression.Uncompressed)
            {
                if (encoder != null)
                {
                    // use provided encoder
                    compressedStream = encoder.Invoke(subBlock, compression, quality);
                }
                else
                {
                    // use as default: encoding using Zenlelio.Micro.Imaging
                    compressedStream = PixelStreamEncoder.GetEncodedStream(subBlock, compression, quality, encodingTaskScheduler);
                }
                // The encoder returns a whole stream, so its Length is the exact number of
                // compressed bytes to reserve.
                compressedSize = compressedStream.Length;
            }

            // get binary metadata
            string metadataXml = subBlock.Metadata.GetUnformattedXmlString("METADATA");
            byte[] metadataBuffer = Encoding.UTF8.GetBytes(metadataXml);
            int actualMetadataSize = metadataBuffer.Length;
            int minMetadataSize = subBlock.MinimumMetadataSize;
            // The metadata area is at least the sub-block's minimum size, so a later edit that
            // grows the text can still fit in place; e.g. minimum 4096 and 1200 actual bytes
            // reserve 4096.
            metadataSize = Math.Max(minMetadataSize, actualMetadataSize);

            // prepare data info
            long finalDataSize = (compressedSize >= 0) ? compressedSize : Math.Max(subBlock.DataSize, subBlock.RequiredMemoryCapacity);
            dataSize = finalDataSize;

            // prepare attachment info
            attachmentSize = subBlock.AttachmentSize;

            // prepare directory entry
            var de = new SubBlockDirectoryEntryDV();
            de.Initialize(subBlock);
            de.Compression = compression;
            directoryEntry = de;
            int dirEntrySize = de.GetBinarySize();

            // 2016-05-09: Increased minimum size to 240 bytes (256 - 16)
            dirEntrySize = Math.Max(dirEntrySize, MinFixedSize - IndexDirectoryEntry);

            // The whole segment is reserved before writing, using the sizes just set on this
            // instance.
            UsedSize = IndexDirectoryEntry + dirEntrySize + MetadataSize + AttachmentSize + DataSize;
            EnsureStreamStorage(stream, UsedSize);

            // Saved so a failed write can rewind the stream, and so the byte counter can measure
            // what was written.
            var originalPosition = stream.Position;

            try
            {
                WriteHeader(stream);

                byte[] buffer = new byte[IndexDirectoryEntry];
                BinaryWriter wr = new BinaryWriter(new MemoryStream(buffer));
                wr.Seek(IndexMetadataSize, SeekOrigin.Begin);
                wr.Write(metadataSize);
                wr.Seek(IndexAttachmentSize, SeekOrigin.Begin);
                wr.Write(attachmentSize);
                wr.Seek(IndexDataSize, SeekOrigin.Begin);
                wr.Write(dataSize);
                stream.Write(buffer, 0, buffer.Length);

                // write directory entry
                de.FilePosition = FilePosition;
                de.FilePart = 0;
                // Serialized after FilePosition and FilePart are set, so those values end up in
                // the stored entry.
                byte[] buffer3 = directoryEntry.ToByteArray();
                stream.Write(buffer3, 0, buffer3.Length);

                // fill to fixed length
                int fill = MinFixedSize - (IndexDirectoryEntry + buffer3.Length);
                if (fill > 0)
                {
                    byte[] buffer2 = new byte[fill];
                    stream.Write(buffer2, 0, fill);
                }

                // write metadata
                if (metadataSize > 0)
                {
                    // Pads a short text with zeros up to the reserved size, so the data offset
                    // FilePosition + 32 + segmentBaseSize + metadataSize holds when read back.
                    if (metadataSize > actualMetadataSize)
                    {
                        byte[] buffer4 = new byte[metadataSize];
                        Buffer.BlockCopy(metadataBuffer, 0, buffer4, 0, actualMetadataSize);
                        stream.Write(buffer4, 0, buffer4.Length);
                    }
                    else
                    {
                        stream.Write(metadataBuffer, 0, actualMetadataSize);
                    }
                }

                // Start of the pixel area; the seek below measures the reserved length from here.
                long pos = stream.Position;

                // write pixel data
                if (dataSize > 0)
                {
                    if (compressedStream != null)
                    {
                        // write encoded bytes from the stream
                        compressedStream.CopyTo(stream);
                        // The encoded stream is closed only when pixels are written; if dataSize
                        // is zero it stays open.
                        compressedStream.Close();
                    }
                    else
                    {
                        // write raw bytes from the subblock
                        subBlock.WritePixelsToStream(stream);
                    }
                    // ensure we could have pad bytes after pixel data
                    if (pos + dataSize != stream.Position)
                    {
                        // When fewer bytes than reserved were written, e.g. 50000 of 65536, the
                        // seek skips to pos + 65536 so the attachment starts where readers look
                        // for it.
                        stream.Seek(pos + dataSize, SeekOrigin.Begin);
                    }
                }

                // write attachment
                if (attachmentSize > 0)
                {
                    // Attachments go straight after the pixel area, matching the offset used by
                    // ReadSubBlockAttachmentsFromStream.
                    subBlock.Attachment.WriteToStream(stream);
                }

                EnsureStreamAlignment(stream);
            }
            catch (Exception)
            {
                // if something goes wrong, restore the original position in the stream
                stream.Seek(originalPosition, SeekOrigin.Begin);

                // Rethrows after rewinding, so the caller sees the failure with the stream back at
                // the segment start.
                throw;
            }
            finally
            {
                if (BytesWrittenCounter != null)
                {
                    // After a failure the stream was rewound first, so this adds zero; after
                    // success it adds the full segment length including padding.
                    BytesWrittenCounter.IncrementBy(stream.Position - originalPosition);
                }
            }
        }

        /// <summary>
        /// Check if the metadata can be updated in the original segment.
        /// </summary>
        /// <param name="subBlock">The subblock.</param>
        /// <param name="metadataXmlBytes">The new metadata byte array.</param>
        /// <returns>If true, the metadata can be update in place.</returns>
        public bool CanUpdateMetadataInPlace(ImageSubBlock subBlock, out byte[] metadataXmlBytes)
        {
            // check metadata size is the same
            string metadataXml = subBlock.Metadata.GetUnformattedXmlString("METADATA");
            // The out bytes are always set, so a caller can pass them on to
            // WriteSubBlockMetadataToStream without encoding again.
            metadataXmlBytes = Encoding.UTF8.GetBytes(metadataXml);

            // In-place update needs the new metadata to be exactly the stored length, because the
            // pixel data starts directly after it.
            if (metadataSize != metadataXmlBytes.Length) return false;

            // check if data size is the same => no new pixel data
            if (dataSize != subBlock.DataSize) return false;

            // check if data size is sufficient => new pixel data
            if (dataSize != Math.Max(dataSize, subBlock.RequiredMemoryCapacity)) return false;

            // check if attachment size is the same
            if (attachmentSize != subBlock.AttachmentSize) return false;

            // Sizes all match, so only the metadata area needs rewriting.
            return true;
        }

        /// <summary>
        /// Write the metadata part of a subblock to file.
        /// </summary>
        /// <param name="stream">The file stream.</param>
        /// <param name="subBlock">The subblock.</param>
        /// <param name="metadataXmlBytes">A byte array containing the metadata.</param>
        public void WriteSubBlockMetadataToStream(Stream stream, ImageSubBlock subBlock,byte[] metadataXmlBytes)
        {
            // Makes sure segmentBaseSize and metadataSize come from the file before they are used
            // to place the write.
            EnsureValidInfo(stream);
            if (subBlock.Metadata != null)
            {
                // Encodes the metadata here when the caller did not pass bytes, e.g. when
                // CanUpdateMetadataInPlace was not called first.
                if(metadataXmlBytes == null || metadataXmlBytes.Length == 0)
                {
                    string metadataXml = subBlock.Metadata.GetUnformattedXmlString("METADATA");
                    metadataXmlBytes = Encoding.UTF8.GetBytes(metadataXml);
                }
                // Start of the metadata area: past FilePosition, the 32 bytes and the fixed block.
                stream.Seek(FilePosition + 32 + segmentBaseSize, SeekOrigin.Begin);
                // Always writes exactly metadataSize bytes, so the array must be at least that
                // long; a shorter one makes Stream.Write throw, while extra bytes are left out.
                stream.Write(metadataXmlBytes, 0, metadataSize);
            }
        }

        /// <summary>
        /// Reads the metadata part of a subblock from file.
        /// </summary>
        /// <param name="stream">The file stream.</param>
        /// <param name="subBlock">The subblock.</param>
        public void ReadSubBlockMetadataFromStream(Stream stream, ImageSubBlock subBlock)
        {
            EnsureValidInfo(stream);
            if (MetadataSize > 0)
            {
               
                // get metadata
                stream.Seek(FilePosition + 32 + segmentBaseSize, SeekOrigin.Begin);

                // Rejects a size field that points past the end of the stream before allocating a
                // buffer of that size.
                if (MetadataSize > stream.Length - stream.Position)
                {
                    throw new InvalidDataException("Subblock metadata size exceeds the available stream data");
                }

                // NOTE: avoid pooling to not produce memory resource leak
                byte[] metadataBuffer = new byte[MetadataSize];
                // Position saved so the counter gets the bytes actually read.
                long pos = stream.Position;
                ReadFully(stream, metadataBuffer, metadataBuffer.Length);
                if (BytesReadCounter != null)
                {
                    BytesReadCounter.IncrementBy(stream.Position - pos);
                }

                metadataXml = StringFromUTF8Bytes(metadataBuffer);
                // Text of five characters or fewer, or text not starting with '<', e.g. an
                // all-zero reserved area, is not parsed; only a placeholder is kept and the
                // sub-block metadata is left untouched.
                if (metadataXml.Length > 5 && metadataXml.StartsWith("<"))
                {
                    subBlock.Metadata.LoadFromXmlString<ImageSubBlockMetadata>(metadataXml);
                }
                else
                {
                    metadataXml = "<METADATA/>";
                }
            }
        }

        /// <summary>
        /// Reads the pixel-data from stream. If bgrCorrect is true, the pixel data are reordered.
        /// </summary>
        /// <param name="stream">Inputstream</param>
        /// <param name="subBlock">SubBlock</param>
        public void ReadSubBlockPixelsFromStream(Stream stream, ImageSubBlock subBlock)
        {
            // Decodes the pixels rather than keeping them encoded.
            ReadSubBlockPixelsFromStream(stream, subBlock, false);
        }
        
        /// <summary>
        /// Maps the pixel area of an uncompressed segment straight from the mapped file into the
        /// sub-block, so no pixel bytes are copied; returns false for compressed data, leaving the
        /// sub-block's pixels unset.
        /// </summary>
        public bool MapSubBlockPixelsInStream(Stream stream, Zenlelio.Micro.Win32.MemoryMappedFile mappedFile, ImageSubBlock subBlock)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            if (mappedFile == null)
            {
                throw new ArgumentNullException(nameof(mappedFile));
            }

            // Loads metadata first when the sub-block has none, which also fills the segment info.
            if (!subBlock.IsMetadataLoaded)
            {
                ReadSubBlockMetadataFromStream(stream,subBlock);
            }

            EnsureValidInfo(stream);

            // ensure uncompressed subblock
            if (Compression != ZisRawCompression.Uncompressed)
            {
                return false;
            }

            if (DataSize > 0)
            {
                // ensure full pixel data is mapped
                long offset = FilePosition + 32 + segmentBaseSize + metadataSize;
                MemoryMappedFileSection section = new(mappedFile, offset, DataSize);
                subBlock.SetData(new BinaryData(section));
            }
            
            // map subblock attachment pixels
            if (this.AttachmentSize > 0 && !subBlock.HasAttachment)
            {
                ReadSubBlockAttachmentsFromStream(stream, subBlock);
            }

            return true;
        }

        /// <summary>
        /// Same mapping using the .NET MemoryMappedFile; unlike the other overload it throws for
        /// compressed data and does not load attachments.
        /// </summary>
        public void MapSubBlockPixelsInStream(Stream stream, System.IO.MemoryMappedFiles.MemoryMappedFile mappedFile, ImageSubBlock subBlock)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            if (mappedFile == null)
            {
                throw new ArgumentNullException(nameof(mappedFile));
            }

            if (!subBlock.IsMetadataLoaded)
            {
                ReadSubBlockMetadataFromStream(stream, subBlock);
            }

            EnsureValidInfo(stream);

            // ensure uncompressed subblock
            if (Compression != ZisRawCompression.Uncompressed)
            {
                throw new NotSupportedException("FileMapping requires uncompressed data");
            }

            if (DataSize > 0)
            {
                // ensure full pixel data is mapped
                long offset = FilePosition + 32 + segmentBaseSize + metadataSize;
                FileMappingMemoryUnit section = new(mappedFile, offset, DataSize);
                subBlock.SetData(new BinaryData(section));
            }
        }


        /// <summary>
        /// Reads the pixel-data from stream. If keepEncoded is true, the pixel data is kept encoded as a memory stream.
        /// </summary>
        /// <param name="stream">Inputstream</param>
        /// <param name="subBlock">SubBlock</param>
        /// <param name="keepEncoded">Keep stream as memory stream.</param>
        public void ReadSubBlockPixelsFromStream(Stream stream, ImageSubBlock subBlock, bool keepEncoded)
        {
            // Each call gets its own lock object, so the lock below excludes nothing else; callers
            // sharing one stream across threads need the overload taking streamSync.
            object syncObj = new object();
            ReadSubBlockPixelsFromStream(stream, subBlock, keepEncoded, syncObj);
        }

        /// <summary>
        /// Reads the pixel-data from stream. If keepEncoded is true, the pixel data is kept encoded as a memory stream.
        /// </summary>
        /// <param name="stream">Inputstream</param>
        /// <param name="subBlock">SubBlock</param>
        /// <param name="keepEncoded">Keep stream as memory stream.</param>
        /// <param name="streamSync">Object used as sync-object for stream access.</param>
        /// <returns></returns>
        public bool ReadSubBlockPixelsFromStream(Stream stream, ImageSubBlock subBlock, bool keepEncoded, object streamSync)
        {
            if (stream == null)
            {
                return false;
            }

            // Timing is created only when pixel-load tracing is on; otherwise the null item is
            // skipped with ?. below.
            TimingSection timingItem = TraceSettings.LoadPixelData ? new TimingSection(this, 1, "ReadSubBlockPixels") : null;

            // preload stream into memory stream to release file lock
            MemoryStream preloadedStream = null;
            long start = 0;
            long end = 0;

            try
            {
                // Only the seek and read happen under the lock; decoding later runs on the
                // in-memory copy, so other readers of the shared stream wait only for the I/O.
                lock (streamSync)
                {
                    // if not yet done, read metadata segment of this subblock.
                    if (!subBlock.IsMetadataLoaded)
                    {
                        ReadSubBlockMetadataFromStream(stream, subBlock);
                    }

                    EnsureValidInfo(stream);

                    if (DataSize > 0)
                    {
                        // Seeks to the pixel area, after the header, the fixed block and the full
                        // metadata area.
                        stream.Seek(FilePosition + 32 + segmentBaseSize + metadataSize, SeekOrigin.Begin);
                        start = stream.Position;

                        // Set compression info.
                        subBlock.OriginalCompressionMethod = ZisRawHelpers.CompressionMethodFromRawCompression(Compression);
                        // Starts out as the stored compression; it is cleared after decoding to
                        // show the pixels are no longer encoded.
                        subBlock.ActualCompressionMethod = subBlock.OriginalCompressionMethod;

                        if (!stream.CanRead)
                        {
                            // Returns false here before any bytes are read; the finally block
                            // still runs.
                            return false;
                        }

                        // decode segment
                        if (!keepEncoded && PixelStreamDecoder.CanDecode(Compression))
                        {
                            // The copy is sized by an int, so sizes over int.MaxValue or past the
                            // stream end are rejected instead of truncated.
                            if (DataSize > int.MaxValue || DataSize > stream.Length - stream.Position)
                            {
                                throw new InvalidDataException("Subblock data size exceeds the available stream data");
                            }

                            preloadedStream = CreateMemoryStream(stream, (int)DataSize);
                        }
                        else
                        {
                            // Kept as stored: either encoding was requested to stay or no decoder
                            // exists for this compression.
                            subBlock.ReadPixelsFromStream(stream, DataSize, false);
                        }
                        // Stream position after the read, used with start for the bytes-read
                        // counter.
                        end = stream.Position;
                    }
                }

                // Decode the stream (if not keepEncoded). The memory stream retains the encoded stream.
                if (preloadedStream != null)
                {
                    PixelStreamDecoder.DecodeStream(preloadedStream, subBlock, Compression, encodingTaskScheduler);
                    // Null means the pixels in the sub-block are now decoded.
                    subBlock.ActualCompressionMethod = null;
                }
                if (DataSize > 0)
                {
                    timingItem?.Stop(); 

                    if (BytesReadCounter != null)
                    {
                        var stopwatch = Stopwatch.StartNew();

                        BytesReadCounter.IncrementBy(end - start);

                        stopwatch.Stop();
                    }
                }

            }
            finally
            {
                // The memory copy is disposed on every path, including a failing decode.
                if (preloadedStream != null)
                {
                    preloadedStream.Dispose();
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the attachment bytes that follow the reserved pixel area into the sub-block.
        /// </summary>
        public void ReadSubBlockAttachmentsFromStream(Stream stream, ImageSubBlock subBlock)
        {
            EnsureValidInfo(stream);

            // get attachments
            stream.Seek(FilePosition + 32 + segmentBaseSize + metadataSize + dataSize, SeekOrigin.Begin);
            if (AttachmentSize > 0)
            {
                long start = stream.Position;
                subBlock.Attachment.ReadFromStream(stream, AttachmentSize);
                if (BytesReadCounter != null)
                {
                    BytesReadCounter.IncrementBy(stream.Position - start);
                }
            }
        }

        /// <summary>
        /// Parses the segment info once, on first use; with a null stream it still marks the info
        /// valid, leaving every size at zero.
        /// </summary>
        private void EnsureValidInfo(Stream stream)
        {
            if (!isInfoValid)
            {
                if (stream != null)
                {
                    // ReadInfoFromStream expects the stream at the segment start, so it is moved
                    // there first.
                    stream.Seek(FilePosition, SeekOrigin.Begin);
                    ReadInfoFromStream(stream);
                }
                isInfoValid = true;
            }
        }
    }
}
