/*
 * Supplies the settings control for the store-objects operation, matching only the id
 * "calnera.analysis.store.StoreObjects" and returning a StoreObjectsControl bound to the
 * experiment and operation.
 */
using System.Windows.Forms;

using calnera.analysisoperations.store;
using calnera.analysis.core;
using calnera.analysis.ui;

namespace analysis.operations.ui.store
{
    class StoreObjectsControlDescriptor : OperationSettingsDescriptor
    {
        public override Control CreateSettingsControl(Experiment experiment, Operation operation)
        {
            StoreObjectsControl storeObjecsControl = new StoreObjectsControl();
            // Because of the as cast, an operation of another type is passed on as null.
            storeObjecsControl.SetOperation(experiment, operation as StoreObjectOperation);
            return storeObjecsControl;
        }

        public override bool SupportsOperation(string descriptorId)
        {
            return ( descriptorId == "calnera.analysis.store.StoreObjects");
        }
    }
}
