/*
 * WPF view of a pipeline that implements IPipelineViewPart over a PipelineViewModel held in
 * DataContext. Each lookup and action first checks that DataContext is that model; otherwise
 * lookups return null or an empty sequence and actions do nothing. Double-clicking the pipeline
 * name starts a rename of the experiment, and the how-to link opens the pipeline's instructions
 * URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysisui.actions;
using calnera.analysisui.viewpanel;

namespace calnera.analysisui.wpf
{
  /// <summary>
  /// Interaction logic for PipelineViewPart.xaml
  /// </summary>
  public partial class PipelineViewPart : UserControl, IPipelineViewPart
  {
    public PipelineViewPart()
    {
      InitializeComponent();
    }

    #region IPipelineViewPart

    public string NoExperimentError { get; set; }

    /// <summary>
    /// Returns the first operation whose Adapter equals output, or null when none matches.
    /// </summary>
    public IOperationViewPart FindPipelinePart(OperationAdapter output)
    {
      if (DataContext is PipelineViewModel model)
        return model.Operations.FirstOrDefault(x => x.Adapter == output);

      return null;
    }

    public IEnumerable<IOperationViewPart> GetOperationViewParts()
    {
      if (DataContext is PipelineViewModel model)
        return model.Operations;

      return Array.Empty<IOperationViewPart>();
    }

    public void SetCollapsed(bool isCollapsed)
    {
    }

    /// <summary>
    /// Opens the add-operation panel for the model's experiment.
    /// </summary>
    public void ShowAddOperation()
    {
      if (DataContext is PipelineViewModel model)
        AddOperationToPipelinePanel.ShowPanel(model.ExperimentAdapter);
    }

    public void MakeActivePreviewControlVisible()
    {
    }

    #endregion

    #region Event handlers

    private void PipelineName_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      if (DataContext is PipelineViewModel model)
        PipelineActions.RenamePipeline(model.ExperimentAdapter.Experiment);
    }

    private void HowToLink_Click(object sender, RoutedEventArgs e)
    {
      if (DataContext is PipelineViewModel model)
        PipelineActions.OpenInstructions(model.ExperimentAdapter.Experiment.Pipeline.Url);
    }
    #endregion
  }
}
