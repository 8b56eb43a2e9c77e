/*
 * Provides the settings control for the operation whose descriptor id matches the string below. It
 * creates a CompartmentSettingsControl and passes it the experiment and the operation cast with
 * as, which yields null for other operation types.
 */
using System.Windows.Forms;
using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysisoperations.coloc;

namespace analysis.operations.ui.coloc
{
	internal class CompartmentSettingsDescriptor : OperationSettingsDescriptor
	{
		public override Control CreateSettingsControl(Experiment experiment, Operation operation)
		{
			var control = new CompartmentSettingsControl();
			control.SetOperation(experiment, operation as CompartmentOperation);
			return control;
		}

		public override bool SupportsOperation(string descriptorId)
		{
			return descriptorId == "calnera.analysis.volume.Compartmentalization";
		}
	}
}
