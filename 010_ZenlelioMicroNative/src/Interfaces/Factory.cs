namespace Zenlelio.Micro.Native.Interfaces
{
  using System;

  using Zenlelio.Micro.Native.Implementation;

  /// <summary>
  /// Factory class to create instances.
  /// </summary>
  public class Factory
  {
    /// <summary>Create an instance to call into library Libimaging::ZSTD.</summary>
    /// <returns>The instance of type <see cref="IZstdCompressBasic"/>.</returns>
    public static IZstdCompressBasic CreateZstdCompress()
    {
      // The same cached instance is returned on every call, so implementations behind these Lazy
      // fields must tolerate shared use.
      return zstdCompressInstance.Value;
    }

    /// <summary>Create an instance to call into library Libimaging::CracksToPolygon.</summary>
    /// <returns>The instance of type <see cref="ICracksToPolygon"/>.</returns>
    public static ICracksToPolygon CreateCracksToPolygon()
    {
      return cracksToPolygonInstance.Value;
    }

    /// <summary>Create an instance to call into library Libimaging::ZSTD.</summary>
    /// <returns>The instance of type <see cref="IZstdDecompressBasic"/>.</returns>
    public static IZstdDecompressBasic CreateZstdDecompress()
    {
      return zstdDecompressInstance.Value;
    }

    /// <summary>Create an instance to call into library Libimaging::ZSTD_Factory.</summary>
    /// <returns>The instance of type <see cref="IZstdFactory"/>.</returns>
    public static IZstdFactory CreateZstdFactory()
    {
      return zstdFactoryInstance.Value;
    }

    /// <summary>Create an instance to call into library Libimaging::ZSTD_SupportFunctions.</summary>
    /// <returns>The instance of type <see cref="IZstdSupportFunctions"/>.</returns>
    public static IZstdSupportFunctions CreateZstdSupportFunctions()
    {
      return zstdSupportFunctionsInstance.Value;
    }

    /// <summary>Create an instance to call into library Libimaging::WicJpgXrEncoder.</summary>
    /// <returns>The instance of type <see cref="IWicJpgXrEncoder"/>.</returns>
    public static IWicJpgXrEncoder CreateWicJpgXrEncoder()
    {
      return wicJpgXrEncoderInstance.Value;
    }

    /// <summary>Creates miscellaneous utilities.</summary>
    public static IMiscUtilities CreateMiscUtilities()
    {
      // A new instance is made on every call, unlike the cached ones; callers get no shared state
      // from here.
      return new MiscUtilities();
    }

    /// <summary>Create an Unbuffered Random Write factory.</summary>
    public static IUnbufferedWriterFactory CreateUnbufferedWriterFactory()
    {
      // A new factory is made on every call.
      return new UrbWriterFactory();
    }

    /// <summary>Creates a class to do imaging operations.</summary>
    public static IImagingFunctions CreateImagingFunctions()
    {
      // The same cached instance is returned on every call.
      return imagingFunctionsInstance.Value;
    }

    /// <summary>Creates an object to write out movies.</summary>
    /// <returns>A new instance of an object implementing <see cref="IMovieWriterEnumerator"/>.</returns>
    /// <seealso cref="IMovieWriterEnumerator"/>
    /// <seealso cref="IMovieWriter"/>
    public static IMovieWriterEnumerator CreateMovieWriterEnumerator()
    {
      // A new enumerator is made on every call.
      return new MovieWriterEnumerator();
    }

    /// <summary>Create an instance of a factory to import LSM files.</summary>
    public static ILSMImportFactory CreateLSMImportFactory()
    {
      // A new factory is made on every call.
      return new LsmImporterFactory();
    }

    /// <summary>Create a class to operate with an OpenGPS Topography.</summary>
    public static IOpenGpsExporter CreateOpenGpsExporter()
    {
      // The same cached instance is returned on every call.
      return openGpsExporterInstance.Value;
    }

    /// <summary>Creates an object allowing access to LibTiff's functionality.</summary>
    public static IOpenLibTiff CreateLibTiff()
    {
      // A new object is made on every call, so each caller owns its LibTiff state.
      return new OpenLibTiff();
    }

    /// <summary>Caching variable for CracksToPolygon (<see cref="ICracksToPolygon.CrackToPolygon"/>). Lazily instantiated on first use.</summary>
    private static Lazy<CracksToPolygon> cracksToPolygonInstance = new Lazy<CracksToPolygon>();

    /// <summary>Caching variable for ZSTD_decompress.Functions (<see cref="IZstdDecompressBasic"/>). Lazily instantiated on first use.</summary>
    private static Lazy<ZstdDecompress> zstdDecompressInstance = new Lazy<ZstdDecompress>();

    /// <summary>Caching variable for ZSTD_compress2 (<see cref="IZstdCompressBasic"/>). Lazily instantiated on first use.</summary>
    private static Lazy<ZstdCompress> zstdCompressInstance = new Lazy<ZstdCompress>();

    /// <summary>Caching variable for WIMJPG_XRENCODER functions (<see cref="IWicJpgXrEncoder"/>). Lazily instantiated on first use.</summary>
    private static Lazy<WicJpgXrEncoder> wicJpgXrEncoderInstance = new Lazy<WicJpgXrEncoder>();

    /// <summary>Caching variable for ZSTD_factory functions (<see cref="IZstdFactory"/>). Lazily instantiated on first use.</summary>
    private static Lazy<ZstdFactory> zstdFactoryInstance = new Lazy<ZstdFactory>();

    /// <summary>Caching variable for ZSTD_SupportFunctions functions (<see cref="IZstdSupportFunctions"/>). Lazily instantiated on first use.</summary>
    private static Lazy<ZstdSupportFunctions> zstdSupportFunctionsInstance = new Lazy<ZstdSupportFunctions>();

    /// <summary>Imaging functions. Lazily instantiated on first use.</summary>
    private static Lazy<ImagingFunctions> imagingFunctionsInstance = new Lazy<ImagingFunctions>();

    /// <summary>The single instance of the topo exporter interface. Lazily instantiated on first use.</summary>
    private static Lazy<OpenGpsExporter> openGpsExporterInstance = new Lazy<OpenGpsExporter>();
  }
}
