/*
 * Loads the loading-wheel user control from its XAML markup.
 */
using System.Windows.Controls;

namespace calnera.shareui.dialogs.controls
{
	public partial class SplashControlLoadingWheel : UserControl
	{
		public SplashControlLoadingWheel()
		{
			InitializeComponent();
		}
	}
}
