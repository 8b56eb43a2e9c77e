// ReSharper disable once RedundantUsingDirective
using System;
using System.Collections.Generic;
using System.ComponentModel;
// ReSharper disable once RedundantUsingDirective
using System.Linq;
// ReSharper disable once RedundantUsingDirective
using System.Windows;
using System.Windows.Forms;
using calnera.browser.commands;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.visionui.tools;

namespace calnera.browser.MachineLearningPalette.tool
{
  /// <summary>
  /// Switches between a brush and an erase sub-tool that share one DrawToolModel. It hands the
  /// viewer context, options-bar actions and cursor changes to whichever sub-tool is active, and
  /// loads object geometries into the model when editing starts.
  /// </summary>
  internal class DrawToolML : IMultiplexerToolInstance
  {
    /// <summary>
    /// Set in ActivateInstance and cleared in DeactivateInstance; both geometry loaders return
    /// early while it is null.
    /// </summary>
    private ViewerContext m_viewerContext;
    private Tool m_toolInstance;

    private readonly DrawToolModel m_model;
    private DrawToolOptionsBar m_optionsbar;
    /// <summary>
    /// Chosen by SetMode; only this sub-tool holds the viewer context and has its CursorChanged
    /// subscribed.
    /// </summary>
    private AbstractDrawTool m_activeTool;

    private readonly DrawToolBrush m_brushTool;
    private readonly DrawToolErase m_eraseTool;

    public DrawToolML()
    {
      m_model = new DrawToolModel();
      m_brushTool = new DrawToolBrush(m_model);
      m_eraseTool = new DrawToolErase(m_model);

      // Subscribing before SetMode means any later Mode change on the model is routed back into
      // SetMode.
      m_model.PropertyChanged += OnModelPropertyChanged;
      // Picks the initial sub-tool so ActivateInstance has a sub-tool to call; the viewer context
      // is still null here, so that sub-tool gets no context yet.
      SetMode(m_model.Mode);
    }

    #region IMultiplexerToolInstance Members

    public void ActivateInstance(Tool tool)
    {
      m_toolInstance = tool;
      m_viewerContext = tool.getViewerContext();
      // Uses the sub-tool chosen by the constructor's SetMode call.
      m_activeTool.SetViewerContext(tool.getViewerContext());

      m_optionsbar = new DrawToolOptionsBar { Dock = DockStyle.Fill, Model = m_model };
      m_optionsbar.ActionTriggered += OnActionTriggered;

      if (tool.OptionsBar != null)
        tool.OptionsBar.Container.Controls.Add(m_optionsbar);

      // Each activation resets to the brush; the previous sub-tool is prepared to finish editing,
      // and the brush receives the context that was just set.
      SetMode(DrawToolMode.Brush);
    }

    /// <summary>
    /// The options bar is unsubscribed and disposed first so no action arrives mid-teardown;
    /// EditFinished runs before Function is reset, and the change handler ignores Function values
    /// other than Edit.
    /// </summary>
    public void DeactivateInstance(Tool tool)
    {
      if (m_optionsbar != null)
      {
        m_optionsbar.ActionTriggered -= OnActionTriggered;
        m_optionsbar.Model = null;
        m_optionsbar.Dispose();
        m_optionsbar = null;
      }

      m_toolInstance = null;

      if (m_activeTool != null)
        m_activeTool.EditFinished();

      m_model.Function = FunctionStyle.None;
      m_activeTool.SetViewerContext(null);
      m_viewerContext = null;
    }

    /// <summary>
    /// Rebuilds ObjectGeometries and OldObjectGeometries for the given ids. It keeps only objects
    /// whose T1 equals WorkingFrame and geometries whose Z1 equals WorkingPlane, and it splits each
    /// mask into connected components. For example, one mask with two separate blobs becomes two
    /// RegionMaskGeometry entries under that id.
    /// </summary>
    public void LoadGeometriesFromObjects(List<long> objectId)
    {
      if (objectId == null)
        return;
      var viewmodel = m_viewerContext?.getStackViewModel();

      if (viewmodel == null)
        return;

      viewmodel.getViewSelection().Clear();

      m_model.ObjectGeometries.Clear();
      m_model.OldObjectGeometries.Clear();

      // The store follows the viewer's UseAnalysis setting, and the choice is recorded in the
      // model for later use.
      m_model.UseAnalysisStore = viewmodel.ObjectSettings.UseAnalysis;

      using (var store = DocumentObjectStore.GetStore(m_viewerContext.getDocument(), m_model.UseAnalysisStore)
        .CreateCommands())
      {
        foreach (var id in objectId)
        {
          var obj = store.GetObject(id);
          if (obj == null)
            continue;
          if (obj.Bounds.T1 != m_model.WorkingFrame)
            continue;
          var geometries = store.GetGeometry(id);

          // ToList snapshots the geometries before they are iterated.
          foreach (var geometry in geometries.ToList())
          {
            var geoplane = geometry.Bounds.Z1;
            if (geoplane != m_model.WorkingPlane)
              continue;

            {
              ICollection<Geometry> newGeometries = new List<Geometry>();
              foreach (var regionMask in RegionMaskOperations.ExtractConnectedComponents(geometry.GetRegionMask(), true))
              {
                newGeometries.Add(new RegionMaskGeometry(regionMask, geoplane));
              }

              // Both dictionaries receive the same collection, keyed by id cast to int; a second
              // matching geometry of the same object replaces the first.
              m_model.ObjectGeometries[(int) id] = newGeometries;
              m_model.OldObjectGeometries[(int)id] = newGeometries;
            }
          }
        }
      }
    }
    
    /// <summary>
    /// Same frame and plane filtering and component splitting as LoadGeometriesFromObjects, but it
    /// fills only OtherClassesGeometries and keeps no old copy.
    /// </summary>
    public void LoadGeometriesFromObjectsOtherClasses(List<long> objectId)
    {
      if (objectId == null)
        return;
      var viewmodel = m_viewerContext?.getStackViewModel();

      if (viewmodel == null)
        return;

      viewmodel.getViewSelection().Clear();

      m_model.OtherClassesGeometries.Clear();

      m_model.UseAnalysisStore = viewmodel.ObjectSettings.UseAnalysis;

      using (var store = DocumentObjectStore.GetStore(m_viewerContext.getDocument(), m_model.UseAnalysisStore)
               .CreateCommands())
      {
        foreach (var id in objectId)
        {
          var obj = store.GetObject(id);
          if (obj == null)
            continue;
          if (obj.Bounds.T1 != m_model.WorkingFrame)
            continue;
          var geometries = store.GetGeometry(id);

          foreach (var geometry in geometries.ToList())
          {
            var geoplane = geometry.Bounds.Z1;
            if (geoplane != m_model.WorkingPlane)
              continue;

            {
              ICollection<Geometry> newGeometries = new List<Geometry>();
              foreach (var regionMask in RegionMaskOperations.ExtractConnectedComponents(geometry.GetRegionMask(), true))
              {
                newGeometries.Add(new RegionMaskGeometry(regionMask, geoplane));
              }

              m_model.OtherClassesGeometries[(int) id] = newGeometries;
            }
          }
        }
      }
    }

    #endregion

    #region Event Handler

    private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case "Mode":
          SetMode(m_model.Mode);
          break;

        // A new edit object or a switch to Edit reloads other-class geometries first, then the
        // edited ones, then lets the active sub-tool refresh from the model.
        case "EditObjectId":
        case "Function":
          if (m_model.Function == FunctionStyle.Edit)
          {
            LoadGeometriesFromObjectsOtherClasses(m_model.OtherClassesObjectId);
            LoadGeometriesFromObjects(m_model.EditObjectId);
            if (m_activeTool != null)
              m_activeTool.Update();
          }
          break;
      }
    }
    

    private void OnActionTriggered(object sender, DrawToolOptionsBar.Action action, object argument)
    {
      switch (action)
      {
        case DrawToolOptionsBar.Action.Cancel:

          // The edit is finished before Function leaves Edit.
          if (m_activeTool != null)
            m_activeTool.EditFinished();

          m_model.Function = FunctionStyle.None;
          break;

        case DrawToolOptionsBar.Action.Copy:
          if (m_model.EditFigure == null)
            return;
          // The clipboard holds a new DrawToolFigure built from the current edit figure; Paste
          // later hands it to the active sub-tool.
          m_model.ClipboardFigure = new DrawToolFigure(m_model.EditFigure);
          break;

        case DrawToolOptionsBar.Action.Paste:
          if (m_model.ClipboardFigure == null)
            return;
          m_activeTool?.PasteFigure(m_model.ClipboardFigure);
          break;

        case DrawToolOptionsBar.Action.Clear:
          m_activeTool?.ClearPlane();
          break;

        case DrawToolOptionsBar.Action.Delete:
          m_activeTool?.DeleteSelectedFigure();
          break;

        case DrawToolOptionsBar.Action.Jump:
          var jaa = (DrawToolOptionsBar.JumpActionAgument) argument;
          // The plane is changed through the viewer only when it differs from the working plane.
          if (jaa.Plane != m_model.WorkingPlane)
          {
            StackViewModelCommands.SetPlane(m_viewerContext, jaa.Plane);
          }

          if (m_activeTool != null)
            if (jaa.ShapeIdx < m_model.PlaneFigures?.Count)
            {
              var newEditFigure = m_model.PlaneFigures.ElementAt(jaa.ShapeIdx);
              if (newEditFigure == m_model.EditFigure)
                break;
              m_activeTool.EditFigure = newEditFigure;
            }
          break;
      }
    }

    #endregion Event Handler

    /// <summary>
    /// Null when no tool instance is active.
    /// </summary>
    private Cursor DefaultCursor => m_toolInstance?.getDefaultToolCursor();

    /// <summary>
    /// Modes other than Brush or Erase leave no active sub-tool. The old sub-tool is prepared to
    /// finish, detached from the viewer and cursor event, and the cursor is reset before the new
    /// one is attached.
    /// </summary>
    private void SetMode(DrawToolMode mode)
    {
      AbstractDrawTool activeTool = null;
      switch (mode)
      {
        case DrawToolMode.Brush:
          activeTool = m_brushTool;
          break;

        case DrawToolMode.Erase:
          activeTool = m_eraseTool;
          break;
      }

      if (m_activeTool != null)
      {
        m_activeTool.PrepareFinishEditing();
        m_activeTool.SetViewerContext(null);
        m_activeTool.CursorChanged -= OnActiveToolCursorChanged;
        
        if (m_toolInstance != null) 
          m_toolInstance.setToolCursor(DefaultCursor);
      }

      m_activeTool = activeTool;
      m_model.Mode = mode;

      if (m_activeTool != null)
      {
        m_activeTool.SetViewerContext(m_viewerContext);
        m_activeTool.CursorChanged += OnActiveToolCursorChanged;
      }
    }

    private void OnActiveToolCursorChanged(AbstractDrawTool sender, CursorChangedEventArgs e)
    {
      if (m_toolInstance == null)
        return;

      var newCursor = e.NewCursor;
      // A null cursor from the sub-tool falls back to the tool's default; the cursor is set only
      // when it actually changes.
      if (newCursor == null)
        newCursor = DefaultCursor;

      if (m_toolInstance.getToolCursor() != newCursor)
        m_toolInstance.setToolCursor(newCursor);
    }
  }
}
