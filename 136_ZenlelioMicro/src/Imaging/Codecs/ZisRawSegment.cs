using System;
using System.IO;

namespace Zenlelio.Micro.Imaging.Codecs
{
    /// <summary>
    /// This is the base class for all segments of a ZisRaw file.
    /// </summary>
    public class ZisRawSegment
    {
        /// <summary>
        /// Every segment starts with a 32-byte header: a 16-byte id, then allocated size at offset
        /// 16 and used size at offset 24, both Int64.
        /// </summary>
        public const int HeaderSize = 32;
        private const int IndexAllocatedSize = 16;      
        private const int IndexUsedSize = 24;

        public static readonly byte[] SegmentIdEmpty = new byte[16];
        public static readonly byte[] SegmentDeletedId = new byte[16] { 68, 69, 76, 69, 84, 69, 68, 0, 0, 0, 0, 0, 0, 0, 0, 0 }; // { 68 = D, 69 = E, 76 = L, 73 = E, 84 = T, 69 = E,  68 = D, 0, .....}
        public static readonly byte[] FileHeaderSegmentId = new byte[16] { 90 /*Z*/, 73/*I*/,  83 /*S*/, 82/*R*/, 65/*A*/, 87/*W*/, 70/*F*/,  73/*I*/, 76/*L*/, 69/*E*/, 0, 0, 0, 0, 0, 0 };
        //{ 90 = Z, 73 = I,  83 = S, 82 = R, 65 = A, 87 = W, 70 = F,  73 = I, 76 = L, 69 = E, 0, .....}
        
        public static readonly byte[] SubBlockSegmentId = new byte[16] { 90, 73,  83, 82, 65, 87, 83,  85, 66, 66, 76, 79, 67, 75, 0, 0 };
        //{ 90 = Z, 73 = I,  83 = S, 82 = R, 65 = A, 87 = W, 83 = S,  85 = U, 66 = B, 66 = B, 76 = L, 79 = O, 67 = C, 75 = K, 0, 0 }
        
        public static readonly byte[] SubBlockSegmentId1 = new byte[16] { 90 /*Z*/, 73/*I*/,  83/*S*/, 82/*R*/, 65/*A*/, 87/*W*/, 83/*S*/,  85/*U*/, 66/*B*/, 76 /*L*/, 79/*O*/, 67/*C*/, 75/*K*/, 0, 0, 0 };
        //{ 90 = Z, 73 = I,  83 = S, 82 = R, 65 = A, 87 = W, 83 = S,  85 = U, 66 = B, 76 = L, 79 = O, 67 = C, 75 = K, 0, 0, 0 }

        public static readonly byte[] MetadataStoreSegmentId = new byte[16] { 90 /*Z*/, 73 /*I*/,  83 /*S*/, 82 /*R*/, 65 /*A*/, 87 /*W*/, 77 /*M*/,  69 /*E*/, 84 /*T*/, 65 /*A*/, 68 /*D*/, 65 /*A*/, 84 /*T*/, 65 /*A*/, 0, 0 };
        //{ 90 = Z, 73 = I,  83 = S, 82 = R, 65 = A, 87 = W, 77 = M,  69 = E, 84 = T, 65 = A, 68 = D, 65 = A, 84 = T, 65 = A, 0, 0 }

        public static readonly byte[] SubBlockDirectorySegmentId = new byte[16] { 90 /*Z*/, 73 /*I*/,  83 /*S*/, 82 /*R*/, 65 /*A*/, 87 /*W*/, 68 /*D*/,  73 /*I*/, 82 /*R*/, 69 /*E*/, 67 /*C*/, 84 /*T*/, 79 /*O*/, 82 /*R*/, 89 /*Y*/, 0 };
        //{ 90 = Z, 73 = I,  83 = S, 82 = R, 65 = A, 87 = W, 68 = D,  73 = I, 82 = R, 69 = E, 67 = C, 84 = T, 79 = O, 82 = R, 89 = Y, 0 }

        public static readonly byte[] AttachmentDirectorySegmentId = new byte[16] { 90 /*Z*/, 73 /*I*/,  83 /*S*/, 82 /*R*/, 65 /*A*/, 87 /*W*/, 65 /*A*/,  84 /*T*/, 84 /*T*/, 68 /*D*/, 73 /*I*/, 82 /*R*/, 0, 0, 0, 0 };
        //{ 90 = Z, 73 = I,  83 = S, 82 = R, 65 = A, 87 = W, 65 = A,  84 = T, 84 = T, 68 = D, 73 = I, 82 = R, 0, 0, 0, 0 }

        public static readonly byte[] AttachmentSegmentId = new byte[16] { 90 /*Z*/, 73 /*I*/,  83 /*S*/, 82 /*R*/, 65 /*A*/, 87 /*W*/, 65 /*A*/,  84 /*T*/, 84 /*T*/, 65 /*A*/, 67 /*C*/, 72 /*H*/, 0, 0, 0, 0 };
        //{ 90 = Z, 73 = I,  83 = S, 82 = R, 65 = A, 87 = W, 65 = A,  84 = T, 84 = T, 65 = A, 67 = C, 72 = H, 0, 0, 0, 0 }

        private byte[] segmentId;
        private long allocatedSize;
        private long minAllocationSize;
        private long usedSize;
        private SegmentType segmentType;
        private long filePosition;
        private int filePart;

        /// <summary>
        /// Creates an empty zero file segment.
        /// </summary>
        public ZisRawSegment()
        {
            segmentId = SegmentIdEmpty;
            segmentType = SegmentType.Unknown;
        }

        /// <summary>
        /// Creates a zero file segment for the specified type.
        /// </summary>
        public ZisRawSegment(SegmentType segmentType)
        {
            this.segmentType = segmentType;
            switch (segmentType)
            {
                case SegmentType.FileHeader:
                    segmentId = FileHeaderSegmentId;
                    break;

                case SegmentType.SubBlockDirectory:
                    segmentId = SubBlockDirectorySegmentId;
                    break;

                case SegmentType.Metadata:
                    segmentId = MetadataStoreSegmentId;
                    break;

                case SegmentType.SubBlock:
                    segmentId = SubBlockSegmentId;
                    break;

                case SegmentType.AttachmentDirectory:
                    segmentId = AttachmentDirectorySegmentId;
                    break;

                case SegmentType.Attachment:
                    segmentId = AttachmentSegmentId;
                    break;

                case SegmentType.Deleted:
                    segmentId = SegmentDeletedId;
                    break;
                default:
                    segmentId = SegmentIdEmpty;
                    break;
            }
        }

        /// <summary>
        /// Returns the currently allocated size in bytes.
        /// </summary>
        public long AllocatedSize
        {
            get { return allocatedSize; }
            protected set { allocatedSize = value; }
        }

        public long MinAllocationSize
        {
            get { return minAllocationSize; }
            set { minAllocationSize = value; }
        }

        /// <summary>
        /// Returns the size in bytes that is used by the actual data.
        /// </summary>
        public long UsedSize
        {
            get
            {
                // A stored used size of 0 means the whole allocation is in use, so the allocated
                // size is reported instead.
                if (usedSize == 0)
                    return AllocatedSize;
                return usedSize;
            }
            protected set { usedSize = value; }
        }

        /// <summary>
        /// Returns the segment id which is always 16 bytes long but may be zero terminated.
        /// </summary>
        public byte[] Id
        {
            get { return segmentId; }
        }

        /// <summary>
        /// Returns the segment type.
        /// </summary>
        public SegmentType SegmentType
        {
            get
            {
                return segmentType;
            }
        }

        /// <summary>
        /// Returns the position within the stream.
        /// </summary>
        public long FilePosition
        {
            get { return filePosition; }
            set { filePosition = value; }
        }

        /// <summary>
        /// The currently used file part.
        /// </summary>
        public int FilePart
        {
            get { return filePart; }
            set { filePart = value; }
        }

        /// <summary>
        /// Reads the header for the current segment.
        /// </summary>
        public void ReadHeader(Stream stream)
        {
            this.filePosition = stream.Position;
            byte[] header = new byte[HeaderSize];
            // A header cut off by the end of the stream leaves trailing zeros in the buffer.
            ZisRawHelpers.ReadFully(stream, header, HeaderSize);
            segmentId = new byte[16];
            Array.Copy(header, 0, segmentId, 0, 16);

            SegmentType type = SegmentType.Unknown;
            if (ArrayEquals(segmentId, FileHeaderSegmentId))
            {
                type = SegmentType.FileHeader;
            }
            else if (ArrayEquals(segmentId, SubBlockSegmentId))
            {
                type = SegmentType.SubBlock;
            }
            else if (ArrayEquals(segmentId, SubBlockSegmentId1))
            {
                type = SegmentType.SubBlock;
            }
            else if (ArrayEquals(segmentId, AttachmentDirectorySegmentId))
            {
                type = SegmentType.AttachmentDirectory;
            }
            else if (ArrayEquals(segmentId, AttachmentSegmentId))
            {
                type = SegmentType.Attachment;
            }
            else if (ArrayEquals(segmentId, MetadataStoreSegmentId))
            {
                type = SegmentType.Metadata;
            }
            else if (ArrayEquals(segmentId, SegmentDeletedId))
            {
                type = SegmentType.Deleted;
            }
            else if (ArrayEquals(segmentId, SubBlockDirectorySegmentId))
            {
                type = SegmentType.SubBlockDirectory;
            }
            else
            {
                type = SegmentType.Unknown;
            }
            // Sizes are read with BitConverter, which follows the platform byte order, matching
            // BinaryWriter on little-endian machines.
            allocatedSize = BitConverter.ToInt64(header, 16);
            usedSize = BitConverter.ToInt64(header, 24);
            segmentType = type;
        }

        /// <summary>
        /// Writes the segment at the current stream position.
        /// </summary>
        public void WriteHeader(Stream stream)
        {
            // Position 0 is treated as unset, so a segment is never repositioned to the start of
            // the stream; the header is then written at the current position.
            if (filePosition != 0 /*This check is important because some stream don't support seeking, but have current position 0*/)
                stream.Seek(filePosition, SeekOrigin.Begin);
            else
                filePosition = stream.Position;

            byte[] header = new byte[HeaderSize];

            var memoryWriter = new BinaryWriter(new MemoryStream(header));
            memoryWriter.Seek(0, SeekOrigin.Begin);
            memoryWriter.Write(this.Id);
            memoryWriter.Seek(IndexAllocatedSize, SeekOrigin.Begin);
            memoryWriter.Write(allocatedSize);
            memoryWriter.Seek(IndexUsedSize, SeekOrigin.Begin);
            memoryWriter.Write(usedSize);

            stream.Write(header, 0, HeaderSize);
        }

        protected void EnsureStreamStorage(Stream stream, long usedSize)
        {
            if (filePosition != 0)
            {
                stream.Seek(filePosition, SeekOrigin.Begin);
                // An unsized segment at a known position reloads its header from disk, if more
                // than 32 bytes remain, so an existing allocation is reused rather than
                // duplicated.
                if (AllocatedSize == 0 && stream.Length - FilePosition > 32)
                {
                    ReadHeader(stream);
                    stream.Seek(filePosition, SeekOrigin.Begin);
                }
            }
            long newAllocationSize = Math.Max(MinAllocationSize, usedSize);
            // Rounds up to a 32-byte multiple, e.g. 100 becomes 128.
            newAllocationSize = ((newAllocationSize + 31) / 32) * 32;
            // A segment without an allocation is always appended at the end of the stream.
            if (AllocatedSize == 0)
            {
                stream.Seek(0, SeekOrigin.End);
                AllocatedSize = newAllocationSize;
            }
            else
            {
                if (Math.Max(newAllocationSize, usedSize) > AllocatedSize)
                {
                    // Outgrown space is marked deleted at the old position and the segment moves
                    // to the end of the stream.
                    DeletedSegment delSeg = new DeletedSegment();
                    delSeg.AllocatedSize = AllocatedSize;
                    delSeg.WriteToStream(stream);
                    long newSize = newAllocationSize; 
                    // newSize equals newAllocationSize here, so the new allocation is twice the
                    // requested size rounded to 32, e.g. 200 becomes 416, leaving room to grow.
                    newAllocationSize = ((newSize + newAllocationSize + 31) / 32) * 32;

                    stream.Seek(0, SeekOrigin.End);
                    this.AllocatedSize = newAllocationSize;
                }
            }

            // FilePosition now points where the header will be written, the old spot or the end of
            // stream.
            FilePosition = stream.Position;
            UsedSize = usedSize;
        }

        protected void EnsureStreamAlignment(Stream stream)
        {
           
            // Remaining bytes up to the end of header plus allocation; nothing is done when the
            // stream is already at or past that point.
            long difference = HeaderSize + FilePosition + AllocatedSize - stream.Position;
            if (difference <= 0)
                return; 
            // Gaps under 32 bytes are zero-filled with an explicit write; larger gaps extend the
            // length instead.
            if (difference < 32)
            {
                byte[] data = new byte[difference];
                stream.Write(data, 0, data.Length);
            }
            else
            {
                // pre-allocate the file to the needed size
              if (stream.Position + difference > stream.Length)
                    stream.SetLength(stream.Position + difference);
            }
        }

        private static bool ArrayEquals(byte[] array1, byte[] array2)
        {
            // Compares only the length of array1; callers pass 16-byte ids on both sides.
            for (int i = 0; i < array1.Length; i++)
            {
                if (array1[i] != array2[i])
                    return false;
            }
            return true;
        }
    }
}
