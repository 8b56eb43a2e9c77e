#pragma warning disable S907 // "goto" statement should not be used
#pragma warning disable S4143 // Collection elements should not be replaced unconditionally
#pragma warning disable S1117 // Local variables should not shadow class fields
#pragma warning disable S4457 // Parameter validation in "async" methods should be wrapped
#pragma warning disable CA1063 // Maak de implementatie van Dispose correct
using System;
using System.Collections.ObjectModel;
using System.IO;

namespace Zenlelio.Micro.Imaging.Codecs
{
    /// <summary>
    /// Represents the sub block directory segment from a ZIS file.
    /// </summary>
    public class SubBlockDirectorySegment : ZisRawSegment
    {
        /// <summary>
        /// The segment body starts with a 128-byte fixed part holding the entry count at offset 0.
        /// Entries follow from offset 128.
        /// </summary>
        private const int FixedPartSize = 128;
        private const int IndexEntryCount = 0;
        private const int IndexDirectoryEntry = 128;

        private SubBlockSegmentCollection entries;
        /// <summary>
        /// Bookkeeping for incremental writes: how many entries are already on disk and how many
        /// entry bytes they use. Only a full WriteToStream or an incremental write updates them.
        /// </summary>
        private int nextSubBlockIndexToWrite;
        private int lastUsedSizeForEntries;
        /// <summary>
        /// Offset within the segment where the previous read stopped. A later read of the same
        /// segment resumes there instead of re-reading known entries.
        /// </summary>
        private int lastOffsetInSegmentForIncrementalReopen = 0;

        /// <summary>
        /// Constructs a new segment
        /// </summary>
        public SubBlockDirectorySegment()
          : base(SegmentType.SubBlockDirectory)
        { }

        /// <summary>
        /// Gets the entries.
        /// </summary>
        public SubBlockSegmentCollection Entries
        {
            get
            {
                if(entries == null)
                {
                    entries = new SubBlockSegmentCollection();
                }

                return entries;
            }
        }

        /// <summary>
        /// Initializes a segment with the sub block collection.
        /// </summary>
        /// <param name="subBlocks"></param>
        public void Initialize(ImageSubBlockCollection subBlocks)
        {
            int count = subBlocks.Count;
            SubBlockSegmentCollection segments = new SubBlockSegmentCollection();
            for(int i = 0; i < count; i++)
            {
                ImageSubBlock subBlock = subBlocks[i];

                SubBlockSegment segment = new SubBlockSegment();
                segment.Initialize(subBlock);

                segments.AddNew(segment);
            }

            // Replaces the whole collection, so any entries read or added earlier are discarded.
            entries = segments;
        }

        /// <summary>
        /// Reads the data from stream.
        /// </summary>
        /// <param name="stream">The stream</param>
        public void ReadFromStream(Stream stream)
        {
            ReadHeader(stream);

            // A segment with no used size has no fixed part to read, and any existing entries are
            // kept.
            if(UsedSize == 0)
            {
                return;
            }

            byte[] entryData = new byte[FixedPartSize];
            ZisRawHelpers.ReadFully(stream, entryData, FixedPartSize);

            int entryCount = BitConverter.ToInt32(entryData, IndexEntryCount);
            int segmentStart = FixedPartSize;

            int count = entries == null ? 0 : entries.Count;

            // We're told to read 0 sized elements?
            // That can only mean that an image with 0 entries has been written (i.e. an image with sequences), but no Frapmask pertains.
            // In this case entryCount == 0 and count == 0 (Entries == null).
            // This can not happen if count != 0 since all previously collected entries will be correctly read
            // anyway since entryCount == 0 and entryCount != count, which means Entries will be set to null.
            // In any case, we can only have entryCount < count if we are parsing an image with sequences where
            // currently no frames have been written and no Frapmask exists.
            if(entries == null || entryCount < count || lastOffsetInSegmentForIncrementalReopen == 0)
            {
                entries = new SubBlockSegmentCollection();
                count = 0;
            }

            // Incremental reopen: only entries beyond those already held are read. For example, 3
            // known entries ending at 576 and a count now of 5 mean 2 entries are read starting at
            // 576.
            if(count > 0 && lastOffsetInSegmentForIncrementalReopen > 0)
            {
                entryCount -= count;
                segmentStart = lastOffsetInSegmentForIncrementalReopen;
            }

            // The stream sits just after the 128-byte fixed part. This skips ahead to
            // segmentStart, which moves 0 bytes on a full read.
            stream.Seek(segmentStart - FixedPartSize, SeekOrigin.Current);
            long sizeToRead = UsedSize - segmentStart;
            // Rejects sizes that are negative, too large for an array, or past the end of the
            // stream, before allocating.
            if(sizeToRead < 0 || sizeToRead > int.MaxValue || sizeToRead > stream.Length - stream.Position)
            {
                throw new InvalidDataException("The sub block directory size does not match the stream.");
            }

            byte[] allEntryData = new byte[sizeToRead];
            ZisRawHelpers.ReadFully(stream, allEntryData, (int)sizeToRead);

            int startOffset = 0;
            for(int i = 0; i < entryCount; i++)
            {
                SubBlockSegment segment = new SubBlockSegment();

                segment.DirectoryEntry = SubBlockDirectoryEntryBase.Create(allEntryData, startOffset);

                // A null entry ends the read early. The remaining counted entries are not added,
                // and the resume offset stops at the last good entry.
                if(segment.DirectoryEntry == null)
                {
                    break;
                }

                int entrySize = segment.DirectoryEntry.GetBinarySize();

                //advance
                startOffset += entrySize;
                segmentStart += entrySize;

                segment.FilePosition = segment.DirectoryEntry.FilePosition;
                segment.FilePart = segment.DirectoryEntry.FilePart;

                entries.AddNew(segment);
            }
            // Remember where parsing stopped, so that a reopen continues from the next unread
            // entry.
            lastOffsetInSegmentForIncrementalReopen = segmentStart;
        }

        /// <summary>
        /// Writes the data to the stream.
        /// </summary>
        /// <param name="stream">The stream</param>
        public void WriteToStream(Stream stream)
        {
            // Entries differ in size (DV entries grow with their dimension count), so the total is
            // summed before the buffer is allocated.
            long segmentSize = FixedPartSize;
            int entryCount = 0;

            if(entries != null)
            {
                entryCount = entries.Count;
                //determine size first

                foreach(SubBlockSegment segment in entries)
                {
                    SubBlockSegment blockSegment = segment;

                    segmentSize += blockSegment.DirectoryEntry.GetBinarySize();
                }
            }
            byte[] data = new byte[segmentSize];

            BinaryWriter writer = new BinaryWriter(new MemoryStream(data));

            writer.Seek(IndexEntryCount, SeekOrigin.Begin);
            writer.Write(entryCount);

            writer.Seek(IndexDirectoryEntry, SeekOrigin.Begin);

            if(entries != null && entries.Count > 0)
            {
                foreach(SubBlockSegment segment in entries)
                {
                    SubBlockSegment blockSegment = segment;

                    byte[] entryData = blockSegment.DirectoryEntry.ToByteArray();

                    writer.Write(entryData);
                }

                // Records what is now on disk, so that IncrementalWriteToStream appends only
                // entries added after this point.
                nextSubBlockIndexToWrite = entries.Count;
                lastUsedSizeForEntries = (int)segmentSize - FixedPartSize;
            }

            // Makes sure the stream can hold the segment before the header is written.
            // IncrementalWriteToStream compares FilePosition across this call.
            EnsureStreamStorage(stream, segmentSize);
            long startPos = stream.Position;

            WriteHeader(stream);
            stream.Write(data, 0, (int)segmentSize);

            EnsureStreamAlignment(stream);

            if(ZisRawHelpers.BytesWrittenCounter != null)
            {
                ZisRawHelpers.BytesWrittenCounter.IncrementBy(stream.Position - startPos);
            }
        }

        public void IncrementalWriteToStream(Stream stream)
        {
            // Snapshots of the fields. If WriteToStream runs below, the fields are recomputed
            // there and these copies are discarded.
            int nextSubBlockIndexToWrite = this.nextSubBlockIndexToWrite;
            int lastUsedSizeForEntries = this.lastUsedSizeForEntries;

            int additionalEntrySize = 0;
            int entryCount = 0;

            if(entries != null)
            {
                entryCount = entries.Count;
                //determine size first
                for(int index = nextSubBlockIndexToWrite; index < entryCount; ++index)
                {
                    SubBlockSegment segment = entries[index];

                    additionalEntrySize += segment.DirectoryEntry.GetBinarySize();
                }
            }
            long writePos = FilePosition;
            // The segment size covers the fixed part, the entries already written and the new
            // ones. For example, 128 + 384 + 192 = 704.
            int segmentSize = FixedPartSize + lastUsedSizeForEntries + additionalEntrySize;

            //make sure the stream is big enough to hold the complete segment data
            EnsureStreamStorage(stream, segmentSize);

            //when the file position changes, then the complete segment has to be written again
            if(FilePosition != writePos)
            {
                WriteToStream(stream);
                return;
            }

            // The fixed part is rewritten with only the updated count; the rest of its bytes are
            // zero.
            byte[] headerData = new byte[FixedPartSize];

            BinaryWriter writer = new BinaryWriter(new MemoryStream(headerData));

            writer.Seek(IndexEntryCount, SeekOrigin.Begin);
            writer.Write(entryCount);

            byte[] entryData = new byte[additionalEntrySize];
            writer = new BinaryWriter(new MemoryStream(entryData));

            if(entries != null && entries.Count > 0)
            {
                for(int entrry = nextSubBlockIndexToWrite; entrry < entryCount; ++entrry)
                {
                    SubBlockSegment segment = entries[entrry];

                    byte[] blockData = segment.DirectoryEntry.ToByteArray();

                    writer.Write(blockData);
                }
            }

            long startPos = stream.Position;

            WriteHeader(stream);
            stream.Write(headerData, 0, FixedPartSize);

            // Skips over the entry bytes already on disk, so only the new entries are written
            // after them.
            stream.Seek(lastUsedSizeForEntries, SeekOrigin.Current);
            stream.Write(entryData, 0, additionalEntrySize);

            EnsureStreamAlignment(stream);

            this.lastUsedSizeForEntries += additionalEntrySize;
            // The next incremental call starts after the entries written here.
            this.nextSubBlockIndexToWrite = entryCount;

            if(ZisRawHelpers.BytesWrittenCounter != null)
            {
                ZisRawHelpers.BytesWrittenCounter.IncrementBy(stream.Position - startPos);
            }
        }

        /// <summary>
        /// Wrapper around the internal entries.
        /// </summary>
        public class SubBlockSegmentCollection : KeyedCollection<SubBlockSegment, SubBlockSegment>
        {
            internal void AddNew(SubBlockSegment segment)
            {
                Add(segment);
            }

            internal void AddIfNecessary(SubBlockSegment segment)
            {
                if(!Contains(segment))
                {
                    Add(segment);
                }
            }

            protected override SubBlockSegment GetKeyForItem(SubBlockSegment item)
            {
                return item;
            }
        }
    }
}
