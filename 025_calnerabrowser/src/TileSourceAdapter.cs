namespace calnera.browser
{
  using gallery;

  /// <summary>
  /// Tile sorters group image scopes based on their structure and content. The sorting results in a list of
  /// images. Each image consists of a number of tiles, a 2D array of tiles, where the dimensions are columns and rows.
  ///
  /// The number of tiles, that belong to an image is accessible through <see cref="TileCount"/>. Similarly
  /// <see cref="Frames"/>, <see cref="Planes"/>, <see cref="TilesPerPlane"/>, <see cref="TilesLeft"/> provide
  /// insights into the structure of the tiled image.
  /// </summary>
  /// <summary>
  /// Tiled images are assembled from tiles. This interface provides the access to the tiles that constitute a
  /// tiled image.
  ///
  /// Tiles are identified via indices, starting 0. Thus the first tile in the tiled image has index 0. The ordering
  /// of the tiles depends on the context (scanning, inspecting, searching). In all cases, the order is row-major,
  /// meaning that the tiles are numbered from left to right and from top to bottom. The following scheme shows the
  /// order for a 12 tile image with 4 columns and 3 rows.
  ///
  /// <code>
  /// 0  1  2  3
  /// 4  5  6  7
  /// 8  9 10  11
  /// </code>
  /// </summary>
  /// <remarks>
  /// In context of tile stitching channels are ignored. This is a conscious decision to simplify the ordering.
  /// </remarks>
  public interface TileSourceAdapter
  {
    /// <summary>
    /// Number of tiles in the image. The number of tiles must be calculated as
    ///   <code>
    ///     Frames * Planes * TilesPerPlane - TilesLeft
    ///   </code>
    /// </summary>
    public uint TileCount { get; }

    /// <summary>
    /// Number of frames in the underlying scope
    /// </summary>
    /// <remarks>
    ///   Frame meaning the image in the scope contains a time series or the sorter groups image scopes to a time series
    /// </remarks>
    public uint Frames { get; }

    /// <summary>
    /// Number of planes in the underlying scopes.
    /// </summary>
    public uint Planes { get; }

    /// <summary>
    /// Number of tiles in the tiled image on each plane, including the partially filled plane with index Planes - 1.
    /// </summary>
    /// <remarks>
    /// TilesPerPlane is independent of any sorter settings!
    /// </remarks>
    public uint TilesPerPlane { get; }

    /// <summary>
    /// Number of empty positions in the partially filled plane.
    /// </summary>
    public uint TilesLeft { get; }

    /// <summary>
    /// This method provides a scope that is suitable as input to tile stitching.
    /// </summary>
    public TileSourceDescriptor sourceForTiles(TileSourceDescriptorPurpose purpose);

    /// <summary>
    /// Given the specified information, the method provides the accessor to the specified tile.
    /// </summary>
    /// <param name="iref">references to the item that should be managed by tile batching</param>
    /// <param name="purpose">What is the tile and its source required for</param>
    /// <returns>
    /// Accessor to the specified tile.
    /// </returns>
    public TileSourceDescriptor sourceForTile(GalleryItemReference iref, TileSourceDescriptorPurpose purpose);

    /// <summary>
    /// Provide document, scope and tile that provide access to the data in a specified position
    /// </summary>
    /// <param name="frame">frame in tiled image</param>
    /// <param name="plane">plane in tiled image</param>
    /// <param name="tileIdx">tile index in tiled image</param>
    /// <returns>
    /// ScopeTileDescriptor that provide the data required to access the specified position.
    /// </returns>
    public TileSourceDescriptor sourceForTileDataAccess(uint frame, uint plane, uint tileIdx);

    /// <summary>
    /// Type for the change event, that is raised when the structure of the sorting result changes.
    /// </summary>
    public delegate void StructureChangedEventHandler(TileSourceAdapter sender);

    /// <summary>
    /// Type for the change event, that is raised when the state of the tile items changes.
    /// </summary>
    public delegate void TileItemsChangedEventHandler(TileSourceAdapter sender);

    /// <summary>
    /// Type for the change event, that is raised when the state of the item referenced by <c>iref</c> changes.
    /// </summary>
    public delegate void TileItemChangedEventHandler(TileSourceAdapter sender, GalleryItemReference iref);


    /// <summary>
    /// When the structure of tile source changes, the event returned by this property is raised.
    /// </summary>
    public event StructureChangedEventHandler StructureChangedEvent;
    /// <summary>
    /// Raised when the state of the tile items changes, as opposed to a change of the overall
    /// structure.
    /// </summary>
    public event TileItemsChangedEventHandler TileItemsChangedEvent;

    /// <summary>
    /// When an item is added, removed or state changes, the event returned by this property is raised.
    /// </summary>
    /// <seealso cref="TileItemChangedEventHandler"/>
    public event TileItemChangedEventHandler TileItemChangedEvent;
  }

  /// <summary>
  /// Tells the adapter what a requested descriptor is used for, so it can return raw or
  /// preprocessed sources as needed.
  /// </summary>
  public enum TileSourceDescriptorPurpose
  {
    AccessRawTileData,
    ThumbnailCreation,
    AlignmentCalculation,
    AccessPreprocessedTileData
  }
}
