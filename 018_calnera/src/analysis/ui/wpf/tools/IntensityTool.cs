/*
 * Provides a viewer tool that shows the selected channel's intensity under the mouse in a tooltip
 * and writes picked intensities into an intensity property. Mouse moves refresh the tooltip, and a
 * left click applies the value at that point. A right click opens a context menu with one entry
 * per channel, each with a gradient icon. In single-channel mode, choosing an entry also switches
 * the model's selected channel. Every value written is first clamped to the property's Minimum and
 * Maximum, and range updates keep lower not above upper.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using calnera.analysis.core;
using calnera.analysis.ui.figures;
using calnera.analysis.ui.utils;
using calnera.analysis.ui.wpf.adapters;
using calnera.browser;
using calnera.browser.drawing;
// using calnera.imagecore.interop; (no such namespace; nothing of it is used here)
using calnera.ImageAbstraction;
using imagecore.interop;

namespace calnera.analysis.ui.wpf.tools;

public class IntensityToolModel : AnalysisToolModelBase<IntensityAnalysisTool, IntensityToolModel>
{
    public static string ToolId = "calnera.analysis.tools.IntensityPropertyTool";

    private IInputAdapter m_channelAdapter;

    public Operation Operation { get; private set; }

    public IntensityPropertyModelBase Property
    {
        get { return m_property as IntensityPropertyModelBase; }
    }

    public InputPort InputPort
    {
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

            m_channelAdapter.SelectedInputs = [value];
        }
    }

    public InputId[] Channels
    {
        get { return m_channelAdapter?.SelectedInputs; }
    }

    public IntensityToolModel(Operation operation, IntensityPropertyModelBase property, IInputAdapter channelAdapter)
        : base(property, ToolId)
    {
        Operation = operation;
        m_channelAdapter = channelAdapter;
        Image = "/AnalysisGenericUI;component/Resources/intensity_tool_icon_16.png";
        Description = "A tool for picking intensity values.";
    }
}

public class IntensityAnalysisTool : AnalysisToolBase<IntensityToolModel>
{
    private MouseToolTipFigure ToolTipFigure
    {
        get { return Figure as MouseToolTipFigure; }
    }

    private ChannelData GetChannelData(Point point)
    {
        return ChannelDataReader.GetChannelData(ToolModel.Operation, m_viewerContext, m_viewerAdapter, point, ToolModel.FirstChannel);
    }

    private InputId[] GetVisibleChannels()
    {
        // Lists every channel that the storage factory finds on the model's input port, not just
        // the selected ones.
        return (from x in StorageFactory.FindChannels(ToolModel.InputPort) select (InputId)x).ToArray();
    }

    private Bitmap CreateChannelIcon(InputId channel, int size = 16)
    {
        var channelIdentifier = StorageFactory.GetChannelIdentifier(ToolModel.InputPort, channel);
        var gradientData = new float[size * size];
        for (int column = 0; column < size; column++)
        {
            for (int row = 0; row < size; row++)
            {
                // Builds a left-to-right ramp stored row by row, at index column + row * size,
                // where each pixel holds column / (size - 1). For size 16, column 0 gives 0.0 and
                // column 15 gives 1.0, so the channel's gradient is drawn across its full range.
                gradientData[column + row * size] = (float)column / (size - 1);
            }
        }

        return channelIdentifier.Gradient.ToBitmap(gradientData, new Size(size, size));
    }

    protected override Figure CreateFigure()
    {
        return new MouseToolTipFigure();
    }

    protected override void HandleMouseMove(object sender, MouseEventArgs e)
    {
        var text = string.Empty;
        // Fallback bounds, used when no value can be read at the cursor.
        var channelViewBounds = new Rectangle(0, 0, 512, 512);
        // The finally block runs on every early return as well. The tooltip is therefore always
        // rewritten, and an empty text clears it once the cursor has no readable channel data.
        try
        {
            if (ToolModel?.Operation == null)
            {
                return;
            }

            if (ToolModel.FirstChannel == null)
            {
                return;
            }

            if (ViewModel == null)
            {
                return;
            }

            var channelData = GetChannelData(e.Location);
            if (channelData == null)
            {
                return;
            }

            text = $"{channelData.ChannelName}: {channelData.Value:0.##}";
            channelViewBounds = m_viewerContext.getViewerBounds();
        }
        finally
        {
            ToolTipFigure.Text = text;
            ToolTipFigure.TextPosition = e.Location;
            ToolTipFigure.ViewBounds = channelViewBounds;
            FeedbackLayer.update();
        }
    }

    protected override void HandleMouseClick(object sender, MouseEventArgs args)
    {
        if (ToolModel?.Operation == null)
        {
            return;
        }

        if (ToolModel.FirstChannel == null)
        {
            return;
        }

        if (ViewModel == null)
        {
            return;
        }

        // Only the left and right buttons do anything; other buttons are ignored.
        switch (args.Button)
        {
            case MouseButtons.Left:
                HandleMouseClickLeft(sender, args);
                break;
            case MouseButtons.Right:
                HandleMouseClickRight(sender, args);
                break;
        }
    }

    private void HandleMouseClickLeft(object sender, MouseEventArgs args)
    {
        var channelData = GetChannelData(args.Location);
        if (channelData == null)
        {
            return;
        }

        if (ToolModel.Property is IntensityPropertyModel singleIntensity)
        {
            ApplyValue(singleIntensity, channelData.Value);
        }
        else if (ToolModel.Property is IntensityRangePropertyModel intensityRange)
        {
            // The check is an exact equality, so Shift alone sets the upper bound. Any other
            // modifier combination, including none, sets the lower bound.
            if (Control.ModifierKeys == Keys.Shift)
            {
                ApplyUpperValue(intensityRange, channelData.Value);
            }
            else
            {
                ApplyLowerValue(intensityRange, channelData.Value);
            }
        }
    }

    private void HandleMouseClickRight(object sender, MouseEventArgs args)
    {
        var senderControl = MouseControl;
        if (senderControl == null)
        {
            return;
        }

        InputId channel = null;
        InputId[] channelIds;
        // In single-channel mode the menu offers every channel on the port and checks the current
        // one. Otherwise it lists only the selected channels, and channel stays null.
        if (ToolModel.SingleChannel)
        {
            channel = ToolModel.FirstChannel;
            channelIds = GetVisibleChannels();
        }
        else
        {
            channelIds = ToolModel.Channels;
        }

        // Returns without showing a menu when no channels are listed or no data could be read at
        // the click point.
        if (channelIds.Length == 0)
        {
            return;
        }

        var channelData = ChannelDataReader.GetChannelData(ToolModel.Operation, m_viewerContext, m_viewerAdapter, args.Location, channelIds);
        if (channelData.Length == 0)
        {
            return;
        }

        // One format, taken from the first entry, is used for all entries. Float32 data shows two
        // decimals, and other pixel types are rounded to whole numbers.
        var valueFormat = channelData[0].PixelType == PixelType.Float32 ? "f2" : "f0";
        var menuStrip = new ContextMenuStrip();
        var property = ToolModel.Property;
        if (property is IntensityPropertyModel intensity)
        {
            foreach (var data in channelData)
            {
                var item = new ToolStripMenuItem($"{data.ChannelName}: {data.Value.ToString(valueFormat)}", CreateChannelIcon(data.Channel, 16), (s, a) =>
                {
                    // Choosing an entry in single-channel mode switches the tool to that channel,
                    // so the tooltip and later left clicks read it.
                    if (ToolModel.SingleChannel)
                    {
                        ToolModel.FirstChannel = data.Channel;
                    }
                    ApplyValue(intensity, data.Value);
                });
                item.Checked = data.Channel == channel;
                menuStrip.Items.Add(item);
            }
        }
        else if ((property = ToolModel.Property) is IntensityRangePropertyModel intensityRange)
        {
            menuStrip.Items.Add("Set minimum:");
            foreach (var data in channelData)
            {
                var item = new ToolStripMenuItem($"{data.ChannelName}: {data.Value.ToString(valueFormat)}", CreateChannelIcon(data.Channel, 16), (s, a) =>
                {
                    if (ToolModel.SingleChannel)
                    {
                        ToolModel.FirstChannel = data.Channel;
                    }
                    ApplyLowerValue(intensityRange, data.Value);
                });
                item.Checked = data.Channel == channel;
                menuStrip.Items.Add(item);
            }

            // Adds a separator between the two sections, which list the same channels once for the
            // lower bound and once for the upper bound.
            menuStrip.Items.Add("-");
            menuStrip.Items.Add("Set maximum:");
            foreach (var data in channelData)
            {
                var item = new ToolStripMenuItem($"{data.ChannelName}: {data.Value.ToString(valueFormat)}", CreateChannelIcon(data.Channel, 16), (s, a) =>
                {
                    if (ToolModel.SingleChannel)
                    {
                        ToolModel.FirstChannel = data.Channel;
                    }
                    ApplyUpperValue(intensityRange, data.Value);
                });
                item.Checked = data.Channel == channel;
                menuStrip.Items.Add(item);
            }
        }

        menuStrip.Show(senderControl, args.Location);
    }

    private void ApplyValue(IntensityPropertyModel intensity, double value)
    {
        intensity.Value = Clamp(value);
    }

    private void ApplyLowerValue(IntensityRangePropertyModel intensityRange, double value)
    {
        intensityRange.LowerValue = Clamp(value);
        // Clamps the lower bound first and then raises the upper bound to at least that value. For
        // example, upper 50 with a new lower of 80 makes both 80.
        intensityRange.UpperValue = Math.Max(intensityRange.LowerValue, intensityRange.UpperValue);
    }

    private void ApplyUpperValue(IntensityRangePropertyModel intensityRange, double value)
    {
        intensityRange.UpperValue = Clamp(value);
        // Clamps the upper bound first and then lowers the lower bound so it does not exceed it.
        intensityRange.LowerValue = Math.Min(intensityRange.LowerValue, intensityRange.UpperValue);
    }

    private double Clamp(double value)
    {
        // A missing bound becomes infinity on that side. With Minimum 0 and Maximum 255, 300
        // becomes 255 and -5 becomes 0.
        return Math.Max(ToolModel.Property.Minimum ?? double.NegativeInfinity, Math.Min(ToolModel.Property.Maximum ?? double.PositiveInfinity, value));
    }
}
