/*
 * Window whose XAML content includes the SplashControl that SplashScreen drives.
 */
using System.Windows;

namespace calnera.shareui.dialogs.controls
{
	public partial class SplashWindow : Window
	{
		public SplashWindow()
		{
			InitializeComponent();
		}
	}
}
