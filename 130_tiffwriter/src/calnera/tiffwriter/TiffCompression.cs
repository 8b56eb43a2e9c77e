namespace calnera.tiffwriter {
    /// <summary>
    /// The compression of the written pages, as libtiff numbers it.
    /// </summary>
    public enum TiffCompression {
        None = 1,
        TIFF_LZW = 5
    }
}
