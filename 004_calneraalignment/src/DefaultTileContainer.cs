/*
 * Stores the tiles of one run, links each tile to its neighbors during Initialize, and hands out
 * DefaultTileIterator instances for enumeration. A neighbor is any other tile whose bounds meet
 * the source's bounds inflated by 50 pixels on every side, unless the overlap is both narrower
 * than half that tile's width and lower than half its height. Initialize must run before
 * enumeration, because the iterator reads the Tiles array.
 */
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using calnera.ImageAbstraction;
using calnera.alignment.core;

namespace calnera.alignment
{
  public class DefaultTileContainer : TileContainer
  {    
    private Tile[] m_tiles;

    /// <summary>
    /// A null array becomes an empty one, so the monitor still gets BeginTask and Done with zero
    /// work; every element must be non-null.
    /// </summary>
    public virtual void Initialize(Tile[] tiles, IProgressMonitor monitor)
    {
      m_tiles = tiles;

      if (tiles == null)
        m_tiles = new Tile[0];

      monitor.BeginTask("", m_tiles.Length);      
      int tileNum = m_tiles.Length;
      for (int i = 0; i < tileNum; i++)
      {
        Tile tile = m_tiles[i];
        // Each search scans the whole array, so n tiles cost n times n minus one bounds
        // comparisons.
        List<Tile> neighbors = findNeighborsForTile(tile);        
        tile.Relations = createRelations(tile, neighbors);
        monitor.Worked();
      }      
      monitor.Done();
    }

    public virtual IEnumerator<Tile> GetEnumerator()
    {
      return new DefaultTileIterator(this);
    }

    internal Tile[] Tiles
    {
      get { return m_tiles; }
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return new DefaultTileIterator(this);
    }        

    /// <summary>
    /// Nach Nachbarn ringsum
    /// </summary>
    private List<Tile> findNeighborsForTile(Tile source)
    {      
      List<Tile> result = new List<Tile>();
      
      Size searchAreaOffset = new Size(50, 50);
      Rectangle searchArea = source.Bounds;
      // Inflate grows each side by 50, so a 100 by 100 tile at (0,0) gives a search area at
      // (-50,-50) sized 200 by 200.
      searchArea.Inflate(searchAreaOffset);

      foreach (Tile tile in this.m_tiles)
      {
        // Reference comparison: only the source itself is skipped, while another tile with
        // identical bounds still counts.
        if (tile == source) continue;
        
        Rectangle tile_bounds = tile.Bounds;
        if (searchArea.IntersectsWith(tile_bounds))
        {
          // Wenn diese Collection im Mittelpunktsbereich liegt --> Nachbar
          Rectangle searchAreaLocalCopy = searchArea;
          Rectangle target_bounds = tile.Bounds;
          searchAreaLocalCopy.Intersect(target_bounds);

          Rectangle target = tile.Bounds;
          int targetPuffer = target.Width / 2;
          // For a 100 by 80 candidate, an overlap of 30 by 60 is kept because 60 is not below 40,
          // while 30 by 20 is rejected because both parts fall below half.
          if (searchAreaLocalCopy.Width < targetPuffer)
          {
            Rectangle target_2 = tile.Bounds;
            int targetPuffer_2 = target_2.Height / 2;
            if (searchAreaLocalCopy.Height < targetPuffer_2) continue;
          }
          result.Add(tile);
        }
      }

      return result;
    }

    /// <summary>
    /// One relation per neighbor in search order, with Source and Neighbor set and Correction left
    /// as the TileRelation constructor makes it.
    /// </summary>
    private TileRelation[] createRelations(Tile source, List<Tile> neighbors)
    {
      TileRelation[] result = new TileRelation[neighbors.Count];
      
      int num = 0;
      for (int i = 0; i < neighbors.Count; i++)
      {
        TileRelation rel = new TileRelation();
        rel.Source = source;
        rel.Neighbor = neighbors[i];
        result[num++] = rel;
      }
      return result;
    }

  }
}
