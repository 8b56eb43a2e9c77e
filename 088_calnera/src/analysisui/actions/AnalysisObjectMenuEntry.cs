/*
 * Adds an "Add Object Feature Filter" item to a context menu when the selection describes one
 * feature value of an object and the current document has an experiment with a pipeline. The
 * selection is read as a dictionary, and its feature, value index and value are checked. The
 * FeatureFilter operation descriptor is then looked up. If every check passes, the values go to an
 * AnalysisObjectToolStripItem, which does the insertion when clicked.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using static calnera.analysis.AnalysisCore;
using calnera.analysis.ui;
using calnera.browser.menus;
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using static System.Windows.Forms.ToolStripDropDownDirection;

using static calnera.objectstore.features.FeatureDescriptorExtensions;
using static calnera.objectstore.features.ValueDataType;

namespace calnera.analysisui.actions;

class AnalysisObjectMenuEntry : IMenuToolbarEntry
{
    public virtual string Id { get { return "analysis.menu.annotationdialog"; } }

    public virtual void FillMenubar(IMenuToolBar menubar, ToolStripItemCollection itemCollection)
    {
        // check if there is an Experiment, there must be a Pipeline
        var experimentAdapter = PipelineService.GetExperimentAdapter(menubar.ViewerContext!.getDocument());
        if (experimentAdapter is null || experimentAdapter.Experiment is null || experimentAdapter.Experiment.Pipeline is null)
            return;

        // A selection that cannot adapt to a dictionary adds no item.
        var adapter = Adaptable.GetAdapter<Dictionary<string, object?>>(menubar.Selection);
        if (adapter is null)
        {
            return;
        }

        IFeatureDescriptor<IFeature>? feat = null;
        int pos = 0;
        object? value = null;

        if (adapter.ContainsKey("Feature")) feat = adapter["Feature"] as IFeatureDescriptor<IFeature>;
        // Without this key the index stays 0, the feature's first value.
        if (adapter.ContainsKey("FeatureValueIndex")) pos = (int)adapter["FeatureValueIndex"]!;
        if (adapter.ContainsKey("Value")) value = adapter["Value"];

        // The index must lie within 0 to ValueCount-1; for a feature with 3 values, index 3 is
        // rejected.
        if (feat is null || value is null || pos < 0 || pos >= feat.ValueCount)
        {
            return;
        }

        // FeatureFilterValueOp only for simple types and tags
        var type = feat.GetValueType(pos);
        // The tags feature passes whatever its value type is.
        if (type is not Int and not Float and not ValueDataType.Boolean && feat.Id != "calnera.analysis.features.tags")
            return;

        // If the FeatureFilter operation is not registered, no item is shown.
        var operation = AnalysisExtensionRegistry.GetOperationDescriptor("calnera.analysis.volume.FeatureFilter");
        if (operation is null)
        {
            return;
        }

        var item = new AnalysisObjectToolStripItem()
        {
            Feature = feat,
            FeatureValueIndex = pos,
            FeatureValue = value,
            Operation = operation,
            ViewerContext = menubar.ViewerContext
        };

        item.Text = "Add Object Feature Filter";
        itemCollection.Add(item);
    }
}
