/*
 * Factory that returns a new, empty ViewerSettings control on each call, typed as object.
 */
using calnera.ImageAbstraction;
using calnera.browser.gallery;
using Point = System.Windows.Point;

namespace calnera.browser
{
  public static class ViewerSettingsBuilder
  {
    public static object GetViewerSettings()
    {
      return new ViewerSettings();
    }
  }
}
