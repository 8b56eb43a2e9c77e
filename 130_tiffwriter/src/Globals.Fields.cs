/// <summary>
/// The fixed-argument forms of libtiff's variadic TIFFSetField (stubs/libtiff) and the tags the
/// writers set.
/// </summary>
internal partial class Globals {
    internal const uint TIFFTAG_IMAGEWIDTH = 256;
    internal const uint TIFFTAG_IMAGELENGTH = 257;
    internal const uint TIFFTAG_BITSPERSAMPLE = 258;
    internal const uint TIFFTAG_COMPRESSION = 259;
    internal const uint TIFFTAG_PHOTOMETRIC = 262;
    internal const uint TIFFTAG_IMAGEDESCRIPTION = 270;
    internal const uint TIFFTAG_SAMPLESPERPIXEL = 277;
    internal const uint TIFFTAG_ROWSPERSTRIP = 278;
    internal const uint TIFFTAG_XRESOLUTION = 282;
    internal const uint TIFFTAG_YRESOLUTION = 283;
    internal const uint TIFFTAG_PLANARCONFIG = 284;
    internal const uint TIFFTAG_RESOLUTIONUNIT = 296;
    internal const uint TIFFTAG_SAMPLEFORMAT = 339;

    internal const uint PHOTOMETRIC_MINISBLACK = 1;
    internal const uint PHOTOMETRIC_RGB = 2;
    internal const uint PLANARCONFIG_CONTIG = 1;
    internal const uint RESUNIT_INCH = 2;
    internal const uint SAMPLEFORMAT_UINT = 1;
    internal const uint SAMPLEFORMAT_IEEEFP = 3;

    [System.Runtime.InteropServices.DllImport("libtiff", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    internal static extern unsafe int TIFFSetFieldInt(tiff* tif, uint tag, uint value);

    [System.Runtime.InteropServices.DllImport("libtiff", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    internal static extern unsafe int TIFFSetFieldDouble(tiff* tif, uint tag, double value);

    [System.Runtime.InteropServices.DllImport("libtiff", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    internal static extern unsafe int TIFFSetFieldString(tiff* tif, uint tag, byte[] value);

    internal static byte[] Ascii(string text) {
        return System.Text.Encoding.UTF8.GetBytes((text ?? string.Empty) + "\0");
    }

    /// <summary>
    /// Opens the file for writing ("w"; "w8" for BigTIFF) through TIFFOpenW; throws IOException
    /// when it cannot be created.
    /// </summary>
    internal static unsafe tiff* OpenForWriting(string fileName, bool bigTiff) {
        byte[] mode = System.Text.Encoding.ASCII.GetBytes(bigTiff ? "w8\0" : "w\0");
        tiff* t;
        fixed (char* path = fileName)
        fixed (byte* m = mode) {
            t = TIFFOpenW(path, (sbyte*)m);
        }
        if (t == null) {
            throw new System.IO.IOException("Cannot create " + fileName);
        }
        return t;
    }

    /// <summary>
    /// Sets the fields of one page: size, samples, sample type, compression, resolution in
    /// pixels per inch, and the description.
    /// </summary>
    internal static unsafe void SetPageFields(tiff* t, int width, int height, int samplesPerPixel, int bytesPerSample, bool floatingPoint,
        calnera.tiffwriter.TiffCompression compression, double resX, double resY, string description) {
        TIFFSetFieldInt(t, TIFFTAG_IMAGEWIDTH, (uint)width);
        TIFFSetFieldInt(t, TIFFTAG_IMAGELENGTH, (uint)height);
        TIFFSetFieldInt(t, TIFFTAG_BITSPERSAMPLE, (uint)(bytesPerSample * 8));
        TIFFSetFieldInt(t, TIFFTAG_SAMPLESPERPIXEL, (uint)samplesPerPixel);
        TIFFSetFieldInt(t, TIFFTAG_SAMPLEFORMAT, floatingPoint ? SAMPLEFORMAT_IEEEFP : SAMPLEFORMAT_UINT);
        TIFFSetFieldInt(t, TIFFTAG_PHOTOMETRIC, samplesPerPixel == 3 ? PHOTOMETRIC_RGB : PHOTOMETRIC_MINISBLACK);
        TIFFSetFieldInt(t, TIFFTAG_PLANARCONFIG, PLANARCONFIG_CONTIG);
        TIFFSetFieldInt(t, TIFFTAG_COMPRESSION, (uint)compression);
        TIFFSetFieldInt(t, TIFFTAG_ROWSPERSTRIP, 1);
        TIFFSetFieldInt(t, TIFFTAG_RESOLUTIONUNIT, RESUNIT_INCH);
        TIFFSetFieldDouble(t, TIFFTAG_XRESOLUTION, resX);
        TIFFSetFieldDouble(t, TIFFTAG_YRESOLUTION, resY);
        if (!string.IsNullOrEmpty(description)) {
            TIFFSetFieldString(t, TIFFTAG_IMAGEDESCRIPTION, Ascii(description));
        }
    }

    /// <summary>Writes the rows of a buffer holding rows of rowBytes bytes, from row firstRow on.</summary>
    internal static unsafe void WriteRows(tiff* t, byte* data, int rows, int rowBytes, int firstRow) {
        for (int y = 0; y < rows; y++) {
            if (TIFFWriteScanline(t, data + (long)y * rowBytes, (uint)(firstRow + y), 0) < 0) {
                throw new System.IO.IOException("Cannot write row " + (firstRow + y));
            }
        }
    }
}
