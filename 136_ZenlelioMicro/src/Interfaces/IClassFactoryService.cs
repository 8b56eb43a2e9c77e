namespace Zenlelio.Micro.Interfaces;

using Zenlelio.Micro.Native.Interfaces;

/// <summary>
/// This interface defines an service which allows to create classes with a certain context
/// </summary>
public interface IClassFactoryService : IService
{
    /// <summary>
    /// Creates an ImgReadLsm class instance
    /// </summary>
    /// <param name="fileName">File name of the LSM file to be read</param>
    /// <param name="delayLoad">True in order to read the LSM file in a background task in asynchronous way</param>
    /// <returns></returns>
    ILSMImporter CreateLsmImporter(string fileName, bool delayLoad);

    /// <summary>
    /// Creates a contour finder
    /// </summary>
    /// <returns></returns>
    ICracksToPolygon CreateCracksToPolygon();

    /// <summary>
    /// Creates an enumerator with all MovieWriter centers
    /// </summary>
    /// <returns></returns>
    IMovieWriterEnumerator CreateMovieWriterEnumerator();

    /// <summary>
    /// Creates a class for working with TIFF files exported by Libtiff
    /// </summary>
    /// <returns></returns>
    IOpenLibTiff CreateLibTiff();

    /// <summary>
    /// Creates an object to export openGPS files
    /// </summary>
    /// <returns></returns>
    IOpenGpsExporter CreateOpenGpsExporter();

    /// <summary>
    /// Create an instance of ImagingFunctions
    /// </summary>
    /// <returns></returns>
    IImagingFunctions CreateImagingFunctions();

    /// <summary>
    /// Create an instance of MiscUtilities
    /// </summary>
    /// <returns>The new instance</returns>
    IMiscUtilities CreateMiscUtilities();

    /// <summary>
    /// Create an instance of WicJpgXrEncoder
    /// </summary>
    /// <returns>The new instance</returns>
    IWicJpgXrEncoder CreateWicJpgXrEncoder();
    
    /// <summary>
    /// Creates an instance of IUnbufferedWriterFactory
    /// </summary>
    /// <returns></returns>
    IUnbufferedWriterFactory CreateUnbufferedWriterFactory();

    /// <summary>
    /// Creates an instance of IZstdFactory.
    /// </summary>
    /// <returns></returns>
    IZstdFactory CreateZstdFactory();
}
