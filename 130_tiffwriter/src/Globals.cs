internal partial class Globals {
    /// <summary>
    /// Binds to the native libtiff library with the cdecl calling convention, and SetLastError
    /// keeps the OS error code readable after each call; TIFFClose releases a handle from
    /// TIFFOpenW.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("libtiff", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void TIFFClose(tiff* tif);

    /// <summary>
    /// Takes a UTF-16 path and a narrow mode string; libtiff returns a null handle when the file
    /// cannot be opened.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("libtiff", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tiff* TIFFOpenW(char* path, sbyte* mode);

    /// <summary>
    /// Writes one row from the buffer into the given sample plane; libtiff returns 1 on success and
    /// -1 on error.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("libtiff", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int TIFFWriteScanline(tiff* tif, void* buffer, uint row, ushort sample);

    /// <summary>
    /// Writes the current image directory, after which libtiff starts a fresh directory for a
    /// following image.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("libtiff", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int TIFFWriteDirectory(tiff* tif);

    /// <summary>
    /// Maps each of the four PixelType values to a lowercase name; any other value falls out of the
    /// switch and throws.
    /// </summary>
    internal static string GetPixelTypeString(calnera.ImageAbstraction.PixelType pixelType) {
        switch (pixelType) {
        case calnera.ImageAbstraction.PixelType.UInt8:
            return "uint8";
        case calnera.ImageAbstraction.PixelType.UInt16:
            return "uint16";
        case calnera.ImageAbstraction.PixelType.UInt32:
            return "uint32";
        case calnera.ImageAbstraction.PixelType.Float:
            return "float";
        }
        throw new System.ArgumentOutOfRangeException("pixelType");
    }

    /// <summary>
    /// Decides the size from the type argument alone: byte gives 1, ushort gives 2, and every other
    /// type, including float, uint or even double, gives 4.
    /// </summary>
    internal static int GetBytesPerPixel<T>() {
        if (typeof(T) == typeof(byte)) {
            return 1;
        }
        int bytes;
        if (!(typeof(T) == typeof(ushort))) {
            bytes = 4;
        } else {
            bytes = 2;
        }
        return bytes;
    }
}
