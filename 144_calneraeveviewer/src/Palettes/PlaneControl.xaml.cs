/*
 * Code-behind for the clipping plane control, which only loads its XAML.
 */
using System.Windows.Controls;

namespace calnera.eveviewer.Palettes
{
	public partial class PlaneControl : UserControl
	{
		public PlaneControl()
		{
			InitializeComponent();
		}
	}
}
