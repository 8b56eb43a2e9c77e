using System.Collections.Generic;
using calnera.ImageAbstraction;

namespace calnera.browser.filter
{
    /// <summary>How a tiled filter's regions are cut into tiles and handed to the filter.</summary>
    public abstract class TilingStrategy
    {
        public abstract void run(TiledFilter filter, List<FilterRegion> sources, List<FilterRegion> outputs, IProgressMonitor monitor);
    }
}
