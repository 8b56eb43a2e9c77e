/*
 * Dialog window that uses its title string as data context, lets callers append UI elements to its
 * content panel, and opens a fixed help topic when the help command runs.
 */
using BrowserControls;
using System.Windows.Controls;
using System.Windows.Input;
using Vision.Wpf.Controls;
using calnera.analysis;

namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// Interaction logic for MultipleOptionsPropertyControlDialog.xaml
    /// </summary>
    public partial class MultipleOptionsPropertyControlDialog : CalneraDialogWindow
    {
        public MultipleOptionsPropertyControlDialog(string title)
        {
            this.DataContext = title;
            InitializeComponent();
        }

        internal void Add(System.Windows.UIElement element)
        {
            this.ContentPanel.Children.Add(element);
            // Asks for a redraw after each added child so the panel shows it.
            this.ContentPanel.InvalidateVisual();
        }

        private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ContextHelpProvider.ShowHelp(HelpIds.Dialog_CustomMultiSelectionDialog);
        }
    }
}
