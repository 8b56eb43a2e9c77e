namespace Zenlelio.Micro.Native.Interfaces
{
  using System;
  using System.Collections.Generic;
  using System.Windows.Media.Imaging;

  /// <summary>The pixel types of the native library; the numbers are the ones the native functions use.</summary>
  public enum PixelType
  {
    Gray8 = 0,
    Gray16 = 1,
    Gray32Float = 2,
    Bgr24 = 3,
    Bgr48 = 4,
    Bgr96Float = 8,
    Bgra32 = 9,
    Gray64ComplexFloat = 10,
    Bgr192ComplexFloat = 11,
  }

  /// <summary>The dimensions of a bounds; Z to B are the nine the native bounds carry, in their order.</summary>
  public enum DimensionIndex
  {
    Z = 1,
    C = 2,
    T = 3,
    R = 4,
    S = 5,
    I = 6,
    H = 7,
    V = 8,
    B = 9,
    Scene = 10,
  }

  /// <summary>Start and size of each valid dimension.</summary>
  public interface IDimensionBounds
  {
    IEnumerable<DimensionAndRange> Enumerate();
  }

  /// <summary>How a frame is fitted into the movie size.</summary>
  public enum MovieResizeMode : byte
  {
    FitAndCrop = 0,
    FitAll = 1,
    FitAndStretch = 2,
    Crop = 3,
  }

  /// <summary>The pixel aspect ratio of a movie format (1, 2 and 3 in the native format info).</summary>
  public enum MovieAspectRatio
  {
    FourByThree = 1,
    SixteenByNine = 2,
    SquarePixels = 3,
  }

  public enum AddFrameReturnValue
  {
    AddFrameOK,
    AddFrameOutOfMemory,
  }

  public struct LSMTileInfo
  {
    public int StartX { get; init; }

    public int StartY { get; init; }

    public int Width { get; init; }

    public int Height { get; init; }

    public int LsmMIndex { get; init; }
  }

  public struct LSMSceneInfo
  {
    public int StartX { get; init; }

    public int StartY { get; init; }

    public double StagePosX { get; init; }

    public double StagePosY { get; init; }
  }

  public struct LSMScalingInfo
  {
    public double ScaleX { get; init; }

    public double ScaleY { get; init; }

    public double ScaleZ { get; init; }
  }

  /// <summary>Focus position and time of a sub-block; null where the file gives none.</summary>
  public struct LSMSubBlockMetadataInfo
  {
    public double? FocusPosition { get; set; }

    public double? AcquisitionTime { get; set; }
  }

  public interface IZstdCompressBasic
  {
    nuint CalculateMaxCompressedSize(nuint sizeSrcData);

    UIntPtr Compress(IntPtr srcData, nuint sizeSrcData, IntPtr compressedData, nuint compressedSizeData, IReadOnlyDictionary<string, object> options);
  }

  public interface IZstdCompressBasicEx : IZstdCompressBasic
  {
  }

  public interface IZstdDecompressBasic
  {
    nuint Decompress(nint compressedData, nuint sizeCompressedData, nint decompressedData, nuint sizeDecompressedData);

    ulong GetUncompressedSize(nint compressedData, nuint sizeCompressedData);
  }

  public interface IZstdSupportFunctions
  {
    void HighLowBytePack(IntPtr data, nuint sizeData, IntPtr dest);
  }

  public interface IZstdFactory
  {
    IZstdSupportFunctions SupportFunctions { get; }

    bool IsContextCacheEnabled { get; }

    void EnableContextCache();

    IZstdCompressBasic GetCompressBasic();

    IZstdCompressBasicEx GetCompressBasicEx();

    IZstdDecompressBasic GetDecompressBasic();
  }

  public interface ICracksToPolygon
  {
    bool CrackToPolygon(ushort[] cracks, int cracksCount, in PointDouble start, double bitmapPixelWidthScale, double bitmapPixelHeightScale, double offsetX, double offsetY, System.Drawing.Point[] points, int pointsCnt, ref int pointsUsed);
  }

  public interface IImagingFunctions
  {
    void FillBitonal(IntPtr data, int stride, int width, int height, int rectX, int rectY, int rectWidth, int rectHeight, bool value);
  }

  public interface ILibTiffRead : IDisposable
  {
    byte[] GetFieldAsByte(int tag);

    int? GetFieldAsInt(int tag);

    void Seek(int dirNo);

    PixelType? GetPixelType();

    void ReadImage(LibTiffReadImageInfo imageInfo);

    void Close();

    int ComputeStrip(int row, short sample);

    int ComputeTile(int x, int y, int z, short s);

    bool IsTiled();
  }

  public interface ILibTiffWrite : IDisposable
  {
    void Close();

    int ComputeStrip(int row, short sample);

    int ComputeTile(int x, int y, int z, short s);

    int DefaultStripSize(int request);

    int Flush();

    int SetField(int tag, params object[] value);

    int WriteDirectory();

    int WriteEncodedStrip(int stripno, byte[] buffer, int bufferSize);

    int WriteEncodedTile(int tileNo, byte[] buffer, int bufferSize);

    int WriteRawStrip(int stripno, byte[] buffer, int bufferSize);

    int WriteRawTile(int tileNo, byte[] buffer, int bufferSize);

    int CheckpointDirectory();

    int RewriteDirectory();
  }

  public interface IOpenLibTiff
  {
    string? GetErrorMessage();

    ILibTiffWrite TIFFOpen(string filename, string mode);

    ILibTiffRead? TiffOpenRead(string filename);
  }

  public interface ILSMImporter : IDisposable
  {
    ExtentAndDimensionBounds GetBounds();

    PixelType GetPixelType(int channelNo);

    IList<LSMSceneInfo> GetSceneInfo();

    BitmapSource GetThumbnail(string fileName);

    IEnumerable<LSMTileInfo> GetTileInfo();

    int GetValidBitsPerPixel(int channelNo);

    bool IsTiledImage();

    LSMScalingInfo GetScaling();

    LSMSubBlockMetadataInfo GetSubBlockMetadataInfo(int? z, int? t);

    void ReadImage(LSMReadImageInfo info);

    string GetDisplaySettingsJson();

    string GetDocumentMetadataJson();
  }

  public interface ILSMImportFactory
  {
    bool CreateLSMImporter(string fileName, bool delayLoad, out ILSMImporter? importer);
  }

  public interface IMiscUtilities
  {
    byte[] GenKeyForEve();

    void SafeMemCpy(IntPtr source, IntPtr destination, IntPtr size);

    bool ProbeMemory(IntPtr address, IntPtr size, bool probeForReadAndWrite);

    bool DoInitialize(string? filenames, bool terminateApplication);

    void Cleanup(string? filenames);
  }

  public interface IMovieWriter : IDisposable
  {
    MovieWriterInfo GetInfo();

    void Initialize(MovieWriterInitOptions initOpts);

    AddFrameReturnValue AddFrame(AddFrameInfo info);

    void Close();
  }

  public interface IMovieWriterEnumerator
  {
    IMovieWriter? CreateInstance(in Guid clsid);

    List<MovieWriterClassInfo> GetMovieWriterClasses();
  }

  public interface IOpenGpsExporter
  {
    void Write(string fileName, OpenGpsExportInfo info, OpenGpsExportOptions options);

    OpenGpsImportInformation Read(string fileName);
  }

  public interface IUnbufferedWriter : IDisposable
  {
    ulong FileSize { get; }

    ulong FileSizeOnDisk { get; }

    bool TryAppendNoWait(ulong offset, IntPtr ptr, uint size);

    void AppendSync(ulong offset, IntPtr ptr, uint size);

    void OverwriteSync(ulong offset, IntPtr ptr, uint size);

    void Flush(bool doOsFlush);
  }

  public interface IUnbufferedWriterFactory
  {
    IUnbufferedWriter CreateUrbWriter(UrbCreateOptions createOptions);
  }

  public interface IWicJpgXrEncoder
  {
    void Encode(PixelType pixelType, IntPtr data, int width, int height, int stride, bool lossless, float quality, Action<IntPtr, int> actionCompleted);
  }
}
