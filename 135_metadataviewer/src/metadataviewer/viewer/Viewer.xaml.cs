/*
 * Code-behind for the metadata viewer control. SetViewModel binds the view model, and routed
 * command handlers edit or save the item passed as the command parameter. Edit items are enabled
 * only when the view model allows their required modifications, and running one invokes its
 * callback. XML items open in an editor window, and saving them writes their XML to a file the
 * user picks.
 */
using calnera.browser.EditorContainerFragment;
using metadataviewer.model;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace metadataviewer.viewer
{
    public partial class Viewer
    {
        #region Constructors

        public Viewer()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        #endregion Constructors

        #region Methods

        internal void SetViewModel(MetadataViewModel viewModel)
        {
            // Bindings use DataContext, while the command handlers use the field. This must
            // therefore be called before any command runs.
            DataContext = viewModel;
            m_viewModel = viewModel;
        }

        private void EditItem_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Parameter is EditViewItem item)
            {
                e.CanExecute = m_viewModel.IsModificationAllowed(item.RequiredModifications);
            }
            else
            {
                // Parameters that are not edit items, including XML items, are always executable.
                e.CanExecute = true;
            }
        }

        private void EditItem_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is EditViewItem item)
            {
                item.OnEdit(m_viewModel.ViewerContext);
            }

            // XmlViewItem does not derive from EditViewItem, so at most one of these two branches
            // runs for a given parameter.
            if (e.Parameter is XmlViewItem xml)
            {
                var xmlDialog = new XmlEditorDialog();
                xmlDialog.ShowXml(xml.XML);
                xmlDialog.Text = xml.Category;
                calnera.BrowserUI.WindowManager.openWindow(xmlDialog);
            }
        }

        private void SaveItem_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void SaveItem_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is XmlViewItem xml)
            {
                var saveFileDialog = new Microsoft.Win32.SaveFileDialog
                {
                    Filter = "XML file (*.xml)|*.xml",
                    Title = "Save " + xml.Category,
                };
                // ShowDialog returns a nullable bool, and only true proceeds. WriteAllText
                // replaces any existing file at the chosen path.
                if (saveFileDialog.ShowDialog() == true)
                {
                    File.WriteAllText(saveFileDialog.FileName, xml.XML);
                }
            }
        }
        #endregion Methods

        #region Fields

        private MetadataViewModel m_viewModel;

        #endregion Fields
    }
}
