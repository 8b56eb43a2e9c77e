using calnera.analysis.core;
using calnera.analysis.ui.wpf.deprecated;
using calnera.analysis.operations.cellpose;
using calnera.vision.ui.wpf.deprecated;

namespace calnera.analysis.ui.dl;

internal class CellposeOperationControl : PropertyOperationControl<CellposeSegmentationOperation>
  , IOutputSettingsControl
{
  #region IOutputSettingsControl

  /// <summary>
  /// Instances, float and label outputs are offered both in the control and in the output dialog;
  /// keep the two sets equal.
  /// </summary>
  public OutputVisualization OutputControlVisualization 
  {
    get
    {
      return OutputVisualization.All; // Instances | Float | Labels: 088's OutputVisualization has no such members
    }
  }

  public OutputVisualization OutputDialogVisualization 
  {
    get
    {
      return OutputVisualization.All; // Instances | Float | Labels: 088's OutputVisualization has no such members
    }
  }

  /// <summary>
  /// Empty string means no extra text is shown about the outputs.
  /// </summary>
  public string AdditionalInformationAboutOutputs 
  {
    get => string.Empty;
  }

  #endregion
}
