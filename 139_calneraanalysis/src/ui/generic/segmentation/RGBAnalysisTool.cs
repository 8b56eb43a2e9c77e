using calnera.analysis.segmentation.operations;
namespace calnera.analysis.ui.generic.segmentation
{
  using core;
  using figures;
  using ImageAbstraction;
  using utils;


  using browser.drawing;
  using BrowserControls;
  using System;
  using System.Drawing;
  using System.Linq;
  using System.Windows.Forms;
  using wpf.tools;

  internal class RGBAnalysisTool : AnalysisToolBase<RGBToolModel>
  {
    /// <summary>
    /// Null when the figure is not the one created in CreateFigure.
    /// </summary>
    private MouseToolTipFigure ToolTipFigure =>
      Figure as MouseToolTipFigure;

    /// <summary>
    /// Reads the pixel under the point from each distinct necessary channel; returns false when no
    /// value can be read there.
    /// </summary>
    private bool GetRGBData(Point point, out int red, out int green, out int blue)
    {
      return ChannelDataReader.TryGetRGBData(ToolModel.Operation, m_viewerContext, m_viewerAdapter, point,
                 ToolModel.Operation.GetNecessaryChannels().Select(ch => ch.Channel).Distinct().ToArray(),
                 out red, out green, out blue);
    }

    protected override Figure CreateFigure() => new MouseToolTipFigure();

    protected override void HandleMouseMove(object sender, MouseEventArgs e)
    {
      string text = string.Empty;
      // Fallback bounds so the finally block always has a view rectangle, even if reading the
      // pixel or the viewer bounds throws.
      Rectangle viewerBounds = new(0, 0, 512, 512); // Set to default value, in case an exception happens.

      // Every early return still passes through finally, which clears the tooltip text so no stale
      // RGB values remain visible.
      try
      {
        if (ToolModel?.Operation == null) return;
        if (ViewModel == null) return;
        if (!GetRGBData(e.Location, out int red, out int green, out int blue)) return;

        text = $"R:{red} G:{green} B:{blue}";
        viewerBounds = m_viewerContext.getViewerBounds();
      }
      finally
      {
        // Update the figure.
        ToolTipFigure.Text = text;
        ToolTipFigure.TextPosition = e.Location;
        ToolTipFigure.ViewBounds = viewerBounds;
        FeedbackLayer.update();
      }
    }

    protected override void HandleMouseClick(object sender, MouseEventArgs args)
    {
      if (ToolModel?.Operation == null) return;
      if (ViewModel == null) return;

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
      if (!GetRGBData(args.Location,
                      out int red, out int green, out int blue)) return;

      // Shift alone selects upper values; Shift combined with another modifier falls back to lower
      // values.
      if (Control.ModifierKeys == Keys.Shift)
      {
        ApplyUpperValues(red, green, blue);
      }
      else
      {
        ApplyLowerValues(red, green, blue);
      }
    }

    /// <summary>
    /// Offers per-component threshold choices built from the picked pixel, shown at the click
    /// position.
    /// </summary>
    private void HandleMouseClickRight(object sender, MouseEventArgs args)
    {
      if (ToolModel?.Operation == null) return;

      Control control = MouseControl;
      if (control == null) return;

      if (!GetRGBData(args.Location,
                      out int red, out int green, out int blue)) return;

      ContextMenuStrip menu = new();
      AddMenuComponent(menu, "Adjust red component",
                       ToolModel.Operation.LowerThresholdRed, ToolModel.Operation.UpperThresholdRed,
                       red, RGBComponent.Red);
      AddMenuComponent(menu, "Adjust green component",
                       ToolModel.Operation.LowerThresholdGreen, ToolModel.Operation.UpperThresholdGreen,
                       green, RGBComponent.Green);
      AddMenuComponent(menu, "Adjust blue component",
                       ToolModel.Operation.LowerThresholdBlue, ToolModel.Operation.UpperThresholdBlue,
                       blue, RGBComponent.Blue);
      menu.Show(control, args.Location);
    }

    /// <summary>
    /// Adds a caption and four entries for one component. Each entry keeps lower strictly below
    /// upper within 0 to 255. Example with range 10–50 and value 60: "Set min: 60" stores 60–61;
    /// "Set max: 60" keeps 10–60.
    /// </summary>
    private void AddMenuComponent(ContextMenuStrip menu, string categoryCaption, 
                                  int min, int max, int value, RGBComponent rgbComponent)
    {
      ToolStripMenuCategory category = new ToolStripMenuCategory(categoryCaption);
      menu.Items.Add(category);

      // A minimum value can only be set if the maximum value is greater.
      int minMin = value;
      // Value at or above the current upper: a value of 255 gives 254–255, otherwise upper
      // moves to value + 1.
      if (minMin >= max)
      {
        if (minMin == 255)
        {
          minMin = 254; 
          max = 255;
        }
        else
        {
          max = minMin + 1;
        }
      }
      string text = string.Format("Set min: {0}", minMin);
      menu.Items.Add(new SetRGBValueMenuItem(text, ToolModel.Operation, minMin, max, rgbComponent));

      // A maximum value can only be set if the minimum value is smaller.
      int maxMax = value;
      // Value at or below the current lower: a value of 0 gives 0–1, otherwise lower moves
      // to value - 1.
      if (maxMax <= min)
      {
        if (maxMax == 0)
        {
          maxMax = 1;
          min = 0;
        }
        else
        {
          min = maxMax - 1;
        }
      }
      text = string.Format("Set max: {0}", maxMax);
      menu.Items.Add(new SetRGBValueMenuItem(text, ToolModel.Operation, min, maxMax, rgbComponent));

      // Two special cases: A range from 0 - x or x - 255.
      int item1 = value;
      // A range 0–0 would be empty, so 0 becomes 0–1; likewise 255 becomes 254–255 below.
      if (item1 == 0)
      {
        item1 = 1;
      }
      text = string.Format("Set range: 0 - {0}", item1);
      menu.Items.Add(new SetRGBValueMenuItem(text, ToolModel.Operation, 0, item1, rgbComponent));
      item1 = value;
      if (item1 == 255)
      {
        item1 = 254;
      }
      text = string.Format("Set range: {0} - 255", item1);
      menu.Items.Add(new SetRGBValueMenuItem(text, ToolModel.Operation, item1, 255, rgbComponent));
    }

    /// <summary>
    /// Caps each picked value at 254 so the lower threshold stays below the upper of 255; a pixel
    /// of 255 gives 254–255.
    /// </summary>
    private void ApplyLowerValues(int red, int green, int blue)
    {
      // If the input image is color, we set the lower values of each channel to the picked ones.
      // The upper values are all set to 255. This is the only way to accomlish, that on each
      // color channel can be altered.
      if (ToolModel?.Operation == null) return;

      red = Math.Min(254, red);
      green = Math.Min(254, green);
      blue = Math.Min(254, blue);

      ToolModel.Operation.LowerThresholdRed = red;
      ToolModel.Operation.LowerThresholdGreen = green;
      ToolModel.Operation.LowerThresholdBlue = blue;

      ToolModel.Operation.UpperThresholdRed = 255;
      ToolModel.Operation.UpperThresholdGreen = 255;
      ToolModel.Operation.UpperThresholdBlue = 255;
    }

    /// <summary>
    /// Raises each picked value to at least 1 so the upper threshold stays above the lower of 0; a
    /// pixel of 0 gives 0–1.
    /// </summary>
    private void ApplyUpperValues(int red, int green, int blue)
    {
      // If the input image is color, we set the upper values of each channel to the picked ones.
      // The lower values are all set to 0. This is the only way to accomlish, that on each
      // color channel can be altered.
      if (ToolModel?.Operation == null) return;
      red = Math.Max(1, red);
      green = Math.Max(1, green);
      blue = Math.Max(1, blue);

      ToolModel.Operation.LowerThresholdRed = 0;
      ToolModel.Operation.LowerThresholdGreen = 0;
      ToolModel.Operation.LowerThresholdBlue = 0;

      ToolModel.Operation.UpperThresholdRed = red;
      ToolModel.Operation.UpperThresholdGreen = green;
      ToolModel.Operation.UpperThresholdBlue = blue;
    }
  }
}
