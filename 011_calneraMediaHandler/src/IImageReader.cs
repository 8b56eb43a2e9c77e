/*
 * Declares the read contract for an opened image: queries for scopes, channels, metadata, sparse
 * regions and well plates, plus reading a region or a tile into an ImageBuffer. Through
 * IZoomedImageReader it also covers pyramid reads. GetTiledInfo returns the TiledImageInfo that
 * ReadTile takes back.
 */
namespace calnera.MediaHandler
{
    public interface IImageReader : IZoomedImageReader
    {
        bool IsMultiFile { get; }
        int ScopeCount { get; }
        bool IsSparseFile { get; }
        bool IsTiled { get; }
        bool SupportsMultiChannelRead { get; }

        bool HasWellSetup { get; }

        string[] GetMultiFiles();
        ImportScopeInfo GetScopeInfo(int scope);


        SparseFileRegion[] GetSparseFileRegions();
        ChannelInfo GetChannelInfo(ImageReaderRequest request);
        Metadata GetMetadata();
        ScopeMetadata GetScopeMetadata(int scope);
        int GetScopeByNumericId(int numericScopeId);

        void ReadRegion(ImageReaderRequest request, ImageBuffer imageBuffer);


        TiledImageInfo GetTiledInfo(ImageReaderRequest request);
        void ReadTile(TiledImageInfo tileInfo, ImageReaderRequest request, ImageBuffer imageBuffer);

        WellPlateInfo GetWellPlateInfo();
        WellLocation GetWellLocation(int scopeIndex);    
    }

    /// <summary>
    /// Passed by reference to the native tile calls in NativeMethods, so its six int fields must
    /// keep this order and type.
    /// </summary>
    public struct TiledImageInfo
    {
        public int tileWidth;
        public int tileHeight;
        public int tileGridXOffset;
        public int tileGridYOffset;
        public int numTilesX;
        public int numTilesY;
    }

}
