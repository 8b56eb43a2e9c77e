/*
 * A training window that, once loaded, resizes itself to fit the screen when its initial bounds
 * exceed the working area of the screen it is on. It also opens context help through a command
 * binding.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;

using Vision.Wpf.Controls;

using calnera.ImageAbstraction;
using static calnera.BrowserUI;
using System.Drawing;
using calnera.browser.ui;
using Screen = System.Windows.Forms.Screen;


namespace AITrainings {
  /// <summary>
  /// Interaction logic for AITrainingWindow.xaml
  /// </summary>
  public partial class AITrainingWindow : VisionWindow {
    internal const string SourceId = "AITrainingWindow";

    public AITrainingWindow() {
      InitializeComponent();
      Loaded += AITrainingWindow_Loaded;
    }

    private void AITrainingWindow_Loaded(object sender,RoutedEventArgs e) {
      // The bounds are truncated to integers for the Windows Forms screen query. Example: a 1200
      // by 900 window in a 1920 by 1040 working area is left alone, while a height of 1100
      // triggers resizing.
      Rectangle initialBounds = new Rectangle((int)Left, (int)Top, (int)Width, (int)Height);
      Rectangle workingArea = Screen.GetWorkingArea (initialBounds);
      if(initialBounds.Width > workingArea.Width || initialBounds.Height > workingArea.Height) {
        // Switching to manual sizing first stops content-based sizing from overriding the resize.
        SizeToContent = SizeToContent.Manual;
        ScreenWpf.ResizeToScreen(this);
      }
    }

    private void CommandBinding_OpenHelp(object sender,ExecutedRoutedEventArgs e) {
      const int helpId = 8033;
      // Help opens only when the window is bound to the training view model.
      if(DataContext is AITrainingViewModel) {
        BrowserControls.ContextHelpProvider.ShowHelp(helpId);
      }
    }
  }
}
