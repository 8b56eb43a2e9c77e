/*
 * Enumerates a DefaultTileContainer by index over its Tiles array, rereading the array on every
 * MoveNext. Two sentinel indexes mark the positions before the first element and after the last
 * one. Once past the end it stays there until Reset, and rejecting tiles is not supported.
 */
using System;
using System.Collections.Generic;

namespace calnera.alignment
{
  public class DefaultTileIterator : TileIterator
  {       
    public DefaultTileIterator(DefaultTileContainer parent)
    {
      tileContainer = parent;
      Reset();
    }

    public virtual Tile Current
    {
      get { return currentTile; }
    }

    /// <summary>
    /// With 2 tiles the index goes -1 to 0 and 1, returning true, then 2 sets the after-last
    /// sentinel and returns false, and every later call returns false at once.
    /// </summary>
    public virtual bool MoveNext()
    {      
      if (currentIndex == AFTER_LAST_ELEMENT)
        return false;       

      Tile[] tiles = tileContainer.Tiles;
      
      if (++currentIndex < tiles.Length)
      {
        currentTile = tiles[currentIndex];
        return true;
      }
            
      currentIndex = AFTER_LAST_ELEMENT;
      currentTile = null;

      return false;
    }

    public virtual void Reset()
    {
      currentIndex = BEFORE_FIRST_ELEMENT;
      currentTile = null;
    }
    
    public virtual bool CanReject
    {
      get { return false; }      
    }

    /// <summary>
    /// Has no effect, matching CanReject returning false.
    /// </summary>
    public virtual void RejectCurrent()
    {
      
    }
        
    Object System.Collections.IEnumerator.Current
    {
      get { return currentTile; }
    }

    protected virtual void Dispose(bool disposing)
    {
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    
    private static int BEFORE_FIRST_ELEMENT = -1;    

    private static int AFTER_LAST_ELEMENT = -2;

    private int currentIndex;

    private Tile currentTile;    

    private DefaultTileContainer tileContainer;
  }
}
