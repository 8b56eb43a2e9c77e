/*
 * Matches the selection operation by its descriptor identifier and builds a Windows Forms
 * SelectionSettingsControl bound to the experiment and that operation.
 */
using System.Windows.Forms;
using calnera.analysis.core;
using calnera.analysis.impl;

namespace calnera.analysis.ui.settings
{
    /// <summary>
    /// Describes the settings for the Selection operation
    /// </summary>
    internal class SelectionSettingsDescriptor : OperationSettingsDescriptor
    {
        public override bool SupportsOperation(string descriptorId)
        {
            return descriptorId == "calnera.analysis.selection";
        }

        public override Control CreateSettingsControl(Experiment experiment, Operation operation)
        {
            // Each call makes a new control, which is given the experiment and operation before it
            // is returned.
            SelectionSettingsControl control = new SelectionSettingsControl();
            control.SetOperation(experiment, operation as SelectionOperation);
            return control;
        }
    }
}
