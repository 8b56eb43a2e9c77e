/*
 * A mutable value type that bundles the document scope, tile source adapter, frame, plane range
 * and tile index locating one tile across a range of planes.
 */
namespace calnera.browser
{
  /// <summary>
  /// Because this is a struct, each assignment copies it, so setting a property changes only that
  /// copy.
  /// </summary>
  public struct MaximumIntensityTileSourceDescriptor
  {
    public MaximumIntensityTileSourceDescriptor(ScopeDescriptor documentScope, TileSourceAdapter sourceAdapter, uint frame, PlaneRange planeRange, uint tileIdx)
    {
      DocumentScope = documentScope;
      SourceAdapter = sourceAdapter;
      Frame = frame;
      PlaneRange = planeRange;
      TileIndex = tileIdx;
    }

    public uint Frame { get; set; }
    public uint TileIndex { get; set; }
    public PlaneRange PlaneRange { get; set; }
    public TileSourceAdapter SourceAdapter { get; set; }
    public ScopeDescriptor DocumentScope { get; set; }
  }
}
