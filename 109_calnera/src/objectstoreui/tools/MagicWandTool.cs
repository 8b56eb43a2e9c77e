/*
 * Implements a magic-wand tool that turns a click into a segmented object. On each mouse move it
 * centres a square outline on the cursor and schedules a background preview job for the current
 * plane, then draws the returned mask. A left click schedules an object creation job over a range
 * of planes, and OnJobFinished wraps the result in a create or edit command and runs it on the
 * document. Holding Ctrl switches to add mode, which merges later results into the object created
 * last. The tool's state lives in m_currentId, m_currentRegionMask and m_lastCommand.
 * ActivateInstance must run before any handler, and DeactivateInstance unhooks them.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.drawing;
using calnera.browser.interop;
using calnera.browser.jobs;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using calnera.objectstore.figures;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.visionui;
using calnera.visionui.tools;
using calnera.objectstoreui.tools;
using calnera.ImageAbstraction;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ViewerContext = calnera.browser.ViewerContext;

namespace calnera.objectstoreui.tools
{
  /// <summary>
  /// Tool instance that is bound to one viewer context from ActivateInstance until
  /// DeactivateInstance.
  /// </summary>
  internal class MagicWandTool : IViewerContextListener, IMultiplexerToolInstance
  {
    private Tool m_tool;

    private StackViewModel m_viewModel;
    private IImage5D m_scope;

    /// <summary>
    /// Last mouse position in viewer coordinates. It stays at (-1, -1) until the first mouse move,
    /// and both the click and the job windows read it.
    /// </summary>
    private Point m_currentLocation = new Point(-1, -1);
    /// <summary>
    /// Dashed square that follows the cursor; its size sets the image area sent to the preview and
    /// creation jobs.
    /// </summary>
    private SelectionFigure m_roi = new SelectionFigure();
    /// <summary>
    /// Mask drawn in the feedback layer; it is hidden until a preview job returns a geometry.
    /// </summary>
    private RegionMaskFigure m_preview = new RegionMaskFigure(RegionMask.Empty);
    private Layer m_feedbackLayer;

    private ViewerContextAdapter m_viewerContextAdapter = new ViewerContextAdapter();
    private Cursor m_addCursor = calnera.browser.util.CursorFactory.LoadCursor(Resources.marker_tool_cursor);

    /*
     * 0 - Default
     * 1 - Add
     */
    private int toolMode = 0;
    /// <summary>
    /// Copy of toolMode taken in run() when a job is scheduled, so releasing Ctrl while the job
    /// runs does not change how its result is applied.
    /// </summary>
    private int selectedToolMode = 0;

    private MagicWandOptions m_options;

    /// <summary>
    /// Id of the object made by the last successful create command; 0 means none, and OnKeyDown
    /// then refuses add mode.
    /// </summary>
    private long m_currentId;
    /// <summary>
    /// 3D mask of that object, built in BuildCreateSegmentCommand and grown in
    /// BuildAddToSegmentCommand.
    /// </summary>
    private RegionMask3D m_currentRegionMask;

    /// <summary>
    /// Last command this tool executed; an Alt-click undoes it when it is still on top of the undo
    /// stack.
    /// </summary>
    private AbstractObjectCommand m_lastCommand = null;

    public void ActivateInstance(Tool tool)
    {
      m_tool = tool;

      // The view model, scope and feedback layer are read first because InitROI and
      // UpdatePreviewTransform use them.
      ViewerContext viewerContext = tool.getViewerContext();

      m_viewModel = viewerContext.getStackViewModel();
      m_scope = m_viewModel.getScope();

      // The layer may be null; each later use checks for null first.
      m_feedbackLayer = BrowserUI.ViewerManager.getLayeredPane(viewerContext)?.getFeedbackLayer();


      InitROI();

      // preview:
      UpdatePreviewTransform();

      InitOptionsBar(tool);

      viewerContext.MouseDown += OnMouseDown;
      viewerContext.MouseUp += OnMouseUp;
      viewerContext.MouseMove += OnMouseMove;
      viewerContext.MouseWheel += OnMouseWheel;
      viewerContext.MouseLeave += OnMouseLeave;
      viewerContext.MouseEnter += OnMouseEnter;

      viewerContext.KeyUp += OnKeyUp;
      viewerContext.KeyDown += OnKeyDown;

      // Passes this instance as the listener, so ViewerContextModified receives document, scope,
      // viewport and pixel size changes.
      m_viewerContextAdapter.Start(viewerContext, this);

      m_viewModel.getDocument().CommandStackChanged += MagicWandTool_CommandStackChanged;
    }

    /// <summary>
    /// A redo count above zero means an undo has just happened; if the last command was this tool's
    /// create or edit, the tool forgets that object so add mode cannot target it.
    /// </summary>
    private void MagicWandTool_CommandStackChanged(object sender, CommandStackEventArgs e)
    {
      // Workaround:
      // After we undo/redo a command, 
      // we cannot Undo/Redo/Undo again in the same tool.
      // In this command, we discard the internal state of the tool.

      if (m_viewModel?.getDocument() == null) return;

      ICommandStack commandStack = m_viewModel?.getDocument()?.getCommandStack();
      if (commandStack == null) return;

      // Despite the name, this holds the number of available redos.
      int undoStackCount = commandStack.getNumberOfRedos();

      if (undoStackCount > 0)
      {
        if (m_lastCommand is EditSegmentCommand ||
            m_lastCommand is CreateSegmentCommand)
        {
          // command has been undone. Delete internal state
          m_lastCommand = null;
          m_currentId = 0;
        }
      }
    }
    public void DeactivateInstance(Tool tool)
    {
      // Preview jobs are cancelled here, and ResetState cancels creation jobs, so no job result
      // arrives for a half-torn-down tool.
      Browser.JobManager.cancelFamily(PreviewCreationJob.Family);

      ResetState();

      m_viewerContextAdapter.Stop();

      ViewerContext viewerContext = tool.getViewerContext();
      if (viewerContext != null)
      {
        viewerContext.MouseDown -= OnMouseDown;
        viewerContext.MouseUp -= OnMouseUp;
        viewerContext.MouseMove -= OnMouseMove;
        viewerContext.MouseWheel -= OnMouseWheel;
        viewerContext.MouseLeave -= OnMouseLeave;
        viewerContext.MouseEnter -= OnMouseEnter;
        viewerContext.KeyUp -= OnKeyUp;
        viewerContext.KeyDown -= OnKeyDown;

        Document document = m_viewModel.getDocument();

        if (document != null) document.CommandStackChanged -= MagicWandTool_CommandStackChanged;


        // order is important !
        IToolAware toolAwareViewModel = viewerContext.getViewModel() as IToolAware;
        if (toolAwareViewModel != null)
        {
          toolAwareViewModel.DeactivateTool(m_tool);
        }
      }

      // With m_tool null, a creation job that finishes late returns early in OnJobFinished.
      m_tool = null;

      m_feedbackLayer = null;

      m_lastCommand = null;
      m_currentId = 0;
    }

    /// <summary>
    /// The options control is created once and reused across activations, but its tolerance is
    /// reset to 10 each time.
    /// </summary>
    void InitOptionsBar(Tool tool)
    {
      if (m_options == null)
      {
        m_options = new MagicWandOptions();
      }

      tool.OptionsBar.Container.Controls.Add(m_options);
      m_options.Tolerance = 10;
    }

    /// <summary>
    /// Makes the outline a square whose side is half the smaller viewer dimension, anchored at its
    /// current location; for an 800x600 viewer the side is 300.
    /// </summary>
    void InitROI()
    {
      Rectangle currentView = m_tool.getViewerContext().getViewerBounds();
      int size = Math.Min(currentView.Width, currentView.Height) / 2;

      Point xPos = new Point(size + m_roi.Location.X, size + m_roi.Location.Y);

      m_roi.Fill = false;
      m_roi.Outline = true;
      m_roi.setBounds(m_roi.Location, xPos);
      m_roi.LineStyle = System.Drawing.Drawing2D.DashStyle.DashDot;
    }

    /// <summary>
    /// The feedback is hidden while the middle button is held and shown again when it is released.
    /// </summary>
    void OnMouseDown(object sender, MouseEventArgs args)
    {
      if (args.Button == MouseButtons.Middle)
      {
        HideMouseFeedback();
      }
    }

    void OnMouseUp(object sender, MouseEventArgs args)
    {
      if (args.Button == MouseButtons.Middle)
      {
        ShowMouseFeedback();
      }
      else if (args.Button == MouseButtons.Left)
      {
        Rectangle scopeBounds = m_scope.Bounds.Bounds2D;

        m_feedbackLayer?.update();

        // Converts the cursor to scope coordinates; a click outside the image does nothing.
        Point currentLocationOnScope = m_viewModel.TransformViewerLocation(m_currentLocation).Bounds.Location;

        if (!scopeBounds.Contains(currentLocationOnScope))
        {
          return;
        }

        // Alt-click first undoes the previous result if it is still the top undo entry, so the new
        // run replaces it. Otherwise the tool just forgets it.
        if ((Control.ModifierKeys & Keys.Alt) == Keys.Alt)
        {
          if (m_lastCommand != null)
          {
            ICommandStack commandStack = m_viewModel.getDocument().getCommandStack();

            if (commandStack.getUndoCommand(0) == m_lastCommand)
            {
              commandStack.undo(1);
            }
            else
            {
              m_lastCommand = null;
            }
          }
        }

        run();
      }
    }

    /// <summary>
    /// Any key release with no modifier held returns the tool to default mode.
    /// </summary>
    void OnKeyUp(object sender, KeyEventArgs e)
    {
      if (Control.ModifierKeys == Keys.None)
      {
        toolMode = 0;
        m_tool.setToolCursor(m_tool.getDefaultToolCursor());
      }
    }

    /// <summary>
    /// Add mode needs an object made by this tool, and Ctrl held on its own; Ctrl+Shift does not
    /// count.
    /// </summary>
    void OnKeyDown(object sender, KeyEventArgs e)
    {
      if (m_currentId == 0)
      {
        return;
      }

      Keys flags = Control.ModifierKeys;

      if (flags == Keys.Control)
      {
        if (toolMode != 1)
        {
          toolMode = 1;
          m_tool.setToolCursor(m_addCursor);
        }
      }
    }

    void OnMouseMove(object sender, MouseEventArgs args)
    {
      m_currentLocation = args.Location;

      // Top-left corner that centres the outline on the cursor.
      Point position = new Point(m_currentLocation.X - m_roi.Bounds.Width / 2, m_currentLocation.Y - m_roi.Bounds.Height / 2);
      m_feedbackLayer?.update();

      int deltaX = Math.Abs(m_roi.Location.X - position.X);
      int deltaY = Math.Abs(m_roi.Location.Y - position.Y);

      // Moves under 2 pixels on both axes schedule no new preview; for example, going from
      // (100,100) to (101,101) is skipped.
      if (deltaX < 2 && deltaY < 2)
      {
        return;
      }

      m_roi.Location = position;

      // A modifier of 2 halves the zoom factor, so below zoom 1 the preview is computed at half
      // the resolution used for a click.
      ViewModelInfo result = CreateViewModelInfo(2);

      if (result == null)
      {
        m_preview.Visible = false;

        return;
      }

      // The preview covers only the current plane, whatever setPlaneLimits picked.
      result.Is3D = false;
      result.FirstPlane = result.Plane;
      result.LastPlane = result.Plane;

      PreviewCreationJob previewCreationJob = new PreviewCreationJob(m_viewModel.getScope(), result);
      previewCreationJob.JobFinished += OnPreviewFinished;
      previewCreationJob.Name = "Magic Wand Preview";

      // The pending preview is cancelled, so only the latest cursor position is computed.
      Browser.JobManager.cancelFamily(PreviewCreationJob.Family);
      Browser.JobManager.schedule(previewCreationJob);
    }

    /// <summary>
    /// Copies zoom, view offset and scope origin into the preview transform, so a mask in scope
    /// coordinates is drawn over the right pixels.
    /// </summary>
    private void UpdatePreviewTransform()
    {
      IImage5D scope = m_viewModel.getScope();

      if (scope == null)
      {
        return;
      }

      Rectangle scopeBounds = scope.Bounds.Bounds2D;

      // preview:
      Transform previewTransform = new Transform();

      previewTransform.ZoomX = m_viewModel.ZoomFactorX;
      previewTransform.ZoomY = m_viewModel.ZoomFactorY;
      previewTransform.ViewX = m_viewModel.getViewOffset().X;
      previewTransform.ViewY = m_viewModel.getViewOffset().Y;
      previewTransform.ScopeX = scopeBounds.X;
      previewTransform.ScopeY = scopeBounds.Y;
      m_preview.Transform = previewTransform;
    }

    private void OnMouseWheel(object sender, MouseEventArgs args)
    {
      if ((Control.ModifierKeys & Keys.Alt) == Keys.Alt)
      {
        // One notch of 120 changes the tolerance by 1; integer division turns smaller deltas, such
        // as 60, into 0.
        int abs = args.Delta / 120;

        m_options.Tolerance += abs;
      }
    }

    private void OnMouseLeave(object sender, EventArgs args)
    {
      HideMouseFeedback();
    }

    private void OnMouseEnter(object sender, EventArgs args)
    {
      ShowMouseFeedback();
    }

    private void HideMouseFeedback()
    {
      if (m_feedbackLayer == null) return;

      m_feedbackLayer.remove(m_roi);
      m_feedbackLayer.remove(m_preview);
      m_feedbackLayer.update();
    }

    private void ShowMouseFeedback()
    {
      if (m_feedbackLayer == null) return;

      m_feedbackLayer.add(m_roi);
      // The old preview mask stays hidden until the next preview result arrives.
      m_preview.Visible = false;
      m_feedbackLayer.add(m_preview);
      m_feedbackLayer.update();
    }
    /// <summary>
    /// Runs the full-resolution creation job (modifier 1) for the click, showing the wait cursor
    /// until OnJobFinished and replacing any creation job still pending.
    /// </summary>
    void run()
    {
      if (m_viewModel == null) return;

      ViewModelInfo result = CreateViewModelInfo(1);

      if (result == null) return;

      selectedToolMode = toolMode;

      m_tool.setToolCursor(Cursors.WaitCursor);

      ObjectCreationJob obj = new ObjectCreationJob(m_viewModel.getScope(), result, m_viewModel.getDocument());
      obj.JobFinished += OnJobFinished;
      obj.Name = "Magic Wand Thresholding";

      Browser.JobManager.cancelFamily(ObjectCreationJob.Family);
      Browser.JobManager.schedule(obj);
    }

    /// <summary>
    /// Builds the job parameters. The window is the outline's area in scope pixels. If the
    /// effective zoom is below 1, the window, the scope and the click point are scaled down to that
    /// zoom. The window is then clipped to the scope, and null is returned if the click point lies
    /// outside it.
    /// </summary>
    ViewModelInfo CreateViewModelInfo(int zoomModifier)
    {
      ViewModelInfo result = new ViewModelInfo();

      Rectangle currentView = m_viewModel.getViewBounds();
      Rectangle scopeView = m_scope.Bounds.Bounds2D;
      Point currentLocationOnScope = m_viewModel.TransformViewerLocation(m_currentLocation).Bounds.Location;
      double zoomFactor = m_viewModel.getZoomFactor() / zoomModifier;


      currentView = cropCurrentViewToBoundingBox(currentView);

      if (zoomFactor < 1)
      {
        currentView = fitViewToZoom(zoomFactor, currentView);
        scopeView = fitViewToZoom(zoomFactor, scopeView);
        currentLocationOnScope = fitLocationToZoom(zoomFactor, currentLocationOnScope);
      }

      currentView = cropCurrentViewToImage(currentView, scopeView);

      if (!currentView.Contains(currentLocationOnScope))
      {
        return null;
      }

      // Only a pixel-size ratio below 1 makes the two factors differ; for ratio 0.5 and zoom 0.4,
      // X gets 0.8 and Y gets 0.2.
      double aspectRatioXY = m_scope.PixelSize.X / m_scope.PixelSize.Y;

      double zoomFactorX = aspectRatioXY > 1 ? zoomFactor : zoomFactor / aspectRatioXY;
      double zoomFactorY = aspectRatioXY < 1 ? zoomFactor * aspectRatioXY : zoomFactor;

      SortedSet<uint> activeVisibleChannels = new SortedSet<uint>(m_viewModel.getVisibleChannels());
      Dictionary<uint, float> channelMinimums = new Dictionary<uint, float>(activeVisibleChannels.Count);

      // The tolerance is a percentage of the largest RangeMax among visible channels; for a
      // maximum of 4095 and tolerance 10 the threshold is 409.5. Every channel minimum is 0.
      double channelFeaturesMax = 0;
      foreach (int channel in activeVisibleChannels)
      {
        channelMinimums.Add((uint)channel, 0.0f);
        double channelMax = m_scope.GetChannelSettings(channel).RangeMax;
        if (channelMax > channelFeaturesMax) channelFeaturesMax = channelMax;
      }

      result.Minimums = channelMinimums;
      result.CurrentView = currentView;
      result.Document = m_tool.getViewerContext().getDocument();
      result.Frame = (int)m_viewModel.getTick();
      result.Location = currentLocationOnScope;
      result.Plane = (int)m_viewModel.getPlane();
      result.ScopeView = scopeView;
      result.ToleranceThreshold = channelFeaturesMax * m_options.Tolerance / 100;
      result.ZoomFactorX = zoomFactorX;
      result.ZoomFactorY = zoomFactorY;
      // Clicks work in 3D by default; OnMouseMove overrides this for previews.
      result.Is3D = true;
      result.UseHoles = m_options.UseHoles.Checked;
      result.ThresholdLimits = m_options.GetSelectedToleranceLimit();
      result.Zoom = zoomFactor;

      setPlaneLimits(result);

      return result;
    }

    /// <summary>
    /// Replaces the view with the outline's size in scope pixels, rounded half up and centred on
    /// the cursor; a 300-pixel outline at zoom 2 gives a 150-pixel window.
    /// </summary>
    private Rectangle cropCurrentViewToBoundingBox(Rectangle currentView)
    {
      double rWidth = m_roi.Size.Width / m_viewModel.ZoomFactorX;
      double rHeight = m_roi.Size.Height / m_viewModel.ZoomFactorY;

      int adjustedWdith = (int)(rWidth + 0.5);
      int adjustedHeight = (int)(rHeight + 0.5);

      currentView.Width = adjustedWdith;
      currentView.Height = adjustedHeight;

      Point location = TransformROIPosition();

      currentView.X = location.X;
      currentView.Y = location.Y;

      return currentView;
    }
    /// <summary>
    /// Scales the size and origin with the per-axis factors, rounding half up. fitLocationToZoom
    /// below truncates instead.
    /// </summary>
    private Rectangle fitViewToZoom(double zoom, Rectangle view)
    {
      double aspectRatioXY = m_scope.PixelSize.X / m_scope.PixelSize.Y;

      double zoomFactorX = aspectRatioXY > 1 ? zoom : zoom / aspectRatioXY;
      double zoomFactorY = aspectRatioXY < 1 ? zoom * aspectRatioXY : zoom;

      view.Width = (int)(view.Width * zoomFactorX + 0.5);
      view.Height = (int)(view.Height * zoomFactorY + 0.5);
      view.X = (int)(view.X * zoomFactorX + 0.5);
      view.Y = (int)(view.Y * zoomFactorY + 0.5);

      return view;
    }

    private Point fitLocationToZoom(double zoom, Point location)
    {
      double aspectRatioXY = m_scope.PixelSize.X / m_scope.PixelSize.Y;

      double zoomFactorX = aspectRatioXY > 1 ? zoom : zoom / aspectRatioXY;
      double zoomFactorY = aspectRatioXY < 1 ? zoom * aspectRatioXY : zoom;

      location.X = (int)(location.X * zoomFactorX);
      location.Y = (int)(location.Y * zoomFactorY);

      return location;
    }

    /// <summary>
    /// Clips the window to the scope. A left overhang shrinks the width; for example, X -20 and
    /// width 150 against scope X 0 gives X 0 and width 130. The right and bottom edges are then
    /// pulled in to the scope's far edges.
    /// </summary>
    private Rectangle cropCurrentViewToImage(Rectangle currentView, Rectangle scopeView)
    {
      if (currentView.X < scopeView.X)
      {
        currentView.Width += currentView.X - scopeView.X;
        currentView.X = scopeView.X;
      }

      if (currentView.Y < scopeView.Y)
      {
        currentView.Height += currentView.Y - scopeView.Y;
        currentView.Y = scopeView.Y;
      }

      int currentWidth = currentView.Width + currentView.X;
      int currentHeight = currentView.Height + currentView.Y;

      int scopeWidth = scopeView.X + scopeView.Width;
      int scopeHeight = scopeView.Y + scopeView.Height;

      if (currentWidth > scopeWidth)
      {
        currentView.Width = scopeWidth - currentView.X;
      }

      if (currentHeight > scopeHeight)
      {
        currentView.Height = scopeHeight - currentView.Y;
      }

      return currentView;
    }

    /// <summary>
    /// If the outline covers the whole image in X and Y, every plane is used. Otherwise the plane
    /// count equals the outline's larger side in scope pixels, capped by image size and depth, and
    /// is centred on the current plane and clamped. For a 150-pixel side, depth 200 and plane 10,
    /// planes 0 to 85 are used.
    /// </summary>
    private void setPlaneLimits(ViewModelInfo result)
    {

      Rectangle currentROIOnScope = m_viewModel.TransformViewerRectangle(m_roi.Bounds).Bounds;

      if (m_scope.Bounds.SizeX <= currentROIOnScope.Size.Width && m_scope.Bounds.SizeY <= currentROIOnScope.Size.Height)
      {
        result.FirstPlane = 0;
        result.LastPlane = m_scope.Bounds.SizeZ - 1;
        return;
      }


      long stackChangeX = Math.Min(m_scope.Bounds.SizeX, currentROIOnScope.Size.Width);
      long stackChangeY = Math.Min(m_scope.Bounds.SizeY, currentROIOnScope.Size.Height);
      long stackChange = Math.Min(m_scope.Bounds.SizeZ, Math.Max(stackChangeX, stackChangeY));

      result.FirstPlane = (int)(result.Plane - stackChange / 2);
      result.LastPlane = (int)(result.Plane + stackChange / 2);

      if (result.FirstPlane < 0)
      {
        result.FirstPlane = 0;
      }

      if (result.LastPlane >= m_scope.Bounds.SizeZ)
      {
        result.LastPlane = m_scope.Bounds.SizeZ - 1;
      }

      return;
    }

    private void OnPreviewFinished(Job job)
    {
      if (job.Result != JobResult.OK)
      {
        return;
      }

      PreviewCreationJob myJob = (PreviewCreationJob)job;

      // Only the first geometry of the preview is shown.
      Geometry geometry = myJob.getPolylineList()?.FirstOrDefault();

      if (geometry == null) return;

      UpdatePreview(geometry.GetRegionMask());
    }

    private void UpdatePreview(RegionMask regionMask)
    {
      if (m_feedbackLayer == null) return;
      // A result is dropped if the preview is no longer in the layer, for example after the cursor
      // has left.
      if (!m_feedbackLayer.Contains(m_preview)) return;

      m_preview.RegionMask = regionMask;
      m_preview.Visible = true;
      UpdatePreviewTransform();
      m_preview.update();
      m_feedbackLayer.update();
    }

    private void OnJobFinished(Job job)
    {
      if (m_tool == null) return; // message might happen after we Deactivate our Tool.

      m_tool.setToolCursor(m_tool.getDefaultToolCursor());

      if (job.Result != JobResult.OK) return;

      ObjectCreationJob objectCreationJob = (ObjectCreationJob)job;
      List<Geometry> polylines = objectCreationJob.getPolylineList();

      AbstractObjectCommand command = null;

      // Default mode always creates a new object. Add mode edits the current object only if the
      // new mask intersects it and a last command exists; otherwise the result is discarded.
      switch (selectedToolMode)
      {
        case 0:
          command = BuildCreateSegmentCommand(polylines);
          break;
        case 1:
          if (RegionMaskOperations3D.Intersect(m_currentRegionMask, new RegionMask3D(polylines)) && m_lastCommand != null)
          {
            command = BuildAddToSegmentCommand(polylines);
          }
          else
          {
            return;
          }
          break;
        default:
          return;
      }

      command.PutIntoHistory = true;
      command.UseAnalysisStore = m_viewModel.ObjectSettings.UseAnalysis;
      bool successfullyExecutedCommand = m_viewModel.getDocument().executeCommand(command);

      // On success the command is remembered for Alt-click undo and its object is selected. Only a
      // create command changes m_currentId, so add mode keeps extending the same object.
      if (successfullyExecutedCommand)
      {
        m_lastCommand = command;
        CreateSegmentCommand createCommand = command as CreateSegmentCommand;
        if (createCommand != null)
        {
          m_viewModel.getViewSelection().Set(createCommand.CreatedObjectId);
          m_currentId = createCommand.CreatedObjectId;
        }

        EditSegmentCommand editCommand = command as EditSegmentCommand;
        if (editCommand != null)
        {
          m_viewModel.getViewSelection().Set(editCommand.ObjectId);
        }

        m_viewModel.UpdateObjectSettings(30);
      }
    }

    /// <summary>
    /// Stores the new mask for later add-mode merges. The tags are the primary settings' tags plus
    /// Manual and "Magic Wand", with no duplicates.
    /// </summary>
    private CreateSegmentCommand BuildCreateSegmentCommand(List<Geometry> polylines)
    {
      m_currentRegionMask = new RegionMask3D(polylines);
      int frame = (int)m_viewModel.getTick();

      CreateSegmentCommand cmdCSP = new CreateSegmentCommand(m_viewModel.getDocument(), polylines, frame);

      bool useAnalysis = m_viewModel.ObjectSettings.UseAnalysis;
      ScopeID scopeID = m_viewModel.getDocument().GetObjectStoreFactory(useAnalysis).GetScopeID(m_viewModel.getScope());
      cmdCSP.SetScope(scopeID);
      cmdCSP.Name = "Magic Wand Segment";
      List<String> tags = new List<string>();
      if (m_viewModel.ObjectSettings.Primary?.Tags != null)
      {
        tags.AddRange(m_viewModel.ObjectSettings.Primary.Tags);
      }
      if (!tags.Contains(KnownObjectTags.Manual))
      {
        tags.Add(KnownObjectTags.Manual);
      }
      if (!tags.Contains("Magic Wand"))
      {
        tags.Add("Magic Wand");
      }
      cmdCSP.FilterTags = tags.ToArray();
      return cmdCSP;
    }

    /// <summary>
    /// Calls Union for each geometry, passing the current mask, the geometry's 2D mask and its
    /// first Z. The edit then replaces the object's geometry with one built from
    /// m_currentRegionMask.
    /// </summary>
    private EditSegmentCommand BuildAddToSegmentCommand(List<Geometry> polylines)
    {
      foreach (Geometry geometry in polylines)
      {
        RegionMaskOperations3D.Union(m_currentRegionMask, geometry.GetRegionMask(), geometry.Bounds.Z1);
      }
      return new EditSegmentCommand(m_viewModel.getDocument(), m_currentId, m_currentRegionMask.CreateGeometry());
    }

    /// <summary>
    /// A new document or scope forgets the current object and clears the feedback. Viewport or
    /// pixel-size changes only resize the outline and re-sync the preview transform.
    /// </summary>
    public void ViewerContextModified(ViewerContext source, ViewerContextChange change)
    {
      switch (change)
      {
        case ViewerContextChange.Document:
        case ViewerContextChange.Scope:
          m_scope = m_viewModel.getScope();
          ResetState();
          m_lastCommand = null;
          m_currentId = 0;
          break;
        case ViewerContextChange.ViewPort:
        case ViewerContextChange.PixelSize:
          InitROI();
          UpdatePreviewTransform();
          m_feedbackLayer?.update();
          break;
      }
    }

    /// <summary>
    /// Cancels creation jobs, moves the outline to the origin and empties the preview. Only the
    /// outline is removed from the layer.
    /// </summary>
    private void ResetState()
    {
      Browser.JobManager.cancelFamily(ObjectCreationJob.Family);

      m_roi.Location = new Point(0, 0);
      m_preview.RegionMask = new RegionMask(default(Bounds2D), new Scanline[0]);

      if (m_feedbackLayer != null)
      {
        m_feedbackLayer.remove(m_roi);
        m_feedbackLayer.update();
      }
    }

    /// <summary>
    /// Top-left corner, in scope coordinates, of a rectangle the outline's size centred on the
    /// cursor.
    /// </summary>
    private Point TransformROIPosition()
    {
      Point currentZoomedLocation = m_viewModel.TransformViewerLocation(m_currentLocation).Bounds.Location;
      Rectangle currentZoomedROI = m_viewModel.TransformViewerRectangle(m_roi.Bounds).Bounds;

      return new Point(currentZoomedLocation.X - currentZoomedROI.Size.Width / 2,
          currentZoomedLocation.Y - currentZoomedROI.Size.Height / 2);
    }
  }

  /// <summary>
  /// WandTool multiplexer class that creates a WandTool.
  /// </summary>
  class MagicWandToolInfo : ToolMultiplexer<MagicWandTool>
  {
    /// <summary>
    /// Registration data for the tool: its id, label, toolbar path and sort key.
    /// </summary>
    public MagicWandToolInfo()
    {
      id = "calnera.objectstoreui.tools.magicwand";
      label = "Magic Wand";
      toolbarPath = "Tools:Objects";
      sortLabel = "040_MagicWandTool";
      image = new BrowserControls.MultiresolutionImage(Resources.magic_tool_icon_svg, new[]
      {
        Resources.magic_tool_icon_16,
        Resources.magic_tool_icon_24,
        Resources.magic_tool_icon_32,
        Resources.magic_tool_icon_48
      });
      toolDefaultCursor = calnera.browser.util.CursorFactory.LoadCursor(Resources.magic_tool_cursor);
    }
  }
}
