/*
 * Settings control for a Python scripting operation, plus a validator for script file properties.
 * The control's context menu holds an "Open In Editor..." item and an "Application Scripts"
 * submenu. The submenu's entries come from a semicolon-separated resource string chosen by the
 * script file's operation type. Picking an entry writes that sample's resource text to a new .py
 * file beside the experiment's source document, points the operation at it and reinitializes the
 * view model. If the write fails, a save dialog is offered instead.
 */
using calnera.analysis.operations.python;
using calnera.analysis.ui.python.Properties;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.deprecated;
using static calnera.Browser;
using calnera.browser.runtime;
using calnera.browser.ui;
using static calnera.BrowserUI;
// using calnera.UI.Controls; (no such namespace; nothing of it is used here)
// using calnera.vision.ui.controls; (no such namespace; nothing of it is used here)
using System;
using System.Windows.Forms;

namespace calnera.analysis.ui.python
{
    public class PythonOperationControl : BasicPropertyOperationControl<calnera.analysis.core.Operation>, IContextMenuSettingsControl
    {
        #region MenuItems
        private ToolStripMenuItem m_openEditor;
        /// <summary>
        /// Created once and reused: InitContextMenu clears its drop-down before refilling it, so
        /// repeated calls don't pile up entries.
        /// </summary>
        private ToolStripMenuItem m_applicationScripts = new ToolStripMenuItem("Application Scripts");
        #endregion

        #region Members
        /// <summary>
        /// The operation
        /// </summary>
        private IPythonScriptingOperation m_operation;

        /// <summary>
        /// The experiment
        /// </summary>
        private Experiment m_experiment;

        #endregion

        public PythonOperationControl(calnera.analysis.core.Operation operation, Experiment experiment)
        {
            m_openEditor = new ToolStripMenuItem("Open In Editor...", null, OpenEditor_Click);
            m_operation = (IPythonScriptingOperation)operation;
            this.m_experiment = experiment;
        }

        #region Application scripts: the list varies depending on which type of operation it is (VoxelOperation, SegmentOperation, SegmentGeneration)
        private string[] GetSampleScriptList()
        {
            string methodNames = null;
            // Each listed operation type selects its own resource string.
            switch (((PythonScriptingViewModel)m_viewModel).ScriptFile.OpType)
            {
                case calnera.browser.OperationType.VoxelOperation:
                    methodNames = Properties.Resources.PythonVoxelOperationApplicationScripts;
                    break;
                case calnera.browser.OperationType.SegmentGeneration:
                    methodNames = Properties.Resources.PythonSegmentGenerationApplicationScripts;
                    break;
                case calnera.browser.OperationType.SegmentOperation:
                    methodNames = Properties.Resources.PythonSegmentOperationApplicationScripts;
                    break;
            }
            // Entries are separated by ';', so "A;B" gives {"A", "B"}, and an empty resource gives
            // a single empty entry, which InitContextMenu treats as no scripts.
            return methodNames.Split(';');
        }

        private void ExampleScript_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem scriptItem = sender as ToolStripMenuItem;
            if (scriptItem != null)
            {
                // The item's Name was set to the sample name in InitContextMenu, and it doubles as
                // the resource key for the script text.
                string scriptName = scriptItem.Name;
                string content = Properties.Resources.ResourceManager.GetString(scriptName);

                try
                {
                    string dir = System.IO.Path.GetDirectoryName(m_experiment.SourceDocument.getFilePath());
                    string targetFileName = System.IO.Path.Combine(dir, scriptName + ".py");

                    // Picks the first free name: if "Foo.py" exists it tries "Foo1.py", then
                    // "Foo2.py", and so on, with the number appended directly to the name.
                    int i = 1;
                    while (System.IO.File.Exists(targetFileName))
                    {
                        targetFileName = System.IO.Path.Combine(dir, scriptName + i + ".py");
                        i++;
                    }

                    // The file is written before the operation's path is set, so the operation is
                    // only pointed at a file that was created.
                    System.IO.File.WriteAllText(targetFileName, content);
                    m_operation.ScriptFilePath = targetFileName;
                    ((PythonScriptingViewModel)m_viewModel).InitializeProperties(true);
                }
                catch (SystemException)
                {
                    // Any system error from resolving the folder or writing the file falls back to
                    // letting the user choose a location.
                    OpenSaveDialog(scriptName, content);
                }
            }
        }

        private void OpenSaveDialog(String sampleName, String sampleContent)
        {
            using (SaveDialog dlg = new SaveDialog())
            {
                // The dialog starts in the Results location with the sample name as the suggested
                // file.
                dlg.PathIdentifier = KnownPaths.Results;
                dlg.HeaderText = "Save Python Script";
                dlg.DefaultMessage = "An automatic attempt to save the document in the same folder as the dataset has failed. \n Please select a valid directory and save the script.";
                dlg.FinishButtonText = "Save";
                dlg.SourceDocument = m_experiment.SourceDocument;
                dlg.TargetFile = sampleName + ".py";
                dlg.Filter = "Python Script Files|*.py|All files|*.*";

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        System.IO.File.WriteAllText(dlg.TargetPath, sampleContent);
                        m_operation.ScriptFilePath = dlg.TargetPath;
                        ((PythonScriptingViewModel)m_viewModel).InitializeProperties(true);
                        // Returns on success; if the write fails, an error box is shown, the
                        // method ends and the operation's script path is left as it was.
                        return;
                    }
                    catch (SystemException)
                    {
                        MessageBox.Show("Couldn't save the script in " + dlg.TargetPath + ". Please select another directory.",
                                                    Product.GetApplicationName(),
                                                    MessageBoxButtons.OK,
                                                    MessageBoxIcon.Error);
                    }
                }
            }
        }
        #endregion

        #region Context menu
        void IContextMenuSettingsControl.InitContextMenu(ToolStripItemCollection menuItems)
        {
            menuItems.Add(m_openEditor);

            string[] sampleNames = GetSampleScriptList();
            // Hides the submenu when there are no samples, including the case of an empty resource
            // string.
            if (sampleNames == null || sampleNames.Length == 0 || (sampleNames.Length == 1 && sampleNames[0] == string.Empty))
            {
                m_applicationScripts.Visible = false;
            }
            else
            {
                m_applicationScripts.Visible = true;
                // Old entries are removed first, because the submenu item persists between calls.
                m_applicationScripts.DropDownItems.Clear();
                foreach (var sampleName in sampleNames)
                {
                    ToolStripMenuItem scriptItem = new ToolStripMenuItem();
                    scriptItem.Name = sampleName;
                    scriptItem.Text = sampleName;
                    // Every entry shares one handler, which tells samples apart by the item's
                    // Name.
                    scriptItem.Click += this.ExampleScript_Click;
                    m_applicationScripts.DropDownItems.Add(scriptItem);
                }
            }

            // The submenu is added even when hidden, followed by a separator.
            menuItems.Add(m_applicationScripts);
            menuItems.Add(new ToolStripSeparator());
        }

        void IContextMenuSettingsControl.OnContextMenuOpening(Boolean settingsEditable)
        {
            // Only the sample submenu is disabled when settings aren't editable, since choosing a
            // sample changes the operation's script path; "Open In Editor..." stays available.
            m_applicationScripts.Enabled = settingsEditable;
        }

        #endregion

        /// <summary>
        /// Handles the OpenEditor Menu Click event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OpenEditor_Click(Object sender, EventArgs e)
        {
            if (m_operation == null)
            {
                return;
            }

            var scriptFileInfo = ((PythonScriptingViewModel)m_viewModel).ScriptFile;
            // Passes the active viewer context and the view model's script file info to the script
            // editor action.
            ActionManager.runActionWithLogging("calnera.vision.extras.openScriptEditorOperation", ViewerManager.getActiveViewerContext(), scriptFileInfo, "analysis_pipeline");
        }
    }

    class PythonFileValidator : IPropertyValidator<FilePropertyModel>
    {
        /// <summary>
        /// A single shared instance, usable because the validator keeps no state.
        /// </summary>
        public static PythonFileValidator Instance = new PythonFileValidator();
        #region IPropertyValidator Members

        public bool IsValid(FilePropertyModel property, out string reason)
        {
            string errMsg;
            // If this check fails, its message is returned and the UI-generation check is skipped.
            if (!PythonOperationRunner.IsValid(property.ValueAsString, out errMsg))
            {
                reason = errMsg;
                return false;
            }

            // Both out values are discarded. The result's message is returned as the reason even
            // when the script is valid.
            var res = ValidateScriptForUIGeneration.Run(property.ValueAsString, null, out var _, out var _);
            reason = res.Message;
            return res.IsOk;
        }
        #endregion
    }
}
