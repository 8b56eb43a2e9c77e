/*
 * Creates the feature filter settings control for operations whose descriptor id equals one fixed
 * string. The operation is cast with as, so an operation of another type reaches SetOperation as
 * null, which then throws ArgumentNullException.
 */
using calnera.analysis.core;
using calnera.analysis.ui;
// using calnera.analysisoperations.core; (no such namespace; nothing of it is used here)
using calnera.analysisoperations.filter;
using System.Windows.Forms;

namespace analysis.operations.ui.featurefilter
{
	internal class FeatureFilterSettingsDescriptor : OperationSettingsDescriptor
	{
		public override Control CreateSettingsControl(Experiment experiment, Operation operation)
		{
			FeatureFilterSettingsControl control = new FeatureFilterSettingsControl();
			control.SetOperation(operation as FeatureFilterOperation, experiment);
			return control;
		}

		public override bool SupportsOperation(string descriptorId)
		{
			return (descriptorId == "calnera.analysis.volume.FeatureFilter");
		}
	}
}
