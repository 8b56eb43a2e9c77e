/*
 * Shows a live preview of an image operation on a viewer's preview layer. SimplePreview listens to
 * the viewer context's frame, plane, scope, viewport and document events, and each one leads to
 * CreatePreview through Update. CreatePreview cancels any earlier preview job, clears the old
 * figures, adds a progress figure and builds note and warning figures, then schedules a
 * CreateSimplepreviewJob. That job asks the operation for an image and wraps it in a
 * SimplePreviewFigure. When the job finishes, OnPreviewCompleted puts that figure into the layer
 * and re-adds the note and warnings so they draw above it.
 */
using calnera.analysis.core;
using calnera.analysis.preview;
using calnera.analysis.ui.preview;
using calnera.browser;
using calnera.browser.drawing;
using calnera.browser.jobs;
using calnera.objectstore.styles;
using static calnera.BrowserUI;
using TeltaTec.Resources;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using calnera.ImageAbstraction;
using static calnera.Browser;
using Vision.Wpf.Controls;

namespace calnera.analysis.ui.classifier.util
{
  /// <summary>
  /// A text label with an optional icon, drawn on a translucent background box and shifted down by
  /// OffsetY so that several labels can stack.
  /// </summary>
  internal class SimplePreviewFigureItem : Figure
  {
    /// <summary>
    /// Padding in pixels on each side of the icon; the icon takes its width plus twice this value.
    /// </summary>
    private const int IconBorder = 4;

    public Image Icon;

    public string Text;

    /// <summary>
    /// Added to the clip rectangle's top when painting; CreatePreview passes the total height of
    /// the figures above this one.
    /// </summary>
    public int OffsetY;

    /// <summary>
    /// Size of the background box: the measured text size plus 10 in each direction, widened by the
    /// icon's width plus 8 when an icon is given. Example: text measuring 120x13 with a 16-pixel
    /// icon gives 154x23.
    /// </summary>
    public Size SimpleFigureBounds;

    public SimplePreviewFigureItem(Size size, Image icon, string text, int offsetY)
    {
      Size textSize = TextRenderer.MeasureText(text, SystemFonts.DefaultFont);

      Icon = icon;
      Text = text;
      OffsetY = offsetY;

      TextFormatFlags flags = default(TextFormatFlags);
      SimpleFigureBounds = TextRenderer.MeasureText(text, SystemFonts.DefaultFont, Size, flags);

      // The extra 10 gives 5 pixels of padding on each side of the text.
      SimpleFigureBounds = new Size(SimpleFigureBounds.Width + 10, SimpleFigureBounds.Height + 10);

      if (icon != null)
        SimpleFigureBounds.Width += icon.Width + IconBorder * 2;
    }

    protected override void paintFigure(Graphics graphics, Rectangle clipRectangle)
    {
      int left = clipRectangle.X;
      int top = clipRectangle.Y + OffsetY;

      Color textColor = Color.White;

      // Horizontal room the icon takes, or zero without one; the text starts after it.
      int iconSize = Icon == null ? 0 : Icon.Width + IconBorder * 2;
      // The text is inset 5 pixels from the box's left and top, and shifted right past the icon.
      Rectangle textBounds = new Rectangle(left + iconSize + 5, top + 5, SimpleFigureBounds.Width - iconSize, SimpleFigureBounds.Height);
      Rectangle overallBounds = new Rectangle(left + 5, top, SimpleFigureBounds.Width, SimpleFigureBounds.Height);

      using (Brush backgroundBrush = new SolidBrush(BackgroundColor))
        graphics.FillRectangle(backgroundBrush, overallBounds);

      TextRenderer.DrawText(graphics, Text, SystemFonts.DefaultFont, textBounds, textColor, TextFormatFlags.Default);

      if (Icon != null)
        graphics.DrawImage(Icon, overallBounds.X + IconBorder, overallBounds.Y + (textBounds.Height - Icon.Height) / 2, Icon.Width, Icon.Height);
    }
  }

  /// <summary>
  /// Draws a preview image stretched to the figure's bounds at an adjustable opacity. Small bitmaps
  /// are first upscaled pixel by pixel, so they stay blocky rather than blurred.
  /// </summary>
  internal class SimplePreviewFigure : Figure
  {
    private Image m_image;
    private double m_opacity;

    public SimplePreviewFigure(Image image, Rectangle bounds)
    {
      // Upscaling happens once here, so painting only draws the stored image.
      m_image = UpscaleImage(image, bounds);
      m_opacity = 1.0;

      setBounds(bounds);
    }

    /// <summary>
    /// A value from 0 to 1, applied as the alpha scale when painting; setting it repaints at once.
    /// </summary>
    public double Opacity
    {
      get { return m_opacity; }
      set
      {
        m_opacity = value;

        Invalidate();
        update();
      }
    }

    /// <summary>
    /// Returns the image unchanged when it is not a Bitmap, already covers the bounds in both
    /// dimensions, or the bounds are 1 pixel or less in either dimension. Otherwise it copies the
    /// pixels as 32-bit ARGB and builds a new bitmap of the bounds' size by nearest-neighbour
    /// lookup.
    /// </summary>
    protected Image UpscaleImage(Image image, Rectangle bounds)
    {
      Bitmap bitmap = image as Bitmap;

      if (bitmap == null || ((image.Width >= bounds.Width) && (image.Height >= bounds.Height)) || (bounds.Width <= 1) || (bounds.Height <= 1))
        return image;

      // Extract pixels from image
      int[] pixels = new int[image.Width * image.Height];
      // Locking as Format32bppArgb lets each pixel be read as one int, whatever the bitmap's own
      // format.
      BitmapData data = bitmap.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
      Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
      bitmap.UnlockBits(data);

      // Nearest neighbour sampling
      int[] newPixels = new int[bounds.Width * bounds.Height];
      // Scale factors from target pixels to source pixels. Example: a 2-pixel-wide image and
      // 4-pixel-wide bounds give xfac 2/3, and target columns 0,1,2,3 map to source columns
      // 0,0,1,1 after rounding and clamping.
      double xfac = (double)(image.Width - 0) / (double)(bounds.Width - 1);
      double yfac = (double)(image.Height - 0) / (double)(bounds.Height - 1);

      for (int x = 0; x < bounds.Width; x++)
      {
        for (int y = 0; y < bounds.Height; y++)
        {
          // Rounding with the 0.5 shift and then clamping to 0..Width-1 keeps every index inside
          // the source array.
          int xx = (int)Math.Max(0, Math.Min(image.Width - 1, Math.Round(x * xfac - 0.5)));
          int yy = (int)Math.Max(0, Math.Min(image.Height - 1, Math.Round(y * yfac - 0.5)));

          // Both arrays are row-major, so a pixel's index is its column plus its row times the
          // width.
          newPixels[x + y * bounds.Width] = pixels[xx + yy * image.Width];
        }
      }

      // Create new image
      Bitmap bitmap2 = new Bitmap(bounds.Width, bounds.Height, PixelFormat.Format32bppArgb);
      data = bitmap2.LockBits(new Rectangle(0, 0, bounds.Width, bounds.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
      Marshal.Copy(newPixels, 0, data.Scan0, newPixels.Length);
      bitmap2.UnlockBits(data);

      return bitmap2;
    }

    protected override void paintFigure(Graphics graphics, Rectangle clipRectangle)
    {
      Image image = m_image;

      if (null != image)
      {
        InterpolationMode m = graphics.InterpolationMode;

        using (var atr = new ImageAttributes())
        {
          var matrix = new ColorMatrix();
          // Matrix33 scales the alpha channel, so 0.5 draws the image half transparent; the rest
          // of the matrix stays identity.
          matrix.Matrix33 = (float)m_opacity;
          atr.SetColorMatrix(matrix);

          // Nearest-neighbour interpolation keeps pixel edges sharp when the image is stretched to
          // Bounds. The previous mode is restored afterwards so that other figures are unaffected.
          graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
          graphics.DrawImage(image, Bounds, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, atr);
        }
        graphics.InterpolationMode = m;
      }
    }
  }

  /// <summary>
  /// An overlay that shows a status text. While ShowProgress is set and the percentage is under
  /// 100, it also draws a thin progress bar along the bottom of its bounds and appends the
  /// percentage to the text.
  /// </summary>
  public class SimplePreviewProgressFigure : Figure, IProgressControl, ITextControl
  {
    // | Fields |

    private string m_text;

    /// <summary>
    /// The last reported percentage; values of 100 or more count as finished.
    /// </summary>
    private int m_percentageComplete;

    // | Constructors |

    public SimplePreviewProgressFigure(Rectangle bounds)
    {
      ForegroundColor = Color.White;
      // Alpha 196 makes the black background mostly opaque, so the white text stays readable over
      // the image.
      BackgroundColor = Color.FromArgb(196, Color.Black);

      Text = "Creating preview";
      ShowProgress = true;

      setBounds(bounds);
    }

    // | Properties - Public |

    public bool ShowProgress
    {
      get;
      set;
    }

    public string Text
    {
      get { return m_text; }
      set
      {
        m_text = value;
        Invalidate();
      }
    }

    // | Operations - Public |

    public virtual int PercentComplete
    {
      get { return m_percentageComplete; }
      set
      {
        if (m_percentageComplete != value)
        {
          // Reaching 100 percent hides the figure, and any lower value shows it again. Only a
          // changed value triggers this and a repaint.
          Visible = (value < 100);
          m_percentageComplete = value;
          Invalidate();
          update();
        }
      }
    }

    /// <summary>
    /// Always reports not disposed.
    /// </summary>
    public virtual bool IsDisposed { get { return false; } }

    public virtual void Hide()
    {
      Visible = false;
      Invalidate();
      update();
    }

    /// <summary>
    /// Resets the percentage without changing visibility.
    /// </summary>
    public virtual void Clear()
    {
      m_percentageComplete = 0;
      Invalidate();
      update();
    }

    // | Operations - Protected |

    protected override void paintFigure(Graphics graphics, Rectangle clipRectangle)
    {
      using (Brush backgroundBrush = new SolidBrush(BackgroundColor))
      {
        Rectangle bounds = Bounds;
        // Layout works upward from the bottom edge: the bar takes the bottom 4 pixels and the text
        // sits above it.
        int top = bounds.Bottom;

        int percentage = m_percentageComplete;

        bool flag = ShowProgress;
        bool notFinished = (percentage < 100);
        if (flag && notFinished)
        {
          top -= 4;

          // The bar fills the inner width, leaving a 1-pixel border on each side. Example: a width
          // of 202 at 50 percent gives 100 pixels.
          int progressWidth = (bounds.Width - 2) * percentage / 100;
          graphics.FillRectangle(backgroundBrush, bounds.X, top, bounds.Width, 4);

          using (Brush progressBrush = new SolidBrush(ForegroundColor))
            graphics.FillRectangle(progressBrush, bounds.X + 1, top + 1, progressWidth, 2);
        }

        //text
        string txt = Text;

        if (flag && notFinished)
          txt += string.Format(" ({0}%)", percentage);

        // Text is drawn only when it is non-empty and either progress is off or the work is still
        // running, so a finished progress display shows nothing.
        if (txt.Length > 0 && (!flag || notFinished))
        {
          TextFormatFlags flags = default(TextFormatFlags);
          Size dimensions = TextRenderer.MeasureText(graphics, txt, SystemFonts.DefaultFont, Size, flags);
          // Centred within the figure's width and placed 5 pixels above the bar or the bottom
          // edge; its background is then inflated by 5 pixels around it.
          Rectangle z = new Rectangle((bounds.Width - dimensions.Width) / 2, top - dimensions.Height - 5, dimensions.Width, dimensions.Height);

          graphics.FillRectangle(backgroundBrush, Rectangle.Inflate(z, 5, 5));
          TextRenderer.DrawText(graphics, txt, SystemFonts.DefaultFont, z, ForegroundColor, flags);
        }
      }
    }
  }

  /// <summary>
  /// Scheduling rule given to each preview job for its document.
  /// </summary>
  internal class SimplePreviewSchedulingRule : DocumentSchedulingRule
  {
    public SimplePreviewSchedulingRule(Document document)
      : base(document)
    {
    }

    /// <summary>
    /// Any two preview rules conflict, on top of whatever the base rule reports, so the job manager
    /// treats two preview jobs as conflicting.
    /// </summary>
    public override bool isConflicting(ISchedulingRule rule)
    {
      if (rule is SimplePreviewSchedulingRule)
        return true;

      return base.isConflicting(rule);
    }
  }

  /// <summary>
  /// A background job that asks the operation for a preview image and wraps it in a
  /// SimplePreviewFigure, which OnPreviewCompleted reads through Preview.
  /// </summary>
  internal class CreateSimplepreviewJob : Job
  {
    private ISimplePreviewOperation m_operation;

    private PreviewRequest m_request;

    private SimplePreviewFigure m_previewFigure;

    public CreateSimplepreviewJob(ISimplePreviewOperation operation, PreviewRequest request, Document document)
    {
      Name = "Filter Preview";

      m_operation = operation;
      m_request = request;

      Rule = new SimplePreviewSchedulingRule(document);
    }

    /// <summary>
    /// Drops the operation and the built figure after the base release.
    /// </summary>
    public override void Free()
    {
      base.Free();

      m_operation = null;
      m_previewFigure = null;
    }

    // | Properties - Public |

    public SimplePreviewProgressFigure Progress
    { get; set; }

    public SimplePreviewFigure Preview
    {
      get { return m_previewFigure; }
    }

    // | Operations - Public |

    public override JobResult run(IProgressMonitor monitor)
    {
      // Returns cancelled before doing any work if the job was cancelled while it waited.
      if (monitor.IsCanceled)
        return JobResult.JR_canceled;

      // CreatePreview adds the progress figure hidden; it becomes visible only once the job
      // actually starts.
      if (null != Progress)
        Progress.Visible = true;

      // A null image ends the job with an error result; OnPreviewCompleted then only removes the
      // progress figure.
      Image preview = m_operation.GetPreview(m_request, monitor);
      if (null == preview)
        return JobResult.JR_error;

      // The figure is sized to the requested resolution's 2D bounds, which also drive the
      // upscaling.
      m_previewFigure = new SimplePreviewFigure(preview, m_request.DesiredResolution.Bounds2D);


      // A cancellation during the operation still discards the result, even though the figure was
      // already built.
      if (monitor.IsCanceled)
        return JobResult.JR_canceled;
      return JobResult.JR_ok;
    }

    /// <summary>
    /// Grouping jobs by the operation object lets JobManager.cancelFamily(m_operation) cancel this
    /// job.
    /// </summary>
    public override bool belongsTo(object family)
    {
      return family == m_operation;
    }
  }


  /// <summary>
  /// Nothing is shown until a Context is set. CreatePreview also needs IsVisible and IsEnabled to
  /// be true and an operation to be present.
  /// </summary>
  public class SimplePreview
    : PropertyChangedModel, IPreviewSettingsAdapter
  {
    private ISimplePreviewOperation m_operation;

    private ViewerContext m_context;

    private bool m_visible;
    private bool m_enabled;

    /// <summary>
    /// The preview image figure currently in the layer; it is set only when a job completes with an
    /// ok result.
    /// </summary>
    private Figure m_figure;

    /// <summary>
    /// CreatePreview builds the note and warning figures, but they are only added to the layer when
    /// a job completes.
    /// </summary>
    private Figure m_noteFigure;

    private SimplePreviewFigureItem m_warn1Figure;

    private SimplePreviewFigureItem m_warn2Figure;

    private SimplePreviewFigureItem m_warn3Figure;

    /// <summary>
    /// Kept here so that a new preview figure gets the current opacity even if it was changed while
    /// a job ran.
    /// </summary>
    private double m_opacity;

    public event EventHandler Enabled;

    /// <summary>
    /// Text shown on the progress figure while a preview is being computed.
    /// </summary>
    public string PreviewText = "Filtering image";

    // ############################## Construction

    public SimplePreview()
    {
    }

    /// <summary>
    /// Throws ArgumentNullException for a null operation. The parameterless constructor leaves the
    /// operation null, and CreatePreview then returns at once.
    /// </summary>
    public SimplePreview(ISimplePreviewOperation operation)
    {
      if (null == operation)
        throw new System.ArgumentNullException("operation");

      m_operation = operation;
      m_opacity = 1.0;
    }

    /// <summary>
    /// Only detaches the context events; any figures stay in the layer.
    /// </summary>
    public void Dispose()
    {
      UnhookEvents();
    }

    // ############################## Enablement

    public bool IsEnabled
    {
      get { return m_enabled; }
      set
      {
        // Enabled is raised only when the value actually changes.
        if (m_enabled != value)
        {
          m_enabled = value;
          if (null != Enabled)
            Enabled(this, System.EventArgs.Empty);
        }
      }
    }

    public bool IsVisible
    {
      get { return m_visible; }
      // Setting true builds a new preview, if enabled and a context exists. Setting false cancels
      // jobs and removes the figures, even if the value did not change.
      set
      {
        m_visible = value;
        if (m_visible)
          CreatePreview();
        else
          RemovePreview();
      }
    }

    #region IPreviewSettingsAdapter Member

    public double Opacity
    {
      get { return m_opacity; }
      set
      {
        if (m_opacity != value)
        {
          m_opacity = value;
          // Pushes the value to the current image figure, if there is one.
          SimplePreviewFigure figure = m_figure as SimplePreviewFigure;

          if (null != figure)
            figure.Opacity = value;
        }
      }
    }

    /// <summary>
    /// The preview layer of the viewer's layered pane, or null when there is no context or pane.
    /// Null makes CreatePreview and RemovePreview return early and makes UpdateEnablement disable
    /// the preview.
    /// </summary>
    public Layer PreviewLayer
    {
      get
      {
        if (null != m_context)
        {
          LayeredPane pane = calnera.BrowserUI.ViewerManager.getLayeredPane(m_context);

          if (null != pane)
            return pane.getPreviewLayer();
        }
        return null;
      }
    }

    public ViewerContext Context
    {
      get { return m_context; }
      // Order matters: figures are removed and events unhooked while the old context is still set,
      // since both go through m_context.
      set
      {
        RemovePreview();
        UnhookEvents();
        m_context = value;
        HookEvents();
      }
    }

    // ####### IPreviewSettingsAdapter #######

    bool IPreviewSettingsAdapter.HasAccuracy { get { return false; } }
    /// <summary>
    /// These explicit adapter members report the settings this preview does not support; their
    /// auto-properties just store values.
    /// </summary>
    double IPreviewSettingsAdapter.Accuracy { get; set; }

    bool IPreviewSettingsAdapter.HasZProjection { get { return false; } }
    double IPreviewSettingsAdapter.ZProjection { get; set; }

    bool IPreviewSettingsAdapter.HasUseOutputStyle { get { return false; } }
    bool IPreviewSettingsAdapter.UseOutputStyle { get; set; }

    bool IPreviewSettingsAdapter.HasOutputColor { get { return false; } }
    DynamicColoringOptions IPreviewSettingsAdapter.OutputColor { get; set; }

    bool IPreviewSettingsAdapter.HasDisplayStyle { get { return false; } }
    ObjectVisualization IPreviewSettingsAdapter.DisplayStyle { get; set; }

    bool IPreviewSettingsAdapter.HasShowFilteredParts { get { return false; } }
    bool IPreviewSettingsAdapter.ShowFilteredParts { get; set; }

    bool IPreviewSettingsAdapter.ShowMultipleOutputColorsWarning { get; set; }
    bool IPreviewSettingsAdapter.ShowCustomDimensionalityWarning { get; set; }

    bool IPreviewSettingsAdapter.IsWorkingIn2D { get { return true; } }

    bool IPreviewSettingsAdapter.HasOpacity { get { return true; } }
    /// <summary>
    /// Routes to the public Opacity so that the current figure is updated too.
    /// </summary>
    double IPreviewSettingsAdapter.Opacity
    {
      get { return this.Opacity; }
      set { this.Opacity = value; }
    }

    string[] IPreviewSettingsAdapter.Layers { get { return null; } }
    string IPreviewSettingsAdapter.LayersTooltip { get { return null; } }

    string IPreviewSettingsAdapter.ActiveLayer
    { get { return null; } set { } }

    PreviewLayerType IPreviewSettingsAdapter.ActiveLayerType
    { get { return PreviewLayerType.Z; } }

    #endregion IPreviewSettingsAdapter Member

    // ############################## Preview (output)

    public void Update()
    {
      // Every context event ends here; the rebuild runs through BrowserUI.RunUI.
      BrowserUI.RunUI(CreatePreview);
    }

    private void CreatePreview()
    {
      // Returns quietly when there is no context or operation, or when the preview is hidden or
      // disabled.
      if ((null == m_context) || (null == m_operation))
        return;

      if (!m_visible || !m_enabled)
        return;

      // Cancels any earlier preview job of this operation before its figures are removed.
      JobManager.cancelFamily(m_operation);

      Layer previewLayer = PreviewLayer;

      if (null == previewLayer)
        return;

      // The old figures are cleared so that a fresh set is built for the new state.
      if (null != m_figure)
      {
        previewLayer.remove(m_figure);
        m_figure = null;
      }

      if (null != m_noteFigure)
      {
        previewLayer.remove(m_noteFigure);
        m_noteFigure = null;
      }

      if (null != m_warn1Figure)
      {
        previewLayer.remove(m_warn1Figure);
        m_warn1Figure = null;
      }

      if (null != m_warn2Figure)
      {
        previewLayer.remove(m_warn2Figure);
        m_warn2Figure = null;
      }

      if (null != m_warn3Figure)
      {
        previewLayer.remove(m_warn3Figure);
        m_warn3Figure = null;
      }

      try
      {
        //
        // Require valid operation (state, inputs)
        //
        Operation filter = m_operation as Operation;

        // Only an Operation whose adapter is Configured and whose primary input is connected can
        // be previewed; otherwise the layer simply stays cleared.
        if (null == filter || null == filter.Adapter || filter.Adapter.State != OperationState.Configured || !filter.IsPrimaryInputConnected)
          return;

        //
        // Create preview in the background
        //
        StackViewModel stack = m_context.getStackViewModel();

        // The progress figure covers the whole view and starts hidden; the job shows it when it
        // runs.
        SimplePreviewProgressFigure progress = new SimplePreviewProgressFigure(new Rectangle(0, 0, stack.getViewBounds().Width, stack.getViewBounds().Height));
        {
          progress.ShowProgress = true;
          progress.Text = PreviewText;
          progress.Visible = false;

          previewLayer.add(progress);
        }

        PreviewRequest request;
        // Returns without scheduling a job when no preview request can be built from the operation
        // and context.
        if (!Preview.ExtractRequest(filter, m_context, 1.0, out request))
          return;



        //
        // Check result bounds
        //
        bool noOperation = false;

        // noOperation marks a first input that has no stored data and is not fed from the
        // selection.
        InputPort port = filter.InputPorts[0];
        Storage storage = port.Storage;
        bool connectedToSelection = Compatibility.IsConnectedToSelection(port);

        if ((null == storage) && !connectedToSelection)
        {
          noOperation = true;
        }

        // Set when the desired resolution is smaller than the preview bounds on either axis; this
        // is the case the zoom warning reports.
        bool outOfBounds = (request.DesiredResolution.SizeX < request.PreviewBounds.SizeX
                     || request.DesiredResolution.SizeY < request.PreviewBounds.SizeY);


        bool notWorkingIn2D = false;


        string inPreview = "This preview may be inaccurate.";
        // The note appears only when one of the conditions applies; an empty string skips it.
        if (!noOperation && !outOfBounds && !notWorkingIn2D)
          inPreview = "";

        // A running vertical offset that places each warning below the note and the earlier
        // warnings. Example: a note of height 15 and a first warning of height 23 put the second
        // warning at 38.
        int top = 0;

        if (!string.IsNullOrEmpty(inPreview))
        {
          NoteFigure noteFigure = new NoteFigure(new Rectangle(0, 0, stack.getViewBounds().Width, stack.getViewBounds().Height));
          noteFigure.Text = inPreview;
          m_noteFigure = noteFigure;
          top += noteFigure.TextHeight();
        }

        if (noOperation)
        {
          SimplePreviewFigureItem warnFigure = new SimplePreviewFigureItem(new Size(stack.getViewBounds().Width, stack.getViewBounds().Height), Images16.Warning, "Not all image processing operations have been executed!", top);
          m_warn1Figure = warnFigure;
          m_warn1Figure.BackgroundColor = Color.FromArgb(196, 0, 0, 0);
        }

        if (m_warn1Figure != null)
          top += m_warn1Figure.SimpleFigureBounds.Height;

        if (outOfBounds)
        {
          SimplePreviewFigureItem warnFigure_2 = new SimplePreviewFigureItem(new Size(stack.getViewBounds().Width, stack.getViewBounds().Height), Images16.Warning, "Zoom level is below 100 %.", top);

          m_warn2Figure = warnFigure_2;
          m_warn2Figure.BackgroundColor = Color.FromArgb(196, 0, 0, 0);
        }
        if (m_warn2Figure != null)
          top += m_warn2Figure.SimpleFigureBounds.Height;


        //
        // Create and schedule job
        //
        CreateSimplepreviewJob job = new CreateSimplepreviewJob(m_operation, request, stack.getDocument());
        // OnPreviewCompleted detaches this handler itself when the job finishes.
        job.JobFinished += OnPreviewCompleted;

        job.Progress = progress;

        // Links the job's progress reports to the progress figure, for both the percentage and the
        // text.
        UIProgressProvider progressFigureProvider = new UIProgressProvider();
        progressFigureProvider.setProgressControl(progress);

        progressFigureProvider.setTaskControl(progress);

        JobManager.registerProgressProvider(progressFigureProvider, job);

        JobManager.schedule(job);

        // Marks the stack as showing a preview; RemovePreview resets it to None.
        stack.ActivePreview = ActivePreview.Preview;
      }
      finally
      {
        // Runs on every exit from the try block, including the early returns, so that removed
        // figures disappear from the layer.
        previewLayer.update();
      }
    }

    // | Preview (clean) |

    private void RemovePreview()
    {
      // Removes the figures from the layer but keeps the field references.
      JobManager.cancelFamily(m_operation);
      Layer previewLayer = PreviewLayer;

      if (null == previewLayer)
        return;

      if (null != m_figure)
        previewLayer.remove(m_figure);
      if (null != m_noteFigure)
        previewLayer.remove(m_noteFigure);
      if (null != m_warn1Figure)
        previewLayer.remove(m_warn1Figure);
      if (null != m_warn2Figure)
        previewLayer.remove(m_warn2Figure);
      if (null != m_warn3Figure)
        previewLayer.remove(m_warn3Figure);

      // Repaints only when the image figure, the note or the first warning was set.
      if (null != m_figure || null != m_noteFigure || null != m_warn1Figure)
        previewLayer.update();

      // The context may be null here, for example when Context is assigned for the first time.
      StackViewModel stack = m_context?.getStackViewModel();
      if (stack != null)
        stack.ActivePreview = ActivePreview.None;
    }

    // | Preview (output) |

    private void OnPreviewCompleted(Job job)
    {
      // The figure handling runs through BrowserUI.RunUI, as Update does.
      BrowserUI.RunUI(() =>
      {
        CreateSimplepreviewJob previewJob = job as CreateSimplepreviewJob;

        previewJob.JobFinished -= OnPreviewCompleted;

        Layer previewLayer = PreviewLayer;

        if (null == previewLayer)
          return;

        // The progress figure is removed whatever the job's outcome.
        if (null != previewJob.Progress)
        {
          previewJob.Progress.Visible = false;
          previewLayer.remove(previewJob.Progress);
        }

        //
        // Get results
        //
        if (job.State == JobState.JS_done && job.Result == JobResult.JR_ok)
        {

          // #-- delete original figure ---#
          if (null != m_figure)
          {
            // Reached only when the job is done with an ok result; any image figure still set is
            // replaced.
            previewLayer.remove(m_figure);
            m_figure = null;
          }

          SimplePreviewFigure figure = previewJob.Preview;

          // The job's figure takes the current opacity before it is added, since Opacity may have
          // changed while the job ran.
          figure.Opacity = Opacity;
          m_figure = figure;
          previewLayer.add(m_figure);

          // warn- and note-figures are added again, so they are drawn above the original image again
          if (null != m_noteFigure)
          {
            previewLayer.remove(m_noteFigure);
            previewLayer.add(m_noteFigure);
          }

          if (null != m_warn1Figure)
          {
            previewLayer.remove(m_warn1Figure);
            previewLayer.add(m_warn1Figure);
          }
          if (null != m_warn2Figure)
          {
            previewLayer.remove(m_warn2Figure);
            previewLayer.add(m_warn2Figure);
          }
          if (null != m_warn3Figure)
          {
            previewLayer.remove(m_warn3Figure);
            previewLayer.add(m_warn3Figure);
          }

          previewLayer.update();
          // Forces a full repaint after the set of figures in the layer changed.
          previewLayer.invalidateAll();

        }
      });
    }

    // | Events |

    private void UnhookEvents()
    {
      if (null == m_context)
        return;

      // Mirrors HookEvents; frame and plane changes share one handler.
      m_context.PlaneChanged -= OnFramePlaneChanged;
      m_context.FrameChanged -= OnFramePlaneChanged;
      m_context.ScopeChanged -= OnScopeChanged;
      m_context.ViewPortChanged -= OnViewPortChanged;
      m_context.DocumentChanged -= OnDocumentChanged;
      m_context.ViewerInitialized -= OnViewerInitialized;
    }

    private void HookEvents()
    {
      if (null == m_context)
        return;

      m_context.PlaneChanged += OnFramePlaneChanged;
      m_context.FrameChanged += OnFramePlaneChanged;
      m_context.ScopeChanged += OnScopeChanged;
      m_context.ViewPortChanged += OnViewPortChanged;
      m_context.DocumentChanged += OnDocumentChanged;

      m_context.ViewerInitialized += OnViewerInitialized;

      // Enablement is recomputed each time a context is attached, since it depends on that
      // context's preview layer.
      UpdateEnablement();
    }

    private void UpdateEnablement()
    {
      if (null == PreviewLayer)
        IsEnabled = false;
      else
        IsEnabled = true;
    }

    private void OnViewerInitialized(object sender, EventArgs e)
    {
      // Rechecks enablement before rebuilding, so a preview layer that now exists enables the
      // preview.
      UpdateEnablement();
      Update();
    }

    private void OnDocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
    {
      Update();
    }

    private void OnViewPortChanged(object sender, ViewPortChangedEventArgs args)
    {
      Update();
    }

    private void OnScopeChanged(object sender, ScopeEventArgs e)
    {
      Update();
    }

    private void OnFramePlaneChanged(object sender, EventArgs e)
    {
      Update();
    }
  }

}
