/*
 * Shows an interactive 2D preview of an image volume, either before or after a data
 * transformation, on a canvas that reads from the target storage of a shared preview range.
 * Callers push the current range and transformation through the public updatePreview overload,
 * which works out what changed, stops running preview jobs for that storage and reschedules one.
 * Toolbar buttons, the plane and frame sliders, and mouse drag and wheel all end in the same
 * stopPreview then updatePreview pair. That pair turns slider positions, preview quality, zoom and
 * pan offset into preview bounds on the range, then schedules a DataTransformationPreviewJob.
 * updateUI rebuilds the slider ranges while m_updatingUI is set, so the slider events those
 * changes raise do not start previews of their own.
 */
using calnera.browser.drawing;
using calnera.browser.jobs;
using calnera.browser.preferences;
using calnera.data.transformation.control.interaction;
using calnera.data.transformation.control;
using calnera.data.transformation.jobs;
using calnera.data.transformation.Properties;
using calnera.ImageAbstraction;
using BrowserControls;
using System;
using System.ComponentModel;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using projection;

namespace calnera.data.transformation.control
{
  /// <summary>
  /// Construct it with the document. Call cleanUp when the control is no longer needed, to release
  /// the projection storage and unregister the progress provider that construction registered.
  /// </summary>
  internal class DataTransformationPreviewControl : UserControl
  {
    /// <summary>
    /// Created in initializeAdditionalComponents rather than in InitializeComponent, so every
    /// member that uses it null-checks it or runs after construction.
    /// </summary>
    private Canvas m_projectionCanvas;
    public CheckBox m_automaticProjectionSwitchCheckBox;
    private DataTransformationConfigurationToolWrapper m_configurationTool;
    private IJobProgressProvider m_progressProvider;
    /// <summary>
    /// The transformation and wrapper that were last applied. The public updatePreview compares
    /// incoming values against them to decide whether anything needs recomputing.
    /// </summary>
    private DataTransformation m_transformation;
    private DataTransformationDescriptorWrapper m_transformationWrapper;
    /// <summary>
    /// State shared with the configuration tool and the preview job: original and transformed
    /// ranges, projection axis, preview bounds, frame and size.
    /// </summary>
    private DataTransformationPreviewRange m_previewRange;
    /// <summary>
    /// True in multi-slice mode. The plane slider's left and right values then select the slab for
    /// a maximum projection, instead of its single Value.
    /// </summary>
    private bool m_showMaximumProjection;
    /// <summary>
    /// Set while sliders are changed from code, so their change handlers skip starting a preview.
    /// </summary>
    private bool m_updatingUI;
    /// <summary>
    /// Starts true to match m_showTransformedButton, which InitializeComponent creates checked.
    /// </summary>
    private bool m_showTransformationPreview = true;
    private IPreferencesNode m_node;
    /// <summary>
    /// Fetched lazily on first use and then cached. Both persisted settings below read and write
    /// through this node.
    /// </summary>
    private IPreferencesNode Node
    {
      get
      {
        if (m_node == null) m_node = Browser.PreferencesService.getPreferencesRootNode("calnera.vision4d.plugin.datatransformation");
        return m_node;
      }
    }

    #region Preview quality
    /// <summary>
    /// Index into m_previewQualityMenu: 0 Low, 1 Medium, 2 High. Defaults to 1. The setter writes
    /// only when the value differs from the stored one.
    /// </summary>
    private int PreviewQuality
    {
      get => Node.getInt32("Preview Quality", 1);
      set
      {
        if (value != PreviewQuality) Node.setInt32("Preview Quality", value);
      }
    }
    #endregion

    #region Switch projection automatically
    /// <summary>
    /// Persisted flag. When false, switchProjectionModeRequired ignores requests from the
    /// configuration tool.
    /// </summary>
    private bool AutomaticProjectionSwitch
    {
      get => Node.getBoolean("Automatic Projection Switch", false);
      set
      {
        if (value != AutomaticProjectionSwitch) Node.setBoolean("Automatic Projection Switch", value);
      }
    }
    #endregion

    /// <summary>
    /// Pointer position from the previous mouse-down or move. Right-button panning measures each
    /// step from here.
    /// </summary>
    private Point m_lastMousePosition = Point.Empty;
    private Cursor m_openHandCursor;
    private Cursor m_closedHandCursor;
    /// <summary>
    /// Pan position within the data, from 0 to 1 per axis. It chooses where the zoom window sits in
    /// the range the window leaves free, and 0.5 centres it.
    /// </summary>
    private double m_offsetX = 0.5;
    private double m_offsetY = 0.5;
    /// <summary>
    /// Fraction of the data shown along the limiting axis: 1 shows everything, smaller values zoom
    /// in. Cropping is applied only while this is below 1.
    /// </summary>
    private double m_zoom = 1;

    #region Error text
    private string m_errorText;
    /// <summary>
    /// Setting the same string again does nothing. A new value rebuilds the info text, and any
    /// non-blank text switches the info figure to the error style.
    /// </summary>
    public string ErrorText
    {
      get => m_errorText;
      set
      {
        if (!string.Equals(ErrorText, value))
        {
          m_errorText = value;
          updateInfoText();
        }
      }
    }
    #endregion

    /// <summary>
    /// Text overlay in the canvas feedback layer. The configuration tool receives it too.
    /// </summary>
    private InfoFigure InfoFigure { get; set; }

    #region Designer fields
    private IContainer components;
    private ToolStrip m_previewToolStrip;
    private ToolStripButton m_alongXAxisButton;
    private ToolStripButton m_alongYAxisButton;
    private ToolStripButton m_alongZAxisButton;
    private ToolStripButton m_showOriginalButton;
    private ToolStripButton m_showTransformedButton;
    private ToolStripSeparator toolStripSeparator2;
    private TableLayoutPanel m_tableLayoutPanel;
    private PictureBox m_calneraLogo;
    private Panel m_canvasPanel;
    private ToolTip m_toolTip;
    private Panel m_framePanel;
    private Panel m_planePanel;
    private SliderControl m_frameSlider;
    private SliderControl m_planeSlider;
    private ToolStripButton m_singleSliceButton;
    private ToolStripButton m_multipleSliceButton;
    private ToolStripSeparator toolStripSeparator3;
    private ToolStripSeparator m_projectionSeperator;
    private ToolStripSeparator toolStripSeparator1;
    private ToolStripButton m_zoomToFitButton;
    private ToolStripButton m_nativeZoomButton;
    private ToolStripLabel toolStripLabel1;
    private ToolStripSeparator toolStripSeparator4;
    private ToolStripDropDownButton m_previewQualityComboBox;
    private ContextMenuStrip m_previewQualityMenu;
    private ToolStripMenuItem lowToolStripMenuItem;
    private ToolStripMenuItem mediumToolStripMenuItem;
    private ToolStripMenuItem highToolStripMenuItem;
    private ToolStripLabel m_zoomLabel;
    private Button m_lateButton;
    private Button m_earlyButton;
    private Button m_firstPlaneButton;
    private Button m_lastPlaneButton;
    #endregion

    /// <summary>
    /// Order matters here. InitializeComponent creates the sliders and panels,
    /// initializeAdditionalComponents creates the canvas, and initializeContent then needs that
    /// canvas for its storage and progress figure.
    /// </summary>
    public DataTransformationPreviewControl(calnera.browser.Document document)
    {
      InitializeComponent();
      initializeAdditionalComponents();
      initializeContent(document);
    }

    private void initializeAdditionalComponents()
    {
      // Initialize slider label conversion.
      m_frameSlider.ValueToLabelConversion = new FrameLabelConverter(m_frameSlider);
      m_planeSlider.ValueToLabelConversion = new PlaneLabelConverter(m_planeSlider);

      InfoFigure = new InfoFigure();

      // Initialize projection canvas.
      m_projectionCanvas = new Canvas();
      // The preview size in updatePreview subtracts twice this border from the client size.
      m_projectionCanvas.BorderWidth = 10;
      m_projectionCanvas.UseStorageProgress = false;
      m_projectionCanvas.ZoomToFit = true;
      m_projectionCanvas.Dock = DockStyle.Fill;
      m_projectionCanvas.FeedbackLayer.add(InfoFigure);
      m_projectionCanvas.MouseEnter += OnMouseEnter;
      m_projectionCanvas.MouseLeave += OnMouseLeave;
      m_projectionCanvas.MouseDown += OnMouseDown;
      m_projectionCanvas.MouseMove += OnMouseMove;
      m_projectionCanvas.MouseUp += OnMouseUp;
      m_projectionCanvas.MouseWheel += OnMouseWheel;
      m_canvasPanel.Controls.Add(m_projectionCanvas);
      m_projectionCanvas.BringToFront();

      //  Add additional check box.
      m_automaticProjectionSwitchCheckBox = new CheckBox();
      m_automaticProjectionSwitchCheckBox.Text = "Switch Projection automatically";
      m_automaticProjectionSwitchCheckBox.Checked = AutomaticProjectionSwitch;
      m_automaticProjectionSwitchCheckBox.BackColor = Color.Transparent;
      m_automaticProjectionSwitchCheckBox.CheckedChanged += onAutomaticProjectionSwitchChanged;
      ToolStripControlHost cb = new ToolStripControlHost(m_automaticProjectionSwitchCheckBox);
      // Places the check box just after m_projectionSeperator, next to the axis buttons.
      m_previewToolStrip.Items.Insert(m_previewToolStrip.Items.IndexOf(m_projectionSeperator) + 1, cb);

      // Set preview quality combobox title.
      m_previewQualityComboBox.Text = m_previewQualityMenu.Items[PreviewQuality].Text;

      // Try to load cursors.
      try
      {
        // Cursors are built from resource bytes. If loading fails, the empty catch hides the error
        // and the finally block supplies fallbacks.
        using (MemoryStream openHandCursorData = new MemoryStream(Resources.openHandCursor))
          m_openHandCursor = new Cursor(openHandCursorData);
        using (MemoryStream closedHandCursorData = new MemoryStream(Resources.closedHandCursor))
          m_closedHandCursor = new Cursor(closedHandCursorData);
      }
      catch { }
      finally
      {
        // Any cursor still null after the try block falls back to a system cursor, so later code
        // can assign both cursors without null checks.
        if (m_openHandCursor == null) m_openHandCursor = Cursors.Default;
        if (m_closedHandCursor == null) m_closedHandCursor = Cursors.SizeAll;
      }

      // Assign open hand cursor as the default cursor for the drag tool.
      DataTransformationConfigurationTool.DefaultCursor = m_openHandCursor;
    }

    /// <summary>
    /// Creates the preview range and links the canvas, the progress reporting and the configuration
    /// tool to it.
    /// </summary>
    private void initializeContent(calnera.browser.Document document)
    {
      // Create preview range and install update function.
      m_previewRange = new DataTransformationPreviewRange(document);
      // Any change the range reports itself cancels the running jobs and schedules a new preview.
      m_previewRange.PreviewRangeChanged += restartPreview;

      // Assign target storage to canvas.
      m_projectionCanvas.Storage = m_previewRange.TargetStorage;

      // Update progress figure on canvas.
      m_progressProvider = new PreviewProgressProvider(m_projectionCanvas.ProgressFigure);
      // Registered against the target storage. cleanUp unregisters the same pair.
      Browser.JobManager.registerFamilyProgressProvider(m_progressProvider, m_previewRange.TargetStorage);

      // Create configuration tool.
      m_configurationTool = new DataTransformationConfigurationToolWrapper();
      // The configuration tool gets the current mode before it gets the canvas and range.
      m_configurationTool.setTransformationMode(m_showTransformationPreview);
      m_configurationTool.setCanvas(m_projectionCanvas,InfoFigure);
      m_configurationTool.setPreviewRange(m_previewRange);
      // The tool can ask for a different projection axis. The request is followed only when the
      // automatic switch is on.
      m_configurationTool.OnProjectionModeChangeRequired += switchProjectionModeRequired;
    }

    /// <summary>
    /// Loads a range and shows its middle plane. Does nothing if either range or sliders are
    /// missing.
    /// </summary>
    public void initializeFromRange(DataTransformationRange range)
    {
      // Check if UI is already initialized.
      if (range == null) return;
      if (m_planeSlider == null) return;

      // Update preview range
      m_previewRange.OriginalRange = range.clone();

      // Update UI and preview.
      updateUI();
      // The guard stops the slider's change event from scheduling its own preview, so only the
      // final updatePreview runs. Integer division rounds the midpoint down, e.g. min 1 and max 10
      // give 5.
      m_updatingUI = true;
      m_planeSlider.Value = (m_planeSlider.Maximum + m_planeSlider.Minimum) / 2;
      m_updatingUI = false;
      updatePreview();
    }

    /// <summary>
    /// initialPlane is a fraction of the plane range. Because the slider maps to planes in reverse,
    /// the value is mirrored. Example: min 1, max 11, initialPlane 0.25 gives round(10 * 0.75) = 8,
    /// so Value becomes 11 - 8 = 3, clamped to [min, max].
    /// </summary>
    public void setInitialPlane(double initialPlane)
    {
      if (m_planeSlider == null) return;

      // Update slider position.
      initialPlane = Math.Round((m_planeSlider.Maximum - m_planeSlider.Minimum) * (1.0 - initialPlane));
      m_planeSlider.Value = (int)Math.Min(m_planeSlider.Maximum, Math.Max(m_planeSlider.Maximum - initialPlane, m_planeSlider.Minimum));
    }

    #region Update
    /// <summary>
    /// Recomputes slider ranges for the current mode and axis while keeping the relative slider
    /// positions. Returns early until the range needed by the current mode and all controls exist.
    /// </summary>
    internal void updateUI()
    {
      // Check if UI is already initialized.
      if (m_previewRange == null) return;
      if ((m_showTransformationPreview) && (m_previewRange.TransformedRange == null)) return;
      if (!m_showTransformationPreview && (m_previewRange.OriginalRange == null)) return;
      if (m_planeSlider == null) return;
      if (m_frameSlider == null) return;
      if (m_calneraLogo == null) return;

      m_updatingUI = true;

      // Store plane slider's current state.
      double length = m_planeSlider.Maximum - m_planeSlider.Minimum;
      // Positions are saved as fractions of the old span. length is a double, so these divisions
      // are not integer divisions.
      double left = (m_planeSlider.LeftValue - m_planeSlider.Minimum) / length;
      double right = (m_planeSlider.RightValue - m_planeSlider.Minimum) / length;
      double value = (m_planeSlider.Value - m_planeSlider.Minimum) / length;

      // Update slider ranges.
      if (m_showTransformationPreview)
      {
        Rectangle bounds = m_previewRange.TransformedRange.Bounds;
        switch (m_previewRange.ProjectionAxis)
        {
          case projection.ProjectionAxis.Z:
            // The Z range in transformed mode is counted 1 to Planes. Original mode shifts its
            // zero-based plane indices by one to match.
            m_planeSlider.Minimum = 1;
            m_planeSlider.Maximum = m_previewRange.TransformedRange.Planes;
            break;
          case projection.ProjectionAxis.Y:
            // Y and X use pixel coordinates. Bottom and Right are exclusive, hence the -1.
            m_planeSlider.Minimum = bounds.Top;
            m_planeSlider.Maximum = bounds.Bottom - 1;
            break;
          case projection.ProjectionAxis.X:
            m_planeSlider.Minimum = bounds.Left;
            m_planeSlider.Maximum = bounds.Right - 1;
            break;
        }
        m_frameSlider.Minimum = 0;
        m_frameSlider.Maximum = m_previewRange.TransformedRange.Frames - 1;
      }
      else
      {
        Rectangle bounds = m_previewRange.OriginalRange.Bounds;
        switch (m_previewRange.ProjectionAxis)
        {
          case projection.ProjectionAxis.Z:
            // Example: planes First 0 and Last 9 give a slider from 1 to 10.
            m_planeSlider.Minimum = m_previewRange.OriginalRange.Planes.First + 1;
            m_planeSlider.Maximum = m_previewRange.OriginalRange.Planes.Last + 1;
            break;
          case projection.ProjectionAxis.Y:
            m_planeSlider.Minimum = bounds.Top;
            m_planeSlider.Maximum = bounds.Bottom - 1;
            break;
          case projection.ProjectionAxis.X:
            m_planeSlider.Minimum = bounds.Left;
            m_planeSlider.Maximum = bounds.Right - 1;
            break;
        }
        // Frames in original mode keep the original indices. Transformed mode counts from 0 to
        // Frames - 1.
        m_frameSlider.Minimum = m_previewRange.OriginalRange.Frames.First;
        m_frameSlider.Maximum = m_previewRange.OriginalRange.Frames.Last;
      }

      // Restore plane slider's current state.
      if (length == 0)
      {
        // A zero old span means there are no positions to keep, so the range thumbs spread to the
        // full span and Value goes to the midpoint.
        m_planeSlider.LeftValue = m_planeSlider.Minimum;
        m_planeSlider.RightValue = m_planeSlider.Maximum;
        m_planeSlider.Value = (int)Math.Round((m_planeSlider.Maximum + m_planeSlider.Minimum) / 2.0);
      }
      else
      {
        // Restores the fractions on the new span. Example: old span 1 to 11 with Value 6 (fraction
        // 0.5) and new span 1 to 21 gives round(20 * 0.5 + 1) = 11.
        length = m_planeSlider.Maximum - m_planeSlider.Minimum;
        m_planeSlider.LeftValue = (int)Math.Round(length * left + m_planeSlider.Minimum);
        m_planeSlider.RightValue = (int)Math.Round(length * right + m_planeSlider.Minimum);
        m_planeSlider.Value = (int)Math.Round(length * value + m_planeSlider.Minimum);
      }

      setSliderTicks(m_planeSlider);
      setSliderTicks(m_frameSlider);

      // Update visibility.
      bool planeVisible = (m_planeSlider.Maximum != m_planeSlider.Minimum);
      bool frameVisible = (m_frameSlider.Maximum != m_frameSlider.Minimum);
      m_planePanel.Visible = planeVisible;
      m_framePanel.Visible = frameVisible;
      // A slider with a single position is hidden. The corner logo shows only when both sliders
      // are visible.
      m_calneraLogo.Visible = (planeVisible && frameVisible);

      m_updatingUI = false;
    }

    /// <summary>
    /// Spans below 20 get a tick per step, larger spans about ten ticks. Example: span 95 gives
    /// frequency 95 / 10 = 9.
    /// </summary>
    private void setSliderTicks(SliderControl slider)
    {
      int length = slider.Maximum - slider.Minimum;
      if (length < 20)
      {
        slider.TickFrequency = 1;
      }
      else
      {
        slider.TickFrequency = length / 10;
      }
    }
    #endregion

    /// <summary>
    /// Handler for PreviewRangeChanged.
    /// </summary>
    private void restartPreview(object sender, EventArgs args)
    {
      stopPreview();
      updatePreview();
    }

    /// <summary>
    /// Applies a new range and transformation from outside. Returns without effect if range or
    /// transformation is null, or before construction has finished.
    /// </summary>
    public void updatePreview(DataTransformationRange range, ScopeDescription transformedRange, DataTransformation transformation, DataTransformationDescriptorWrapper transformationWrapper)
    {
      // Update preview.
      if (range == null) return;
      if (transformation == null) return;
      if (m_configurationTool == null) return;
      if (m_previewRange == null) return;

      bool hasRangeChanged = false;
      bool hasTransformationChanged = false;
      // A range change always counts as a transformation change too, because the transformed range
      // passed in belongs to the new input.
      if (range.equalsRange(m_previewRange.OriginalRange) == false)
      {
        hasRangeChanged = true;
        hasTransformationChanged = true;
        // Reset zoom on new image.
        if (!ReferenceEquals(range.Image, m_previewRange.OriginalRange?.Image))
        {
          // Zoom resets only when the image object itself differs. A different region of the same
          // image keeps the current zoom.
          m_zoom = 1.0;
        }
      }
      // The wrapper is compared by reference and the transformation by equalsTransformation
      // against the last applied one.
      if (!ReferenceEquals(transformationWrapper, m_transformationWrapper) || (transformation != null && !transformation.equalsTransformation(m_transformation)))
      {
        hasTransformationChanged = true;
        // In original mode a new transformation leaves the displayed image unchanged, so no
        // restart is forced.
        hasRangeChanged = hasRangeChanged || m_showTransformationPreview;
      }

      // Stop preview if range or show transformation state has changed.
      if (hasRangeChanged) stopPreview();

      // Update range and transformation.
      if (hasTransformationChanged)
      {
        // Cloned so later changes to the caller's range object do not alter the stored state.
        m_previewRange.OriginalRange = range.clone();
        m_previewRange.TransformedRange = transformedRange;

        // Ensure to release the current image when its reference count becomes 0.
        m_transformation = transformation;
        m_transformationWrapper = transformationWrapper;

        // Set preview range.
        if (m_transformationWrapper != null)
          m_transformationWrapper.setPreviewRange(m_previewRange);

        // Update transformation in configuration tool.
        m_configurationTool.setTransformation(transformationWrapper);

        // Update UI.
        updateUI();
      }

      // Restart preview if range has changed.
      if (hasRangeChanged) updatePreview();
    }

    /// <summary>
    /// Drops the applied transformation and resets zoom and pan, but only when a wrapper was
    /// applied. It then always calls updatePreview. In transformed mode with no transformation,
    /// that clears the projection storage instead of scheduling a job.
    /// </summary>
    public void invalidatePreview()
    {
      stopPreview();
      if ((m_previewRange != null) && (m_transformationWrapper != null))
      {
        // Ensure to release the current image when its reference count becomes 0.
        m_previewRange.TransformedRange = null;
        m_transformation = null;
        m_transformationWrapper = null;

        // Update transformation in configuration tool.
        m_configurationTool.setTransformation(null);

        // Reset zoom & offset.
        m_zoom = 1.0;
        m_offsetX = 0.5;
        m_offsetY = 0.5;
      }
      updatePreview();
    }

    /// <summary>
    /// Cancels the job family keyed by the target storage. Every restart path calls this before
    /// scheduling a new job.
    /// </summary>
    internal void stopPreview()
    {
      if ((m_previewRange == null) || (m_previewRange.TargetStorage == null)) return;

      // Stop all preview jobs for image family.
      Browser.JobManager.cancelFamily(m_previewRange.TargetStorage);
    }

    #region Preview Logic
    /// <summary>
    /// Returns the 3D box of the data shown in the current mode, before slicing and zoom.
    /// </summary>
    private geometry.BoxInt getPreviewBounds()
    {
      geometry.BoxInt bounds = new geometry.BoxInt();
      if (m_showTransformationPreview)
      {
        if (m_previewRange?.TransformedRange != null)
        {
          bounds.Lower.X = m_previewRange.TransformedRange.Bounds.Left;
          bounds.Lower.Y = m_previewRange.TransformedRange.Bounds.Top;
          bounds.Lower.Z = 0;
          bounds.Upper.X = m_previewRange.TransformedRange.Bounds.Right;
          bounds.Upper.Y = m_previewRange.TransformedRange.Bounds.Bottom;
          bounds.Upper.Z = m_previewRange.TransformedRange.Planes;
        }
        else
        {
          // No transformed range yet gives an all-zero box.
          bounds.Lower.X = 0;
          bounds.Lower.Y = 0;
          bounds.Lower.Z = 0;
          bounds.Upper.X = 0;
          bounds.Upper.Y = 0;
          bounds.Upper.Z = 0;
        }
      }
      else
      {
        // Z runs from Planes.First to Planes.Last here, while the transformed branch uses 0 to
        // Planes.
        bounds.Lower.X = m_previewRange.OriginalRange.Bounds.Left;
        bounds.Lower.Y = m_previewRange.OriginalRange.Bounds.Top;
        bounds.Lower.Z = m_previewRange.OriginalRange.Planes.First;
        bounds.Upper.X = m_previewRange.OriginalRange.Bounds.Right;
        bounds.Upper.Y = m_previewRange.OriginalRange.Bounds.Bottom;
        bounds.Upper.Z = m_previewRange.OriginalRange.Planes.Last;
      }
      return bounds;
    }

    /// <summary>
    /// Projects the preview box onto the 2D plane shown for the current axis. Z keeps X and Y, Y
    /// keeps X and Z, X keeps Y and Z.
    /// </summary>
    private Rectangle getProjectionDataBounds()
    {
      int x, y, width, height;
      geometry.BoxInt data = getPreviewBounds();
      switch (m_previewRange.ProjectionAxis)
      {
        case projection.ProjectionAxis.Z:
          x = data.Lower.X;
          y = data.Lower.Y;
          width = data.Width;
          height = data.Height;
          break;
        case projection.ProjectionAxis.Y:
          x = data.Lower.X;
          y = data.Lower.Z;
          width = data.Width;
          height = data.Depth;
          break;
        // Only X reaches this branch among the three axes handled.
        default:
          x = data.Lower.Y;
          y = data.Lower.Z;
          width = data.Height;
          height = data.Depth;
          break;
      }
      return new Rectangle(x, y, width, height);
    }

    /// <summary>
    /// Works out the data window for a zoom value. The axis with the smaller canvas-to-data scale
    /// takes the zoom, and the other axis widens by the ratio of the scales, capped at 1. Example:
    /// canvas 800x400 and data 400x400 give sx 2, sy 1. Zoom 0.25 then gives zy 0.25 and zx =
    /// min(1, 0.25 * 2) = 0.5.
    /// </summary>
    private Rectangle getZoomBounds(double zoom)
    {
      Size clientSize = m_projectionCanvas.ClientSize;
      Rectangle projectionBounds = getProjectionDataBounds();
      double sx = clientSize.Width / (double)projectionBounds.Width;
      double sy = clientSize.Height / (double)projectionBounds.Height;
      double zx = 1.0, zy = 1.0;
      if (sx < sy)
      {
        zx = zoom;
        zy = Math.Min(1.0, zoom * sy / sx);
      }
      else
      {
        zy = zoom;
        zx = Math.Min(1.0, zoom * sx / sy);
      }
      // The offset places the window inside the free span W * (1 - z). Example: W 400, zx 0.5,
      // offset 0.5 give ox 100 and width 200, so the window 100..300 is centred.
      double ox = projectionBounds.X + m_offsetX * projectionBounds.Width * (1.0 - zx);
      double oy = projectionBounds.Y + m_offsetY * projectionBounds.Height * (1.0 - zy);
      double width = projectionBounds.Width * zx;
      double height = projectionBounds.Height * zy;
      return new Rectangle((int)Math.Round(ox), (int)Math.Round(oy), (int)Math.Round(width), (int)Math.Round(height));
    }

    /// <summary>
    /// Builds the preview request from the current control state and schedules a new job. When
    /// there is no range, or transformed mode has no transformation, it clears the projection
    /// storage and refreshes the info text instead.
    /// </summary>
    private void updatePreview()
    {
      // Update preview.
      if (m_projectionCanvas == null) return;
      if (m_previewRange == null) return;
      if (m_configurationTool == null) return;
      if (m_planeSlider == null) return;
      if (m_frameSlider == null) return;
      if ((m_previewRange.OriginalRange == null) || (m_showTransformationPreview && (m_transformation == null)))
      {
        ClearProjectionStorageJob.Run(m_previewRange.ProjectionInfo);
        updateInfoText();
        return;
      }

      // Get actual preview size.
      int width = int.MaxValue;
      // Low caps the preview at 512 pixels and Medium at 1024. Any other value, including High,
      // leaves int.MaxValue, so only the canvas size limits it.
      switch (PreviewQuality)
      {
        case 0:
          width = 512;
          break;
        case 1:
          width = 1024;
          break;
      }
      int w = (int)m_projectionCanvas.ClientSize.Width - (int)(2 * m_projectionCanvas.BorderWidth);
      int h = (int)m_projectionCanvas.ClientSize.Height - (int)(2 * m_projectionCanvas.BorderWidth);
      // Example: a canvas of 600x440 with border 10 at Medium gives a preview size of 580x420.
      m_previewRange.PreviewSize = new Size(Math.Min(width, w), Math.Min(width, h));

      // Get projection range
      projection.Range range = new projection.Range();
      // The vertical slider runs against the plane order: plane = Max - Value + Min. Example: min
      // 1, max 10, Value 3 gives plane 8.
      if (m_showMaximumProjection)
      {
        // Compute maximum projection range
        int a = m_planeSlider.Maximum - m_planeSlider.LeftValue + m_planeSlider.Minimum;
        int b = m_planeSlider.Maximum - m_planeSlider.RightValue + m_planeSlider.Minimum;
        range.Start = Math.Min(a, b);
        range.End = Math.Max(a, b);
      }
      else
      {
        // Compute single slice.
        range.End = range.Start = m_planeSlider.Maximum - m_planeSlider.Value + m_planeSlider.Minimum;
      }

      // Get preview bounds.
      geometry.BoxInt previewBounds = getPreviewBounds();
      // Converts the 1-based plane to a half-open slab. Example on Z: Start 8, End 8 gives Lower.Z
      // 7 and Upper.Z 8, one plane.
      switch (m_previewRange.ProjectionAxis)
      {
        case projection.ProjectionAxis.Z:
          previewBounds.Lower.Z = range.Start - 1;
          previewBounds.Upper.Z = range.End;
          break;
        case projection.ProjectionAxis.Y:
          previewBounds.Lower.Y = range.Start - 1;
          previewBounds.Upper.Y = range.End;
          break;
        case projection.ProjectionAxis.X:
          previewBounds.Lower.X = range.Start - 1;
          previewBounds.Upper.X = range.End;
          break;
      }

      // Add zoom if needed.
      if (m_zoom < 1.0)
      {
        // Applies zoom only while zoomed in. The two in-plane axes are replaced by the zoom
        // window, and the axis being projected keeps its slab.
        int lx = previewBounds.Lower.X;
        int ly = previewBounds.Lower.Y;
        int lz = previewBounds.Lower.Z;
        int width2 = previewBounds.Width;
        int height2 = previewBounds.Height;
        int depth = previewBounds.Depth;
        Rectangle zoomBounds = getZoomBounds(m_zoom);
        switch (m_previewRange.ProjectionAxis)
        {
          case projection.ProjectionAxis.Z:
            lx = zoomBounds.X;
            ly = zoomBounds.Y;
            width2 = zoomBounds.Width;
            height2 = zoomBounds.Height;
            break;
          case projection.ProjectionAxis.Y:
            lx = zoomBounds.X;
            lz = zoomBounds.Y;
            width2 = zoomBounds.Width;
            depth = zoomBounds.Height;
            break;
          case projection.ProjectionAxis.X:
            ly = zoomBounds.X;
            lz = zoomBounds.Y;
            height2 = zoomBounds.Width;
            depth = zoomBounds.Height;
            break;
        }

        previewBounds.Lower.X = lx;
        previewBounds.Lower.Y = ly;
        previewBounds.Lower.Z = lz;
        previewBounds.Upper.X = lx + width2;
        previewBounds.Upper.Y = ly + height2;
        previewBounds.Upper.Z = lz + depth;
      }
      // Preview bounds and frame have to be set before the configuration tool updates and the job
      // is built, since both read them from the range.
      m_previewRange.PreviewBounds = previewBounds;

      // Set preview frame.
      m_previewRange.PreviewFrame = m_frameSlider.Value;

      // Update mapping.
      m_configurationTool.update();

      // Get projection axis's size
      int projectionWidth = 0, projectionHeight = 0;
      // The zoom label is always based on the original range size, whatever the mode.
      switch (m_previewRange.ProjectionAxis)
      {
        case ProjectionAxis.Z:
          projectionWidth = m_previewRange.OriginalRange.Bounds.Width;
          projectionHeight = m_previewRange.OriginalRange.Bounds.Height;
          break;
        case ProjectionAxis.Y:
          projectionWidth = m_previewRange.OriginalRange.Bounds.Width;
          projectionHeight = m_previewRange.OriginalRange.Planes.Count;
          break;
        case ProjectionAxis.X:
          projectionWidth = m_previewRange.OriginalRange.Bounds.Height;
          projectionHeight = m_previewRange.OriginalRange.Planes.Count;
          break;
      }

      // Show zoom factor.
      double zoom = 1.0;

      // Guards against dividing by zero for empty ranges, which leaves the label at 100%.
      if (projectionWidth > 0 && projectionHeight > 0)
      {
        zoom = Math.Min(w / (double)projectionWidth, h / (double)projectionHeight) / m_zoom;
      }

      // Example: w 580 over width 1160 gives 0.5. Divided by m_zoom 0.25 that is 2, shown as 200%.
      // Values below 1 show three decimals, e.g. 50.000%.
      if (zoom < 1.0)
      {
        m_zoomLabel.Text = string.Format("{0:0.000%}", zoom);
      }
      else
      {
        m_zoomLabel.Text = string.Format("{0:0%}", zoom);
      }

      // Start preview job.
      Job job = new DataTransformationPreviewJob(m_previewRange, m_showTransformationPreview ? m_transformation : null);
      // In original mode the job receives a null transformation.
      Browser.JobManager.schedule(job);

      // Update preview info.
      updateInfoText();
    }

    /// <summary>
    /// Builds the overlay text. Its style escalates from message to warning to error as conditions
    /// add lines. Expects m_previewRange to be set, which the constructor does.
    /// </summary>
    private void updateInfoText()
    {
      string text = string.Format("Preview showing {0}", m_showTransformationPreview ? "Transformation Result" : "Original");
      InfoFigure.TextStyle style = InfoFigure.TextStyle.Message;

      if (m_showTransformationPreview)
      {
        if (m_previewRange.TransformedRange != null)
        {
          // Warns when the preview channel range covers fewer channels than the transformed result
          // has.
          if (m_previewRange.PreviewChannelRange.Count < m_previewRange.TransformedRange.Channels)
          {
            text = string.Format("{0}\n\n{1} of {2} Channels", text, m_previewRange.PreviewChannelRange.Count, m_previewRange.TransformedRange.Channels);
            style = InfoFigure.TextStyle.Warning;
          }
          // A channel count that differs between input and result means the displayed colours may
          // not match.
          if ((m_previewRange.OriginalRange.Image != null) && (m_previewRange.OriginalRange.Channels.Count != m_previewRange.TransformedRange.Channels))
          {
            text = string.Format("{0}\n\nColor mapping may be different", text);
            style = InfoFigure.TextStyle.Warning;
          }
        }
      }
      else
      {
        // Original mode reports only 7 channels shown when the image has more. Example: 12
        // channels gives "7 of 12 Channels".
        if ((m_previewRange.OriginalRange?.Image != null) && (m_previewRange.OriginalRange.Image.Bounds.SizeC > 7))
        {
          text = string.Format("{0}\n\n{1} of {2} Channels", text, 7, m_previewRange.OriginalRange.Image.Bounds.SizeC);
          style = InfoFigure.TextStyle.Warning;
        }
      }

      // Error text is appended last and overrides any warning style.
      if (!string.IsNullOrWhiteSpace(ErrorText))
      {
        text = string.Format("{0}\n\n{1}", text, ErrorText);
        style = InfoFigure.TextStyle.Error;
      }

      InfoFigure.Text = text;
      InfoFigure.Style = style;
      // Repaints so the new overlay shows without waiting for the next job.
      Refresh();
    }
    #endregion

    /// <summary>
    /// Does nothing unless the range, its storage and the progress provider all exist.
    /// </summary>
    internal void cleanUp()
    {
      if ((m_previewRange == null) || (m_previewRange.TargetStorage == null) || (m_progressProvider == null)) return;

      // Clear projection storage.
      ReleaseProjectionStorageJob.Run(m_previewRange.TargetStorage);

      // Unregister progress provider.
      Browser.JobManager.unregisterFamilyProgressProvider(m_progressProvider, m_previewRange.TargetStorage);
    }

    #region Handler
    /// <summary>
    /// Toolbar handler for the original and transformed buttons, which act as a radio pair.
    /// </summary>
    private void switchPreviewMode(object sender, EventArgs e)
    {
      if (m_configurationTool == null)
        return;

      // Check button state.
      ToolStripButton button = (ToolStripButton)sender;
      // Clicking the button already checked leaves everything unchanged.
      if (button.Checked == true) return;

      // Stop preview.
      stopPreview();

      // Switch button state.
      m_showOriginalButton.Checked = false;
      // The mode is set in the tool before updateUI, because updateUI picks the slider ranges by
      // mode.
      m_showTransformedButton.Checked = false;
      button.Checked = true;

      // Get preview mode.
      if (button == m_showOriginalButton)
      {
        m_showTransformationPreview = false;
      }
      else if (button == m_showTransformedButton)
      {
        m_showTransformationPreview = true;
      }

      // Update transformation in configuration tool.
      m_configurationTool.setTransformationMode(m_showTransformationPreview);

      // Update UI - this will restart preview.
      updateUI();
      updatePreview();
    }

    /// <summary>
    /// Follows the configuration tool's request for another axis when the automatic switch is on.
    /// Unlike a manual switch, it keeps zoom and pan.
    /// </summary>
    private void switchProjectionModeRequired(object sender, ProjectionAxisEventArgs e)
    {
      // Check if UI is initialized.
      if (m_previewRange == null) return;
      if (m_configurationTool == null) return;

      // Check auto projection state.
      if (!AutomaticProjectionSwitch) return;

      // Update projection if necessary.
      if (m_previewRange.ProjectionAxis != e.Axis)
      {
        // Stop preview.
        stopPreview();

        // Switch button state.
        m_alongXAxisButton.Checked = (projection.ProjectionAxis.X == e.Axis);
        m_alongYAxisButton.Checked = (projection.ProjectionAxis.Y == e.Axis);
        m_alongZAxisButton.Checked = (e.Axis == projection.ProjectionAxis.Z);

        // Set projection mode.
        m_previewRange.ProjectionAxis = e.Axis;

        // Update configuration tool.
        m_configurationTool.update();

        // Update UI - this will restart preview.
        updateUI();
        updatePreview();
      }
    }

    /// <summary>
    /// Handler for the three axis buttons, which act as a radio group.
    /// </summary>
    private void switchProjectionMode(object sender, EventArgs e)
    {
      // Check if UI is already initialized.
      if (m_previewRange == null) return;
      if (m_configurationTool == null) return;

      // Check button state.
      ToolStripButton button = (ToolStripButton)sender;
      if (button.Checked == true) return;

      // Stop preview.
      stopPreview();

      // Switch button state.
      m_alongXAxisButton.Checked = false;
      m_alongYAxisButton.Checked = false;
      m_alongZAxisButton.Checked = false;
      button.Checked = true;

      // Get projection mode.
      if (button == m_alongXAxisButton)
      {
        m_previewRange.ProjectionAxis = projection.ProjectionAxis.X;
      }
      else if (button == m_alongYAxisButton)
      {
        m_previewRange.ProjectionAxis = projection.ProjectionAxis.Y;
      }
      else if (button == m_alongZAxisButton)
      {
        m_previewRange.ProjectionAxis = projection.ProjectionAxis.Z;
      }

      // Reset zoom & offset.
      m_zoom = 1.0;
      // Zoom and pan reset because the 2D data bounds differ from one axis to another.
      m_offsetX = 0.5;
      m_offsetY = 0.5;

      // Update configuration tool.
      m_configurationTool.update();

      // Update UI - this will restart preview.
      updateUI();
      updatePreview();
    }

    /// <summary>
    /// Writes the check box state straight to preferences.
    /// </summary>
    private void onAutomaticProjectionSwitchChanged(object sender, EventArgs e)
    {
      AutomaticProjectionSwitch = m_automaticProjectionSwitchCheckBox.Checked;
    }

    /// <summary>
    /// Resets zoom and pan to show all the data centred.
    /// </summary>
    private void onZoomToFitClicked(object sender, EventArgs e)
    {
      m_zoom = 1.0;
      m_offsetX = 0.5;
      m_offsetY = 0.5;
      stopPreview();
      updatePreview();
    }

    /// <summary>
    /// Sets zoom to a quarter of the fit scale. Example: canvas 800x600 and data 3200x2400 give sx
    /// = sy = 0.25, so m_zoom is 0.0625. When the data is at least four times smaller than the
    /// canvas, m_zoom ends at or above 1 and no cropping is applied.
    /// </summary>
    private void onNativeZoomClicked(object sender, EventArgs e)
    {
      Rectangle projectionBounds = getProjectionDataBounds();
      double sx = m_projectionCanvas.ClientSize.Width / (double)projectionBounds.Width;
      double sy = m_projectionCanvas.ClientSize.Height / (double)projectionBounds.Height;
      m_zoom = Math.Min(sx, sy) / 4.0;
      stopPreview();
      updatePreview();
    }

    /// <summary>
    /// The clicked item's menu index becomes the stored quality, matching the switch in
    /// updatePreview.
    /// </summary>
    private void onPreviewQualityChanged(object sender, ToolStripItemClickedEventArgs e)
    {
      m_previewQualityComboBox.Text = e.ClickedItem.Text;
      PreviewQuality = m_previewQualityMenu.Items.IndexOf(e.ClickedItem);
      stopPreview();
      updatePreview();
    }

    /// <summary>
    /// Switches between single-slice and maximum projection modes. Returns early before the sliders
    /// exist.
    /// </summary>
    private void switchProjectionAmount(object sender, EventArgs e)
    {
      // Check if UI is already initialized.
      if (m_planeSlider == null) return;

      // Check button state.
      ToolStripButton button = (ToolStripButton)sender;
      if (button.Checked == true) return;

      // Stop preview.
      stopPreview();

      // Switch button state.
      m_singleSliceButton.Checked = false;
      m_multipleSliceButton.Checked = false;
      button.Checked = true;

      // Restore plane slider's type.
      if (button == m_singleSliceButton)
      {
        m_showMaximumProjection = false;
        m_planeSlider.Type = SliderControl.SliderType.Single;
        // Back to single mode: Value takes the middle of the old slab, then the range thumbs widen
        // to the full span.
        m_planeSlider.Value = (m_planeSlider.LeftValue + m_planeSlider.RightValue) / 2;
        m_planeSlider.LeftValue = m_planeSlider.Minimum;
        m_planeSlider.RightValue = m_planeSlider.Maximum;
      }
      else
      {
        m_showMaximumProjection = true;
        m_planeSlider.Type = SliderControl.SliderType.Range;
        // Into range mode: a 5-plane slab around Value, clamped. Example: Value 5 on 1..10 gives
        // 3..7. Value 1 gives 1..3.
        m_planeSlider.LeftValue = Math.Max(m_planeSlider.Minimum, m_planeSlider.Value - 2);
        m_planeSlider.RightValue = Math.Min(m_planeSlider.Maximum, m_planeSlider.Value + 2);
      }

      updatePreview();
    }

    /// <summary>
    /// A resize only redraws the canvas and schedules no new preview job.
    /// </summary>
    private void onResize(object sender, EventArgs e)
    {
      if (m_projectionCanvas == null) return;

      m_projectionCanvas.Redraw();
    }

    /// <summary>
    /// In range mode the range handler drives updates, so value changes are ignored.
    /// </summary>
    private void PlaneSliderValueChanged(object sender, EventArgs e)
    {
      if (!m_updatingUI && !m_showMaximumProjection)
      {
        // Stop preview.
        stopPreview();

        // Update UI - this will restart preview.
        updatePreview();
      }
    }

    /// <summary>
    /// Reacts only in range mode, and only to user changes.
    /// </summary>
    private void PlaneSliderRangeChanged(object sender, RangeEventArgs e)
    {
      if (!m_updatingUI && m_showMaximumProjection)
      {
        // Stop preview.
        stopPreview();

        // Update UI - this will restart preview.
        updatePreview();
      }
    }

    /// <summary>
    /// Bound to both ValueChanging and ValueChanged, so previews also restart during a drag.
    /// </summary>
    private void FrameSliderValueChanged(object sender, EventArgs e)
    {
      if (!m_updatingUI)
      {
        // Stop preview.
        stopPreview();

        // Update UI - this will restart preview.
        updatePreview();
      }
    }

    /// <summary>
    /// The open hand marks the canvas as draggable.
    /// </summary>
    public void OnMouseEnter(object sender, EventArgs e)
    {
      m_projectionCanvas.Cursor = m_openHandCursor;
    }

    public void OnMouseLeave(object sender, EventArgs e)
    {
      m_projectionCanvas.Cursor = Cursors.Default;
    }

    /// <summary>
    /// Focuses the canvas and records where a drag starts. Only the right button switches to the
    /// closed hand.
    /// </summary>
    public void OnMouseDown(object sender, MouseEventArgs e)
    {
      m_projectionCanvas.Select();
      m_lastMousePosition = new Point(e.X, e.Y);
      if (MouseButtons.Right == e.Button)
      {
        m_projectionCanvas.Cursor = m_closedHandCursor;
      }
    }

    /// <summary>
    /// Pans with the right button held. At full zoom there is no free span to pan in, so nothing
    /// happens.
    /// </summary>
    public void OnMouseMove(object sender, MouseEventArgs e)
    {
      if (MouseButtons.Right != e.Button)
        return;
      if (m_zoom >= 1.0)
        return;

      // Compute zoom factors.
      Size clientSize = m_projectionCanvas.ClientSize;
      Rectangle projectionBounds = getProjectionDataBounds();
      double sx = clientSize.Width / (double)projectionBounds.Width;
      double sy = clientSize.Height / (double)projectionBounds.Height;
      double zx = 1.0, zy = 1.0;
      if (sx < sy)
      {
        zx = m_zoom;
        zy = Math.Min(1.0, m_zoom * sy / sx);
      }
      else
      {
        zy = m_zoom;
        zx = Math.Min(1.0, m_zoom * sx / sy);
      }

      // Compute last to current mouse movement, converted to offset movement.
      double mouseOffsetX = (m_lastMousePosition.X - e.X) / (double)m_projectionCanvas.ScaledBounds.Width;
      double mouseOffsetY = (m_lastMousePosition.Y - e.Y) / (double)m_projectionCanvas.ScaledBounds.Height;
      // One screen width of ScaledBounds covers W * z of data, and an offset of 1 moves the window
      // by W * (1 - z). Hence the factor z / (1 - z). Example: z 0.5 and a 100 px drag on a 500 px
      // width change the offset by 0.2. Dragging left moves the window right.
      double offsetX = mouseOffsetX * zx / (1.0 - zx);
      double offsetY = mouseOffsetY * zy / (1.0 - zy);

      // Update Offset if zoom factors indicate there is a bound.
      if (zx < 1.0) m_offsetX = Math.Max(0, Math.Min(1.0, m_offsetX + offsetX));
      if (zy < 1.0) m_offsetY = Math.Max(0, Math.Min(1.0, m_offsetY + offsetY));

      // Storing the position makes the next move measure only the new step.
      m_lastMousePosition = new Point(e.X, e.Y);

      stopPreview();
      updatePreview();
    }

    public void OnMouseUp(object sender, MouseEventArgs e)
    {
      m_projectionCanvas.Cursor = m_openHandCursor;
    }

    /// <summary>
    /// Zooms around the pointer, keeping the data point under the cursor fixed on screen.
    /// </summary>
    public void OnMouseWheel(object sender, MouseEventArgs e)
    {
      double oldZoom = m_zoom;

      // Compute zoom factors.
      Size clientSize = m_projectionCanvas.ClientSize;
      Rectangle projectionBounds = getProjectionDataBounds();
      double sx = clientSize.Width / (double)projectionBounds.Width;
      double sy = clientSize.Height / (double)projectionBounds.Height;
      double zx = 1.0, zy = 1.0;
      if (sx < sy)
      {
        zx = m_zoom;
        zy = Math.Min(1.0, m_zoom * sy / sx);
      }
      else
      {
        zy = m_zoom;
        zx = Math.Min(1.0, m_zoom * sx / sy);
      }

      // Compute zoom bounds.
      double left = projectionBounds.X + m_offsetX * projectionBounds.Width * (1.0 - zx);
      double top = projectionBounds.Y + m_offsetY * projectionBounds.Height * (1.0 - zy);
      double width = projectionBounds.Width * zx;
      double height = projectionBounds.Height * zy;

      // Get relative mouse position.
      double mousePosX = (e.X - m_projectionCanvas.ScaledBounds.X) / (double)m_projectionCanvas.ScaledBounds.Width;
      double mousePosY = (e.Y - m_projectionCanvas.ScaledBounds.Y) / (double)m_projectionCanvas.ScaledBounds.Height;

      // Compute data position at mouse to keep as screen zoom changes position of upper left corner.
      double oldMousePosX = left + mousePosX * width;
      // Data coordinate under the pointer, taken from the current window before the zoom changes.
      double oldMousePosY = top + mousePosY * height;

      // Update zoom.
      m_zoom = Math.Max(0.000001, Math.Min(1.0, m_zoom * Math.Pow(0.9, e.Delta / 120.0)));
      // Each notch (delta 120) multiplies zoom by 0.9 forward and divides it by 0.9 backward. The
      // result is clamped to [0.000001, 1].
      if (sx < sy)
      {
        zx = m_zoom;
        zy = Math.Min(1.0, m_zoom * sy / sx);
      }
      else
      {
        zy = m_zoom;
        zx = Math.Min(1.0, m_zoom * sx / sy);
      }

      // Compute new zoom bounds.
      width = projectionBounds.Width * zx;
      height = projectionBounds.Height * zy;
      // Places the new window so the same data point stays at the same relative pointer position.
      // Example: W 400, zoom 1 to 0.9, pointer at 0.5 gives point 200, width 360, left 20 and
      // offset 20 / 40 = 0.5.
      left = oldMousePosX - mousePosX * width;
      top = oldMousePosY - mousePosY * height;

      // Update Offset if zoom factors indicate there is a bound.
      if (zx < 1.0) m_offsetX = Math.Max(0, Math.Min(1.0, (left - projectionBounds.X) / (projectionBounds.Width * (1.0 - zx))));
      // No restart follows when clamping left the zoom unchanged, as at the limits.
      if (zy < 1.0) m_offsetY = Math.Max(0, Math.Min(1.0, (top - projectionBounds.Y) / (projectionBounds.Height * (1.0 - zy))));

      // Restart preview if zoom has changed.
      if (m_zoom != oldZoom)
      {
        stopPreview();
        updatePreview();
      }
    }

    /// <summary>
    /// Steps one frame back and stops at the first frame.
    /// </summary>
    private void m_earlyButton_Click(object sender, EventArgs e)
    {
      if (m_frameSlider.Value > m_frameSlider.Minimum)
      {
        m_frameSlider.Value--;
        stopPreview();
        updatePreview();
      }
    }

    private void m_lateButton_Click(object sender, EventArgs e)
    {
      if (m_frameSlider.Value < m_frameSlider.Maximum)
      {
        m_frameSlider.Value++;
        stopPreview();
        updatePreview();
      }
    }

    /// <summary>
    /// A higher Value is a lower plane under the inverted mapping. Example: min 1, max 10, Value 3
    /// to 4 moves from plane 8 to 7.
    /// </summary>
    private void m_firstPlaneButton_Click(object sender, EventArgs e)
    {
      if (m_planeSlider.Value < m_planeSlider.Maximum)
      {
        m_planeSlider.Value++;
        stopPreview();
        updatePreview();
      }
    }

    /// <summary>
    /// A lower Value is a higher plane, so this moves towards the last plane.
    /// </summary>
    private void m_lastPlaneButton_Click(object sender, EventArgs e)
    {
      if (m_planeSlider.Value > m_planeSlider.Minimum)
      {
        m_planeSlider.Value--;
        stopPreview();
        updatePreview();
      }
    }
    #endregion

    #region Designer
    /// <summary>
    /// Disposes only the components container (tooltip and quality menu) before the base class.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Lays out a 2x2 table: canvas panel top left, plane slider column top right, frame slider row
    /// below and logo in the corner. The transformed, single-slice and Z-axis buttons start checked
    /// to match the field defaults. The quality items are added in the Low, Medium, High order that
    /// PreviewQuality indexes.
    /// </summary>
    private void InitializeComponent()
    {
      components = new Container();
      m_previewToolStrip = new ToolStrip();
      m_showOriginalButton = new ToolStripButton();
      m_showTransformedButton = new ToolStripButton();
      toolStripSeparator1 = new ToolStripSeparator();
      m_zoomToFitButton = new ToolStripButton();
      m_nativeZoomButton = new ToolStripButton();
      toolStripSeparator3 = new ToolStripSeparator();
      m_singleSliceButton = new ToolStripButton();
      m_multipleSliceButton = new ToolStripButton();
      toolStripSeparator2 = new ToolStripSeparator();
      m_alongZAxisButton = new ToolStripButton();
      m_alongYAxisButton = new ToolStripButton();
      m_alongXAxisButton = new ToolStripButton();
      m_projectionSeperator = new ToolStripSeparator();
      toolStripSeparator4 = new ToolStripSeparator();
      toolStripLabel1 = new ToolStripLabel();
      m_previewQualityComboBox = new ToolStripDropDownButton();
      m_previewQualityMenu = new ContextMenuStrip(components);
      lowToolStripMenuItem = new ToolStripMenuItem();
      mediumToolStripMenuItem = new ToolStripMenuItem();
      highToolStripMenuItem = new ToolStripMenuItem();
      m_zoomLabel = new ToolStripLabel();
      m_tableLayoutPanel = new TableLayoutPanel();
      m_calneraLogo = new PictureBox();
      m_canvasPanel = new Panel();
      m_framePanel = new Panel();
      m_earlyButton = new Button();
      m_lateButton = new Button();
      m_planePanel = new Panel();
      m_firstPlaneButton = new Button();
      m_lastPlaneButton = new Button();
      m_toolTip = new ToolTip(components);
      m_frameSlider = new SliderControl();
      m_planeSlider = new SliderControl();
      m_previewToolStrip.SuspendLayout();
      m_previewQualityMenu.SuspendLayout();
      m_tableLayoutPanel.SuspendLayout();
      ((ISupportInitialize)m_calneraLogo).BeginInit();
      m_framePanel.SuspendLayout();
      m_planePanel.SuspendLayout();
      SuspendLayout();
      //
      // m_previewToolStrip
      //
      m_previewToolStrip.GripStyle = ToolStripGripStyle.Hidden;
      m_previewToolStrip.Items.AddRange(new ToolStripItem[] {
        m_showOriginalButton,
        m_showTransformedButton,
        toolStripSeparator1,
        m_zoomToFitButton,
        m_nativeZoomButton,
        toolStripSeparator3,
        m_singleSliceButton,
        m_multipleSliceButton,
        toolStripSeparator2,
        m_alongZAxisButton,
        m_alongYAxisButton,
        m_alongXAxisButton,
        m_projectionSeperator,
        toolStripSeparator4,
        toolStripLabel1,
        m_previewQualityComboBox,
        m_zoomLabel});
      m_previewToolStrip.Location = new Point(0, 0);
      m_previewToolStrip.Name = "m_previewToolStrip";
      m_previewToolStrip.Size = new Size(616, 25);
      m_previewToolStrip.TabIndex = 0;
      m_previewToolStrip.Text = "toolStrip1";
      //
      // m_showOriginalButton
      //
      m_showOriginalButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
      m_showOriginalButton.Image = Resources.viewNone;
      m_showOriginalButton.ImageTransparentColor = Color.Magenta;
      m_showOriginalButton.Name = "m_showOriginalButton";
      m_showOriginalButton.Size = new Size(23, 22);
      m_showOriginalButton.Text = "Shows the original image in the preview.";
      m_showOriginalButton.Click += switchPreviewMode;
      //
      // m_showTransformedButton
      //
      m_showTransformedButton.Checked = true;
      m_showTransformedButton.CheckState = CheckState.Checked;
      m_showTransformedButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
      m_showTransformedButton.Image = Resources.viewAll;
      m_showTransformedButton.ImageTransparentColor = Color.Magenta;
      m_showTransformedButton.Name = "m_showTransformedButton";
      m_showTransformedButton.Size = new Size(23, 22);
      m_showTransformedButton.Text = "Shows the result of the transformation in the preview.";
      m_showTransformedButton.Click += switchPreviewMode;
      //
      // toolStripSeparator1
      //
      toolStripSeparator1.Name = "toolStripSeparator1";
      toolStripSeparator1.Size = new Size(6, 25);
      //
      // m_zoomToFitButton
      //
      m_zoomToFitButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
      m_zoomToFitButton.Image = Resources.fit_small;
      m_zoomToFitButton.ImageTransparentColor = Color.Magenta;
      m_zoomToFitButton.Name = "m_zoomToFitButton";
      m_zoomToFitButton.Size = new Size(23, 22);
      m_zoomToFitButton.Text = "ZoomToFit";
      m_zoomToFitButton.ToolTipText = "Zooms the image to fit into the view.";
      m_zoomToFitButton.Click += onZoomToFitClicked;
      //
      // m_nativeZoomButton
      //
      m_nativeZoomButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
      m_nativeZoomButton.Image = Resources.nativePreview;
      m_nativeZoomButton.ImageTransparentColor = Color.Magenta;
      m_nativeZoomButton.Name = "m_nativeZoomButton";
      m_nativeZoomButton.Size = new Size(23, 22);
      m_nativeZoomButton.Text = "Native Zoom Button";
      m_nativeZoomButton.ToolTipText = "Zooms the image to show individual pixels.";
      m_nativeZoomButton.Click += onNativeZoomClicked;
      //
      // toolStripSeparator3
      //
      toolStripSeparator3.Name = "toolStripSeparator3";
      toolStripSeparator3.Size = new Size(6, 25);
      //
      // m_singleSliceButton
      //
      m_singleSliceButton.Checked = true;
      m_singleSliceButton.CheckState = CheckState.Checked;
      m_singleSliceButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
      m_singleSliceButton.Image = Resources.singleSlice;
      m_singleSliceButton.ImageTransparentColor = Color.Magenta;
      m_singleSliceButton.Name = "m_singleSliceButton";
      m_singleSliceButton.Size = new Size(23, 22);
      m_singleSliceButton.Text = "Shows a projection over a single slice.";
      m_singleSliceButton.Click += switchProjectionAmount;
      //
      // m_multipleSliceButton
      //
      m_multipleSliceButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
      m_multipleSliceButton.Image = Resources.multipleSlices;
      m_multipleSliceButton.ImageTransparentColor = Color.Magenta;
      m_multipleSliceButton.Name = "m_multipleSliceButton";
      m_multipleSliceButton.Size = new Size(23, 22);
      m_multipleSliceButton.Text = "Shows a maximum intensity projection over multiple slices.";
      m_multipleSliceButton.Click += switchProjectionAmount;
      //
      // toolStripSeparator2
      //
      toolStripSeparator2.Name = "toolStripSeparator2";
      toolStripSeparator2.Size = new Size(6, 25);
      //
      // m_alongZAxisButton
      //
      m_alongZAxisButton.Checked = true;
      m_alongZAxisButton.CheckState = CheckState.Checked;
      m_alongZAxisButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
      m_alongZAxisButton.Image = Resources.projection_z;
      m_alongZAxisButton.ImageTransparentColor = Color.Magenta;
      m_alongZAxisButton.Name = "m_alongZAxisButton";
      m_alongZAxisButton.Size = new Size(23, 22);
      m_alongZAxisButton.Text = "Shows a X-Y projection along the Z-axis.";
      m_alongZAxisButton.Click += switchProjectionMode;
      //
      // m_alongYAxisButton
      //
      m_alongYAxisButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
      m_alongYAxisButton.Image = Resources.projection_y;
      m_alongYAxisButton.ImageTransparentColor = Color.Magenta;
      m_alongYAxisButton.Name = "m_alongYAxisButton";
      m_alongYAxisButton.Size = new Size(23, 22);
      m_alongYAxisButton.Text = "Shows a X-Z projection along the Y-axis.";
      m_alongYAxisButton.Click += switchProjectionMode;
      //
      // m_alongXAxisButton
      //
      m_alongXAxisButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
      m_alongXAxisButton.Image = Resources.projection_x;
      m_alongXAxisButton.ImageTransparentColor = Color.Magenta;
      m_alongXAxisButton.Name = "m_alongXAxisButton";
      m_alongXAxisButton.Size = new Size(23, 22);
      m_alongXAxisButton.Text = "Shows a Y-Z projection along the X-axis.";
      m_alongXAxisButton.Click += switchProjectionMode;
      //
      // m_projectionSeperator
      //
      m_projectionSeperator.Margin = new Padding(0, 0, 5, 0);
      m_projectionSeperator.Name = "m_projectionSeperator";
      m_projectionSeperator.Size = new Size(6, 25);
      //
      // toolStripSeparator4
      //
      toolStripSeparator4.Name = "toolStripSeparator4";
      toolStripSeparator4.Size = new Size(6, 25);
      //
      // toolStripLabel1
      //
      toolStripLabel1.Name = "toolStripLabel1";
      toolStripLabel1.Size = new Size(92, 22);
      toolStripLabel1.Text = "Preview Quality:";
      //
      // m_previewQualityComboBox
      //
      m_previewQualityComboBox.DisplayStyle = ToolStripItemDisplayStyle.Text;
      m_previewQualityComboBox.DropDown = m_previewQualityMenu;
      m_previewQualityComboBox.Name = "m_previewQualityComboBox";
      m_previewQualityComboBox.Size = new Size(65, 22);
      m_previewQualityComboBox.Text = "Medium";
      //
      // m_previewQualityMenu
      //
      m_previewQualityMenu.Items.AddRange(new ToolStripItem[] {
        lowToolStripMenuItem,
        mediumToolStripMenuItem,
        highToolStripMenuItem});
      m_previewQualityMenu.Name = "m_previewQualityMenu";
      m_previewQualityMenu.OwnerItem = m_previewQualityComboBox;
      m_previewQualityMenu.ShowImageMargin = false;
      m_previewQualityMenu.Size = new Size(95, 70);
      m_previewQualityMenu.ItemClicked += onPreviewQualityChanged;
      //
      // lowToolStripMenuItem
      //
      lowToolStripMenuItem.Name = "lowToolStripMenuItem";
      lowToolStripMenuItem.Size = new Size(94, 22);
      lowToolStripMenuItem.Text = "Low";
      //
      // mediumToolStripMenuItem
      //
      mediumToolStripMenuItem.Name = "mediumToolStripMenuItem";
      mediumToolStripMenuItem.Size = new Size(94, 22);
      mediumToolStripMenuItem.Text = "Medium";
      //
      // highToolStripMenuItem
      //
      highToolStripMenuItem.Name = "highToolStripMenuItem";
      highToolStripMenuItem.Size = new Size(94, 22);
      highToolStripMenuItem.Text = "High";
      //
      // m_zoomLabel
      //
      m_zoomLabel.Alignment = ToolStripItemAlignment.Right;
      m_zoomLabel.Name = "m_zoomLabel";
      m_zoomLabel.Size = new Size(35, 22);
      m_zoomLabel.Text = "100%";
      //
      // m_tableLayoutPanel
      //
      m_tableLayoutPanel.BackColor = SystemColors.Control;
      m_tableLayoutPanel.ColumnCount = 2;
      m_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
      m_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
      m_tableLayoutPanel.Controls.Add(m_calneraLogo, 1, 1);
      m_tableLayoutPanel.Controls.Add(m_canvasPanel, 0, 0);
      m_tableLayoutPanel.Controls.Add(m_framePanel, 0, 1);
      m_tableLayoutPanel.Controls.Add(m_planePanel, 1, 0);
      m_tableLayoutPanel.Dock = DockStyle.Fill;
      m_tableLayoutPanel.Location = new Point(0, 25);
      m_tableLayoutPanel.Name = "m_tableLayoutPanel";
      m_tableLayoutPanel.RowCount = 2;
      m_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
      m_tableLayoutPanel.RowStyles.Add(new RowStyle());
      m_tableLayoutPanel.Size = new Size(616, 466);
      m_tableLayoutPanel.TabIndex = 1;
      //
      // m_calneraLogo
      //
      m_calneraLogo.Dock = DockStyle.Fill;
      m_calneraLogo.Image = Resources.calneraLogoGrey;
      m_calneraLogo.InitialImage = Resources.calneraLogoGrey;
      m_calneraLogo.Location = new Point(588, 438);
      m_calneraLogo.Margin = new Padding(0);
      m_calneraLogo.Name = "m_calneraLogo";
      m_calneraLogo.Size = new Size(28, 28);
      m_calneraLogo.SizeMode = PictureBoxSizeMode.CenterImage;
      m_calneraLogo.TabIndex = 0;
      m_calneraLogo.TabStop = false;
      //
      // m_canvasPanel
      //
      m_canvasPanel.Dock = DockStyle.Fill;
      m_canvasPanel.Location = new Point(0, 0);
      m_canvasPanel.Margin = new Padding(0);
      m_canvasPanel.Name = "m_canvasPanel";
      m_canvasPanel.Size = new Size(588, 438);
      m_canvasPanel.TabIndex = 1;
      //
      // m_framePanel
      //
      m_framePanel.Controls.Add(m_frameSlider);
      m_framePanel.Controls.Add(m_earlyButton);
      m_framePanel.Controls.Add(m_lateButton);
      m_framePanel.Dock = DockStyle.Fill;
      m_framePanel.Location = new Point(0, 438);
      m_framePanel.Margin = new Padding(0);
      m_framePanel.Name = "m_framePanel";
      m_framePanel.Size = new Size(588, 28);
      m_framePanel.TabIndex = 2;
      //
      // m_earlyButton
      //
      m_earlyButton.Dock = DockStyle.Left;
      m_earlyButton.FlatAppearance.BorderSize = 0;
      m_earlyButton.FlatStyle = FlatStyle.Flat;
      m_earlyButton.Image = Resources.early;
      m_earlyButton.Location = new Point(0, 0);
      m_earlyButton.Name = "m_earlyButton";
      m_earlyButton.Size = new Size(24, 28);
      m_earlyButton.TabIndex = 6;
      m_toolTip.SetToolTip(m_earlyButton, "Click to decrease the current time point.");
      m_earlyButton.UseVisualStyleBackColor = true;
      m_earlyButton.Click += m_earlyButton_Click;
      //
      // m_lateButton
      //
      m_lateButton.Dock = DockStyle.Right;
      m_lateButton.FlatAppearance.BorderSize = 0;
      m_lateButton.FlatStyle = FlatStyle.Flat;
      m_lateButton.Image = Resources.late;
      m_lateButton.Location = new Point(564, 0);
      m_lateButton.Name = "m_lateButton";
      m_lateButton.Size = new Size(24, 28);
      m_lateButton.TabIndex = 5;
      m_toolTip.SetToolTip(m_lateButton, "Click to increase the current time point.");
      m_lateButton.UseVisualStyleBackColor = true;
      m_lateButton.Click += m_lateButton_Click;
      //
      // m_planePanel
      //
      m_planePanel.Controls.Add(m_planeSlider);
      m_planePanel.Controls.Add(m_firstPlaneButton);
      m_planePanel.Controls.Add(m_lastPlaneButton);
      m_planePanel.Dock = DockStyle.Fill;
      m_planePanel.Location = new Point(588, 0);
      m_planePanel.Margin = new Padding(0);
      m_planePanel.Name = "m_planePanel";
      m_planePanel.Size = new Size(28, 438);
      m_planePanel.TabIndex = 3;
      //
      // m_firstPlaneButton
      //
      m_firstPlaneButton.Dock = DockStyle.Top;
      m_firstPlaneButton.FlatAppearance.BorderSize = 0;
      m_firstPlaneButton.FlatStyle = FlatStyle.Flat;
      m_firstPlaneButton.Image = Resources.planeFirst;
      m_firstPlaneButton.Location = new Point(0, 0);
      m_firstPlaneButton.Name = "m_firstPlaneButton";
      m_firstPlaneButton.Size = new Size(28, 24);
      m_firstPlaneButton.TabIndex = 7;
      m_toolTip.SetToolTip(m_firstPlaneButton, "Click to decrease the current plane.");
      m_firstPlaneButton.UseVisualStyleBackColor = true;
      m_firstPlaneButton.Click += m_firstPlaneButton_Click;
      //
      // m_lastPlaneButton
      //
      m_lastPlaneButton.Dock = DockStyle.Bottom;
      m_lastPlaneButton.FlatAppearance.BorderSize = 0;
      m_lastPlaneButton.FlatStyle = FlatStyle.Flat;
      m_lastPlaneButton.Image = Resources.planeLast;
      m_lastPlaneButton.Location = new Point(0, 414);
      m_lastPlaneButton.Name = "m_lastPlaneButton";
      m_lastPlaneButton.Size = new Size(28, 24);
      m_lastPlaneButton.TabIndex = 8;
      m_toolTip.SetToolTip(m_lastPlaneButton, "Click to increase the current plane.");
      m_lastPlaneButton.UseVisualStyleBackColor = true;
      m_lastPlaneButton.Click += m_lastPlaneButton_Click;
      //
      // m_frameSlider
      //
      m_frameSlider.Alignment = SliderControl.TrackAlignment.Centered;
      m_frameSlider.Dock = DockStyle.Fill;
      m_frameSlider.Font = new Font("Segoe UI", 9F);
      m_frameSlider.LeftValue = 0;
      m_frameSlider.Location = new Point(24, 0);
      m_frameSlider.Margin = new Padding(0, 3, 0, 3);
      m_frameSlider.Name = "m_frameSlider";
      m_frameSlider.RightValue = 10;
      m_frameSlider.ShowCurrentValueToolTip = true;
      m_frameSlider.Size = new Size(540, 28);
      m_frameSlider.TabIndex = 4;
      m_frameSlider.TickLargeFrequency = 0;
      m_frameSlider.TickStyle = TickStyle.TopLeft;
      m_toolTip.SetToolTip(m_frameSlider, "Move the slider to change the current time point.");
      m_frameSlider.TrackSize = 5;
      m_frameSlider.Value = 0;
      m_frameSlider.ValueStyle = SliderControl.ValueSliderStyle.Bar;
      m_frameSlider.ValueToLabelConversion = null;
      m_frameSlider.ValueChanging += FrameSliderValueChanged;
      m_frameSlider.ValueChanged += FrameSliderValueChanged;
      //
      // m_planeSlider
      //
      m_planeSlider.Alignment = SliderControl.TrackAlignment.Centered;
      m_planeSlider.Dock = DockStyle.Fill;
      m_planeSlider.Font = new Font("Segoe UI", 9F);
      m_planeSlider.LeftValue = 0;
      m_planeSlider.Location = new Point(0, 24);
      m_planeSlider.Margin = new Padding(3, 0, 3, 0);
      m_planeSlider.Name = "m_planeSlider";
      m_planeSlider.Orientation = Orientation.Vertical;
      m_planeSlider.RightValue = 10;
      m_planeSlider.ShowCurrentValueToolTip = true;
      m_planeSlider.Size = new Size(28, 390);
      m_planeSlider.TabIndex = 2;
      m_planeSlider.TickLargeFrequency = 0;
      m_planeSlider.TickStyle = TickStyle.TopLeft;
      m_toolTip.SetToolTip(m_planeSlider, "Move the slider to change the current plane.");
      m_planeSlider.TrackGradientStartColor = Color.DarkGray;
      m_planeSlider.TrackGradientStopColor = SystemColors.Control;
      m_planeSlider.TrackSize = 5;
      m_planeSlider.Value = 0;
      m_planeSlider.ValueStyle = SliderControl.ValueSliderStyle.Bar;
      m_planeSlider.ValueToLabelConversion = null;
      m_planeSlider.RangeChanged += PlaneSliderRangeChanged;
      m_planeSlider.ValueChanging += PlaneSliderValueChanged;
      m_planeSlider.ValueChanged += PlaneSliderValueChanged;
      //
      // DataTransformationPreviewControl
      //
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      Controls.Add(m_tableLayoutPanel);
      Controls.Add(m_previewToolStrip);
      Name = "DataTransformationPreviewControl";
      Size = new Size(616, 491);
      Resize += onResize;
      m_previewToolStrip.ResumeLayout(false);
      m_previewToolStrip.PerformLayout();
      m_previewQualityMenu.ResumeLayout(false);
      m_tableLayoutPanel.ResumeLayout(false);
      ((ISupportInitialize)m_calneraLogo).EndInit();
      m_framePanel.ResumeLayout(false);
      m_planePanel.ResumeLayout(false);
      ResumeLayout(false);
      PerformLayout();
    }
    #endregion
  }
}
