using System;

namespace calnera.objectstore.features
{
    /// <summary>
    ///  A converter class for converting 'long?' to byte array and converting it back.
    /// </summary>
    internal static class NullableInt64ToBytesConverter
    {
        /// <remarks>
        /// Little endian. The first 8 bytes contain the value. The last byte is 1 if the value is null otherwise 0.
        /// </remarks>
        public const int Size = 9;
        /// <summary>
        /// Flag byte that follows the 8 value bytes.
        /// </summary>
        private const int NullByteIndex = 8;

        public static byte[] ToBytes(long? value)
        {
            // BitConverter uses machine byte order. Only little endian is accepted, so the stored
            // layout stays fixed.
            CheckLittleEndian();

            var bytes = new byte[Size];
            if (value.HasValue)
            {
                byte[] valueBytes = BitConverter.GetBytes(value.Value);
                Array.Copy(valueBytes, bytes, valueBytes.Length);
            }
            else
            {
                // For null, the 8 value bytes stay zero and only the flag byte is 1.
                bytes[NullByteIndex] = 1;
            }

            return bytes;
        }

        public static long? FromBytes(byte[] bytes)
        {
            CheckLittleEndian();

            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }
            if (bytes.Length != Size)
            {
                throw new ArgumentException($"Expected {Size} bytes, got {bytes.Length}.");
            }

            // Only flag 1 means null; any other flag byte value is read as a value.
            if (bytes[NullByteIndex] == 1)
            {
                return default;
            }

            return BitConverter.ToInt64(bytes, 0);
        }

        private static void CheckLittleEndian()
        {
            if(!BitConverter.IsLittleEndian)
                throw new NotSupportedException("Big endian byte order is not supported.");
        }
    }
}
