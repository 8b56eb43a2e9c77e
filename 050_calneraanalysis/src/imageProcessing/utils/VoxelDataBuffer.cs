using System;
using System.Collections.Generic;
using calnera.processing.data;

namespace calnera.analysis.imageProcessing.utils
{
  /// <summary>
  /// Most-recently-used cache of blocks: index 0 is the newest entry and the last one is evicted
  /// first. Lookups are linear, which suits its capacity of at most 50.
  /// </summary>
  public class VoxelDataBuffer<Key>
  {
    private int m_maxBufferCount = 1;
    private List<Tuple<Key, ProcessingBlock>> BufferedBlocks = new List<Tuple<Key, ProcessingBlock>>();

    public int MaxBufferCount
    {
      get { return m_maxBufferCount; }
      // Capacity is clamped to 1..50. Lowering it does not evict entries at once; the next Add of
      // a new key trims the buffer to the new limit.
      set { m_maxBufferCount = Math.Max(1, Math.Min(50, value)); }
    }

    public bool TryGet(Key key, out ProcessingBlock block)
    {
      var bufferedBlock = BufferedBlocks.FindIndex(t => t.Item1.Equals(key));

      if (bufferedBlock < 0)
      {// data not found in buffer
        block = null;
        return false;
      }

      // A hit moves the entry to the front so it is evicted last.
      var t = BufferedBlocks[bufferedBlock];
      // remove from list
      BufferedBlocks.RemoveAt(bufferedBlock);

      // move t to the front of the list to indicate it is the latest one
      BufferedBlocks.Insert(0, t);

      block = t.Item2;
      return true;
    }

    public void Add(Key key, ProcessingBlock block)
    {
      if(block == null)
      {
        return;
      }

      // Buffer a block if...
      // ... it is not yet buffered
      // ... first alterant to buffered block as blocks are frquently altered but the same block. So process in background can read out the youngest on
      var bufferedBlock = BufferedBlocks.FindIndex(t => t.Item1.Equals(key));
      // A key already at the front has its block replaced in place.
      if (bufferedBlock == 0)
      {
        BufferedBlocks[0] = new Tuple<Key, ProcessingBlock>(key, block);
        return;
      }
      
      // For a key that already exists, its old entry is removed and replaced, so no eviction is
      // needed because the count stays the same.
      if(bufferedBlock > 0)
      {// remove in any case (append at the front below)
        BufferedBlocks.RemoveAt(bufferedBlock);
      }
      else  while (BufferedBlocks.Count >= MaxBufferCount)
      {// remove last one
        BufferedBlocks.RemoveAt(BufferedBlocks.Count -1);
      }

      // add at the front to indicate it is the newest one
      BufferedBlocks.Insert(0, new Tuple<Key, ProcessingBlock>(key, block));
    }
  }
}
