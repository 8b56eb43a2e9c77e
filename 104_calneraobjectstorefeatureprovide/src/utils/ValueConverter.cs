/*
 * Packs Int64 and Double values into byte arrays, 8 bytes each in little-endian order, and reads
 * them back. Doubles travel as their raw bit pattern. The versioned overload puts a version byte
 * at index 0 ahead of the doubles; ValueExtractor reads that layout starting at index 1.
 */
namespace calnera.objectstore.featureprovider.utils;

class ValueConverter
{
    public static Byte [] GetBytes (Int64 value)
    {
        var buffer = new Byte [8];
        CopyBytes (buffer, 0, value);
        return buffer;
    }

    public static Byte [] GetBytes (Byte version, params Double [] values)
    {
        // Layout: 1 version byte, then 8 bytes per double. Three values give 25 bytes.
        var result = new Byte [1 + 8 * values.Length];
        result [0] = version;
        CopyBytes (result, 1, values);

        return result;
    }

    public static Byte [] GetBytes (params Double [] values)
    {
        var result = new Byte [8 * values.Length];
        CopyBytes (result, 0, values);

        return result;
    }

    public static Int32 CopyBytes (Byte [] target, Int32 targetIndex, params Int64 [] values)
    {
        foreach (var x in values)
        {
            CopyBytesImpl (x, 8, target, targetIndex);
            targetIndex += 8;
        }

        // The returned index is where the next value would go, so calls can be chained.
        return targetIndex;
    }

    public static Int32 CopyBytes (Byte [] target, Int32 targetIndex, params Double [] values)
    {
        foreach (var x in values)
        {
            CopyBytesImpl (BitConverter.DoubleToInt64Bits (x), 8, target, targetIndex);
            targetIndex += 8;
        }

        return targetIndex;
    }

    static void CopyBytesImpl (Int64 value, Int32 bytes, Byte [] target, Int32 targetIndex)
    {
        for (var i = 0; i < bytes; i++)
        {
            // The lowest byte is written first. 0x0102 becomes 02 01 00 00 00 00 00 00.
            target [i + targetIndex] = (Byte)(value & 0xFF);
            value >>= 8;
        }
    }

    public static Int64 ToInt64 (Byte [] bytes, Int32 index = 0)
    {
        return FromBytes (bytes, index, 8);
    }

    public static Double ToDouble (Byte [] bytes, Int32 index = 0)
    {
        return BitConverter.Int64BitsToDouble (FromBytes (bytes, index, 8));
    }

    static Int64 FromBytes (Byte [] buffer, Int32 startIndex, Int32 bytesToConvert)
    {
        Int64 result = 0;
        for (Int32 i = 0; i < bytesToConvert; i++)
            result = (result << 8) | buffer [startIndex + bytesToConvert - 1 - i];

        return result;
    }
}
