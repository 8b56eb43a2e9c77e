/*
 * Holds the pieces the RGB picker tool uses. RGBToolModel registers the tool under a fixed id and
 * carries the operation that picks write into. SetRGBValueMenuItem is one context-menu entry
 * holding a min/max pair for one channel, and it writes both values into the operation when
 * clicked.
 */
using calnera.analysis.segmentation.operations;
namespace calnera.analysis.ui.generic.segmentation
{
  using segmentation;
  using wpf;
  using wpf.tools;
  using System;

  internal class RGBToolModel : AnalysisToolModelBase<RGBAnalysisTool, RGBToolModel>
  {
    /// <summary>
    /// Passed to the base constructor as the tool's id.
    /// </summary>
    public static string ToolId = "calnera.analysis.tools.RGBTool";

    public RGBThresholdSegmentationOperation Operation { get; init; }

    public RGBToolModel(RGBThresholdSegmentationOperation operation) :
      base(null, ToolId)
    {
      Operation = operation;
      Image = "/AnalysisGenericUI;component/Resources/intensity_tool_icon_16.png";
      Description = "A tool for picking RGB values.";
    }
  }

  internal class SetRGBValueMenuItem : System.Windows.Forms.ToolStripMenuItem
  {
    private int m_min;
    private int m_max;
    private RGBThresholdSegmentationOperation m_operation;
    private RGBComponent m_rgbComponent;

    public SetRGBValueMenuItem(string text, RGBThresholdSegmentationOperation operation, int minValue, int maxValue, RGBComponent rgbComponent) :
      base(text)
    {
      // The pair is fixed when the menu is built, so a click writes these values even if the
      // thresholds have changed since then.
      m_min = minValue;
      m_max = maxValue;
      m_operation = operation;
      m_rgbComponent = rgbComponent;
    }

    protected override void OnClick(EventArgs e)
    {
      // Click handlers attached to the item run before the thresholds are written. A null
      // operation or any other component value leaves the thresholds unchanged.
      base.OnClick(e);

      if (m_operation == null)
        return;
      switch (m_rgbComponent)
      {
        case RGBComponent.Red:
          m_operation.LowerThresholdRed = m_min;
          m_operation.UpperThresholdRed = m_max;
          break;
        case RGBComponent.Green:
          m_operation.LowerThresholdGreen = m_min;
          m_operation.UpperThresholdGreen = m_max;
          break;
        case RGBComponent.Blue:
          m_operation.LowerThresholdBlue = m_min;
          m_operation.UpperThresholdBlue = m_max;
          break;
        default:
          break;
      }
            
    }
  }
}
