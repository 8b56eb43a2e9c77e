/*
 * A modal WPF dialog in which the user picks an asset from a hub connector and either downloads
 * it, cancels, or jumps to the hub settings. The constructor builds an ImportViewModel whose relay
 * commands call back into this window. The window closes with DialogResult true when a download
 * was chosen, false when cancelled, and null when the settings were opened. DownloadInfo is only
 * set on the download path. Every close path unloads the embedded web view.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using BrowserControls;
using calnera.browser.GalraTra.Properties;
using calnera.browser.GalraTra.Util;
using static calnera.BrowserUI;
using calnera.ImageAbstraction;
using Microsoft.Extensions.Logging;
using Vision.Wpf.Controls;

namespace calnera.browser.galratra
{
	/// <summary>
	/// Interaction logic for DownloadDialogWpf.xaml
	/// </summary>
	public partial class DownloadDialogWpf : Window
	{
		private static readonly ILogger Logger = LogManager.GetLogger(typeof(DownloadDialogWpf));
		private readonly ImportViewModel viewModel;

		public DownloadDialogWpf(AssetType assetType, IGalraTraConnector repository)
		{
			viewModel = new ImportViewModel(assetType)
			            {
				            DownloadCommand     = new RelayCommand(Download),
				            CancelCommand       = new RelayCommand(Cancel),
				            OpenSettingsCommand = new RelayCommand(ExeCuteOpenSettings),
				            SelectedRepository  = repository
			            };

			// Hands the connector's connection check to the view-model state, so the dialog can
			// show whether configuration or credentials are missing.
			viewModel.State.Update(repository.CheckConnectionState);

			// The DataContext is set before InitializeComponent, so the XAML bindings find the
			// view model as soon as they are created.
			DataContext = viewModel;
			InitializeComponent();
		}

		public GalraTraDownloadInfo DownloadInfo { get; private set; }

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			// The native window handle exists only once the source is initialized, which is why
			// the help message hook is attached here and not in the constructor.
			var source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
			source.AddHook(VisionWindow.HandleWmHelp);
		}

		private void Download( object param )
		{
			// A parameter of any other type is ignored and the dialog stays open.
			if (param is not GalraTraDownloadInfo info)
				return;

			DownloadInfo = info;
			DialogResult = true;
			Close();
		}

		private void ExeCuteOpenSettings( object obj )
		{
			// A null result lets the caller tell this path apart from both download (true) and
			// cancel (false); the preferences dialog opens only after this window has closed.
			DialogResult = null;
			Close();
			calnera.BrowserUI.PreferencePageRegistry.ShowPreferencesDialog( "calnera Hub" );
		}

		private void Cancel(object param)
		{
			DialogResult = false;
			Close();
		}

		private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ContextHelpProvider.ShowHelp( 8024 );
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// Runs on every close path, whether download, cancel, settings or the window's own
			// close button.
			WebControl.UnloadWebview();
		}
	}
}
