using System.Collections.Generic;

namespace calnera.alignment
{
  /// <summary>
  /// Walks the tiles of a container; an iterator that can reject drops the current tile.
  /// </summary>
  public interface TileIterator : IEnumerator<Tile>
  {
    bool CanReject { get; }

    void RejectCurrent();
  }
}
