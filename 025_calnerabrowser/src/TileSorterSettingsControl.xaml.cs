/*
 * Code-behind for the tile sorter settings WPF user control, which only loads its markup.
 */
using System.Windows.Controls;

namespace calnera.browser
{
  public partial class TileSorterSettingsControl : UserControl
  {
    public TileSorterSettingsControl()
    {
      InitializeComponent();
    }
  }
}
