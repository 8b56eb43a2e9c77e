using calnera.ImageAbstraction;

namespace calnera.ImageExport
{
    /// <summary>
    /// The "Always" values apply the same choice to all later files too.
    /// </summary>
    public enum OverwriteOptions
    {
        Skip,
        SkipAlways,
        Overwrite,
        OverwriteAlways,
        SkipAll = SkipAlways,
        OverwriteOnce = Overwrite,
        ReplaceFile = Overwrite,
        OverwriteAll = OverwriteAlways
    }

    /// <summary>
    /// Specifies the dimension order required by the export target.
    /// </summary>
    public enum ExportDimensionOrder
    {
        /// <summary>Dimension handling is format specific/does not apply.</summary>
        None,
        /// <summary>Multi-page data is ordered X, Y, Channel, Z, T.</summary>
        XYCZT,
        /// <summary>Multi-page data is ordered X, Y, Z, Channel, T.</summary>
        XYZCT,
        /// <summary>Channel fastest, then Z, then T: the order of XYCZT.</summary>
        XYZTC = XYCZT
    }

    /// <summary>
    /// Specifies the pixel type to be exported.
    /// </summary>
    public enum ExportPixelType
    {
        /// <summary>
        /// Marks a type that cannot be exported.
        /// </summary>
        Invalid = -1,
        /// <summary>8-bit unsigned integer pixel data.</summary>
        UInt8 = 0,
        /// <summary>16-bit unsigned integer pixel data.</summary>
        UInt16 = 1,
        /// <summary>32-bit unsigned integer pixel data.</summary>
        UInt32 = 2,
        /// <summary>32-bit floating point pixel data.</summary>
        Float32 = 3,
        /// <summary>
        /// Colour pixel data; TIFF targets then write one file without a channel suffix.
        /// </summary>
        RGB = 4,
        RGB24 = RGB,
    }
}
