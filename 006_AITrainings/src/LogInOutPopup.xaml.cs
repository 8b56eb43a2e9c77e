using System.Windows.Controls;

namespace AITrainings {
  /// <summary>
  /// Interaction logic for LogInOutPopup.xaml
  /// </summary>
  public partial class LogInOutPopup : UserControl {
    /// <summary>
    /// Builds the controls declared in the XAML.
    /// </summary>
    public LogInOutPopup() {
      InitializeComponent();
    }
  }
}
