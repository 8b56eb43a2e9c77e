/*
 * Single-input tiled filter: the public filterTile casts source 0 and output 0 to DataBufferPtr
 * and passes them through a virtual channel-aware overload to the abstract two-buffer filterTile.
 */
using calnera.ImageAbstraction;

namespace calnera.browser.filter
{
  public abstract class UnaryTiledFilter : AbstractTiledFilter
  {
    protected abstract void filterTile(DataBufferPtr input, DataBufferPtr output);

    public override uint getNumSources()
    {
      return 1;
    }

    protected virtual void filterTile(uint channelIndex,
        DataBufferPtr input, DataBufferPtr output)
    {
      // The default discards channelIndex; subclasses that need the channel override this one.
      this.filterTile(input, output);
    }

    public override void filterTile(uint channelIndex, DataBufferArray sources,
        DataBufferArray outputs, IProgressMonitor monitor)
    {
      DataBufferPtr input = (DataBufferPtr)sources[0];
      DataBufferPtr output = (DataBufferPtr)outputs[0];

      this.filterTile(channelIndex, input, output);
    }
  }
}
