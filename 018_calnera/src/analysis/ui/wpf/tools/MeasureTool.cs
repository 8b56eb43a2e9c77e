/*
 * Provides a viewer tool that measures a line length in micrometres and writes it into a
 * kernel-size property. During a drag the figure shows the length, limited by the property's
 * kernel-size bounds. Each bound is converted to a length by multiplying it by PixelSize. On
 * release the clamped length is stored directly for a single kernel. For a range, a context menu
 * offers it as the lower or upper bound, with text in pixels or micrometres to match the
 * property's unit.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using calnera.analysis.ui.utils;
using calnera.analysis.ui.wpf.adapters;
using calnera.browser;
using calnera.browser.drawing;
using calnera.units;

namespace calnera.analysis.ui.wpf.tools;

public class KernelToolModel : AnalysisToolModelBase<KernelAnalysisTool, KernelToolModel>
{
    public static string ToolId = "calnera.analysis.tools.KernelPropertyTool";

    public KernelPropertyModelBase Property
    {
        get { return m_property as KernelPropertyModelBase; }
    }

    public KernelToolModel(KernelPropertyModelBase property)
        : base(property, ToolId)
    {
        Image = "/AnalysisGenericUI;component/Resources/measure_tool_icon_16.png";
        Description = "A tool for measuring kernel sizes.";
    }
}

public class KernelAnalysisTool : MeasureAnalysisToolBase<KernelToolModel>
{
    protected override bool PointModeFinished()
    {
        return true;
    }

    protected override void UpdateMeasure(MouseEventArgs e, bool inMotion)
    {
        base.UpdateMeasure(e, inMotion);

        // Converts the kernel-size limits to lengths. For example, PixelSize 0.5 and
        // MinimumKernelSize 3 give 1.5. A missing minimum becomes 0 and a missing maximum becomes
        // infinity. FinishMeasure repeats this, so the two must stay in step.
        var minimumLength = ToolModel.Property.MinimumKernelSize.HasValue ? ToolModel.Property.PixelSize * ToolModel.Property.MinimumKernelSize.Value : 0;
        var maximumLength = ToolModel.Property.MaximumKernelSize.HasValue ? ToolModel.Property.PixelSize * ToolModel.Property.MaximumKernelSize.Value : double.PositiveInfinity;

        ReplaceLastPointOfFigure(MeasureFigure, e.Location);
        UpdateLineMeasureFigure(MeasureFigure, m_viewerAdapter, minimumLength, maximumLength, ToolModel.Property.PixelSize, ToolModel.Property.SelectedUnit == KernelPropertyModelBase.PixelUnit);

        FeedbackLayer.update();
    }

    protected override void FinishMeasure(MouseEventArgs e)
    {
        var minimumLength = ToolModel.Property.MinimumKernelSize.HasValue ? ToolModel.Property.PixelSize * ToolModel.Property.MinimumKernelSize.Value : 0;
        var maximumLength = ToolModel.Property.MaximumKernelSize.HasValue ? ToolModel.Property.PixelSize * ToolModel.Property.MaximumKernelSize.Value : double.PositiveInfinity;
        var measuredLength = CalculateLengthInMicroMeters(MeasureFigure, m_viewerAdapter);
        // Clamps on both sides. With limits 1.5 and 10, a measured 12 becomes 10 and a measured
        // 0.8 becomes 1.5.
        var length = Math.Max(minimumLength, Math.Min(maximumLength, measuredLength));

        if (ToolModel.Property is KernelPropertyModel singleKernel)
        {
            ApplyValue(singleKernel, length);
        }
        else if (ToolModel.Property is KernelRangePropertyModel kernelRange)
        {
            ApplyValue(kernelRange, length);
        }

        CleanupFigure();
    }

    protected override void CleanupFigure()
    {
        m_mode = ToolMode.Init;

        MeasureFigure.Points = null;
        MeasureFigure.Text = string.Empty;
        MeasureFigure.Visible = false;

        FeedbackLayer.update();
    }

    private void ApplyValue(KernelPropertyModel kernel, double length)
    {
        kernel.KernelSizeInMicroMeters = length;
    }

    private void ApplyValue(KernelRangePropertyModel kernelRange, double length)
    {
        string valueText;
        if (kernelRange.SelectedUnit == KernelPropertyModelBase.PixelUnit)
        {
            // Rounds up to whole pixels. For example, 2.2 micrometres at PixelSize 0.5 is 4.4,
            // shown as "5 px".
            int sizeAsPixels = (int)Math.Ceiling(length / kernelRange.PixelSize);
            valueText = $"{sizeAsPixels} px";
        }
        else
        {
            valueText = Length.Micrometers(length).AsUnitValue().GetFormatedStringValue("0.##");
        }

        Length.Micrometers(length).AsUnitValue();

        var menuStrip = new ContextMenuStrip
        {
            ShowCheckMargin = false,
            ShowImageMargin = false
        };
        // Each handler writes both bounds so that lower stays at or below upper, while the stored
        // value stays in micrometres.
        menuStrip.Items.Add(new ToolStripMenuItem($"Set {valueText} as lower value", null, (s, a) =>
        {
            kernelRange.LowerKernelSizeInMicroMeters = length;
            kernelRange.UpperKernelSizeInMicroMeters = Math.Max(length, kernelRange.UpperKernelSizeInMicroMeters);
        }));
        menuStrip.Items.Add(new ToolStripMenuItem($"Set {valueText} as upper value", null, (s, a) =>
        {
            kernelRange.LowerKernelSizeInMicroMeters = Math.Min(length, kernelRange.LowerKernelSizeInMicroMeters);
            kernelRange.UpperKernelSizeInMicroMeters = length;
        }));
        menuStrip.Show(MouseControl, LastPoint);
    }
}
