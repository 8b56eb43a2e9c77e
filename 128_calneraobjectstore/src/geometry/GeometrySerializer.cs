/*
 * Converts 2D lines, lists of 2D lines, 3D lines, 3D marker lists and polygons to and from byte
 * arrays. Each static method wraps an array in a MemoryStream with a BinaryWriter or BinaryReader
 * and hands it to a fresh instance, whose methods write or read a 32-bit count followed by integer
 * coordinates. Writers size the array in advance with GetBufferSize, so those sizes must match
 * what the writers emit. Readers clamp counts to the bytes left, so truncated data yields shorter
 * lists. Polygons and multi-lines chain the same routines in a fixed order over one stream.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace calnera.objectstore.geometry
{
    /// <summary>
    /// Instances hold no state; they only group the stream-level routines that the static wrappers
    /// call.
    /// </summary>
    internal class GeometrySerializer
    {
        /// <summary>
        /// Byte sizes of the layout: a count takes 4 bytes, a 2D point 8 and a 3D point 12. This
        /// assumes every coordinate is written as a 4-byte int, matching the ReadInt32 calls.
        /// </summary>
        private static readonly int SIZE_INTCOUNT = sizeof(int);
        private static readonly int SIZE_POINT2D = sizeof(int) + sizeof(int);
        private static readonly int SIZE_POINT3D = sizeof(int) + sizeof(int) + sizeof(int);

        // version information added with version >= 4.4.x.x
        private const byte CURRENT_VERSION_MULTIMARKER = 1;

        /// <summary>
        /// Returns null only when the array itself is null; an array too short to hold a count
        /// yields an empty list.
        /// </summary>
        public static List<Point2D>? ReadLine2D(byte[]? data)
        {
            if (data == null)
            {
                return null;
            }

            using (MemoryStream stream = new MemoryStream(data))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                GeometrySerializer deserializer = new GeometrySerializer();
                return deserializer.ReadLine2D(reader);
            }
        }

        public static byte[]? WriteLine2D(List<Point2D>? line)
        {
            // A MemoryStream over an existing array cannot grow, so a writer emitting more bytes
            // than GetBufferSize predicts would throw. A null line gives a 4-byte array holding
            // count 0.
            byte[] result = new byte[GetBufferSize(line)];

            using (MemoryStream stream = new MemoryStream(result))
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                GeometrySerializer serializer = new GeometrySerializer();
                serializer.WriteLine2D(writer, line);
            }

            return result;
        }

        /// <summary>
        /// Unlike ReadLine2D, a null array gives an empty list here. A non-null array shorter than
        /// 4 bytes gives null from the instance reader instead.
        /// </summary>
        public static List<List<Point2D>?>? ReadMultiLine(byte[]? data)
        {
            if (data == null)
            {
                return new List<List<Point2D>?>();
            }

            using (MemoryStream stream = new MemoryStream(data))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                GeometrySerializer deserializer = new GeometrySerializer();
                return deserializer.ReadMultiLine(reader);
            }
        }

        public static byte[]? WriteMultiLine(List<List<Point2D>?>? multiLine)
        {
            // For two lines of 3 and 2 points the array is 4 + (4 + 24) + (4 + 16) = 52 bytes.
            byte[] result = new byte[GetBufferSize(multiLine)];

            using (MemoryStream stream = new MemoryStream(result))
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                GeometrySerializer serializer = new GeometrySerializer();
                serializer.WriteMultiLine(writer, multiLine);
            }

            return result;
        }

        /// <summary>
        /// Null only for a null array; too few bytes for a count yields an empty list.
        /// </summary>
        public static List<Point3D>? ReadLine3D(byte[]? data)
        {
            if (data == null)
            {
                return null;
            }

            using (MemoryStream stream = new MemoryStream(data))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                GeometrySerializer deserializer = new GeometrySerializer();
                return deserializer.ReadLine3D(reader);
            }
        }

        public static byte[]? WriteLine3D(List<Point3D>? line)
        {
            // Each 3D point takes 12 bytes, so a line of 5 points needs 4 + 60 = 64 bytes.
            byte[] result = new byte[GetBufferSize(line)];

            using (MemoryStream stream = new MemoryStream(result))
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                GeometrySerializer serializer = new GeometrySerializer();
                serializer.WriteLine3D(writer, line);
            }

            return result;
        }

        public static List<Point3D>? ReadMultiMarker(byte[]? data)
        {
            if (data == null)
            {
                return null;
            }

            using (MemoryStream stream = new MemoryStream(data))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                GeometrySerializer deserializer = new GeometrySerializer();
                return deserializer.ReadMultiMarker(reader);
            }
        }

        public static byte[]? WriteMultiMarker(List<Point3D>? multiMarker)
        {
            // Uses the marker-specific size, which adds one byte for the version marker.
            byte[] result = new byte[GetBufferSizeMultiMarker(multiMarker)];

            using (MemoryStream stream = new MemoryStream(result))
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                GeometrySerializer serializer = new GeometrySerializer();
                serializer.WriteMultiMarker(writer, multiMarker);
            }

            return result;
        }

        /// <summary>
        /// A null array gives an empty Polygon. Otherwise the contour is read first and the holes
        /// after it, the same order WritePolygon uses, since both share one stream position.
        /// </summary>
        public static Polygon ReadPolygon(byte[]? data)
        {
            if (data == null)
            {
                return new();
            }

            using (MemoryStream stream = new MemoryStream(data))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                GeometrySerializer deserializer = new GeometrySerializer();
                return new Polygon()
                {
                    Contour = deserializer.ReadLine2D(reader),
                    Holes = deserializer.ReadMultiLine(reader),
                };
            }
        }

        public static byte[]? WritePolygon(Polygon polygon)
        {
            // The size is the contour size plus the holes size; there is no separate polygon
            // header.
            byte[] result = new byte[GetBufferSize(polygon)];

            using (MemoryStream stream = new MemoryStream(result))
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                GeometrySerializer serializer = new GeometrySerializer();
                serializer.WritePolygon(writer, polygon);
            }

            return result;
        }

        /// <summary>
        /// A null line and an empty line both write a single count of 0, so after a round trip a
        /// null line comes back as an empty list.
        /// </summary>
        public void WriteLine2D(BinaryWriter writer, List<Point2D>? line)
        {
            if (line != null)
            {
                writer.Write(line.Count);
                for (int i = 0; i < line.Count; i++)
                {
                    writer.Write(line[i].X);
                    writer.Write(line[i].Y);
                }
            }
            else
            {
                writer.Write(0);
            }
        }

        public List<Point2D>? ReadLine2D(BinaryReader reader)
        {
            // Measured from the current position, so this also works when the line follows other
            // data in the stream, as inside a multi-line or polygon.
            long remainingBytes = reader.BaseStream.Length - reader.BaseStream.Position;

            // early out if we don't have enough data
            if (remainingBytes < SIZE_INTCOUNT)
            {
                return new List<Point2D>();
            }

            // We expect at least one count field for the point list, and then each point
            // If we're expecting more points than we have data to read, then just stop at the end of the data stream
            // (Note that we use division to avoid rounding errors)
            long maxPoints = (remainingBytes - SIZE_INTCOUNT) / SIZE_POINT2D;
            // With 30 bytes left, at most (30 - 4) / 8 = 3 points fit, so a stored count of 10
            // reads only 3 points and leaves 2 bytes unread.
            int pointCount = Math.Min(reader.ReadInt32(), (int)maxPoints);
            List<Point2D>? points = new List<Point2D>(pointCount);
            for (int i = 0; i < pointCount; i++)
            {
                Point2D position;
                position.X = reader.ReadInt32();
                position.Y = reader.ReadInt32();
                points.Add(position);
            }

            return points;
        }

        /// <summary>
        /// Same layout as WriteLine2D, with a Z value after X and Y for each point.
        /// </summary>
        public void WriteLine3D(BinaryWriter writer, List<Point3D>? line)
        {
            if (line != null)
            {
                writer.Write(line.Count);
                for (int i = 0; i < line.Count; i++)
                {
                    writer.Write(line[i].X);
                    writer.Write(line[i].Y);
                    writer.Write(line[i].Z);
                }
            }
            else
            {
                writer.Write(0);
            }
        }

        public List<Point3D> ReadLine3D(BinaryReader reader)
        {
            long remainingBytes = reader.BaseStream.Length - reader.BaseStream.Position;

            // early out if we don't have enough data
            if (remainingBytes < SIZE_INTCOUNT)
            {
                return new List<Point3D>();
            }

            // We expect at least one count field for the point list, and then each point
            // If we're expecting more points than we have data to read, then just stop at the end of the data stream
            // (Note that we use division to avoid rounding errors)
            long maxPoints = (remainingBytes - SIZE_INTCOUNT) / SIZE_POINT3D;
            // With 40 bytes left, at most (40 - 4) / 12 = 3 points are read, whatever count is
            // stored.
            int pointCount = Math.Min(reader.ReadInt32(), (int)maxPoints);
            List<Point3D> points = new List<Point3D>(pointCount);
            for (int i = 0; i < pointCount; i++)
            {
                Point3D position;
                position.X = reader.ReadInt32();
                position.Y = reader.ReadInt32();
                position.Z = reader.ReadInt32();
                points.Add(position);
            }

            return points;
        }

        /// <summary>
        /// The layout is the version byte, the count, then X, Y and Z for each point.
        /// </summary>
        public void WriteMultiMarker(BinaryWriter writer, List<Point3D>? multiMarker)
        {
            if (multiMarker != null)
            {
                // write version number
                writer.Write(CURRENT_VERSION_MULTIMARKER);

                writer.Write(multiMarker.Count);
                for (int i = 0; i < multiMarker.Count; i++)
                {
                    writer.Write(multiMarker[i].X);
                    writer.Write(multiMarker[i].Y);
                    writer.Write(multiMarker[i].Z);
                }
            }
            else
            {
                // A null list writes only a 4-byte zero count, without the version byte. Through
                // WriteMultiMarker the 5-byte array keeps a trailing zero. Reading it gives
                // version 0 and then count 0, so an empty list; without that byte, the short-data
                // check also gives an empty list.
                writer.Write(0);
            }
        }

        public List<Point3D> ReadMultiMarker(BinaryReader reader)
        {
            // version info (1 byte) + SIZE_INTCOUNT
            int SIZE_MULTIMARKER = 1 + SIZE_INTCOUNT;

            long remainingBytes = reader.BaseStream.Length - reader.BaseStream.Position;

            // early out if we don't have enough data
            if (remainingBytes < SIZE_MULTIMARKER)
            {
                return new List<Point3D>();
            }
            // check version, it will be stored as first byte
            byte version = reader.ReadByte();
            // old files don't have version information, so nr of markers will be read
            if (version >= 32)
            {
                // Step back over the byte just consumed so ReadLine3D reads the full 4-byte count
                // from its start.
                reader.BaseStream.Position -= 1;
                return ReadLine3D(reader);
            }

            // We expect at least one count field for the point list, and then each point
            // If we're expecting more points than we have data to read, then just stop at the end of the data stream
            // (Note that we use division to avoid rounding errors)
            long maxPoints = (remainingBytes - SIZE_MULTIMARKER) / SIZE_POINT3D;
            // remainingBytes was measured before the version byte, so both the byte and the count
            // are subtracted: with 41 bytes left, (41 - 5) / 12 = 3 points at most.
            int pointCount = Math.Min(reader.ReadInt32(), (int)maxPoints);
            List<Point3D> points = new List<Point3D>(pointCount);
            for (int i = 0; i < pointCount; i++)
            {
                Point3D position;
                position.X = reader.ReadInt32();
                position.Y = reader.ReadInt32();
                position.Z = reader.ReadInt32();
                points.Add(position);
            }

            return points;
        }

        /// <summary>
        /// Returns null, not an empty list, when fewer than 4 bytes remain for the line count.
        /// </summary>
        public List<List<Point2D>?>? ReadMultiLine(BinaryReader reader)
        {
            Stream stream = reader.BaseStream;
            if (stream.Length - stream.Position < sizeof(int))
            {
                return null;
            }

            int count = reader.ReadInt32();
            List<List<Point2D>?> lines = new();
            // Stops once the stored number of lines is read or the stream is exhausted, so
            // truncated data yields fewer lines; a partial last line is clamped by ReadLine2D.
            while (lines.Count < count && stream.Position < stream.Length)
            {
                List<Point2D>? line = ReadLine2D(reader);
                lines.Add(line);
            }

            return lines;
        }

        public void WriteMultiLine(BinaryWriter writer, List<List<Point2D>?>? multiLine)
        {
            if (multiLine != null)
            {
                // Each line carries its own count, so lines of different lengths and null lines,
                // which read back as empty, can share one stream.
                writer.Write(multiLine.Count);
                foreach (List<Point2D>? line in multiLine)
                {
                    WriteLine2D(writer, line);
                }
            }
            else
            {
                writer.Write(0);
            }
        }

        /// <summary>
        /// A null polygon writes two zero counts, 8 bytes, which read back as an empty contour and
        /// an empty hole list.
        /// </summary>
        public void WritePolygon(BinaryWriter writer, Polygon? polygon)
        {
            if (polygon != null)
            {
                WriteLine2D(writer, polygon.Contour);
                WriteMultiLine(writer, polygon.Holes);
            }
            else
            {
                WriteLine2D(writer, null);
                WriteMultiLine(writer, null);
            }
        }


        /// <summary>
        /// Must mirror WriteLine2D: 4 bytes for the count, which is written even for a null line,
        /// plus 8 per point.
        /// </summary>
        private static int GetBufferSize(List<Point2D>? line)
        {
            return sizeof(int) + ((line == null) ? 0 : line.Count * SIZE_POINT2D);
        }

        private static int GetBufferSize(List<Point3D>? line)
        {
            return sizeof(int) + ((line == null) ? 0 : line.Count * SIZE_POINT3D);
        }

        /// <summary>
        /// Counts the version byte even for a null list, where the writer omits it, leaving one
        /// unwritten zero byte in that case.
        /// </summary>
        private static int GetBufferSizeMultiMarker(List<Point3D>? multiMarker)
        {
            return sizeof(int)
                + 1 // version information (one byte for version number)
                + ((multiMarker == null) ? 0 : multiMarker.Count * SIZE_POINT3D);
        }

        private static int GetBufferSize(List<List<Point2D>?>? multiLine)
        {
            // The leading 4 is the line count; each line adds its own count and points, so a null
            // or empty entry still adds 4.
            int result = 4;
            if (multiLine != null)
            {
                foreach (List<Point2D>? line in multiLine)
                {
                    result += GetBufferSize(line);
                }
            }
            return result;
        }

        private static int GetBufferSize(Polygon? polygon)
        {
            // Sums the contour and hole sizes in the order WritePolygon writes them.
            int result = 0;
            if (polygon != null)
            {
                result += GetBufferSize(polygon.Contour);
                result += GetBufferSize(polygon.Holes);
            }
            return result;
        }
    }
}
