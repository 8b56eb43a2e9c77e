using System.Collections.Generic;
using calnera.ImageAbstraction;

namespace calnera.alignment
{
  /// <summary>
  /// The tiles of an alignment problem: initializing finds each tile's overlapping neighbours and
  /// sets its relations; enumerating walks the tiles.
  /// </summary>
  public interface TileContainer : IEnumerable<Tile>
  {
    void Initialize(Tile[] tiles, IProgressMonitor monitor);
  }
}
