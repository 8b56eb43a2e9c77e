/*
 * Provides a viewer tool that measures the absolute intensity difference between two points on one
 * channel and writes it into an intensity-difference property. The model holds the operation, the
 * property and the channel adapter. The tool reads the selected channel through them. A drag
 * samples the start intensity in InitMeasure, shows the running difference in UpdateMeasure, and
 * applies the result in FinishMeasure. FinishMeasure then resets the shared start value and the
 * figure in CleanupFigure. Single-value properties are set directly, while range properties get a
 * context menu that offers the value as the lower or upper bound.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using calnera.analysis.core;
using calnera.analysis.ui.utils;
using calnera.analysis.ui.wpf.adapters;
using calnera.browser;
using calnera.browser.drawing;

namespace calnera.analysis.ui.wpf.tools;

public class IntensityDifferenceToolModel : AnalysisToolModelBase<IntensityDifferenceAnalysisTool, IntensityDifferenceToolModel>
{
    public static string ToolId = "calnera.analysis.tools.IntensityDifferencePropertyTool";

    private InputAdapter m_channelAdapter;

    public Operation Operation { get; private set; }

    public IntensityDifferencePropertyModelBase Property
    {
        get { return m_property as IntensityDifferencePropertyModelBase; }
    }

    public InputPort InputPort
    {
        // Prefers the first input port with voxel storage and otherwise uses the operation's
        // primary input port.
        get { return (Operation.InputPorts.FirstOrDefault(port => port.StorageType == StorageType.Voxel) ?? Operation.GetPrimaryInputPort()); }
    }

    public bool SingleChannel
    {
        get
        {
            if (m_channelAdapter?.ViewModel == null)
            {
                return false;
            }

            // True only when the adapter's view model allows at most one option. Without an
            // adapter or view model the answer is false.
            return m_channelAdapter.ViewModel.MaximumNumberOfOptions == 1;
        }
    }

    public InputId FirstChannel
    {
        get { return m_channelAdapter?.SelectedInputs?.FirstOrDefault(); }
        set
        {
            if (m_channelAdapter == null)
            {
                return;
            }

            // Replaces the whole selection with a one-element array rather than adding to it.
            // Without an adapter the assignment is silently dropped.
            m_channelAdapter.SelectedInputs = [value];
        }
    }

    public InputId[] Channels
    {
        get { return m_channelAdapter?.SelectedInputs; }
    }

    public IntensityDifferenceToolModel(Operation operation, IntensityDifferencePropertyModelBase property, InputAdapter channelAdapter)
        : base(property, ToolId)
    {
        Operation = operation;
        m_channelAdapter = channelAdapter;
        Image = "/AnalysisGenericUI;component/Resources/difference_picker_16.png";
        Description = "A tool for picking intensity differences.";
    }
}

public class IntensityDifferenceAnalysisTool : MeasureAnalysisToolBase<IntensityDifferenceToolModel>
{
    /// <summary>
    /// NaN marks that no start intensity has been sampled. UpdateMeasure checks it to decide
    /// whether to show any text, and CleanupFigure restores it after each measurement.
    /// </summary>
    private double m_startIntensity = double.NaN;

    private ChannelData GetChannelData(Point point)
    {
        return ChannelDataReader.GetChannelData(ToolModel.Operation, m_viewerContext, m_viewerAdapter, point, ToolModel.FirstChannel);
    }

    protected override bool PointModeFinished()
    {
        return true;
    }

    protected override void HandleMouseDown(object sender, MouseEventArgs e)
    {
        if (ViewModel == null)
        {
            return;
        }

        if (ToolModel.FirstChannel == null)
        {
            return;
        }

        base.HandleMouseDown(sender, e);
    }

    protected override void InitMeasure(MouseEventArgs e)
    {
        var channelData = GetChannelData(e.Location);
        // If no channel data exists at the press point, the base InitMeasure is skipped, so the
        // start intensity stays NaN.
        if (channelData == null)
        {
            return;
        }

        m_startIntensity = channelData.Value;

        base.InitMeasure(e);
    }

    protected override void UpdateMeasure(MouseEventArgs e, bool inMotion)
    {
        base.UpdateMeasure(e, inMotion);

        // Without a sampled start point the figure text is blanked, and the line end is not moved.
        if (double.IsNaN(m_startIntensity))
        {
            MeasureFigure.Text = string.Empty;
            return;
        }

        ReplaceLastPointOfFigure(MeasureFigure, e.Location);

        var channelData = GetChannelData(e.Location);
        if (channelData != null)
        {
            // The sign is dropped, so the order of the two points does not matter. For example, a
            // start of 120 and a current value of 95 give 25, shown as "name: 25", with at most
            // two decimals.
            var difference = Math.Abs(channelData.Value - m_startIntensity);
            MeasureFigure.Text = $"{channelData.ChannelName}: {difference:0.##}";
        }

        FeedbackLayer.update();
    }

    protected override void FinishMeasure(MouseEventArgs e)
    {
        var channelData = GetChannelData(e.Location);
        if (channelData != null)
        {
            var measuredDifference = Math.Abs(channelData.Value - m_startIntensity);
            // Caps only from above. With Maximum 20 and a measured 25 the result is 20. With no
            // Maximum the null-coalesce makes this Min(measured, measured), which leaves the value
            // unchanged.
            var difference = Math.Min(ToolModel.Property.Maximum ?? measuredDifference, measuredDifference);

            if (ToolModel.Property is IntensityDifferencePropertyModel singleDifference)
            {
                ApplyValue(singleDifference, difference);
            }
            else if (ToolModel.Property is IntensityDifferenceRangePropertyModel differenceRange)
            {
                ApplyValue(differenceRange, channelData.ChannelName, difference);
            }
        }

        // Runs right after the range menu is shown, not after a choice is made. The menu handlers
        // work only with the values they captured.
        CleanupFigure();
    }

    protected override void CleanupFigure()
    {
        MeasureFigure.Points = null;
        MeasureFigure.Text = string.Empty;
        MeasureFigure.Visible = false;

        // Returning the mode to Init and clearing the start intensity lets the next press begin a
        // fresh measurement.
        m_mode = ToolMode.Init;
        m_startIntensity = double.NaN;

        FeedbackLayer.update();
    }

    private void ApplyValue(IntensityDifferencePropertyModel difference, double value)
    {
        difference.Value = value;
    }

    private void ApplyValue(IntensityDifferenceRangePropertyModel differenceRange, string channelName, double value)
    {
        var valueText = $"{channelName}: {value:0.##}";
        var menuStrip = new ContextMenuStrip
        {
            ShowCheckMargin = false,
            ShowImageMargin = false
        };
        menuStrip.Items.Add(new ToolStripMenuItem($"Set {valueText} as lower value", null, (s, a) =>
        {
            differenceRange.LowerValue = value;
            // Raises the upper bound when needed so that lower never exceeds upper. For example,
            // upper 10 with a chosen lower of 15 makes both 15.
            differenceRange.UpperValue = Math.Max(value, differenceRange.UpperValue);
        }));
        menuStrip.Items.Add(new ToolStripMenuItem($"Set {valueText} as upper value", null, (s, a) =>
        {
            differenceRange.UpperValue = value;
            // Mirrors the lower case: lowers the lower bound when it would exceed the new upper
            // value.
            differenceRange.LowerValue = Math.Min(value, differenceRange.LowerValue);
        }));
        menuStrip.Show(MouseControl, LastPoint);
    }
}
