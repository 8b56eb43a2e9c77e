/*
 * Holds one sub-block directory entry in the "DV" binary layout: a 32-byte fixed header (marker,
 * pixel type, file position, file part, compression, pyramid type, dimension count) followed by
 * one fixed-size record per dimension. An entry is filled either from sub-block bounds through
 * Initialize or from bytes through FromByteArray, and both of these replace the dimension list.
 * GetBounds and GetPixelBounds turn that list back into SubsetBounds. ToByteArray and
 * GetBinarySize agree on the length, so a directory reader can step from one entry to the next by
 * that size.
 */
#pragma warning disable S907 // "goto" statement should not be used
#pragma warning disable S4143 // Collection elements should not be replaced unconditionally
#pragma warning disable S1117 // Local variables should not shadow class fields
#pragma warning disable S4457 // Parameter validation in "async" methods should be wrapped
#pragma warning disable CA1063 // Maak de implementatie van Dispose correct
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Zenlelio.Micro.Imaging.Codecs
{
    public class SubBlockDirectoryEntryDV : SubBlockDirectoryEntryBase
    {
        /// <summary>
        /// Size of the header only; dimension records start right after it, at byte 32 of the
        /// entry.
        /// </summary>
        public const int FixedSizePart = 32;

        /// <summary>
        /// Byte offsets inside the header. Bytes 0 and 1 hold the marker, PixelType takes 2..5,
        /// FilePosition 6..13, FilePart 14..17, Compression 18..21 and PyramidType 22. Bytes 23..27
        /// are never written and stay zero, and the count takes 28..31.
        /// </summary>
        private const int IndexPixelType = 2;
        private const int IndexFilePosition = 6;                    //long; mandatory
        private const int IndexFilePart = 14;                       //int; mandatory
        private const int IndexCompression = 18;                    //int; mandatory
        private const int IndexPyramidType = 22;                    //byte; mandatory
        private const int IndexDimensionCount = 28;                 //int; mandatory

        /// <summary>
        /// Stays null until Initialize or FromByteArray runs. The bounds getters and GetBinarySize
        /// accept null, but ToByteArray reads Count, so one of the initializers must run before it.
        /// </summary>
        private List<DimensionEntryDV> dimensionEntries;

        /// <summary>
        /// Creates a new SubBlockDirectoryEntryDV
        /// </summary>
        public SubBlockDirectoryEntryDV()
        { }

        /// <summary>
        /// Gets all dimension entries
        /// </summary>
        public IEnumerable<DimensionEntryDV> DimensionEntries => dimensionEntries;

        /// <summary>
        /// Initializes a directory entry from a sub block
        /// </summary>
        /// <param name="subBlock">The sub block</param>
        public override void Initialize(ImageSubBlock subBlock)
        {
            // The sub block's UniqueId becomes the entry Key.
            Initialize(subBlock.Bounds, subBlock.PixelBounds, subBlock.PixelType, subBlock.PyramidType, subBlock.UniqueId);
        }

        /// <summary>
        /// Initializes the entry
        /// </summary>
        /// <param name="bounds">Logical bounds of the sub block</param>
        /// <param name="pixelBounds">Pixel bounds of the sub block (overriding 'Size' property of dimensions stored in bounds)</param>
        /// <param name="pixelType">Pixel type of the sub block</param>
        /// <param name="pyramidType">Pyramid type of the sub block</param>
        /// <param name="key">Key of the entry</param>
        public void Initialize(SubsetBounds bounds, SubsetBounds pixelBounds, PixelType pixelType, PyramidType pyramidType, long key)
        {
            Key = key;
            PixelType = (int)pixelType;
            PyramidType = pyramidType;

            // Each call builds a new list, so entries from an earlier initialization are dropped.
            // Records keep the iteration order of bounds.
            dimensionEntries = new List<DimensionEntryDV>(bounds.Dimensionality);
            foreach(ImageDimensionRange range in bounds)
            {
                DimensionEntryDV dimensionEntry = new DimensionEntryDV();
                dimensionEntries.Add(dimensionEntry);
                dimensionEntry.Start = range.Start;
                dimensionEntry.Size = range.Size;
                // StoredSize starts as the logical size and is replaced only when pixelBounds has
                // this dimension. For example, X with start 0 and size 2048 plus a pixel X size of
                // 512 gives Size 2048 and StoredSize 512.
                dimensionEntry.StoredSize = range.Size;
                dimensionEntry.Dimension = range.Dimension;

                // pixelBounds may be null, in which case every StoredSize equals its logical Size.
                if(pixelBounds != null && pixelBounds.Contains(range.Dimension))
                {
                    dimensionEntry.StoredSize = pixelBounds.GetSize(range.Dimension);
                }
            }
        }

        /// <summary>
        /// Gets the bounds that are stored in this object
        /// </summary>
        /// <returns>Returns the bounds</returns>
        public override SubsetBounds GetBounds()
        {
            SubsetBounds bounds = new SubsetBounds();
            // With no entries the result is an empty SubsetBounds, not null.
            if(dimensionEntries == null)
            {
                return bounds;
            }

            foreach(DimensionEntryDV entry in dimensionEntries)
            {
                // Each record sets the start and size of its own dimension. A dimension outside
                // the listed cases is skipped, and if a dimension appears twice the later record
                // wins.
                switch(entry.Dimension)
                {
                    case ImageDimension.X:
                        bounds.StartX = entry.Start;
                        bounds.SizeX = entry.Size;
                        break;

                    case ImageDimension.Y:
                        bounds.StartY = entry.Start;
                        bounds.SizeY = entry.Size;
                        break;

                    case ImageDimension.Z:
                        bounds.StartZ = entry.Start;
                        bounds.SizeZ = entry.Size;
                        break;

                    case ImageDimension.T:
                        bounds.StartT = entry.Start;
                        bounds.SizeT = entry.Size;
                        break;

                    case ImageDimension.C:
                        bounds.StartC = entry.Start;
                        bounds.SizeC = entry.Size;
                        break;

                    case ImageDimension.R:
                        bounds.StartR = entry.Start;
                        bounds.SizeR = entry.Size;
                        break;

                    case ImageDimension.S:
                        bounds.StartS = entry.Start;
                        bounds.SizeS = entry.Size;
                        break;

                    case ImageDimension.I:
                        bounds.StartI = entry.Start;
                        bounds.SizeI = entry.Size;
                        break;

                    case ImageDimension.M:
                        bounds.StartM = entry.Start;
                        bounds.SizeM = entry.Size;
                        break;

                    case ImageDimension.B:
                        bounds.StartB = entry.Start;
                        bounds.SizeB = entry.Size;
                        break;

                    case ImageDimension.H:
                        bounds.StartH = entry.Start;
                        bounds.SizeH = entry.Size;
                        break;

                    case ImageDimension.V:
                        bounds.StartV = entry.Start;
                        bounds.SizeV = entry.Size;
                        break;
                }
            }

            return bounds;
        }

        /// <summary>
        /// Gets the pixel bounds that are stored in this object, or an empty instance,
        /// if no pixel dimensions are available
        /// </summary>
        /// <returns>Returns the pixel bounds</returns>
        public override SubsetBounds GetPixelBounds()
        {
            // Unlike GetBounds, this returns null, not an empty instance, when there are no
            // entries.
            SubsetBounds bounds = null;

            if(dimensionEntries == null)
            {
                return bounds;
            }

            int storedSize;

            // Only sizes are carried over; pixel bounds get no start values from the records.
            foreach(DimensionEntryDV entry in dimensionEntries)
            {
                storedSize = entry.StoredSize;
                // A StoredSize of zero or less is treated as having no pixel size for that
                // dimension.
                if(storedSize > 0)
                {
                    // The bounds are created only when the first positive stored size is found, so
                    // the result stays null if there is none.
                    if(bounds == null)
                    {
                        bounds = new SubsetBounds();
                    }

                    switch(entry.Dimension)
                    {
                        case ImageDimension.X:
                            bounds.SizeX = storedSize;
                            break;

                        case ImageDimension.Y:
                            bounds.SizeY = storedSize;
                            break;

                        case ImageDimension.Z:
                            bounds.SizeZ = storedSize;
                            break;

                        case ImageDimension.T:
                            bounds.SizeT = storedSize;
                            break;

                        case ImageDimension.C:
                            bounds.SizeC = storedSize;
                            break;

                        case ImageDimension.R:
                            bounds.SizeR = storedSize;
                            break;

                        case ImageDimension.S:
                            bounds.SizeS = storedSize;
                            break;

                        case ImageDimension.I:
                            bounds.SizeI = storedSize;
                            break;

                        case ImageDimension.M:
                            bounds.SizeM = storedSize;
                            break;

                        case ImageDimension.B:
                            bounds.SizeB = storedSize;
                            break;

                        case ImageDimension.H:
                            bounds.SizeH = storedSize;
                            break;

                        case ImageDimension.V:
                            bounds.SizeV = storedSize;
                            break;
                    }
                }
            }

            // Pixel bounds that carry neither a valid X nor a valid Y are discarded as a whole.
            if(bounds != null && !bounds.ValidX && !bounds.ValidY)
            {
                //no pixel bounds at all if neither X nor Y is valid
                bounds = null;
            }

            return bounds;
        }

        /// <summary>
        /// Writes the data into a byte array.
        /// </summary>
        /// <returns>Returns the byte array</returns>
        public override byte[] ToByteArray()
        {
            // The buffer has exactly the length GetBinarySize reports. For example, three
            // dimensions give 32 + 3 × DimensionEntryDV.FixedSize bytes.
            byte[] buffer = new byte[FixedSizePart + dimensionEntries.Count * DimensionEntryDV.FixedSize];
            // The MemoryStream wraps the fixed buffer and cannot grow. Seeking out of order is
            // therefore fine, and any byte that is not written stays zero.
            using(BinaryWriter writer = new BinaryWriter(new MemoryStream(buffer)))
            {
                // With the writer's default UTF-8 encoding each ASCII char takes one byte, so the
                // marker fills bytes 0 and 1 and PixelType lands at offset 2.
                writer.Write('D');
                writer.Write('V');

                writer.Seek(IndexPixelType, SeekOrigin.Begin);
                writer.Write(PixelType);

                writer.Seek(IndexCompression, SeekOrigin.Begin);
                writer.Write((int)Compression);

                writer.Seek(IndexPyramidType, SeekOrigin.Begin);
                // PyramidType is stored as a single byte, matching the single-byte read in
                // FromByteArray.
                writer.Write((byte)PyramidType);

                writer.Seek(IndexFilePosition, SeekOrigin.Begin);
                writer.Write(FilePosition);

                writer.Seek(IndexFilePart, SeekOrigin.Begin);
                writer.Write(FilePart);

                writer.Seek(IndexDimensionCount, SeekOrigin.Begin);
                writer.Write(dimensionEntries.Count);

                // Records follow the header back to back. Each one is written at an explicit
                // offset, 32, then 32 + FixedSize, and so on.
                int offset = FixedSizePart;
                foreach(DimensionEntryDV subEntry in dimensionEntries)
                {
                    subEntry.Write(writer, offset);

                    offset += DimensionEntryDV.FixedSize;
                }
            }

            return buffer;
        }

        /// <summary>
        /// Constructs the object from a byte array.
        /// </summary>
        /// <param name="bytes">The bytes</param>
        /// <param name="offset">The offset</param>
        public override void FromByteArray(byte[] bytes, int offset)
        {
            // All fields are read relative to offset, which must point at the first byte of this
            // entry within bytes. The marker bytes are not read.
            PixelType = BitConverter.ToInt32(bytes, offset + IndexPixelType);
            Compression = (ZisRawCompression)BitConverter.ToInt32(bytes, offset + IndexCompression);
            PyramidType = (PyramidType)bytes[offset + IndexPyramidType];

            FilePosition = BitConverter.ToInt64(bytes, offset + IndexFilePosition);
            FilePart = BitConverter.ToInt32(bytes, offset + IndexFilePart);

            int dimensionEntryCount = BitConverter.ToInt32(bytes, offset + IndexDimensionCount);
            int curOffset = offset + FixedSizePart;
            // The count must be non-negative and fit in the bytes left after the header; integer
            // division drops a partial trailing record. For example, 70 bytes remaining with a
            // record size of 16 would allow at most 4 records.
            if(dimensionEntryCount < 0 || dimensionEntryCount > (bytes.Length - curOffset) / DimensionEntryDV.FixedSize)
            {
                throw new InvalidDataException("The dimension entry count does not match the available data.");
            }
            // An existing list is cleared and reused, so earlier records never mix with the newly
            // read ones.
            if(dimensionEntries == null)
            {
                dimensionEntries = new List<DimensionEntryDV>(dimensionEntryCount);
            }
            else
            {
                dimensionEntries.Clear();
            }
            for(int i = 0; i < dimensionEntryCount; i++)
            {
                // Each record is parsed at its own offset, and the cursor then advances by the
                // fixed record size.
                DimensionEntryDV subEntry = DimensionEntryDV.Create(bytes, curOffset);
                dimensionEntries.Add(subEntry);
                curOffset += DimensionEntryDV.FixedSize;
            }
        }

        /// <summary>
        /// Gets the size in the ZIS file.
        /// </summary>
        /// <returns>Returns the size in bytes</returns>
        public override int GetBinarySize()
        {
            // The size is computed from the current list rather than from bytes, so it is only
            // accurate after initialization. A null list counts as a header-only entry of 32
            // bytes. SubBlockDirectorySegment.ReadFromStream moves its read offset forward by this
            // value.
            int entrySize = dimensionEntries == null ? 0 : dimensionEntries.Count * DimensionEntryDV.FixedSize;

            return FixedSizePart + entrySize;
        }
    }
}
