namespace calnera.ipl;

/// <summary>Indicates the type of the values stored in an image. Values greater than 100 are regions containing
/// equal values and will automatically converted to their non-region counterparts when needed.</summary>
public enum PixelType
{
    /// <summary>An unknown pixel type used for initializing empty values.</summary>
    Unknown = 0,

    /// <summary>8 bit unsigned integer.</summary>
    UChar = 1,

    /// <summary>16 bit unsigned integer.</summary>
    UShort = 2,

    /// <summary>32 bit unsigned integer.</summary>
    UInt = 3,

    /// <summary>32 bit floating point value as per IEEE 754.</summary>
    Float = 4,

    /// <summary>The names the spine tracer (092) uses: 32 bit float (single), 32 bit integer labels.</summary>
    FLT32 = Float, Sgl = Float, INT32 = UInt,
}
