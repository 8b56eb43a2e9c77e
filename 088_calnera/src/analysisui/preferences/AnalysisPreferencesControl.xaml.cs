/*
 * Code-behind for the analysis preferences control; its button handler lets the user pick a custom
 * folder for the bound AnalysisPreferencesModel.
 */
using calnera.browser;
using MessageBox = System.Windows.MessageBox;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using Window = System.Windows.Window;
using System.Windows.Forms;

namespace calnera.analysisui.preferences
{
    /// <summary>
    /// Interaction logic for AnalysisPreferencesControl.xaml
    /// </summary>
    public partial class AnalysisPreferencesControl : System.Windows.Controls.UserControl
    {
        public AnalysisPreferencesControl()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Does nothing unless the DataContext is an AnalysisPreferencesModel with
            // UseCustomFolder set. The dialog starts at the current CustomPath, and only OK writes
            // the choice back.
            if (DataContext is AnalysisPreferencesModel model)
            {
                if (model.UseCustomFolder)
                {
                    System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
                    folderBrowserDialog.SelectedPath = model.CustomPath;
                    if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                    {
                        model.CustomPath = folderBrowserDialog.SelectedPath;
                    }
                }
            }
        }
    }
}
