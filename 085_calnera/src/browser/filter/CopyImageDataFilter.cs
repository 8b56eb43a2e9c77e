/*
 * Unary tiled filter whose constructor installs a SimpleTilingStrategy for run to use.
 */
namespace calnera.browser.filter
{
  public partial class CopyImageDataFilter : UnaryTiledFilter
  {
    public CopyImageDataFilter()
    {
      this.m_strategy = new SimpleTilingStrategy();
    }
  }
}
