/*
 * WPF view of the hub preference page. It uses the PreferencePageViewModel as its DataContext and
 * keeps a reference for the code-behind handlers. SaveChanges is what the WinForms host calls on
 * Apply. The command handlers remove the selected entry and leave creation mode, which is allowed
 * only while a new entry is being created. Another handler shows help topic 4015.
 */
using calnera.browser.galratra;
using BrowserControls;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using UserControl = System.Windows.Controls.UserControl;
using System.Windows.Input;

namespace calnera.browser.galratra
{

    public partial class PreferencePageControl : UserControl
    {
        #region fields

        private readonly PreferencePageViewModel preferencesViewModel;


        /// <summary>
        /// The DataContext is set before InitializeComponent so the XAML bindings resolve against
        /// the view model as they are created.
        /// </summary>
        public PreferencePageControl(PreferencePageViewModel viewModel)
        {
            this.preferencesViewModel = viewModel;
            this.DataContext = viewModel;
            this.InitializeComponent();
        }

        #endregion

        #region methods

        /// <summary>
        /// With no selection nothing is saved, and creation mode is left unchanged.
        /// </summary>
        public void SaveChanges()
        {
            if (preferencesViewModel.SelectedRepository != null)
                preferencesViewModel.ApplyChanges();
        }

        #endregion


        #region Event Handler

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Same steps as the view model's discard command: drop the selected entry, select the
            // first remaining one and leave creation mode.
            preferencesViewModel.Repositories.Remove(preferencesViewModel.SelectedRepository);
            if (preferencesViewModel.Repositories.Any())
                preferencesViewModel.SelectedRepository = preferencesViewModel.Repositories[0];

            preferencesViewModel.IsCreatingNew = false;
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute is only ever set to true; in every other case it keeps its default of
            // false, so the command stays disabled outside creation mode.
            if (preferencesViewModel.IsCreatingNew 
                && preferencesViewModel.SelectedRepository != null 
                && preferencesViewModel.Repositories.Any())
                e.CanExecute = true;
        }

        private void OnHelpRequested(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ContextHelpProvider.ShowHelp(4015);
            e.Handled = true;
        }

        #endregion
    }
}
