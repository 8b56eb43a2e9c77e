/*
 * Base for settings descriptors that build a WinForms control. Matching an adapter reduces to
 * matching its descriptor identifier, which subclasses implement.
 */
using System.Windows.Forms;
using calnera.analysis.core;

namespace calnera.analysis.ui
{
    public abstract class OperationSettingsDescriptor : IOperationSettingsDescriptor
    {
        public abstract Control CreateSettingsControl(Experiment experiment, Operation operation);

        public virtual bool SupportsOperation(OperationAdapter operationAdapter)
        {
            return SupportsOperation(operationAdapter.OperationDescriptor.Identifier);
        }

        public abstract bool SupportsOperation (string descriptorId);
    }
}
