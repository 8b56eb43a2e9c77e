/*
 * Converts a RegionMask to and from a little-endian byte layout. The layout is an int32 type tag,
 * then the bounds as int32 X1, X2, Y1, Y2. For the default type, one record per scanline follows,
 * made of an int32 item count and that many X1/X2 int32 pairs; a rectangle mask is the 20-byte
 * header alone. Writing sizes the array exactly with GetBufferSize first, and reading checks each
 * count against the bytes left before allocating.
 */
using calnera.objectstore.geometry;
using Newtonsoft.Json;
using System;
using System.IO;

namespace calnera.objectstore.regionmask
{
    class RegionMaskSerializer
    {
        /// <summary>
        /// These are byte sizes: one int32, one item of two int32s, and the four bounds int32s.
        /// </summary>
        private const int SIZE_INTCOUNT = 4;
        private const int SIZE_SCANLINE_ITEM = 8;
        private const int SIZE_BOUNDS2D = 16;

        private const int TYPE_DEFAULT = 1;
        private const int TYPE_RECT = 2;

        public static RegionMask ReadRegionMask(byte[] data)
        {
            if (data == null)
                return null;
            using(var stream = new MemoryStream(data))
            using(var reader = new BinaryReader(stream))
            {
                var _this = new RegionMaskSerializer();
                return _this.ReadRegionMask(reader);
            }
        }

        public static byte[] WriteRegionMask(RegionMask regionMask)
        {
            // The MemoryStream wraps a fixed array and cannot grow, so GetBufferSize must count
            // exactly the bytes that WriteRegionMask writes.
            var data = new byte[GetBufferSize(regionMask)];
            using(var ms = new MemoryStream(data))
            using (var writer = new BinaryWriter(ms))
            {
                var _this = new RegionMaskSerializer();
                _this.WriteRegionMask(writer, regionMask);
            }
            return data;
        }

        /// <summary>
        /// The field order must mirror WriteRegionMask; the bounds are read as X1, X2, Y1, Y2, not
        /// X1, Y1, X2, Y2.
        /// </summary>
        private RegionMask ReadRegionMask(BinaryReader reader)
        {
            int type = reader.ReadInt32();
            var bounds = new Bounds2D();
            bounds.X1 = reader.ReadInt32();
            bounds.X2 = reader.ReadInt32();
            bounds.Y1 = reader.ReadInt32();
            bounds.Y2 = reader.ReadInt32();

            switch (type)
            {
                case TYPE_DEFAULT:
                    // The count is computed in long so extreme bounds, such as Y1 = int.MinValue
                    // and Y2 = int.MaxValue, cannot overflow. Every scanline takes at least its
                    // 4-byte count, so more lines than remaining/4 cannot be read. Y2 = Y1 - 1
                    // gives zero lines.
                    long lineCount = (long)bounds.Y2 - bounds.Y1 + 1;
                    if (lineCount < 0 || lineCount > RemainingBytes(reader) / SIZE_INTCOUNT)
                        throw new Exception("Invalid region mask size");
                    var size = (int)lineCount;
                    var scanlines = new Scanline[size];
                    for (int i = 0; i < size; i++)
                    {
                        scanlines[i] = ReadScanline(reader);
                    }
                    return new RegionMask(bounds, scanlines);
                case TYPE_RECT:
                    return new RectangleRegionMask(bounds);
                default:
                    throw new Exception("Invalid region mask type");
            }
        }

        private void WriteRegionMask(BinaryWriter writer, RegionMask regionMask)
        {
            int type = GetRegionMaskType(regionMask);
            writer.Write(type);

            var bounds = regionMask.Bounds;
            writer.Write(bounds.X1);
            writer.Write(bounds.X2);
            writer.Write(bounds.Y1);
            writer.Write(bounds.Y2);

            switch (type)
            {
                case TYPE_DEFAULT:
                    foreach (var scanline in regionMask.GetAllScanLines())
                    {
                        WriteScanline(writer, scanline);
                    }
                    break;
                default:
                    break;
            }
        }

        private void WriteScanline(BinaryWriter writer, Scanline scanline)
        {
            writer.Write(scanline.Items.Length);
            foreach (var scanlineItem in scanline.Items)
            {
                writer.Write(scanlineItem.X1);
                writer.Write(scanlineItem.X2);
            }
        }

        private Scanline ReadScanline(BinaryReader reader)
        {
            int numItems = reader.ReadInt32();
            // Each item takes 8 bytes, so a count above remaining/8 cannot be satisfied by the
            // data that is left.
            if (numItems < 0 || numItems > RemainingBytes(reader) / SIZE_SCANLINE_ITEM)
                throw new Exception("Invalid scanline item count");
            ScanlineItem[] items = new ScanlineItem[numItems];
            for (int i = 0; i < numItems; i++)
            {
                items[i].X1 = reader.ReadInt32();
                items[i].X2 = reader.ReadInt32();
            }
            return new Scanline(items);
        }

        private static long RemainingBytes(BinaryReader reader)
        {
            var stream = reader.BaseStream;
            return stream.Length - stream.Position;
        }

        private static int GetBufferSize(RegionMask regionMask)
        {
            int type = GetRegionMaskType(regionMask);
            // Example: a default mask with two rows holding one and zero items needs 4 + 16 + (4 +
            // 8) + 4 = 36 bytes.
            var bufferSize = SIZE_INTCOUNT; // type
            bufferSize += SIZE_BOUNDS2D; // bounds
            if (type == TYPE_DEFAULT)
            {
                foreach (var scanline in regionMask.GetAllScanLines())
                {
                    bufferSize += SIZE_INTCOUNT + scanline.Items.Length * SIZE_SCANLINE_ITEM;
                }
            }
            return bufferSize;
        }

        private static int GetRegionMaskType(RegionMask regionMask)
        {
            // Any RectangleRegionMask, including a derived type, is stored by its bounds only.
            var rectMask = regionMask as RectangleRegionMask;
            if (rectMask != null)
                return TYPE_RECT;
            else
                return TYPE_DEFAULT;
        }
    }
}
