/*
 * WPF control whose content is defined in its XAML markup and loaded by InitializeComponent.
 */
using System.Windows.Controls;

namespace calnera.objectstoreui.traces.preferences
{
	public partial class TracingControl : UserControl
	{
		public TracingControl()
		{
			InitializeComponent();
		}
	}
}
