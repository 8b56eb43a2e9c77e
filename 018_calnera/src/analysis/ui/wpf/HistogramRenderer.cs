/*
 * Draws an intensity histogram as vertical bars, optionally after merging bins to suit the pixel
 * width. RenderHistogram maps the model's selected values onto bin indices. Bins inside the
 * selection are painted with the gradient or solid blue and the rest gray, and an Outside range
 * swaps the two tones. Only the rectangle's width and height are used: bars start at x = 0 and
 * rest on y = rect.Height.
 */
namespace calnera.analysis.ui.wpf;

using System;
using System.Linq;
using System.Windows.Media;

using calnera.browser.util;

public static class HistogramRenderer
{
  public static Brush GrayBrush = new SolidColorBrush(Color.FromRgb(211, 211, 211));
  public static Brush BlueBrush = new SolidColorBrush(Color.FromRgb(0,191,255));


  public static ulong[] ResampleHistogram(ulong[] histogram, int width)
  {
    if(width >= histogram.Length)
    {
      return histogram;
    }

    // Target bin count is the largest power of two not above width / 2 (integer division), but at
    // least 16. For example, width 300 gives 150, then 2^7 = 128 bins, so 4096 input bins merge 32
    // at a time. The result can have more bins than width when width is below 16.
    int dstWidth = Math.Max(16,(int)Math.Ceiling(Math.Pow(2, Math.Floor(Math.Log(width / 2, 2)))));
    var scale = dstWidth / (double)histogram.Length;
    ulong[] reducedHistogram = new ulong[dstWidth];
    for (int i = 0; i < histogram.Length; i++)
    {
      // Because i < histogram.Length, i * scale stays below dstWidth, so di is always a valid
      // index.
      var di = (int)Math.Floor(i * scale);
      reducedHistogram[di] += histogram[i];
    }
    return reducedHistogram;
  }


  public static void RenderHistogram(DrawingContext context, System.Windows.Rect rect, ulong[] histogram, IntensityPropertyModelBase model)
  {
    // Reciprocal of the tallest bin, so maxValue * histogram[i] is each bin's height relative to
    // the maximum.
    double maxValue = 1.0 / histogram.Max();

    double lower = 0;
    double upper = histogram.Length;
    bool invert = false;
    if(model.HasFullVisibleRange)
    {
      if(model is IntensityPropertyModel singleModel)
      {
        switch (singleModel.SelectionRange)
        {
          case SelectionRange.Above:
            // Converts the value to a bin index within the visible range. With 256 bins, visible 0
            // to 1000 and Value 250, lower = 64, so bins 64 to 255 count as selected.
            lower = histogram.Length * (singleModel.Value - model.VisibleMinimum.Value) / (model.VisibleMaximum.Value - model.VisibleMinimum.Value);
            break;
          case SelectionRange.Below:
            upper = histogram.Length * (singleModel.Value - model.VisibleMinimum.Value) / (model.VisibleMaximum.Value - model.VisibleMinimum.Value);
            break;
        }
      }
      else if(model is IntensityRangePropertyModel rangeModel)
      {
        invert = rangeModel.SelectionRange == SelectionRange.Outside;
        lower = histogram.Length * ( rangeModel.LowerValue - model.VisibleMinimum.Value) / (model.VisibleMaximum.Value - model.VisibleMinimum.Value);
        upper = histogram.Length * (rangeModel.UpperValue - model.VisibleMinimum.Value) / (model.VisibleMaximum.Value - model.VisibleMinimum.Value);
      }
    }

    Brush inlierBrush;
    if (model.Gradient.ControlPoints.Length < 2)
    {
      inlierBrush = BlueBrush;
    }
    else
    {
      var stops = new GradientStopCollection();
      foreach (var gradientStop in model.Gradient.ControlPoints.Select(p => new GradientStop(p.Color.ConvertToWPFColor(), p.Position)))
      {
        stops.Add(gradientStop);
      }
      // Absolute mapping from (0,0) to (rect.Width,0) spreads the control points across the drawn
      // width, so each bar takes the color at its own x.
      var linearGradient = new LinearGradientBrush(stops, default, new System.Windows.Point(rect.Width, 0));
      linearGradient.MappingMode = BrushMappingMode.Absolute;
      inlierBrush = linearGradient;
    }

    var inlierTone = invert ? GrayBrush : inlierBrush;
    var outlierTone = invert ? inlierBrush : GrayBrush;
    var delta = rect.Width / histogram.Length;
    var x = 0d;
    for (int i = 0; i < histogram.Length; i++)
    {
      // The fifth root compresses tall bins. A bin at the maximum fills rect.Height, an empty bin
      // is 1 pixel tall, and one at 1/32 of the maximum reaches 1 + (Height - 1) / 2.
      var h = 1 + (rect.Height - 1) * Math.Pow(maxValue * histogram[i], 0.2);
      var brush = outlierTone;
      if (lower <= i && i <= upper)
      {
        brush = inlierTone;
      }
      // Floor and ceiling widen each bar to whole pixels, so fractional bar widths leave no gaps
      // between neighbours.
      int start = (int)Math.Floor(x);
      int end = (int)Math.Ceiling(x + delta);
      context.DrawRectangle(brush, null, new System.Windows.Rect(start, rect.Height - h, end - start, h));
      x += delta;
    }
  }
}
