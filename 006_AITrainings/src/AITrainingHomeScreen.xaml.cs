using System.Windows.Controls;


namespace AITrainings {
  /// <summary>
  /// Interaction logic for AITrainingHomeScreen.xaml
  /// </summary>
  public partial class AITrainingHomeScreen : System.Windows.Controls.UserControl {
    /// <summary>
    /// Builds the controls declared in the XAML.
    /// </summary>
    public AITrainingHomeScreen() {
      InitializeComponent();
    }
  }
}
