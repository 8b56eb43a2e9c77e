/*
 * Menu item that inserts the configured operation at the end of the pipeline's valid insert range
 * when clicked. If the new operation is a feature filter, it is then initialized with the clicked
 * feature, value index and value.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using calnera.analysis.core;
using calnera.objectstore.features;
using calnera.analysis.ui;
using calnera.browser;
using calnera.analysisui.commands;

namespace calnera.analysisui.actions;

[DesignerCategory("Generic")]
class AnalysisObjectToolStripItem : ToolStripMenuItem
{
    /// <summary>
    /// These fields are filled by the creating menu entry before the item is shown.
    /// </summary>
    public IFeatureDescriptor<IFeature>? Feature;
    public int FeatureValueIndex;
    public Object? FeatureValue;
    public OperationDescriptor? Operation;
    public ViewerContext? ViewerContext;

    protected override void OnClick(EventArgs e)
    {
        // retrieve Experiment
        var experimentAdapter = PipelineService.GetExperimentAdapter(ViewerContext!.getDocument());
        var experiment = experimentAdapter?.Experiment;
        Pipeline? pipeline = experiment?.Pipeline;
        if (pipeline is null) return;

        PipelineInsertRange range = pipeline.GetInsertRange(Operation!);
        if (!range.IsValid) return;

        // add FeatureFilter Operation
        var operation = new OperationAdapter(Operation!);
        // Stops if the add command refuses; the filter is initialized only once it is in the
        // experiment.
        if (!AnalysisCommands.AddOperation(experiment!, operation, range.Last)) return;

        // Other operation kinds are added without initialization.
        if (operation.Operation is IFeatureFilterOperation featureFilter)
            featureFilter.Initialize(Feature, FeatureValueIndex, FeatureValue);
    }
}
