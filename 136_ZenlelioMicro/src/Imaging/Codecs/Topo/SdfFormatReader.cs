/*
 * Reads SDF surface-topography files, in binary or text form, into a description and a float
 * height map. ReadDescription opens the stream and identifies the form from the 8-byte magic. It
 * parses the header into an SdfFileInformation, records where the point data begins and checks the
 * dimensions against the remaining bytes, then stores header, form and data offset in fields.
 * ReadTopoImageAsFloats depends on those fields: it reopens the stream, seeks to the data and
 * converts one profile per image row, flipping row order and mapping "bad" or minimum-value points
 * to NaN. Initialize must come first, then ReadDescription, then ReadTopoImageAsFloats.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.IO;

namespace Zenlelio.Micro.Imaging.Codecs.Topo
{
    internal class SdfFormatReader : TopoFormatReaderBase
    {
        /// <summary>
        /// Invalid is the default value, so mode holds it until ReadDescription stores Binary or
        /// Text; with Invalid, ReadTopoImageAsFloats reads nothing.
        /// </summary>
        private enum SdfMode
        {
            Invalid,
            Binary,
            Text
        }

        /// <summary>
        /// Point storage types. Header codes 5, 6 and 7 map to Int16, Int32 and Double in both
        /// header forms, and a text header without a DataType key leaves the default, Int16.
        /// </summary>
        private enum DataType
        {
            Int16,
            Int32,
            Double
        }

        /// <summary>
        /// Header values collected by either header reader; only the point counts, the three scales
        /// and DataType are used later, the rest is just kept.
        /// </summary>
        private class SdfFileInformation
        {
            private string manufacturerId;
            private DateTime? creationDateTime;
            private DateTime? lastModifiedDateTime;
            private int numPointsX;
            private int numPointsY;
            private double scaleX;
            private double scaleY;
            private double scaleZ;
            private double resolutionZ;
            private byte compression;
            private DataType dataType;

            public string ManufacturerId
            {
                get { return manufacturerId; }
                set { manufacturerId = value; }
            }

            public DateTime? CreationDateTime
            {
                get { return creationDateTime; }
                set { creationDateTime = value; }
            }

            public DateTime? LastModifiedDateTime
            {
                get { return lastModifiedDateTime; }
                set { lastModifiedDateTime = value; }
            }

            public int NumPointsX
            {
                get { return numPointsX; }
                set { numPointsX = value; }
            }

            public int NumPointsY
            {
                get { return numPointsY; }
                set { numPointsY = value; }
            }

            public double ScaleX
            {
                get { return scaleX; }
                set { scaleX = value; }
            }

            public double ScaleY
            {
                get { return scaleY; }
                set { scaleY = value; }
            }

            public double ScaleZ
            {
                get { return scaleZ; }
                set { scaleZ = value; }
            }

            public double ResolutionZ
            {
                get { return resolutionZ; }
                set { resolutionZ = value; }
            }

            public byte Compression
            {
                get { return compression; }
                set { compression = value; }
            }

            public DataType DataType
            {
                get { return dataType; }
                set { dataType = value; }
            }
        }

        /// <summary>
        /// Header from the last ReadDescription; both line readers take NumPointsX and DataType
        /// from it.
        /// </summary>
        private SdfFileInformation info;
        private SdfMode mode;
        /// <summary>
        /// Byte offset of the first data point; for a binary file it is 8 bytes of magic plus 73 of
        /// header, so 81.
        /// </summary>
        private long filePosData;

        public SdfFormatReader()
        {
            // -1 marks that no header has been read yet.
            this.filePosData = -1;
        }

        public override void Initialize(IStorageItem storageItem)
        {
            ThrowIfInitialized();
            SetStorageItem(storageItem);
        }

        /// <summary>
        /// Requires Initialize and throws InvalidOperationException for an unknown magic, a
        /// malformed header or dimensions the file cannot hold. On success it stores mode, info and
        /// filePosData, which ReadTopoImageAsFloats needs, and maps NumPointsX to Width and
        /// NumPointsY to Height.
        /// </summary>
        public override TopoImageDescription ReadDescription()
        {
            ThrowIfNotInitialized();

            using (Stream stream = StorageItem.OpenStream(Zenlelio.Micro.Storage.StreamOpenMode.Read))
            {
                SdfMode sdfMode = DetermineSdfMode(stream);
                SdfFileInformation sdfInfo;

                switch (sdfMode)
                {
                    case SdfMode.Binary:
                        {
                            sdfInfo = ReadHeaderBinary(stream);
                            // The 73-byte header read leaves the position on the first point, so
                            // everything after it counts as point data.
                            this.filePosData = stream.Position;
                            // Example: 100 x 50 Int16 points need at least 10000 bytes after the
                            // header, otherwise the file is rejected before any array is sized
                            // from these counts.
                            ThrowIfDimensionsInvalid(sdfInfo, stream.Length - this.filePosData, GetBinaryPointSize(sdfInfo.DataType));

                            this.mode = sdfMode;
                        }
                        break;

                    case SdfMode.Text:
                        {
                            sdfInfo = ReadHeaderAscii(stream);
                            this.filePosData = stream.Position;
                            // A text value needs at least one character, so one byte per point is
                            // the lowest bound a valid file can meet.
                            ThrowIfDimensionsInvalid(sdfInfo, stream.Length - this.filePosData, 1);

                            this.mode = sdfMode;
                        }
                        break;

                    default:
                        throw new InvalidOperationException("Invalid SDF-file");
                }

                info = sdfInfo;
            }

            if (info != null)
            {
                SetFileInfoValid();

                return new TopoImageDescription()
                {
                    Height = info.NumPointsY,
                    Width = info.NumPointsX,
                    ZscaleFactor = this.info.ScaleZ,
                    XscaleFactor = this.info.ScaleX,
                    YscaleFactor = this.info.ScaleY,
                };
            }

            return null;
        }

        /// <summary>
        /// destArray is owned by the caller; the stride lets rows be wider than NumPointsX, and
        /// elements past NumPointsX in each row are left untouched.
        /// </summary>
        public override void ReadTopoImageAsFloats(float[] destArray, int strideInElements)
        {
            ThrowIfFileInfoNotPresent();

            switch (mode)
            {
                case SdfMode.Binary:
                    {
                        using (Stream stream = StorageItem.OpenStream(Zenlelio.Micro.Storage.StreamOpenMode.Read))
                        {
                            stream.Seek(filePosData, SeekOrigin.Begin);

                            // The first profile in the file goes to the bottom row: with 3 rows
                            // and a stride of 10 the profiles land at offsets 20, 10 and 0.
                            // destArray must hold at least (rows - 1) * stride + NumPointsX
                            // elements.
                            int rows = info.NumPointsY;
                            for (int y = 0; y < rows; y++)
                            {
                                ReadLineBinary(stream, destArray, (rows - y - 1) * strideInElements);
                            }
                        }
                    }
                    break;

                case SdfMode.Text:
                    {
                        using (Stream stream = StorageItem.OpenStream(Zenlelio.Micro.Storage.StreamOpenMode.Read))
                        {
                            stream.Seek(filePosData, SeekOrigin.Begin);

                            // Reading starts just past the '*' that ends the header; the line
                            // break after it is skipped as leading whitespace by ReadNextEntity.
                            using (TextReader tr = new StreamReader(stream, Encoding.ASCII))
                            {
                                int rows = info.NumPointsY;
                                for (int y = 0; y < rows; y++)
                                {
                                    ReadLineText(tr, destArray, (rows - y - 1) * strideInElements);
                                }
                            }
                        }
                    }
                    break;

                default:
                    return;
            }
        }

        /// <summary>
        /// Fills NumPointsX elements from offset with the next whitespace-separated tokens, which
        /// may span text lines. A token equal to "bad" in any letter case becomes NaN. If the text
        /// runs out, ReadNextEntity returns null and Parse throws ArgumentNullException; a
        /// non-numeric token makes Parse throw FormatException.
        /// </summary>
        private void ReadLineText(TextReader tr, float[] destArray, int offset)
        {
            // One builder is reused for every token of the row; ReadNextEntity clears it each
            // time.
            StringBuilder sb = new StringBuilder(128);

            switch (info.DataType)
            {
                case DataType.Int16:
                    {
                        for (int j = 0; j < info.NumPointsX; ++j)
                        {
                            string entity = ReadNextEntity(sb, tr);
                            if (IsBad(entity) == false)
                            {
                                short val = short.Parse(entity, CultureInfo.InvariantCulture);
                                destArray[j + offset] = val;
                            }
                            else
                            {
                                destArray[j + offset] = float.NaN;
                            }
                        }
                    }
                    break;

                case DataType.Int32:
                    {
                        for (int j = 0; j < info.NumPointsX; ++j)
                        {
                            string entity = ReadNextEntity(sb, tr);
                            if (IsBad(entity) == false)
                            {
                                Int32 val = Int32.Parse(entity, CultureInfo.InvariantCulture);
                                destArray[j + offset] = val;
                            }
                            else
                            {
                                destArray[j + offset] = float.NaN;
                            }
                        }
                    }
                    break;

                case DataType.Double:
                    {
                        for (int j = 0; j < info.NumPointsX; ++j)
                        {
                            string entity = ReadNextEntity(sb, tr);
                            if (IsBad(entity) == false)
                            {
                                // Commas become points, so a value written as 1,5 parses as 1.5
                                // under the invariant culture.
                                double val = double.Parse(entity.Replace(',', '.'), CultureInfo.InvariantCulture);
                                destArray[j + offset] = (float)val;
                            }
                            else
                            {
                                destArray[j + offset] = float.NaN;
                            }
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Returns the next token, or null if only whitespace remains. Reading one char at a time
        /// stops right after the token, so the next call continues there; the char that ends the
        /// token is consumed. Example: "  -12 bad" yields "-12", then "bad".
        /// </summary>
        private string ReadNextEntity(StringBuilder sb, TextReader tr)
        {
            char[] chArr = new char[1];

            sb.Clear();

            // skip leading whitespace
            do
            {
                int read = tr.Read(chArr, 0, 1);
                // Input ended before any token started.
                if (read < 1)
                    return null;
            } while (char.IsControl(chArr[0]) || char.IsSeparator(chArr[0]));

            sb.Append(chArr[0]);

            // read until next whitespace
            while (true)
            {
                int read = tr.Read(chArr, 0, 1);
                // If the stream ends right after the last token without a trailing whitespace
                // character, that token is still returned.
                if (read < 1)
                    break;

                // A token is made of letters, digits and punctuation, plus '+'. So '-', '.', ','
                // and '+' (as in an exponent) stay in the token.
                if (!(char.IsLetterOrDigit(chArr[0]) || char.IsPunctuation(chArr[0]) || chArr[0] == '+'))
                    break;

                sb.Append(chArr[0]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Reads one profile of NumPointsX raw values, decoded with BitConverter in the platform
        /// byte order, and writes them from offset on. The minimum value of the type marks a
        /// missing point and becomes NaN. Example: 640 Int16 points take 1280 bytes.
        /// </summary>
        private void ReadLineBinary(Stream stream, float[] destArray, int offset)
        {
            switch (info.DataType)
            {
                case DataType.Int16:
                    {
                        byte[] buf = new byte[this.info.NumPointsX * sizeof(short)];

                        stream.Read(buf, 0, buf.Length);

                        for (int j = 0; j < info.NumPointsX; ++j)
                        {
                            short val = BitConverter.ToInt16(buf, j * sizeof(short));
                            // -32768 becomes NaN; every other Int16 converts exactly to float.
                            destArray[j + offset] = val != short.MinValue ? val : float.NaN;
                        }
                    }
                    break;

                case DataType.Int32:
                    {
                        byte[] buf = new byte[this.info.NumPointsX * sizeof(Int32)];

                        stream.Read(buf, 0, buf.Length);

                        for (int j = 0; j < info.NumPointsX; ++j)
                        {
                            Int32 val = BitConverter.ToInt32(buf, j * sizeof(Int32));
                            destArray[j + offset] = val != int.MinValue ? val : float.NaN;
                        }
                    }
                    break;

                case DataType.Double:
                    {
                        byte[] buf = new byte[this.info.NumPointsX * sizeof(double)];

                        stream.Read(buf, 0, buf.Length);

                        for (int j = 0; j < info.NumPointsX; ++j)
                        {
                            double val = BitConverter.ToDouble(buf, j * sizeof(double));
                            // Doubles are narrowed to float, so precision beyond about seven
                            // significant digits is lost.
                            destArray[j + offset] = val != double.MinValue ? (float)val : float.NaN;
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Reads the first 8 bytes as the format magic; lowercasing makes "aISO-1.0" and "AISO-1.0"
        /// equally accepted. Any other magic, or a file shorter than 8 bytes, throws. The stream is
        /// left just after the magic, where both header readers start.
        /// </summary>
        private SdfMode DetermineSdfMode(Stream stream)
        {
            byte[] b = new byte[8];

            int c = stream.Read(b, 0, b.Length);
            if (c != b.Length)
            {
                throw new InvalidOperationException("Invalid SDF-file.");
            }

            string header = Encoding.ASCII.GetString(b);
            if (header.Length != b.Length)
            {
                throw new InvalidOperationException("Invalid SDF-file.");
            }

            header = header.ToLowerInvariant();

            if (string.CompareOrdinal(header, "aiso-1.0") == 0)
            {
                return SdfMode.Text;
            }

            if (string.CompareOrdinal(header, "biso-1.0") == 0)
            {
                return SdfMode.Binary;
            }

            throw new InvalidOperationException("Invalid SDF-file.");
        }

        /// <summary>
        /// Reads the fixed 73-byte binary header that follows the magic. By offset: 10-byte
        /// manufacturer id at 0, two 12-character dates at 10 and 22, Int16 point counts at 34 and
        /// 36, and four doubles (X, Y and Z scale, Z resolution) from 38 to 69. Compression is at
        /// 70 and the data type code at 71; byte 72 is read but not interpreted.
        /// </summary>
        private SdfFileInformation ReadHeaderBinary(Stream stream)
        {
            byte[] buf = new byte[73];

            int read = stream.Read(buf, 0, buf.Length);
            if (read != buf.Length)
            {
                throw new InvalidOperationException("Invalid SDF-file.");
            }

            SdfFileInformation info = new SdfFileInformation();
            info.ManufacturerId = GetStringFromBytesAsciiEncoding(buf, 0, 10);
            info.CreationDateTime = GetDateTimeFromBytes(buf, 10);
            info.LastModifiedDateTime = GetDateTimeFromBytes(buf, 22);
            // The counts come from Int16 fields, so stored values above 32767 read as negative and
            // are then rejected by ThrowIfDimensionsInvalid.
            info.NumPointsX = BitConverter.ToInt16(buf, 34);
            info.NumPointsY = BitConverter.ToInt16(buf, 36);
            info.ScaleX = BitConverter.ToDouble(buf, 38);
            info.ScaleY = BitConverter.ToDouble(buf, 46);
            info.ScaleZ = BitConverter.ToDouble(buf, 54);
            info.ResolutionZ = BitConverter.ToDouble(buf, 62);
            info.Compression = buf[70];

            switch (buf[71])
            {
                case 5:
                    info.DataType = DataType.Int16;
                    break;

                case 6:
                    info.DataType = DataType.Int32;
                    break;

                case 7:
                    info.DataType = DataType.Double;
                    break;

                default:
                    throw new InvalidOperationException("Invalid SDF-file.");
            }

            return info;
        }

        /// <summary>
        /// Parses "key = value" lines up to a line that is exactly "*", then leaves the stream just
        /// after that '*'. Keys are matched case-sensitively, unknown keys are ignored, blank lines
        /// are skipped and a non-blank line without '=' throws.
        /// </summary>
        private SdfFileInformation ReadHeaderAscii(Stream stream)
        {
            SdfFileInformation info = new SdfFileInformation();

            long startPos = stream.Position;

            int bytesRead = 0;

            // leaveOpen keeps the stream usable after the reader is disposed. The reader buffers
            // up to 4096 bytes ahead, so the stream position says nothing about where the header
            // ended; line lengths are summed instead.
            using (TextReader reader = new StreamReader(stream, Encoding.ASCII, false, 4096, true))
            {
                while (true)
                {
                    string line = reader.ReadLine();

                    if (String.CompareOrdinal(line, "*") == 0)
                    {
                        // ReadLine drops line terminators, so bytesRead is already below the true
                        // offset of the '*' line; subtracting one more keeps the seek target at or
                        // before that '*', never past it.
                        bytesRead = bytesRead > 0 ? bytesRead - 1 : bytesRead;
                        break;
                        // Keine weitere Auswertung mehr
                    }

                    // Characters equal bytes for ASCII; the terminators are not counted.
                    bytesRead += line.Length;
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        string key;
                        string value;
                        if (ParseKeyValue(line, out key, out value) == false)
                        {
                            throw new InvalidOperationException("Invalid SDF-file.");
                        }

                        if (string.CompareOrdinal(key, "ManufacID") == 0)
                        {
                            info.ManufacturerId = value;
                        }
                        else if (String.CompareOrdinal(key, "CreateDate") == 0)
                        {
                            info.CreationDateTime = DateTimeFromDdMmYyyyHhMm(value);
                        }
                        else if (String.CompareOrdinal(key, "ModDate") == 0)
                        {
                            info.LastModifiedDateTime = DateTimeFromDdMmYyyyHhMm(value);
                        }
                        else if (String.CompareOrdinal(key, "NumPoints") == 0)
                        {
                            int val;
                            // A non-numeric or non-positive count throws.
                            ThrowInvalidFormatIfFalse(int.TryParse(value, out val));
                            ThrowInvalidFormatIfFalse(val > 0);
                            info.NumPointsX = val;
                        }
                        else if (String.CompareOrdinal(key, "NumProfiles") == 0)
                        {
                            int val;
                            ThrowInvalidFormatIfFalse(int.TryParse(value, out val));
                            ThrowInvalidFormatIfFalse(val > 0);
                            info.NumPointsY = val;
                        }
                        else if (String.CompareOrdinal(key, "Xscale") == 0)
                        {
                            double val;
                            // NumberStyles.Any with the invariant culture accepts signs, exponents
                            // and '.' as decimal point, as in 1.0E-6.
                            ThrowInvalidFormatIfFalse(double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out val));
                            info.ScaleX = val;
                        }
                        else if (String.CompareOrdinal(key, "Yscale") == 0)
                        {
                            double val;
                            ThrowInvalidFormatIfFalse(double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out val));
                            info.ScaleY = val;
                        }
                        else if (String.CompareOrdinal(key, "Zscale") == 0)
                        {
                            double val;
                            ThrowInvalidFormatIfFalse(double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out val));
                            info.ScaleZ = val;
                        }
                        else if (String.CompareOrdinal(key, "Zresolution") == 0)
                        {
                            double val;
                            ThrowInvalidFormatIfFalse(double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out val));
                            info.ResolutionZ = val;
                        }
                        else if (String.CompareOrdinal(key, "DataType") == 0)
                        {
                            int val;
                            ThrowInvalidFormatIfFalse(int.TryParse(value, out val));
                            switch (val)
                            {
                                case 5:
                                    info.DataType = DataType.Int16;
                                    break;
                                case 6:
                                    info.DataType = DataType.Int32;
                                    break;
                                case 7:
                                    info.DataType = DataType.Double;
                                    break;
                                default:
                                    throw new InvalidOperationException("Invalid SDF-file.");
                            }
                        }
                    }
                }
            }

            // Seeks back from wherever buffering left the stream to a point at or before the
            // terminating '*', then scans byte by byte so the stream ends right after it; reaching
            // the end first throws.
            stream.Seek(startPos + bytesRead, SeekOrigin.Begin);

            int c;
            do
            {
                c = stream.ReadByte();
                if (c < 0)
                {
                    throw new InvalidOperationException("Invalid SDF-file.");
                }
            } while (c != '*');

            return info;
        }

        /// <summary>
        /// Case-insensitive ordinal match, so "bad", "BAD" and "Bad" all mark a missing point; null
        /// does not match.
        /// </summary>
        private static bool IsBad(string s)
        {
            return String.Compare(s, "bad", StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Bytes per binary point: 2, 4 or 8.
        /// </summary>
        private static int GetBinaryPointSize(DataType dataType)
        {
            switch (dataType)
            {
                case DataType.Int16:
                    return sizeof(short);
                case DataType.Int32:
                    return sizeof(Int32);
                default:
                    return sizeof(double);
            }
        }

        /// <summary>
        /// Rejects negative counts, a point total above the largest array length, and a total the
        /// bytes after the header cannot hold at minBytesPerPoint each. The product is formed in
        /// long, so even two counts near int.MaxValue cannot overflow.
        /// </summary>
        private static void ThrowIfDimensionsInvalid(SdfFileInformation sdfInfo, long dataLength, int minBytesPerPoint)
        {
            ThrowInvalidFormatIfFalse(sdfInfo.NumPointsX >= 0 && sdfInfo.NumPointsY >= 0);
            long points = (long)sdfInfo.NumPointsX * sdfInfo.NumPointsY;
            ThrowInvalidFormatIfFalse(points <= 0x7FFFFFC7 /* the largest array length (Array.MaxLength of .NET 6) */);
            ThrowInvalidFormatIfFalse(dataLength >= 0 && points <= dataLength / minBytesPerPoint);
        }

        private static void ThrowInvalidFormatIfFalse(bool b)
        {
            if (b == false)
                 throw new InvalidOperationException("Invalid SDF-file.");
        }

        /// <summary>
        /// Splits at the first '=' and trims both sides: " Xscale = 1.0E-6 " gives key "Xscale" and
        /// value "1.0E-6". A leading '=' gives an empty key, a trailing one an empty value, and no
        /// '=' returns false with both outputs null.
        /// </summary>
        private static bool ParseKeyValue(string s, out string key, out string value)
        {
            int i = s.IndexOf('=');

            if (i < 0)
            {
                key = null;
                value = null;
                return false;
            }

            if (i > 0)
            {
                key = s.Substring(0, i).Trim();
            }
            else
            {
                key = String.Empty;
            }

            int next = i + 1;

            if (next >= s.Length)
            {
                value = string.Empty;
            }
            else
            {
                value = s.Substring(next).Trim();
            }

            return true;
        }

        /// <summary>
        /// Turns the 12 header bytes at offset into a string with GetStringFromBytesAsciiEncoding
        /// and parses it as a date; an unparsable value yields null rather than an error.
        /// </summary>
        private static DateTime? GetDateTimeFromBytes(byte[] buffer, int offset)
        {
            string s = GetStringFromBytesAsciiEncoding(buffer, offset, 12);
            return DateTimeFromDdMmYyyyHhMm(s);
        }

        /// <summary>
        /// Parses exactly 12 digits as day, month, year, hour and minute into a local-time
        /// DateTime. A wrong length or any non-digit returns null; digits that form no valid date,
        /// such as month 13 or hour 25, raise ArgumentOutOfRangeException, which is caught and also
        /// returns null.
        /// </summary>
        private static DateTime? DateTimeFromDdMmYyyyHhMm(string s)
        {
            // [tt*2][mm*2][yyyy*4][hh*2][mm*2]
            if (s.Length != 12)
            {
                return null;
            }

            if (s.Any(c => { return !char.IsDigit(c); }))
            {
                return null;
            }

            // Gucke, ob es sich um ein gültiges Datum handelt
            int day = int.Parse(s.Substring(0, 2));
            int month = int.Parse(s.Substring(2, 2));
            int year = int.Parse(s.Substring(4, 4));
            int hour = int.Parse(s.Substring(8, 2));
            int minute = int.Parse(s.Substring(10, 2));

            try
            {
                DateTime x = new DateTime(year, month, day, hour, minute, 0, 0, DateTimeKind.Local);
                return x;
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
        }
    }
}
