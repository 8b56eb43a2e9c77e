/*
 * Three-input tiled filter: the public filterTile takes sources 0 to 2 and output 0 as
 * DataBufferPtr and routes them, with the channel index, through a virtual overload to the
 * abstract four-buffer filterTile.
 */
using calnera.ImageAbstraction;

namespace calnera.browser.filter
{
  public abstract class TertiaryTiledFilter : AbstractTiledFilter
  {
    protected abstract void filterTile(DataBufferPtr inputA, DataBufferPtr inputB,
        DataBufferPtr inputC, DataBufferPtr output);

    public override uint getNumSources()
    {
      return 3;
    }

    protected virtual void filterTile(uint channelIndex,
        DataBufferPtr inputA, DataBufferPtr inputB,
        DataBufferPtr inputC, DataBufferPtr output)
    {
      // The default ignores channelIndex; override it for channel-dependent work.
      this.filterTile(inputA, inputB, inputC, output);
    }

    public override void filterTile(uint channelIndex, DataBufferArray sources,
        DataBufferArray outputs, IProgressMonitor monitor)
    {
      DataBufferPtr inputA = (DataBufferPtr)sources[0];
      DataBufferPtr inputB = (DataBufferPtr)sources[1];
      DataBufferPtr inputC = (DataBufferPtr)sources[2];
      DataBufferPtr output = (DataBufferPtr)outputs[0];

      this.filterTile(channelIndex, inputA, inputB, inputC, output);
    }
  }
}
