/*
 * Adds a "Save Voxel Output..." item to an operation's context menu and lets the user choose where
 * the voxel result goes. Init creates the item only for an IVoxelOperation or a
 * VoxelResultOperation. OnMenuOpening then sets the item's enabled state and check mark from the
 * operation's state and output mode. A click, or a call to SetVoxelOutput, opens the dialog that
 * fits the operation type, and the constructor's callback is raised once a new choice has been
 * applied.
 */
using System.Linq;
using System.Windows.Forms;
using calnera.analysis.core;
using calnera.analysis.impl;
using calnera.analysis.ui.dialogs;

namespace calnera.analysisui.controls;

// instance of this class is contained in the operation view part
internal class VoxelOperationAdapter : IOperationActionAdapter
{
    #region Fields

    private readonly IOperationActionOwner m_owner;
    /// <summary>
    /// This callback may be null; every call to it is null-conditional.
    /// </summary>
    private readonly System.Action m_onVoxelOutputChanged;
    private ToolStripMenuItem m_setVoxelOutputMenuItem;

    #endregion // Fields

    #region Constructors

    public VoxelOperationAdapter(IOperationActionOwner owner, System.Action onVoxelOutputChanged)
    {
        m_owner = owner;
        m_onVoxelOutputChanged = onVoxelOutputChanged;
    }

    #endregion // Constructors

    #region IOperationActionAdapter

    /// <summary>
    /// Both branches build the same item, so later code only needs a null check to see whether this
    /// adapter applies.
    /// </summary>
    public void Init(ToolStripItemCollection toolStripItemCollection)
    {
        if (m_owner.OperationAdapter.Operation is IVoxelOperation)
        {
            m_setVoxelOutputMenuItem = new ToolStripMenuItem("Save Voxel Output...");
            m_setVoxelOutputMenuItem.Click += handleSetVoxelOutputClick;

            toolStripItemCollection.Add(m_setVoxelOutputMenuItem);
        }
        else if (m_owner.OperationAdapter.Operation is VoxelResultOperation)
        {
            m_setVoxelOutputMenuItem = new ToolStripMenuItem("Save Voxel Output...");
            m_setVoxelOutputMenuItem.Click += handleSetVoxelOutputClick;

            toolStripItemCollection.Add(m_setVoxelOutputMenuItem);
        }
    }

    public void OnMenuOpening(bool settingsEditable)
    {
        // A null item means Init found neither operation type, so the menu refresh does nothing.
        if (m_setVoxelOutputMenuItem != null)
        {
            // The item is greyed out while the operation is running.
            m_setVoxelOutputMenuItem.Enabled =
                m_owner.OperationAdapter.State != OperationState.Running
                && m_owner.OperationAdapter.State != OperationState.Running;

            var optionSelected = false;

            if (m_owner.OperationAdapter.Operation is IVoxelOperation iVoxelOperation)
            {
                // The check mark means the output goes to a new document rather than a temporary
                // one.
                optionSelected = iVoxelOperation.OutputMode == VoxelOperationOutputMode.NewDocument;
            }
            else if (m_owner.OperationAdapter.Operation is VoxelResultOperation voxelResultOp)
            {
                // Any mode except TempDocument counts as a chosen output.
                optionSelected = voxelResultOp.Mode != VoxelResultMode.TempDocument;
            }

            // The check state is only written when it actually differs from the current one.
            if (m_setVoxelOutputMenuItem.Checked != optionSelected)
            {
                m_setVoxelOutputMenuItem.Checked = optionSelected;
            }
        }
    }

    /// <summary>
    /// This relies on Init having created the item; it runs the same handler as a menu click.
    /// </summary>
    public void SetVoxelOutput()
    {
        m_setVoxelOutputMenuItem.PerformClick();
    }

    #endregion IOperationActionAdapter

    #region Event Handlers

    private void handleSetVoxelOutputClick(object sender, System.EventArgs e)
    {
        if (m_owner.OperationAdapter.Operation is IVoxelOperation operation)
        {
            using (var voxelOpDialog = new calnera.analysis.ui.dialogs.VoxelOperationDialog())
            {
                // Option 1 stands for a new document file and option 0 for a temporary document;
                // the same values are read back after the dialog closes.
                if (operation.OutputMode == VoxelOperationOutputMode.NewDocument)
                {
                    voxelOpDialog.SelectedOption = 1;
                    voxelOpDialog.FileName = operation.OutputFilePath;
                }
                else
                {
                    voxelOpDialog.SelectedOption = 0;
                    // In temporary mode there is no stored path, so a unique file name is proposed
                    // from the operation and the experiment's source document.
                    voxelOpDialog.FileName = StorageFactory.CreateUniqueVoxelStorageFilename(
                        m_owner.OperationAdapter,
                        null,
                        m_owner.ExperimentAdapter.Experiment.SourceDocument);
                }

                // The formats on offer depend on the extent of the first voxel output port; if
                // there is no such port, a null extent is passed.
                var fileFormatProvider = 
                    StorageFactory.DetermineSupportedImageFormats(
                        m_owner.OperationAdapter.Operation.OutputPorts
                        .FirstOrDefault(p => p.StorageType == StorageType.Voxel)?.Extent);
                voxelOpDialog.SetAvailableFileFormats(fileFormatProvider);

                // If the dialog is cancelled, the operation keeps its settings and no callback is
                // raised.
                if (voxelOpDialog.ShowDialog(m_owner.ViewPart.ViewPartControl) == DialogResult.OK)
                {
                    if (voxelOpDialog.SelectedOption == 1)
                    {
                        operation.OutputMode = VoxelOperationOutputMode.NewDocument;
                        operation.OutputFilePath = voxelOpDialog.FileName;

                        m_onVoxelOutputChanged?.Invoke();
                    }
                    else
                    {
                        operation.OutputMode = VoxelOperationOutputMode.TempDocument;
                        // Going back to a temporary document also clears any stored output path.
                        operation.OutputFilePath = null;

                        m_onVoxelOutputChanged?.Invoke();
                    }
                }
            }
        }
        else if (m_owner.OperationAdapter.Operation is VoxelResultOperation operationVoxelResultOperation)
        {
            VoxelResultDialog.OpenDialogForVoxelResultOperation(operationVoxelResultOperation, m_owner.ExperimentAdapter.Experiment);

            // For a result operation, the callback is raised after every dialog, whatever the user
            // chose.
            m_onVoxelOutputChanged?.Invoke();
        }
    }
    #endregion // Event Handlers
}
