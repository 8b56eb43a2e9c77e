/*
 * Turns histogram rows into curves that are drawn through a viewport, one value per pixel column.
 * HistogramModel watches a HistogramData object and fires model-change events when it changes.
 * While painting, it resamples each visible row to the view width, scales the values to the view
 * height, and hands each PaintRow to PaintRow() to draw as a line and a filled area. PaintRow
 * holds those per-column values and builds the pen and brush, either in a single color or as a
 * gradient taken from per-bin colors.
 */
using calnera.curvecontrol;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Timers;
using calnera.browser;

namespace calnera.shareui.controls.histogram
{
  public class HistogramModel : ModelExtensionBase
  {
    HistogramData m_data;

    /// <summary>
    /// DataChanged notifications go through this collector, built with 300, instead of firing
    /// Changing directly on each change.
    /// </summary>
    EventHandlingTimer m_eventCollector = new EventHandlingTimer(300);

    public HistogramModel()
    {
      ScalingMode = HistogramScalingMode.LinearFull;
    }

    public HistogramData Data
    {
      get
      {
        return m_data;
      }
      // Moves the Changed subscription from the old data object to the new one, so a replaced
      // object no longer raises model events.
      set
      {
        if (m_data != null)
          m_data.Changed -= HandleDataChanged;

        m_data = value;

        if (m_data != null)
          m_data.Changed += HandleDataChanged;

        // The same default style object is repeated once per row, so RowStyles[i] lines up with
        // Data.GetDataRowForIndex(i).
        RowStyles = m_data == null ? new DataRowStyle[] { } : Enumerable.Repeat<DataRowStyle>(new DataRowStyle(DataRowStyle.DefaultColor), m_data.RowCount).ToArray();
      }
    }

    void HandleDataChanged(object sender, HistogramDataEventArgs e)
    {
      switch (e.Change)
      {
        case HistogramDataChangedTypes.BeginOperation:
          break;
        case HistogramDataChangedTypes.DataChanged:
          // Frequent DataChanged events are handed to the collector, while EndOperation and Reset
          // fire Changed at once.
          m_eventCollector.Do(() =>
          {
            FireModelChanged(ModelChangedEventArgs.Changing);
          });
          break;
        case HistogramDataChangedTypes.EndOperation:
        case HistogramDataChangedTypes.Reset:
          FireModelChanged(ModelChangedEventArgs.Changed);
          break;
      }
    }

    public HistogramScalingMode ScalingMode { get; set; }

    public DataRowStyle[] RowStyles { get; private set; }

    protected virtual bool IsRowVisible(int rowIndex)
    {
      return true;
    }

    private List<PaintRow> GetPaintRows()
    {
      List<PaintRow> result = new List<PaintRow>();

      Viewport viewport = Base.Viewport;

      // One paint value per whole pixel of view width, so each PaintRow holds exactly this many
      // columns.
      int count = (int)viewport.ViewSize.Width;
      ulong maximum = 0;

      // In the Full modes the scale comes from the largest MaxValue of all visible rows; otherwise
      // it comes from the largest value actually painted.
      bool forceFullScale = ScalingMode == HistogramScalingMode.LinearFull
                         || ScalingMode == HistogramScalingMode.LogarithmicFull;
      for (int i = 0; i < Data.RowCount; i++)
      {
        if (!IsRowVisible(i))
          continue;

        var histogramData = Data.GetDataRowForIndex(i);
        if (forceFullScale)
        {
          maximum = Math.Max(maximum, histogramData.MaxValue);
        }

        // The row is added before the range checks, so a row lying fully outside the view is still
        // drawn, as all zeros.
        var paintRow = new PaintRow(histogramData, RowStyles[i], count, viewport.NativeViewSize.Left, viewport.NativeViewSize.Right);
        result.Add(paintRow);

        if (histogramData.RangeMin >= viewport.NativeViewSize.Right)
          continue;

        if (histogramData.RangeMax <= viewport.NativeViewSize.Left)
          continue;

        double binWidth = (histogramData.RangeMax - histogramData.RangeMin) / histogramData.BinCount;
        // Native units per pixel; for example, a native width of 256 on a 128-pixel view gives a
        // zoom of 2.
        var zoom = viewport.NativeViewSize.Width / viewport.ViewSize.Width;

        var left = viewport.NativeViewSize.Left;
        int firstStep = 0;
        // Columns left of RangeMin and right of RangeMax stay zero.
        if (histogramData.RangeMin > viewport.NativeViewSize.Left)
          firstStep = (int)((histogramData.RangeMin - left) / zoom);

        int lastStep = count;
        if (histogramData.RangeMax < viewport.NativeViewSize.Right)
          lastStep = (int)((histogramData.RangeMax - left) / zoom);

        // Several bins fall into one pixel, so the bins are summed. With binWidth 1 and zoom 2,
        // column 0 has binRight 2 and index (2 - 0) / 1 + 0.5 = 2, so it sums bins 0 and 1.
        if (binWidth < zoom)
        {
          var binLeft = left + firstStep * zoom;
          int prevIndex = Math.Max(0, (int)((binLeft - histogramData.RangeMin) / binWidth + 0.5));
          for (int x = firstStep; x < lastStep; x++)
          {
            var binRight = left + (x + 1) * zoom;
            int index = (int)((binRight - histogramData.RangeMin) / binWidth + 0.5);
            ulong value = 0;
            for (int v = prevIndex; v < index; v++)
            {
              value += histogramData.Values[v];
            }
            paintRow[x] = value;
            if (!forceFullScale)
            {
              if (maximum < value)
              {
                maximum = value;
              }
            }
            binLeft = binRight;
            prevIndex = index;
          }
        }
        else
        {
          // One bin spans several pixels, so each column takes the nearest bin, clamped to the
          // last bin. With zoom 0.25, column 5 gives 1.25 + 0.5, which becomes index 1.
          for (int x = firstStep; x < lastStep; x++)
          {
            var index = (int)(((left + x * zoom) - histogramData.RangeMin) / binWidth + 0.5);
            index = Math.Min(histogramData.BinCount - 1, index);
            ulong value = histogramData.Values[index];
            paintRow[x] = value;
            if (!forceFullScale)
            {
              if (maximum < value)
              {
                maximum = value;
              }
            }
          }
        }
      }

      var useLinear = ScalingMode == HistogramScalingMode.Linear || ScalingMode == HistogramScalingMode.LinearFull;
      var lineSpan = 1.0;
      if (maximum != 0)
      {
        // Linear mode maps maximum to the full view height. For example, height 100 and maximum
        // 400 give 0.25, so a value of 200 is drawn 50 pixels high. Log mode divides by
        // ln(maximum) instead.
        lineSpan = viewport.ViewSize.Height / (useLinear ? maximum : Math.Log(maximum));
      }

      foreach (var paintRow in result)
      {
        for (int i = 0; i < count; i++)
        {
          var value = paintRow[i];
          if (value != 0)
          {
            // Zero values are left as zero, because the logarithm of zero is undefined.
            paintRow[i] = (ulong)(lineSpan * (useLinear ? value : Math.Log((double)value)));
          }
        }
      }

      return result;
    }

    public override void PaintExtension(PaintEventArgs e)
    {
      if (Data == null || e.Graphics == null)
        return;

      // A single row is drawn more opaque than overlapping rows.
      var paintArgs = new HistogramPaintArgs()
      { 
        Graphics = e.Graphics,
        DrawingRegion = new Rectangle(0, 0, (int)Base.Viewport.ViewSize.Width, (int)Base.Viewport.ViewSize.Height),
        LineAlpha = Data.RowCount == 1 ? 180 : 120,
        FillAlpha = Data.RowCount == 1 ? 120 : 80
      };

      foreach (PaintRow paintRow in GetPaintRows())
        PaintRow(paintArgs, paintRow);
    }

    private static void PaintRow(HistogramPaintArgs args, PaintRow paintRow)
    {
      Rectangle drawingRegion = args.DrawingRegion;

      using (var path = new System.Drawing.Drawing2D.GraphicsPath())
      {
        // Values count upward from the bottom of the clip area, so y = bottom - value.
        int bottom = (int)args.Graphics.ClipBounds.Bottom;
        int right = (int)args.Graphics.ClipBounds.Right;

        int indexLeft = drawingRegion.Left;
        int indexEnd = Math.Min(indexLeft + drawingRegion.Width, paintRow.Length);

        if (indexLeft >= paintRow.Length)
          return;

        int prev = (int)paintRow[indexLeft];
        for (int step = indexLeft + 1; step < indexEnd; step++)
        {
          var value = (int)paintRow[step];
          int lastX = step - 1;
          int lastY = bottom - prev;
          int x = step;
          int y = bottom - value;

          // A segment with either end above the top or below the bottom is left out, leaving a gap
          // instead of a clipped line.
          if (lastY >= 0 && y >= 0 && lastY <= bottom && y <= bottom)
            path.AddLine(lastX, lastY, x, y);

          prev = value;
        }

        Pen pen;
        Brush brush;
        paintRow.GetPenAndBrush(args, out pen, out brush);
        try
        {
          if (args.LineAlpha > 0)
            args.Graphics.DrawPath(pen, path);

          // The outline has already been drawn, so extending the path down to bottom + 1 and back
          // to the left edge only adds the filled area, not a baseline stroke.
          if (args.FillAlpha > 0)
          {
            var y = bottom - prev;
            path.AddLine(indexEnd, y, indexEnd, (bottom + 1));
            path.AddLine(indexEnd, (bottom + 1), indexLeft, (bottom + 1));
            path.CloseFigure();
            args.Graphics.FillPath(brush, path);
          }
        }
        finally
        {
          pen.Dispose();
          brush.Dispose();
        }
      }

    }
  }

  public class HistogramPaintArgs
  {
    public Graphics Graphics;
    public Rectangle DrawingRegion;
    public int LineAlpha;
    public int FillAlpha;
    public bool ReverseOrder;
    public bool Gray;
  }

  /// <summary>
  /// Holds one scaled value per pixel column, plus the source row and the view's native range,
  /// which are needed to map gradient colors to bins.
  /// </summary>
  public class PaintRow
  {
    ulong[] m_values;
    DataRowStyle m_style;
    double m_dataRangeMin;
    double m_dataRangeMax;

    HistogramDataRow m_dataRow;

    public PaintRow(HistogramDataRow dataRow, DataRowStyle style, int count, double dataRangeMin, double dataRangeMax) 
    {
      m_dataRow = dataRow;
      m_style = style;
      m_values = new ulong[count];
      m_dataRangeMin = dataRangeMin;
      m_dataRangeMax = dataRangeMax;
    }

    public ulong this[int i] 
    {
      get { return m_values[i]; }
      set { m_values[i] = value; }
    }

    public int Length
    {
      get { return m_values.Length; }
    }

    public void GetPenAndBrush(HistogramPaintArgs args, out Pen pen, out Brush brush)
    {
      if (m_style.BinColors == null)
      {
        var color = m_style.Color;
        if (args.Gray)
        {
          // Gray mode replaces the color with its brightness on a 0–255 gray scale and keeps the
          // alpha.
          var brightness = (int)(color.GetBrightness()*255);
          color = Color.FromArgb(color.A, brightness, brightness, brightness);
        }

        pen = new Pen(Color.FromArgb(args.LineAlpha, color), 1);
        brush = new SolidBrush(Color.FromArgb(args.FillAlpha, color));
      }
      else
      {
        var width = args.DrawingRegion.Width;
        // create position array for brush & pen gradients
        var positions = new float[width];
        for (int i = 0; i < width; i++)
        {
          positions[i] = (float)i/(width - 1);
        }

        // create pen and brush gradients        
        Color[] penColors = new Color[width];
        Color[] brushColors = new Color[width];
        var binWidth = (m_dataRow.RangeMax - m_dataRow.RangeMin) / m_dataRow.BinCount;
        var zoom = (m_dataRangeMax - m_dataRangeMin) / width;

        var binColors = m_style.BinColors;

        for (int i = 0; i < width; i++)
        {
          // Maps pixel column i back to a bin through the view's native range, clamped to a valid
          // bin. For example, a view range of 0..256 over 128 pixels puts column 10 at bin 20 when
          // binWidth is 1.
          var index = (int)((m_dataRangeMin + i * zoom - m_dataRow.RangeMin) / binWidth);
          index = Math.Min(m_dataRow.BinCount - 1, Math.Max(index, 0));
          penColors[i] = Color.FromArgb(args.LineAlpha, binColors[index]);
          // The fill color keeps the bin's RGB but takes FillAlpha in place of LineAlpha.
          brushColors[i] = Color.FromArgb(args.FillAlpha, penColors[i]);
        }

        // The ColorBlend positions run from 0 to 1 across the drawing width, so each column gets
        // the color of its own bin.
        brush = new System.Drawing.Drawing2D.LinearGradientBrush(args.DrawingRegion, binColors[0], binColors.Last(), System.Drawing.Drawing2D.LinearGradientMode.Horizontal)
        {
          InterpolationColors = new System.Drawing.Drawing2D.ColorBlend() { Positions = positions, Colors = brushColors }
        };

        pen = new Pen(new System.Drawing.Drawing2D.LinearGradientBrush(args.DrawingRegion, binColors[0], binColors.Last(), System.Drawing.Drawing2D.LinearGradientMode.Horizontal)
          {
            InterpolationColors = new System.Drawing.Drawing2D.ColorBlend() { Positions = positions, Colors = penColors }
          });
      }
    }
  }
}
