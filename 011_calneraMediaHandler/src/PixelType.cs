using System;

namespace calnera.MediaHandler
{
    /// <summary>
    /// The numbers are shared with native code, which receives them as Int32 pixel types; Keep sits
    /// apart from the others at 100.
    /// </summary>
    public enum PixelType
    {
        Unknown = 0,
        UInt8 = 1,
        UInt16 = 2,
        UInt32 = 3,
        Float32 = 4,
        BGR24 = 5,
        BGR32 = 6,
        BGR48 = 7,
        BGR96 = 8,
        Keep = 100,
        Auto = Keep,
        Unsigned8Bit = UInt8,
        GrayscaleUnsigned8Bit = UInt8,
        GrayscaleUnsigned16Bit = UInt16,
        GrayscaleUnsigned32Bit = UInt32,
        Float = Float32,
        GrayScaleFloat32Bit = Float32,
        // The names the import engine (012) and its dialogs (142) use for the values above;
        // custom is "no pixel type chosen" (the target takes the sources' largest).
        custom = Keep,
        Uint16 = UInt16,
        Int16 = UInt16,
        _8Bit = UInt8,
        _16Bit = UInt16,
        PixelType_8Bit = UInt8,
        PixelType_16Bit = UInt16,
        PixelType_32Bit = UInt32,
        PixelType_32BitReal = Float32
    }
}
