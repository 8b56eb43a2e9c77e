/*
 * Code behind a dialog for choosing wells. It fits the well picker to the view when the picker
 * loads and when the user asks, copies the hide-empty-wells preference into the dialog model,
 * frees the window's sizing after the first render and opens context help.
 */
using calnera.browser.util;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Vision.Wpf.Controls;

namespace calnera.analysisui.multiRunPanel
{
    /// <summary>
    /// Interaction logic for WellSelectionDialog.xaml
    /// </summary>
    public partial class WellSelectionDialog : CalneraDialogWindow
    {
        public WellSelectionDialog()
        {
            InitializeComponent();
            WellPicker.Loaded += WellPicker_Loaded;
            Unloaded += WellSelectionDialog_Unloaded;
            // The handler is added here and removed on Unloaded, so the preferences object stops
            // calling into this dialog once it has gone away.
            WellPreferences.PropertyChanged += WellPreferencesPropertyChanged;
        }

        private void WellSelectionDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            WellPreferences.PropertyChanged -= WellPreferencesPropertyChanged;
        }

        private void WellPreferencesPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(WellPreferences.HideEmptyWells))
            {
                // Ignored while no dialog model is set.
                if (DataContext is WellSelectionDialogModel model)
                {
                    model.HideEmptyRowsAndColumns = WellPreferences.HideEmptyWells;
                }
            }
        }

        private void OnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;

            Close();
        }

        private void WellPicker_Loaded(object sender, RoutedEventArgs e)
        {
            WellPicker.ZoomToFit();
        }

        private void ZoomToFitBtn_Click(object sender, RoutedEventArgs e)
        {
            WellPicker.ZoomToFit();
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // The first layout is sized to the content within its limits; after that the window
            // switches to manual sizing and lifts the maximum sizes, so the user can enlarge it
            // freely.
            SizeToContent = SizeToContent.Manual;
            MaxWidth = double.PositiveInfinity;
            MaxHeight = double.PositiveInfinity;
            HelpText.MaxWidth = double.PositiveInfinity;
        }


        private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            BrowserControls.ContextHelpProvider.ShowHelp(DocumentationContextIds.MultipleImageAnalysis);
        }
    }
}
