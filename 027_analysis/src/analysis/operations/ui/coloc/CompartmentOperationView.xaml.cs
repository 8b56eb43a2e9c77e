using System.Windows;
using System.Windows.Controls;

namespace analysis.operations.ui.coloc
{
	/// <summary>
	/// Interaction logic for CompartmentOperationView.xaml
	/// </summary>
	public partial class CompartmentOperationView : UserControl
	{
		public CompartmentOperationView()
		{
			InitializeComponent();
		}
	}
}
