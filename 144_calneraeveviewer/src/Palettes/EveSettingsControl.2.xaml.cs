/*
 * Code-behind for the settings panel view that turns slider drag start and end events into calls
 * on the EveSettingsViewModel held in DataContext.
 */
namespace calnera.eveviewer.Palettes;

using System.Windows.Controls;
using System.Windows.Controls.Primitives;

/// <summary>
/// Interaction logic for EveSettingsControl.xaml
/// </summary>
public partial class EveSettingsControl : UserControl
{
	#region Constructors (1)

	public EveSettingsControl()
	{
		InitializeComponent();
	}

	#endregion Constructors

	#region Methods (2)

	// Private Methods (2) 
	void Slider_DragCompleted(object sender, DragCompletedEventArgs e)
	{
		(DataContext as EveSettingsViewModel).EndDragging();
	}

	/// <summary>
	/// A drag start puts the view model into interactive update, which the controller turns into an
	/// interactive operation on the model.
	/// </summary>
	void Slider_DragStarted(object sender, DragStartedEventArgs e)
	{
		(DataContext as EveSettingsViewModel).StartDragging();
	}
	#endregion Methods
}
