/*
 * Runs the place-objects tool by forwarding mouse work to one sub-tool chosen by the shared
 * DropObjectModel's Mode. The model is created once in the constructor and kept across
 * activations, so mode and tags carry over. Activation connects the viewer context, loads the
 * available tags, builds an options bar bound to the model, and listens for document tag changes.
 * Deactivation undoes these steps. Changing the mode replaces the sub-tool and its cursor. Finish
 * and Cancel from the bar reach only a polyline sub-tool.
 */
using System;
using calnera.browser;
using calnera.visionui.tools;
using calnera.objectstore;
using calnera.browser.commands;
using System.ComponentModel;
using BrowserControls;
using calnera.browser.util;
using System.Windows.Forms;
using System.Linq;
using System.Collections.Generic;
using calnera.objectstore.commands;
using calnera.objectstore.features;

namespace calnera.objectstoreui.tools
{
  internal class DropObjectTool : IMultiplexerToolInstance
  {
    private ViewerContext m_viewerContext;
    private Tool m_toolInstance;
    private DropObjectModel m_model;
    private DropObjectOptionsBar m_optionsbar;
    private AbstractMouseTool m_activeTool;

    public DropObjectTool()
    {
      m_model = new DropObjectModel();
      m_model.PropertyChanged += OnModelPropertyChanged;
      // This runs before any activation, so the first sub-tool gets a null viewer context and
      // UpdateCursor returns early.
      SetMode(m_model.Mode);
    }

    public void ActivateInstance(Tool tool)
    {
      this.m_toolInstance = tool;
      m_viewerContext = tool.getViewerContext();
      m_activeTool.SetViewerContext(tool.getViewerContext());
      // Tags are loaded before the bar is bound, so the Model assignment's first refresh already
      // offers them to the auto-completer.
      UpdateTags();

      m_optionsbar = new DropObjectOptionsBar();
      m_optionsbar.Dock = DockStyle.Fill;
      m_optionsbar.Model = m_model;
      m_optionsbar.ActionTriggered += OnActionTriggered;
      tool.OptionsBar.Container.Controls.Add(m_optionsbar);
      UpdateCursor();
      Document doc = m_viewerContext?.getDocument();
      if (doc != null)
      {
        doc.ObjectChanged += OnObjectChanged;
      }
    }
    public void DeactivateInstance(Tool tool)
    {
      // The document is read from m_viewerContext before that field is cleared below, so the
      // handler is removed from the same document it was added to.
      Document doc = m_viewerContext?.getDocument();
      if (doc != null)
      {
        doc.ObjectChanged -= OnObjectChanged;
      }
      tool.setToolCursor(tool.getDefaultToolCursor());
      m_toolInstance = null;
      // Detaching the model stops the discarded bar from refreshing on later model changes.
      m_optionsbar.Model = null;
      m_optionsbar = null;
      if (m_activeTool != null)
      {
        m_activeTool.SetViewerContext(null);
      }
      m_viewerContext = null;
    }

    private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "Mode")
      {
        SetMode(m_model.Mode);
      }
    }

    /// <summary>
    /// Each mode change builds a fresh sub-tool. An unlisted mode leaves no active sub-tool.
    /// </summary>
    private void SetMode(DropObjectMode mode)
    {
      AbstractMouseTool tool = null;
      switch (mode)
      {
        case DropObjectMode.Sphere:
          tool = new DropObjectToolSphere(m_model);
          break;
        case DropObjectMode.Marker:
          tool = new DropObjectToolMarker(m_model);
          break;
        case DropObjectMode.Region:
          tool = new DropObjectToolRegion(m_model);
          break;
        case DropObjectMode.Line3D:
          tool = new Line3DObjectTool(m_model);
          break;
      }

      // The old sub-tool is cut off from the viewer before it is replaced. The new one gets the
      // current context, which is null while the tool is inactive.
      if (m_activeTool != null)
      {
        this.m_activeTool.SetViewerContext(null);
      }

      m_activeTool = tool;

      if (m_activeTool != null)
      {
        this.m_activeTool.SetViewerContext(m_viewerContext);
      }

      UpdateCursor();
    }

    private void UpdateCursor()
    {
      if (m_toolInstance == null)
        return;

      // Only marker and sphere get their own cursors. Region and polyline keep the tool's default
      // cursor.
      System.Windows.Forms.Cursor cursor = m_toolInstance.getDefaultToolCursor();
      if (m_activeTool is DropObjectToolMarker)
      {
        cursor = CursorFactory.LoadCursor(Resources.marker_tool_cursor);
      }
      else if (m_activeTool is DropObjectToolSphere)
      {
        cursor = CursorFactory.LoadCursor(Resources.sphere_tool_cursor);
      }

      m_toolInstance.setToolCursor(cursor);
    }

    private void UpdateTags()
    {
      // Each early return leaves TagsAvailable as it was.
      if (m_viewerContext == null)
        return;

      StackViewModel stack = m_viewerContext.getStackViewModel();
      if (stack == null)
        return;

      bool isAnalysis = stack.ObjectSettings.UseAnalysis;
      // The tag store is picked by the stack's UseAnalysis flag, so the offered tags follow that
      // setting.
      var factory = DocumentObjectStore.GetStore(m_viewerContext.getDocument(), isAnalysis);
      if (factory == null)
        return;

      var image = stack.getScope();
      if (image == null)
        return;

      // The commands object is disposed once the tag names are read.
      using (var commands = factory.CreateCommands())
      {
        ScopeID scopeId = commands.GetScopeID(image);
        IEnumerable<string> tags = commands.GetTagsForScope(scopeId).Select(tag => tag.Name);
        m_model.TagsAvailable = tags.ToArray();
      }
    }

    private void OnObjectChanged(object sender, ObjectEventArgs e)
    {
      if (e.Modification == ObjectModification.TagsChanged)
      {
        UpdateTags();
      }
    }

    private void OnActionTriggered(object sender, DropObjectOptionsBar.Action action, object argument)
    {
      switch (action)
      {
        case DropObjectOptionsBar.Action.Cancel:
          // Both actions are ignored unless the active sub-tool is the polyline tool.
          if (m_activeTool is Line3DObjectTool)
          {
            (m_activeTool as Line3DObjectTool).Cancel();
          }
          break;

        case DropObjectOptionsBar.Action.Finish:
          if (m_activeTool is Line3DObjectTool)
          {
            (m_activeTool as Line3DObjectTool).CreateLine3D();
          }
          break;
      }
    }
  }
}
