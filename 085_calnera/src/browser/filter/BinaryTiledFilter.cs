/*
 * Two-input tiled filter: the public filterTile unpacks the buffers and forwards them through a
 * virtual per-channel overload to the abstract filterTile that subclasses implement.
 */
using calnera.ImageAbstraction;

namespace calnera.browser.filter
{
  public abstract class BinaryTiledFilter : AbstractTiledFilter
  {
    protected abstract void filterTile(DataBufferPtr inputA, DataBufferPtr inputB, DataBufferPtr output);

    public override uint getNumSources()
    {
      return 2;
    }

    protected virtual void filterTile(uint channelIndex,
        DataBufferPtr inputA, DataBufferPtr inputB, DataBufferPtr output)
    {
      // The default drops channelIndex; override this overload when the result depends on the
      // channel.
      this.filterTile(inputA, inputB, output);
    }

    public override void filterTile(uint channelIndex, DataBufferArray sources,
        DataBufferArray outputs, IProgressMonitor monitor)
    {
      // Slots 0 and 1 match getNumSources returning 2; only the first output is used.
      DataBufferPtr inputA = (DataBufferPtr)sources[0];
      DataBufferPtr inputB = (DataBufferPtr)sources[1];
      DataBufferPtr output = (DataBufferPtr)outputs[0];

      this.filterTile(channelIndex, inputA, inputB, output);
    }
  }
}
