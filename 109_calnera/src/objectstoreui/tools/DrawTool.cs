/*
 * Lets the user draw, erase and select mask shapes on segment objects in a viewer, passing mouse
 * work to one of seven sub-tools that all share a single DrawToolModel. Changes to that model
 * drive the class: OnModelPropertyChanged switches the sub-tool, reloads editable geometries,
 * attaches document listeners and refreshes the toolbar. ActivateInstance must run before editing,
 * since it binds the viewer context, subscribes to the draw-objects app service and builds the
 * options bar; DeactivateInstance undoes this. Finish hands dirty geometries to
 * SaveModifiedSegments, which turns them into an edit command, a multi-edit command, a create job
 * or a delete command, and then Restart resets the edit function. When a draw-objects app is
 * active, the simple-mode action set and immediate auto-apply are used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using calnera.ImageAbstraction;
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.jobs;
using calnera.browser.ui;
using calnera.deeplearning.sam;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.commands.jobs;
using calnera.objectstore.features;
using calnera.objectstore.figures;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.objectstoreui.preferences;
using calnera.shareui.tools.actions;
using calnera.visionui.tools;
using calnera.objectstore.styles;
using calnera.objectstore.styles.commands;
using calnera.visionui;
using Trace = System.Diagnostics.Trace;

namespace calnera.objectstoreui.tools {

  /// <summary>
  /// Implements IActionContext so the action lists built by DrawToolActions receive this instance,
  /// and IAdaptable so callers can reach either this tool or its model.
  /// </summary>
  public class DrawTool : IMultiplexerToolInstance, IActionContext, IAdaptable
  {
    private ViewerContext m_viewerContext;
    private calnera.browser.Tool m_toolInstance;
    /// <summary>
    /// The one model passed to every sub-tool in the constructor; its PropertyChanged events decide
    /// almost everything this class does.
    /// </summary>
    private DrawToolModel m_model;
    /// <summary>
    ///   Holds the currently active drawing tool.
    /// </summary>
    private AbstractDrawTool m_activeTool;
    /// <summary>
    /// One sub-tool per DrawToolMode, created once and kept; SetMode only repoints m_activeTool, so
    /// switching modes never builds new instances.
    /// </summary>
    private DrawToolBrush m_brushTool;
    private DrawToolErase m_eraseTool;
    private DrawToolEllipse m_ellipseTool;
    private DrawToolPolygon m_polygonTool;
    private DrawToolSelect m_selectTool;
    private DrawToolRectangle m_rectangleTool;
    private DrawToolSAM m_samTool;

    /// <summary>
    /// True while SaveModifiedSegments runs, so Document_OnObjectChanged ignores object change
    /// events raised during the save instead of restarting the edit.
    /// </summary>
    private bool m_isSaving;

    public DrawTool()
    {
      // Created first because each sub-tool constructor below takes it.
      m_model = new DrawToolModel();
      m_brushTool = new DrawToolBrush(m_model);
      m_eraseTool = new DrawToolErase(m_model);
      m_ellipseTool = new DrawToolEllipse(m_model);
      m_polygonTool = new DrawToolPolygon(m_model);
      m_selectTool = new DrawToolSelect(m_model);
      m_rectangleTool = new DrawToolRectangle(m_model);
      m_samTool = new DrawToolSAM(m_model);
      // Subscribed before SetMode so that a SAM fallback, which sets Mode to Brush inside SetMode,
      // re-enters SetMode through the Mode case.
      m_model.PropertyChanged += OnModelPropertyChanged;

      // Chooses the sub-tool for the initial mode; m_viewerContext is still null here, so the
      // sub-tool gets its viewer only in ActivateInstance.
      this.SetMode(m_model.Mode);
    }

    public void ActivateInstance(calnera.browser.Tool tool)
    {
      m_toolInstance = tool;
      m_viewerContext = tool.getViewerContext();

      // The preference is parsed as an HTML color; a string that cannot be parsed throws and is
      // ignored, leaving the current figure style unchanged.
      var customColors = ObjectPreferences.CustomSelectionColor;
      if (!string.IsNullOrEmpty(customColors))
      {
        try
        {
          var color = ColorTranslator.FromHtml(customColors);
          ObjectToolsFigureStyle.Current = new ObjectToolsFigureStyle(ShapeStyle.DefaultShapeColor, color);
        }
        catch (Exception) 
        { }
      }

      // Relies on the constructor having selected a sub-tool, and gives it the viewer context that
      // was null at that time.
      m_activeTool.SetViewerContext(tool.getViewerContext());

      // Lets a switch of the active draw-objects app cancel the current edit and load the new app.
      var appService = Browser.GetApplicationService<IDrawObjectsAppService>();
      if(appService != null)
      {
        appService.ActiveAppChanged += DrawAppService_ActiveAppChanged;
      }

      // This assignment raises ActiveDrawObjectsApp, which sets Function and AutoApply; on a fresh
      // activation OptionsBar is still null, so UpdateOptionsBar returns early and FillOptionsBar
      // builds the bar instead.
      m_model.ActiveDrawObjectsApp = m_viewerContext.GetDrawObjectsApp();

      FillOptionsBar(tool.OptionsBar);
      RefreshToolbarActionItems();
    }

    /// <summary>
    /// Built in FillOptionsBar and cleared in DeactivateInstance, so each method that uses it
    /// checks for null first.
    /// </summary>
    public ActionToolbarControl OptionsBar { get; internal set; }

    protected void FillOptionsBar(OptionsBar toolOptionsBar)
    {
      // Simple-mode actions when a draw-objects app is active, the full set otherwise;
      // UpdateOptionsBar, ShowContextMenu and HandleShortcuts make the same choice, so the
      // toolbar, the menu and the shortcuts always match.
      this.OptionsBar = ActionUiBuilder.CreateActionToolbar(
        m_model.HasActiveDrawObjectsApp ?
          DrawToolActions.GetSimpleModeActions(this) : DrawToolActions.GetActions(this),
        ActionEntries.Toolbar,
        false);
      this.OptionsBar.ContextHelpId = 10000;
      this.OptionsBar.Dock = DockStyle.Fill;
      toolOptionsBar.Container.Controls.Add(this.OptionsBar);
    }

    protected void UpdateOptionsBar()
    {
      if (this.OptionsBar == null)
      {
        return;
      }

      var actions =
        m_model.HasActiveDrawObjectsApp ?
          DrawToolActions.GetSimpleModeActions(this) : DrawToolActions.GetActions(this);
      ActionUiBuilder.UpdateActionToolbar(this.OptionsBar, actions, ActionEntries.Toolbar, !m_model.HasActiveDrawObjectsApp);
      // Aggregate starts from the first mode action and replaces it only with an action equal to
      // the current mode. With actions Brush, Erase, Polygon and current mode Erase the result is
      // Erase; with current mode SAM it stays Brush. The current mode is therefore kept when the
      // new set offers it.
      var oldMode = actions.Where(a => a is ToolModeAction<DrawToolMode>).Select(a => (a as ToolModeAction<DrawToolMode>).ToolMode)
        .Aggregate((result, m) => m == m_model.Mode ? m : result);
      // Triggers the Mode case in OnModelPropertyChanged, which selects the matching sub-tool.
      m_model.Mode = oldMode;
    }

    private void DrawAppService_ActiveAppChanged(object sender, DrawObjectsAppChangedEventArgs e)
    {
      // Cancels first so unsaved strokes for the previous app's class are dropped rather than
      // carried over to the new app.
      this.Cancel();
      m_model.ActiveDrawObjectsApp = e.DrawObjectsApp;
    }

    public void DeactivateInstance(Tool tool)
    {
      var appService = Browser.GetApplicationService<IDrawObjectsAppService>();
      if (appService != null)
      {
        appService.ActiveAppChanged -= DrawAppService_ActiveAppChanged;
      }

      // Raises ActiveDrawObjectsApp while OptionsBar still exists, so the toolbar switches back to
      // the full action set before it is cleared below.
      m_model.ActiveDrawObjectsApp = null;
      m_toolInstance = null;

      if (m_activeTool != null)
        m_activeTool.EditFinished();
      // Must run before m_viewerContext is cleared, because the Function case looks up the
      // document through it to manage its event handlers.
      m_model.Function = FunctionStyle.None;
      m_activeTool.SetViewerContext(null);

      m_viewerContext = null;

      this.OptionsBar = null;
    }

    /// <summary>
    /// Returns an empty string when there is no view, when the id is negative, or when the object
    /// is not a SegmentObject. As a side effect it refreshes UseAnalysisStore from the view
    /// settings.
    /// </summary>
    public string GetSegmentName(long objectId)
    {
      var sview = m_viewerContext?.getStackViewModel();
      if (sview == null)
      {
        return string.Empty;
      }

      if (objectId < 0)
      {
        return string.Empty;
      }

      m_model.UseAnalysisStore = sview.ObjectSettings.UseAnalysis;
      using (var cmd = m_viewerContext.getDocument().GetObjectStoreFactory(m_model.UseAnalysisStore).CreateCommands())
      {
        var obj = cmd.GetObject(objectId) as SegmentObject;
        if (obj != null)
        {
          return obj.Name;
        }
        return string.Empty;
      }
    }

    /// <summary>
    /// Returns the ids of objects in the current scope and working frame that carry all of the
    /// class's tags. Only Glimpse parts are loaded, because ids are all that is needed; the list is
    /// empty when there is no scope, no class or no tags.
    /// </summary>
    public List<long> GetObjectIdsForClass(IDrawObjectsClass objectsClass)
    {
      var objectIds = new List<long>();

      var image = m_viewerContext?.getStackViewModel()?.getScope();
      var tags = objectsClass?.Tags;
      if (image == null || tags == null)
      {
        return objectIds;
      }

      var parts = ObjectParts.Glimpse;
      using (var store =
        m_viewerContext.getDocument().GetObjectStoreFactory(m_model.UseAnalysisStore).CreateStore())
      {
        // T1 equal to T2 restricts the query to the single working frame.
        var objects = GetSegments(store, store.GetScopeID(image), null, tags, parts,
                                  new SelectionBounds
                                  {
                                    T1 = m_model.WorkingFrame,
                                    T2 = m_model.WorkingFrame
                                  });
        objectIds = objects.Select(o => o.Id).ToList();
        return objectIds;
      }
    }

    /// <summary>
    /// Single-id form used for EditSingle.
    /// </summary>
    private GeometryEditHelper CreateGeometryEditSupport(long editObjectId)
    {
      return CreateGeometryEditSupport(new List<long>() {editObjectId});
    }

    /// <summary>
    ///   Convert mask objects to region mask geometries of their connected components
    /// </summary>
    /// <param name="objectIds"></param>
    /// <returns></returns>
    public GeometryEditHelper CreateGeometryEditSupport(IEnumerable<long> objectIds)
    {
      // An empty helper is returned when there is no scope or no ids, so callers never receive
      // null.
      var geomHelper = new GeometryEditHelper();
      var image = m_viewerContext?.getStackViewModel()?.getScope();
      if (image == null || objectIds == null || !objectIds.Any())
      {
        return geomHelper;
      }

      // Geometric parts are needed here, unlike GetObjectIdsForClass, because the masks themselves
      // are read.
      var parts = ObjectParts.Glimpse | ObjectParts.Geometric;
      using (var store =
        m_viewerContext.getDocument().GetObjectStoreFactory(m_model.UseAnalysisStore).CreateStore())
      {
        var objects = GetSegments(store, store.GetScopeID(image), objectIds, null, parts,
          new SelectionBounds
          {
            T1 = m_model.WorkingFrame,
            T2 = m_model.WorkingFrame
          });

        foreach (var obj in objects)
        {
          foreach (var g in obj.Geometries)
          {
            // The plane is taken from the geometry's lower Z bound and used both as the helper key
            // and for the new geometry.
            int plane = g.Bounds.Z1;
            // Each mask is split into its connected components so that every separate region can
            // be edited on its own. A mask with two disjoint blobs on plane 3 becomes two
            // RegionMaskGeometry entries under (obj.Id, 3).
            var components = RegionMaskOperations.ExtractConnectedComponents(g.GetRegionMask(), ObjectPreferences.DrawToolUseFullConnectivity);
            foreach (var mask in components)
            {
              geomHelper.Add(obj.Id, plane, new RegionMaskGeometry(mask, plane));
            }
          }
        }
        return geomHelper;
      }
    }

    /// <summary>
    /// Builds the selection for all loads in this class: a null ids leaves the ids unfiltered, null
    /// tags leaves the tags unfiltered, and bounds may be null.
    /// </summary>
    public IEnumerable<ObjectInfo> GetSegments(IObjectStore store, ScopeID scopeId, IEnumerable<long> ids, IEnumerable<string> tags, ObjectParts parts, SelectionBounds bounds = null)
    {
      var selection = new Selection();
      selection.SetScope(scopeId);
      selection.SetParts(parts);
      if (ids != null)
      {
        selection.SetIdRange(ids);
      }
      selection.SetBounds(bounds);
      // AndTags requires every given tag to be present, not just any one of them.
      selection.TagMode = TagSelectionMode.AndTags;
      // Restricted to object type 30, the same value passed to UpdateObjectSettings after a create
      // job.
      selection.ObjectTypes = new int[] { 30 };
      if (tags != null)
      {
        selection.SetTags(tags.ToArray());
      }
      return ObjectStoreHelper.LoadObjects(store, selection);
    }

    private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case "ActiveDrawObjectsApp":
          {
            // With an app, all objects of the class are edited together and each stroke is applied
            // at once; without an app, the Shared function with manual apply is used.
            m_model.Function = m_model.HasActiveDrawObjectsApp ? FunctionStyle.EditMultiple : FunctionStyle.Shared;
            m_model.AutoApply = m_model.HasActiveDrawObjectsApp;
            UpdateOptionsBar();
            break;
          }
        case "Mode":
          {
            this.SetMode(m_model.Mode);
            break;
          }
        case "EditObjectIds":
        case "EditObjectId":
        case "Function":
          {
            var doc = m_viewerContext?.getDocument();
            var view = m_viewerContext?.getStackViewModel();
            if (view != null) m_model.UseAnalysisStore = view.ObjectSettings.UseAnalysis;
            if (doc != null)
            {
              // Handlers are removed first so they are never attached twice when this case runs
              // repeatedly.
              doc.ObjectChanged -= Document_OnObjectChanged;
              doc.ObjectTagChanged -= Document_ObjectTagChanged;
            }
            if (m_model.Function == FunctionStyle.EditSingle)
            {
              view?.getViewSelection().Clear();
              // Loads the edited object as connected components and stores its name for the
              // toolbar label.
              var helper = CreateGeometryEditSupport(m_model.EditObjectId);
              m_model.Geometries = helper;
              m_model.EditObjectName = GetSegmentName(m_model.EditObjectId);

              // A real object (non-negative id) with no geometry in the working frame leaves
              // nothing to edit, so the edit is cancelled; Restart sets Function again and
              // re-enters this case.
              if (m_model.EditObjectId >= 0 && m_model.Geometries.IsEmpty)
              {
                this.Cancel();
              }
            }
            else if (m_model.Function == FunctionStyle.EditMultiple)
            {
              view?.getViewSelection().Clear();
              var helper = CreateGeometryEditSupport(m_model.EditObjectIds);
              m_model.Geometries = helper;
            }
            // EditObjectIds is never null: the setter stores the null that the
            // "ActiveSimpleDrawClass" case can assign as an empty list.
            if (doc != null && m_model.EditObjectIds.Count > 0)
            {
              doc.ObjectChanged += Document_OnObjectChanged;
              doc.ObjectTagChanged += Document_ObjectTagChanged;
            }
            RefreshToolbarActionItems();
            break;
          }
        case "Geometries":
          {
            // The sub-tool redraws from the new geometries before the toolbar refreshes.
            m_activeTool?.Update();
            RefreshToolbarActionItems();
            break;
          }
        case "ActiveSimpleDrawClass":
        case "WorkingScopeId":
          {
            // A class or scope switch reloads the class's object ids; setting EditObjectIds raises
            // its own case, which reloads the geometries.
            m_model.EditObjectIds = m_model.ActiveSimpleDrawClass == null ? null : GetObjectIdsForClass(m_model.ActiveSimpleDrawClass);
            RefreshToolbarActionItems();
            break;
          }
        case "PlaneFigures":
        case "EditFigure":
        case "IsDirty":
        case "ClipboardFigure":
        case "ContactHandling":
          {
            RefreshToolbarActionItems();
            break;
          }
      }
    }

    private void Document_ObjectTagChanged(object sender, ObjectTagArgs e)
    {
      // Class membership is defined by tags, so tag changes matter only while a class is being
      // drawn.
      if (m_model?.ActiveSimpleDrawClass == null)
      {
        return;
      }
      bool eUseAnalysis = m_viewerContext?.getStackViewModel()?.ObjectSettings.UseAnalysis == true;
      // Restarts only when the change is in the store, analysis or not, that the view currently
      // shows.
      if (e.UseAnalysis == eUseAnalysis)
      {
        this.Restart();
      }
    }

    private void Document_OnObjectChanged(object sender, ObjectEventArgs e)
    {
      if (m_isSaving)
        return;

      // Restart reloads ids and geometries when an object being edited changed outside this tool.
      if (m_model.EditObjectIds.Count > 0 && e.ObjectIds.Where(x => m_model.EditObjectIds.Contains(x)).Any())
      {
        this.Restart();
      }
    }

    /// <summary>
    /// Focus the current mask plane and shape on given indices
    /// </summary>
    /// <param name="plane">Plane index.</param>
    /// <param name="shapeIdx">Shape index.</param>
    internal void JumpTo(int plane, int shapeIdx)
    {
      // The plane is changed only if it differs, then the figure is chosen by its index in
      // PlaneFigures.
      if (plane != m_model.WorkingPlane)
      {
        StackViewModelCommands.SetPlane(m_viewerContext, plane);
      }

      if (m_activeTool != null)
      {
        // A lifted comparison: a null PlaneFigures or an index at or past Count gives false. With
        // 3 figures, shapeIdx 3 selects nothing.
        if (shapeIdx < m_model.PlaneFigures?.Count)
        {
          var f = m_model.PlaneFigures.ElementAt(shapeIdx);
          if (f != m_model.EditFigure)
          {
            // Assigned only when it differs, so the current selection is not set again.
            m_activeTool.EditFigure = f;
          }
        }
      }
    }

    /// <summary>
    ///   Indicates whether a shape is selected to paste into.
    /// </summary>
    public bool IsShapeSelected
    {
      // Compared with true so that a missing sub-tool counts as no selection.
      get { return m_activeTool?.IsShapeSelected() == true; }
    }

    public bool HasPlaneFigures
    {
      get { return m_model.PlaneFigures.Count > 0; }
    }

    /// <summary>
    ///   Deletes the selected shape.
    /// </summary>
    public void DeleteSelectedShape()
    {
      if (m_activeTool != null)
        m_activeTool.DeleteSelectedFigure();
    }

    /// <summary>
    ///   Clears the current drawing plane.
    /// </summary>
    public void ClearPlane()
    {
      if (m_activeTool != null)
        m_activeTool.ClearPlane(m_model.WorkingPlane);
    }

    /// <summary>
    ///   Copies the selected figure.
    /// </summary>
    public void CopyFigure()
    {
      if (m_model.EditFigure == null)
        return;
      // Stores a new DrawToolFigure built from the selected one rather than the selected
      // reference; setting it also refreshes the toolbar through the ClipboardFigure case.
      m_model.ClipboardFigure = new DrawToolFigure(m_model.EditFigure);
    }

    /// <summary>
    ///   Indicates whether there is a figure in the clipboard which can be pasted in.
    /// </summary>
    /// <value><c>true</c> if this instance can paste figure; otherwise, <c>false</c>.</value>
    public bool CanPasteFigure
    {
      get { return m_model.ClipboardFigure != null; }
    }

    /// <summary>
    ///   Pastes a figure in the drawing window.
    /// </summary>
    public void PasteFigure()
    {
      if (m_model.ClipboardFigure == null)
        return;
      if (m_activeTool != null)
        m_activeTool.PasteFigure(m_model.ClipboardFigure);
    }

    public void ChangeBrushSize(double relative)
    {
              // The step is the given fraction of the current radius, at least 1, with the sign of
              // relative, and truncated to int. For radius 20 and 0.1 the radius becomes 22, for
              // radius 20 and -0.1 it becomes 18, for radius 5 and 0.1 it becomes 6, and for
              // radius 25 and 0.1 it becomes 27; a relative of 0 leaves it unchanged.
              m_model.BrushRadius += (int)(Math.Max(1, m_model.BrushRadius * Math.Abs(relative)) * Math.Sign(relative));
    }

    /// <summary>
    ///   Cancels the current editing operation.
    /// </summary>
    public void Cancel()
    {
      // Same as Restart, with no save step, so dirty geometry is not written.
      this.Restart();
    }

    public void Finish()
    {
      if (m_activeTool != null)
      {
        // The sub-tool is told to finish before the dirty ids are checked.
        m_activeTool.PrepareFinishEditing();
      }
      if (m_model.DirtyObjectIds.Any())
      {
        this.SaveModifiedSegments();
      }
      // Runs whether or not anything was saved, so each Finish ends the edit.
      Restart();
    }

    public void Restart()
    {
      if (m_activeTool != null)
        m_activeTool.EditFinished();

      // In EditMultiple the ids are reloaded explicitly, which raises EditObjectIds and reloads
      // the geometries even if Function did not change.
      m_model.Function = m_model.HasActiveDrawObjectsApp ? FunctionStyle.EditMultiple : FunctionStyle.Shared;

      if (m_model.Function == FunctionStyle.EditMultiple)
      {
        m_model.EditObjectIds = GetObjectIdsForClass(m_model.ActiveSimpleDrawClass);
      }
    }

    /// <summary>
    /// Runs when a CreateSegmentWithInterpolationJob finishes. It reloads the class's ids so the
    /// new object joins the multi-edit, selects the created objects and refreshes the view's object
    /// settings.
    /// </summary>
    private void createJobFinishedHandler(Job job)
    {
      StackViewModel view = m_viewerContext?.getStackViewModel();
      if (view == null)
      {
        return;
      }

      if (m_model.Function == FunctionStyle.EditMultiple)
      {
        m_model.EditObjectIds = GetObjectIdsForClass(m_model.ActiveSimpleDrawClass);
      }

      var cjob = job as CreateSegmentWithInterpolationJob;
      this.SelectObjects(cjob.CreatedObjectIds);

      //refresh ui
      view.UpdateObjectSettings(30);
    }

    /// <summary>
    /// Replaces the view's selection with the given ids; nothing happens without a view.
    /// </summary>
    protected void SelectObjects(params long[] objectIds)
    {
      var view = ViewerContext?.getStackViewModel();
      if (view == null)
      {
        return;
      }
      view.getViewSelection().SetRange(objectIds);
    }

    /// <summary>
    ///   Saves the modifications made last - re-calculates the features if necessary.
    /// </summary>
    private void SaveModifiedSegments()
    {
      if (m_model.DirtyObjectIds.Count == 0)
      {
        return;
      }

      var view = m_viewerContext?.getStackViewModel();
      if (view == null)
      {
        return;
      }
      var doc = view.getDocument();
      if (doc == null)
      {
        return;
      }

      // Set only after the early exits so that an unsaved edit never leaves the flag on.
      m_isSaving = true;

      // The view's tick, cast to int, gives the frame for the create job.
      int frame = (int)view.getTick();
      var image = view.getScope();
      bool hasActiveClass = m_model.ActiveSimpleDrawClass != null;

      // Used in command descriptions and names: the class name when a class is active, otherwise
      // "segment" or "multiple segments" by the count of edited ids.
      string objectTypeAndName = m_model.EditObjectIds.Count > 1 ? "multiple segments" : "segment";
      if (hasActiveClass)
      {
        objectTypeAndName = m_model.ActiveSimpleDrawClass.Name;
      }

      CombinedCommand combinedCommand = null;
      // The style rule update for the app's classes is passed to whichever command or job runs
      // below.
      IDrawObjectsApp app = m_viewerContext.GetDrawObjectsApp();
      if (app != null)
      {
        //initialize/update drawing classes
        StyleRule[] rules = app.Classes.Select(cl => cl.Style).ToArray();
        combinedCommand = UpdateRuleCommand.CreateUpdateRulesCommand(doc, rules, m_model.UseAnalysisStore);
      }

      // Only dirty ids are grouped; if none of them have entries, the flag is reset and nothing is
      // saved.
      var geometriesByObjectId = m_model.Geometries.GetGeometriesByObjectId(m_model.DirtyObjectIds);
      if (geometriesByObjectId.Count == 0)
      {
        m_isSaving = false;
        return;
      }

      var removeIds = new HashSet<long>();
      var toEdit = new HashSet<long>();
      var newGeometries = new List<Geometry>();

      foreach (var kvp in geometriesByObjectId)
      {
        long objectId = kvp.Key;
        var geometries = kvp.Value;

        // Geometries under NewObjectId belong to no object yet and are collected as new shapes.
        if (objectId == DrawToolModel.NewObjectId)
        {
          newGeometries.AddRange(geometries);
          continue;
        }
        // A dirty object with no geometry left was erased completely and is queued for removal;
        // otherwise it counts as edited.
        if (!geometries.Any())
        {
          removeIds.Add(objectId);
        }
        else
        {
          toEdit.Add(objectId);
        }
      }

      // In EditSingle new strokes are merged into the edited object. The map is re-read over
      // EditObjectIds rather than the dirty ids, and the object is taken out of removeIds. If
      // object 7 was fully erased and a new shape drawn, toEdit is {7}, removeIds is empty and the
      // shape becomes object 7.
      if (m_model.Function == FunctionStyle.EditSingle && newGeometries.Count > 0)
      {
        //we want to edit a certain object but draw something new
        //=> add everything to the edited one
        toEdit.Add(m_model.EditObjectId);

        geometriesByObjectId = m_model.Geometries.GetGeometriesByObjectId(m_model.EditObjectIds);
        if (geometriesByObjectId.TryGetValue(m_model.EditObjectId, out var editedGeometries))
        {
          editedGeometries.AddRange(newGeometries);
        }
        newGeometries.Clear();
        removeIds.Remove(m_model.EditObjectId);
      }

      // When nothing was edited but objects were erased and new shapes drawn, the first erased
      // object receives the shapes. With removeIds {4, 9} and one new geometry, 4 moves to toEdit
      // with that geometry, 9 stays in removeIds, and the multi-edit branch runs with ids 4 and 9.
      if (toEdit.Count == 0 && removeIds.Count > 0 && newGeometries.Count > 0)
      {
        //we have something to add
        //BUT the user deleted the segment the dnew geometries belong to
        //=> add the new geometries to something call it edited
        long id = removeIds.First();
        toEdit.Add(id);

        if (geometriesByObjectId.TryGetValue(id, out var changedGeometries))
        {
          changedGeometries.AddRange(newGeometries);
        }
        newGeometries.Clear();
        removeIds.Remove(id);
      }

      // The branches are tried in order: single edit, multi-edit, create, delete; only one runs.
      if (m_model.Function == FunctionStyle.EditSingle && toEdit.Count == 1 && removeIds.Count == 0)
      {
        //a single geometry edited
        //=> edit it & undo and tags

        var editedGeometries = geometriesByObjectId.Where(m => toEdit.Contains(m.Key));

        var allGeometries = editedGeometries.SelectMany(m => m.Value).Concat(newGeometries).ToArray();

        var cmd = new EditSegmentCommand(doc, m_model.EditObjectId, allGeometries);

        cmd.UseAnalysisStore = m_model.UseAnalysisStore;
        // PreventInterpolation chooses sharp outlines; otherwise self-intersections are prevented.
        cmd.Preprocessing = m_model.PreventInterpolation ?
          GeometryPreprocessingMode.SharpOutlines :
          GeometryPreprocessingMode.PreventSelfIntersections;
        cmd.FillInclusionsDuringInterpolation = m_model.PreventHoles;
        cmd.Tag = KnownObjectTags.Edited;
        cmd.SameColorForAddedObjects = false;
        cmd.Description = "Edit " + objectTypeAndName;
        cmd.StyleRuleCmd = combinedCommand;
        doc.executeCommand(cmd);
      }
      else if (toEdit.Count >= 1)
      {
        //more geometries edited
        //they canNOT be merged together to a single selection
        //=> edit them (multiple) & undo

        var editedGeometries = geometriesByObjectId.Where(m => toEdit.Contains(m.Key));
        var changedGeometries = editedGeometries.SelectMany(m => m.Value).Concat(newGeometries);

        // Removed ids are passed together with the edited ones, while only edited and new
        // geometries are supplied.
        var cmd = new EditMultipleSegmentsCommand(doc, toEdit.Concat(removeIds).ToArray(),
          changedGeometries.ToArray());
        cmd.UseAnalysisStore = m_model.UseAnalysisStore;
        cmd.Tag = KnownObjectTags.Edited;
        cmd.Description = "Edit " + objectTypeAndName;
        cmd.CustomName = "Drawn " + objectTypeAndName; //edit command will adjust customname
        cmd.StyleRuleCmd = combinedCommand;
        doc.executeCommand(cmd);
        // Selects both the modified and the newly added objects after the command runs.
        this.SelectObjects(cmd.ModifiedObjects.Concat(cmd.AddedObjects).ToArray());
      }
      else if (newGeometries.Count > 0)
      {
        //completely new (possibly multiple from various draw modes) object
        //=> add a new one using the backend

        bool hasMultiplePlanes = m_model.Geometries.PlaneCount > 1;

        // The class's tags are added to the Manual tag, so the new object matches the AND tag
        // query in GetObjectIdsForClass when createJobFinishedHandler reloads the ids.
        var filterTags = new List<string>() { KnownObjectTags.Manual };


        if (hasActiveClass && m_model.ActiveSimpleDrawClass.Tags != null)
        {
          filterTags.AddRange(m_model.ActiveSimpleDrawClass.Tags);
        }

        var job = new CreateSegmentWithInterpolationJob(doc, newGeometries, m_model.PreventHoles, image, frame)
        {
          FilterTags = filterTags.ToArray(),
          SegmentName = "Drawn " + objectTypeAndName,
          SegmentTypeDescription = objectTypeAndName,
          SegmentColor = 0,
          StyleRuleCmd = combinedCommand,
          UseAnalysisStore = m_model.UseAnalysisStore,
        };
        // The job is only scheduled here; selecting the created objects happens in
        // createJobFinishedHandler.
        job.JobFinished += createJobFinishedHandler;

        Browser.JobManager.schedule(job, (hasMultiplePlanes ? JobSchedulingFlags.UseGlobalExclusion : JobSchedulingFlags.None));
      }
      else if (removeIds.Any())
      {
        var cmd = new DeleteObjectsCommand(doc);
        cmd.UseAnalysisStore = m_model.UseAnalysisStore;
        cmd.Description = "Delete " + objectTypeAndName;
        cmd.SetObjectIds(removeIds);
        doc.executeCommand(cmd);
      }

      
      m_isSaving = false;
    }


    /// <summary>
    /// Cursor specified by current tool.
    /// </summary>
    private Cursor DefaultCursor
    {
      // Null before activation and after deactivation, since m_toolInstance is null then.
      get { return m_toolInstance?.getDefaultToolCursor(); }
    }

    /// <summary>
    ///    Initialize the mouse handler structures for a given DrawMode.
    /// </summary>
    private void SetMode(DrawToolMode mode)
    {
      // A mode not listed below leaves newTool null, so the active tool becomes null.
      AbstractDrawTool newTool = null;
      switch (mode)
      {
        case DrawToolMode.Brush:
          newTool = m_brushTool;
          break;
        case DrawToolMode.Erase:
          newTool = m_eraseTool;
          break;
        case DrawToolMode.Ellipse:
          newTool = m_ellipseTool;
          break;
        case DrawToolMode.Polygon:
          newTool = m_polygonTool;
          break;
        case DrawToolMode.Select:
          newTool = m_selectTool;
          break;
        case DrawToolMode.Rect:
          newTool = m_rectangleTool;
          break;
        case DrawToolMode.SAM:
          // Without any SAM model the mode is reset to Brush, which re-enters SetMode through the
          // Mode case; the return leaves the current sub-tool untouched here.
          if (SAMModelAvailable())
          {
            newTool = m_samTool;
          }
          else
          {
            m_model.Mode = DrawToolMode.Brush;
            return;
          }
          break;
      }

      if (m_activeTool != null)
      {
        // The old sub-tool finishes, loses its viewer and events, and the default cursor is
        // restored before the switch.
        m_activeTool.PrepareFinishEditing();
        m_activeTool.SetViewerContext(null);
        m_activeTool.CursorChanged -= OnActiveToolCursorChanged;
        m_activeTool.ActionTriggerEvent -= ActiveTool_ActionTriggerEvent;

        if (m_toolInstance != null)
        {
          m_toolInstance.setToolCursor(DefaultCursor);
        }
      }

      m_activeTool = newTool;
      if (m_activeTool != null)
      {
        // The new sub-tool gets the current viewer context, which is null before ActivateInstance.
        m_activeTool.SetViewerContext(m_viewerContext);
        m_activeTool.CursorChanged += OnActiveToolCursorChanged;
        m_activeTool.ActionTriggerEvent += ActiveTool_ActionTriggerEvent;

        if (m_toolInstance != null)
        {
          m_toolInstance.setToolCursor(m_activeTool.ToolCursor);
        }
      }

      this.RefreshToolbarActionItems();
    }

    /// <summary>
    /// Both model types are always probed; a resolve failure throws and is traced. Either model is
    /// enough, and only when both are missing is an error shown and false returned.
    /// </summary>
    bool SAMModelAvailable()
    {
      bool available = false;
      try
      {
        SamUtil.ResolveEncoderModelPath(SamModelType.VitH);
        available = true;
      }
      catch (Exception)
      {
        Trace.WriteLine($"SAM model {SamModelType.VitH} not found");
      }

      bool fallbackAvailable = false;
      try
      {
        SamUtil.ResolveEncoderModelPath(SamModelType.VIT_B);
        fallbackAvailable = true;
      }
      catch (Exception)
      {
        Trace.WriteLine($"SAM model {SamModelType.VIT_B} not found");
      }

      if (!available && !fallbackAvailable)
      {
        MessageBox.Show($"Required models missing at '{SamUtil.ModelDirectory}'.\r\nPlease reinstall {Browser.Product.GetApplicationName()}.\r\nFalling back to draw mode.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return false;
      }
      return true;
    }

    private void ActiveTool_ActionTriggerEvent(AbstractDrawTool sender, AbstractDrawTool.ActionTrigger trigger, object args)
    {
      switch (trigger)
      {
        case AbstractDrawTool.ActionTrigger.ContextMenu:
          ShowContextMenu((Point)args);
          break;
        case AbstractDrawTool.ActionTrigger.HandleShortcuts:
          if (args is KeyEventArgs e)
          {
            HandleShortcuts(e.KeyCode, e.Modifiers);
          }
          break;
        case AbstractDrawTool.ActionTrigger.PlaneFigureUpdated:
          // With AutoApply every completed figure update is saved at once through Finish.
          if (m_model.AutoApply)
          {
            // no need to show brush, since result is immediately applied
            m_model.BrushVisible = false;

            //auto apply change
            this.Finish();
          }
          break;
      }
    }

    private void OnActiveToolCursorChanged(AbstractDrawTool sender, CursorChangedEventArgs e)
    {
      if (m_toolInstance == null)
        return;
      var cursor = e.NewCursor;
      // A sub-tool that reports no cursor falls back to the default tool cursor.
      if (cursor == null)
      {
        cursor = DefaultCursor;
      }
      m_toolInstance.setToolCursor(cursor);
    }

    private void RefreshToolbarActionItems()
    {
      BrowserUI.RunUI(() =>
      {
        if (this.OptionsBar == null)
          return;
        this.OptionsBar.RefreshItems();
        // The label depends on the state: Edit "name": in EditSingle; Draw "class": with an app
        // and a class; the app name with a colon with an app but no class; New: otherwise.
        if (m_model.Function == FunctionStyle.EditSingle)
        {
          var editTargetText = m_model.EditObjectName;
          this.OptionsBar.EditTargetText = editTargetText != null ? $"Edit \"{editTargetText}\":" : "Edit:";
        }
        else
        {
          if (m_model.HasActiveDrawObjectsApp)
          {
            var drawObjectsClass = m_model.ActiveSimpleDrawClass?.Name;
            OptionsBar.EditTargetText = drawObjectsClass != null ? $"Draw \"{drawObjectsClass}\":" : m_model.ActiveDrawObjectsApp?.Name + ":";
          }
          else 
          {
            OptionsBar.EditTargetText = "New:";
          }
        }
      });
    }

    protected void ShowContextMenu(Point location)
    {
      // Prevents a second menu while one is open; the flag is reset in Menu_Closed.
      if (m_model.ContextMenuShown)
        return;
      if (m_viewerContext == null)
        return;
      Viewer viewer = BrowserUI.ViewerManager.getViewer(m_viewerContext);
      if (viewer == null)
        return;
      Control ctrl = viewer.getMouseControl();
      if (ctrl == null)
        return;
      ContextMenuStrip menu = ActionUiBuilder.CreateMenu(
        m_model.HasActiveDrawObjectsApp ? DrawToolActions.GetSimpleModeActions(this) : DrawToolActions.GetActions(this),
        ActionEntries.ContextMenu);
      if (menu != null)
      {
        menu.KeyUp += Menu_KeyUp;
        menu.Closed += Menu_Closed;
        menu.Show(ctrl, location);
        m_model.ContextMenuShown = true;
      }
    }

    private void Menu_Closed(object sender, ToolStripDropDownClosedEventArgs e)
    {
      m_model.ContextMenuShown = false;
    }

    private void Menu_KeyUp(object sender, KeyEventArgs e)
    {
      // Shortcuts pressed while the menu is open are run as actions, and the menu then closes.
      e.Handled = HandleShortcuts(e.KeyCode, e.Modifiers);
      e.SuppressKeyPress = true;
      if (sender is ContextMenuStrip menu)
      {
        menu.Close();
      }
    }

    private void HideMenu()
    {
      if (!m_model.ContextMenuShown)
        return;
      // Closes an open context menu by sending Escape; it does nothing when none is shown.
      SendKeys.Send("{ESC}");
    }

    protected bool HandleShortcuts(Keys keyCode, Keys modifiers)
    {
      return ActionUiBuilder.HandleShortcuts(m_model.HasActiveDrawObjectsApp ? DrawToolActions.GetSimpleModeActions(this) : DrawToolActions.GetActions(this), keyCode, modifiers);
    }

    /// <summary>
    /// The token records the calling member's name through CallerMemberName.
    /// </summary>
    public IActionToken BeginEdit([CallerMemberName] string actionName = "")
    {
      return new BasicActionToken(actionName);
    }

    public void ConfirmEdit(IActionToken actionToken)
    {
      // After an action completes, the toolbar items refresh to show the new state.
      this.RefreshToolbarActionItems();
    }

    public void CancelEdit(IActionToken actionToken)
    {
    }

    #region IAdaptable

    /// <summary>
    /// Returns this tool when it is a T, the model when DrawToolModel is asked for, and null
    /// otherwise.
    /// </summary>
    T IAdaptable.GetAdapter<T>()
    {
      if (this is T)
      {
        return this as T;
      }

      if (typeof(T) == typeof(DrawToolModel))
      {
        return m_model as T;
      }

      return null;
    }

    #endregion

    #region IActionContext

    public ViewerContext ViewerContext
    {
      get { return m_viewerContext; }
    }

    public DrawToolModel Model
    {
      get { return m_model; }
    }



    #endregion


  }
}
