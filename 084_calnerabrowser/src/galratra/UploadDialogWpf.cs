/*
 * WPF upload dialog that builds an ExportViewModel, wires its commands to window methods and
 * passes the given connector's connection check to the model's State. The caller reads the outcome
 * through DialogResult. It is true with UploadInfo set when the upload command receives a
 * GalraTraUploadInfo. It is false on cancel, and null when the user goes to settings. That last
 * choice closes the dialog and opens the hub preference page by the path shared with
 * ConfigurationPreferenceDescriptor.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using static calnera.BrowserUI;
using calnera.visioncore;
using assetio;
using BrowserControls;
using TeltaTec;
using Vision.Wpf.Controls;

namespace calnera.browser.galratra
{
  public partial class UploadDialogWpf : Window
  {
    #region fields

    private ExportViewModel viewModel;
    private AssetType assetType;
    private string path;

    #endregion

    #region constructors

    public UploadDialogWpf(AssetType assetType, string path, string name, string description, IGalraTraConnector repository)
    {
      this.assetType = assetType;
      this.path = path;

      viewModel = new ExportViewModel(assetType, path, name, description);

      // The view model's no-op defaults are replaced before the XAML binds, so the buttons call
      // this window's methods.
      viewModel.UploadCommand = new RelayCommand(Upload);
      viewModel.CancelCommand = new RelayCommand(Cancel);
      viewModel.OpenSettingsCommand = new RelayCommand(this.ExeCuteOpenSettings);

      // The repository must be set before InitializeComponent, since the bound DialogTitle reads
      // SelectedRepository.Preferences.Alias and leaves it empty without one.
      viewModel.SelectedRepository = repository;

      viewModel.State.Update(repository.CheckConnectionState);

      this.DataContext = viewModel;
      this.InitializeComponent();
    }

    #endregion

    #region properties

    /// <summary>
    /// Set only by Upload when the command parameter is a GalraTraUploadInfo; it stays null after
    /// cancel, settings or a rejected parameter.
    /// </summary>
    public GalraTraUploadInfo UploadInfo { get; private set; }
    #endregion

    #region methods
    protected override void OnSourceInitialized(EventArgs e)
    {
      base.OnSourceInitialized(e);
      // The window handle exists only once the source is initialised, so the hook is added here
      // and not in the constructor.
      HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
      source.AddHook(VisionWindow.HandleWmHelp);
    }

    private void Upload(object param)
    {
      GalraTraUploadInfo viewModel = param as GalraTraUploadInfo;

      // When the command parameter is not a GalraTraUploadInfo, the result is set to false and
      // UploadInfo remains null.
      if (viewModel == null)
      {
        this.DialogResult = false;
        return;
      }

      this.UploadInfo = viewModel;
      this.DialogResult = true;
      this.Close();
    }

    private void Cancel(object param)
    {
      this.DialogResult = false;
      this.Close();
    }

    private void ExeCuteOpenSettings(object obj)
    {
      // A null result sets this path apart from cancel. The preference dialog is opened only after
      // this window has closed, at the hub page path.
      this.DialogResult = null;
      this.Close();
      calnera.BrowserUI.PreferencePageRegistry.ShowPreferencesDialog(ConfigurationPreferenceDescriptor.Path);
    }
    #endregion

    #region Event Handler
    private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      // Shows help topic 8024; the event is not marked handled here.
      ContextHelpProvider.ShowHelp(8024);
    }
    #endregion

    private void Window_Closing(object sender, CancelEventArgs e)
    {
      // Runs on every close, whether by upload, cancel, settings or the window frame.
      WebControl.UnloadWebview();
    }
  }
}
