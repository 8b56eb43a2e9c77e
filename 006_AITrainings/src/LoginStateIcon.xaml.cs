using Vision.Wpf.Controls;

namespace AITrainings {
  /// <summary>
  /// Interaction logic for LoginStateIcon.xaml
  /// </summary>
  public partial class LoginStateIcon : Icon {
    /// <summary>
    /// Builds the icon declared in the XAML.
    /// </summary>
    public LoginStateIcon() {
      InitializeComponent();
    }
  }
}
