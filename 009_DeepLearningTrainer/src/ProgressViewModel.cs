/*
 * Turns updates from a TrainingProgress into chart geometry and epoch summaries for the training
 * dialog. The constructor subscribes to the progress object's PropertyChanged event. A change of
 * training state updates the parent dialog's text and state. A change of mean IoU starts smoothing
 * in a task, and the result is then drawn by UpdateChart on the UI thread through
 * BrowserUI.RunAsync. UpdateChart builds frozen line, area and best-marker geometries scaled to
 * the fixed chart size and replaces both epoch items. Dispose unsubscribes and clears the progress
 * reference, and UpdateChart checks that reference so results arriving later are dropped.
 */
using calnera;
// using calnera.browser.scope;
using calnera.browser.util;
using DeepLearningTrainer.data;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using Vision.Wpf.Controls;

namespace DeepLearningTrainer
{
  /// <summary>
  /// The values stay null until the first chart update; the initial items carry only a title. The
  /// class raises no change notifications, so UpdateChart replaces whole items instead of editing
  /// them.
  /// </summary>
  internal class MeanIoUItem
  {
    #region Public Properties

    public string Title { get; set; }
    public int? Epoch { get; set; }
    public double? MeanIoU { get; set; }
    public bool? IsBest { get; set; }

    #endregion Public Properties
  }

  internal class ProgressViewModel : PropertyChangedModel, IDisposable
  {
    #region Private Fields

    private readonly RunTrainingViewModel m_parent;
    private TrainingProgress m_trainingProgress;
    private StreamGeometry m_line;
    private StreamGeometry m_area;
    private MeanIoUItem m_bestEpoch;
    private MeanIoUItem m_lastEpoch;
    private Geometry m_best;
    private bool m_trainingFinished;

    #endregion Private Fields

    #region Public Constructors

    /// <summary>
    /// The parent receives MainInstruction, HeaderMessage and State changes that depend on the
    /// training state.
    /// </summary>
    public ProgressViewModel(RunTrainingViewModel parent, TrainingProgress progress)
    {
      this.m_parent = parent;
      this.m_trainingProgress = progress;

      m_trainingProgress.PropertyChanged += OnTrainingProgressChanged;

      m_bestEpoch = new MeanIoUItem() { Title = "Best Epoch" };
      m_lastEpoch = new MeanIoUItem() { Title = "Last Epoch" };
    }

    #endregion Public Constructors

    #region Public Properties

    public double ChartHeight { get; } = 250.0;
    public double ChartWidth { get; } = 340.0;
    public StreamGeometry Line
    {
      get => m_line;
      private set
      {
        m_line = value;
        OnPropertyChanged();
      }
    }
    public StreamGeometry Area
    {
      get => m_area;
      private set
      {
        m_area = value;
        OnPropertyChanged();
      }
    }
    public Geometry Best
    {
      get => m_best;
      private set
      {
        if (m_best != value)
        {
          m_best = value;
          OnPropertyChanged(nameof(Best));
        }
      }
    }
    public bool TrainingFinished
    {
      get => m_trainingFinished;
      private set
      {
        if (m_trainingFinished != value)
        {
          m_trainingFinished = value;
          OnPropertyChanged(nameof(TrainingFinished));
        }
      }
    }
    public TrainingProgress Progress => m_trainingProgress;

    public MeanIoUItem BestEpoch
    {
      get => m_bestEpoch;
      private set
      {
        m_bestEpoch = value;
        OnPropertyChanged();
      }
    }
    public MeanIoUItem LastEpoch
    {
      get => m_lastEpoch;
      private set
      {
        m_lastEpoch = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// A second call finds the reference already null and does nothing.
    /// </summary>
    public void Dispose()
    {
      if (m_trainingProgress != null)
      {
        m_trainingProgress.PropertyChanged -= OnTrainingProgressChanged;
        m_trainingProgress = null;
      }
    }
    #endregion Public Properties

    #region Private Methods

    /// <summary>
    /// Stopping and CreateOnnx both move the dialog to Stopping. Finished only sets
    /// TrainingFinished. Any other state leaves the parent unchanged.
    /// </summary>
    private void OnTrainingProgressChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(TrainingProgress.TrainingState))
      {
        switch (m_trainingProgress?.TrainingState)
        {
          case TrainingStates.Training:
            m_parent.MainInstruction = "Run Training";
            m_parent.HeaderMessage = null;
            break;
          case TrainingStates.Stopping:
          case TrainingStates.CreateOnnx:
            m_parent.State = RunTrainingDialogStates.Stopping;
            break;
          case TrainingStates.Finished:
            TrainingFinished = true;
            break;
        }
      }

      if (e.PropertyName == nameof(TrainingProgress.MeanIoU))
      {
        Action<EpochMeanIoUList> updateChart = UpdateChart;
        // The smoothing runs off the UI thread, and the continuation passes its result to the UI
        // thread because the geometries it produces are bound to the view.
        m_trainingProgress.MeanIoU.CreateSmoothData().ContinueWith((task) =>
        {
          return BrowserUI.RunAsync(updateChart, task.Result);
        });
      }
    }

    private void UpdateChart(EpochMeanIoUList smoothResult)
    {
      // After Dispose the progress reference is null, so a smoothing result that completes late is
      // discarded here.
      if (m_trainingProgress == null) return;

      // Coordinates span 0 to 339 horizontally and 0 to 249 vertically.
      double chartWidth = ChartWidth - 1.0;
      double chartHeight = ChartHeight - 1.0;

      var values = smoothResult.Values.ToArray();

      double startX = 0;
      double startY = 0;

      double scaleX = 1.0;
      // When all epochs fit in the width, points are spread across it. For example, 100 total
      // epochs give a step of 3.39 per epoch, so the curve fills the chart only when training
      // ends.
      if (m_trainingProgress != null && m_trainingProgress.TotalEpochs > 0 && chartWidth > m_trainingProgress.TotalEpochs)
      {
        scaleX = chartWidth / m_trainingProgress.TotalEpochs;
      }
      // More values than pixels overrides the step above and compresses the curve. For example,
      // 500 values give a step of 0.678.
      if (values.Length > chartWidth)
      {
        scaleX = chartWidth / values.Length;
      }

      // Values are plotted as y = (1 - v) * 249, so 1.0 is at the top and 0 is at the bottom. A
      // value of 0.8 lands at y = 49.8.
      double scaleY = chartHeight;

      StreamGeometry line = new StreamGeometry();
      StreamGeometry area = new StreamGeometry();

      using (var ctxLine = line.Open())
      using (var ctxArea = area.Open())
      {
        // Both figures start at the bottom-left corner. The line is open and unfilled, while the
        // area is filled and closed.
        ctxLine.BeginFigure(new Point(startX, startY + chartHeight), false, false);
        ctxArea.BeginFigure(new Point(startX, startY + chartHeight), true, true);

        for (int i = 0; i < values.Length; i++)
        {
          Point pt = new Point(startX + i * scaleX, startY + (1 - values[i]) * scaleY);
          // The first line segment is not stroked, so the visible line begins at the first value
          // rather than rising from the corner. The area strokes every segment.
          ctxLine.LineTo(pt, i > 0, false);
          ctxArea.LineTo(pt, true, false);
        }

        // This drops the area down to the baseline under the last value, and closing the figure
        // returns it to the start corner.
        ctxArea.LineTo(new Point(startX + scaleX * (values.Length - 1), startY + chartHeight), isStroked: true, isSmoothJoin: false);
      }

      // Freezing makes the geometries immutable, which is what WPF needs to share them with
      // rendering.
      line.Freeze();
      area.Freeze();

      // The marker is drawn only when the best index falls inside the smoothed values; otherwise
      // Best is set to null, which removes it.
      if (smoothResult.BestIndex >= 0 && smoothResult.BestIndex < values.Length)
      {
        int index = smoothResult.BestIndex;
        double x = startX + index * scaleX;
        LineGeometry geom = new LineGeometry(new Point(x, 0), new Point(x, chartHeight));
        geom.Freeze();
        Best = geom;
      }
      else
      {
        Best = null;
      }

      BestEpoch = new MeanIoUItem() { Title = "Best Epoch", Epoch = smoothResult.BestEpoch, MeanIoU = smoothResult.BestMeanIoU, IsBest = true };
      // The last epoch counts as best when it equals or exceeds the best value. For example, last
      // 0.82 against best 0.82 gives true.
      LastEpoch = new MeanIoUItem() { Title = "Last Epoch", Epoch = smoothResult.LastEpoch, MeanIoU = smoothResult.LastMeanIoU, IsBest = smoothResult.LastMeanIoU >= smoothResult.BestMeanIoU };
      Line = line;
      Area = area;
    }

    #endregion Private Methods
  }
}
