using System.Windows.Controls;

namespace importhandler.preferences
{
	/// <summary>
	/// Interaction logic for MediaReaderPreferencePage.xaml
	/// </summary>
	public partial class MediaReaderPreferencePage : UserControl
	{
		/// <summary>
		/// Only the list view is declared here; the items come from MediaReaderListViewModel.
		/// </summary>
		public MediaReaderPreferencePage()
		{
			InitializeComponent();
		}
	}
}
