/*
 * Describes the tile sorter viewer to the browser and creates and releases its parts. View models
 * are TileStackViewModel instances released through Free. Controls are TileSorterViewerControl
 * instances, disposed only when they are of that type.
 */
#nullable disable warnings
#nullable enable annotations

using System.ComponentModel;
using calnera.browser;

namespace calnera.tilesorter.viewer
{
  /// <summary>
  /// Data viewer factory
  /// </summary>
  public class TileSorterViewerFactory : ViewerFactory
  {

    public TileSorterViewerFactory()
    {
      this.Id = "calnera.tilesorter.viewer";
      this.image = (BrowserControls.MultiresolutionImage) Resources.ViewerIcon;
      this.Label = "Tile Sorter Viewer";
      this.ShortLabel = "Tile Sorter";
      string str = "010-";
      // Sorting uses the prefixed label, giving "010-Tile Sorter Viewer".
      this.SortLabel = str + this.Label;
      this.ShowInViewToolbar = true;
    }

    public override ViewModel createViewModel(ViewModelEventHandler eventHandler)
    {
      return (ViewModel) new TileStackViewModel(eventHandler);
    }

    public override void disposeViewModel(ViewModel viewModelToDispose)
    {
      (viewModelToDispose as TileStackViewModel).Free();
    }

    public override calnera.browser.ViewerControl createViewerControl(ViewerContext viewerContext)
    {
      return (calnera.browser.ViewerControl) new TileSorterViewerControl(viewerContext);
    }

    public override void disposeViewerControl(calnera.browser.ViewerControl viewerControl)
    {
      // Controls of any other type are left undisposed.
      if (!(viewerControl is TileSorterViewerControl viewerControl1))
        return;
      ((Component) viewerControl1).Dispose();
    }
  }
}
