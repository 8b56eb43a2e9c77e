/*
 * Base for filters that work per tile: run passes this filter, m_sources, m_outputs and the
 * monitor to m_strategy, so a subclass must set m_strategy before run.
 */
using calnera.ImageAbstraction;

namespace calnera.browser.filter
{
  public abstract class AbstractTiledFilter : Filter, TiledFilter
  {
    protected TilingStrategy m_strategy;

    public abstract void filterTile(uint channelIndex,
        DataBufferArray sources, DataBufferArray outputs,
        IProgressMonitor monitor);

    public override void run(IProgressMonitor monitor)
    {
      this.m_strategy.run(this, this.m_sources, this.m_outputs, monitor);
    }
  }
}
