/*
 * Places a marker object where a single left click is released. A press arms the tool and the
 * matching release creates the marker through a command; mouse movement is ignored.
 */
using System.Drawing;
using System.Windows.Forms;
using calnera.browser;
using calnera.visionui.tools;
using BrowserControls;
using calnera.objectstore;
using calnera.browser.commands;
using calnera.objectstore.commands;
using calnera.objectstore.features;

namespace calnera.objectstoreui.tools
{
  class DropObjectToolMarker : AbstractDropTool
  {
    enum MarkerToolMode
    {
      None,
      MouseDown
    }
    private MarkerToolMode m_mode;

    public DropObjectToolMarker(DropObjectModel model) 
      : base(model)
    {
    }

    protected override void OnMouseDown(object sender, MouseEventArgs e)
    {
      // Clicks == 1 ignores the second press of a double-click. Pressing again while armed changes
      // nothing.
      if (m_mode == MarkerToolMode.None && e.Button == MouseButtons.Left && e.Clicks == 1)
      {
        m_mode = MarkerToolMode.MouseDown;
      }
    }

    protected override void OnMouseMove(object sender, MouseEventArgs e)
    {
    }

    protected override void OnMouseUp(object sender, MouseEventArgs e)
    {
      // A release of another button leaves the tool armed until a left release.
      if (m_mode == MarkerToolMode.MouseDown && e.Button == MouseButtons.Left)
      {
        this.CreateMarker(Transformation.AlignToPixelCenter(e.Location));
        m_mode = MarkerToolMode.None;
      }
    }

    private void CreateMarker(Point p)
    {
      if (this.m_viewerContext == null)
        return;

      StackViewModel stack = this.m_viewerContext.getStackViewModel();
      if (stack == null)
        return;

      // An invalid location means the click did not map into the image, so no marker is made.
      var loc = stack.TransformViewerLocation(p);
      if (loc.IsInvalid)
        return;

      int x, y, z, t;
      x = loc.Bounds.X;
      y = loc.Bounds.Y;
      z = (int)loc.Plane;
      // Plane and tick are truncated to whole numbers to give the z and t coordinates.
      t = (int)loc.Tick;

      bool useAnal = stack.ObjectSettings.UseAnalysis;
      // The scope and the command use the same UseAnalysis flag, so the marker goes to the store
      // whose scope it names.
      ScopeID scopeId = m_viewerContext.getDocument().GetObjectStoreFactory(useAnal).GetScopeID(stack.getScope());
      CreateMarkerCommand cmd = new CreateMarkerCommand(m_viewerContext.getDocument(), x, y, z, t);
      cmd.SetScope(scopeId);
      cmd.FilterTags = getFilterTags();
      cmd.UseAnalysisStore = useAnal;
      if (Browser.ExecuteCommand(cmd))
      {
        long objectID = cmd.CreatedObjectId;
        // The created object is only reported when the command succeeds.
        this.OnObjectCreated(objectID, 10);
      }
    }
  }
}
