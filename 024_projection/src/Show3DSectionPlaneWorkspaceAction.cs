/*
 * Menu action under View/Channel that replaces the current window's workspace with a two-by-one
 * viewer grid. It places the eve viewer at (0,0) and the projection viewer at (1,0), shows the
 * clipping palette, and switches the projection viewer to sectional mode with auto update.
 */
using calnera.browser.ui;
using calnera.browser;
using System;
using System.Drawing;

namespace projection
{
    internal class Show3DSectionPlaneWorkspaceAction : UIContributionInfo
    {
        public Show3DSectionPlaneWorkspaceAction()
        {
            id = "projectionmodule.3dsectionalplane";
            label = "View as 3D Sectional Plane";
            menubarPath = "View/Channel";
        }

        public override void Run(ViewerContext context, object userData)
        {
            IBrowserWindow window = calnera.BrowserUI.WindowManager.GetBrowserWindow(context);

            Workspace workspace = new Workspace();
            workspace.UseViewerSetup = true;
            workspace.UsePaletteSetup = false;
            
            var viewerSetup = workspace.ViewerSetup;
            viewerSetup.Size = new Size(2, 1);
            viewerSetup.SetViewerFactoryId(0, 0, "eveviewerplugin.viewer.eve");
            viewerSetup.SetViewerFactoryId(1, 0, "projectionmodule.viewer.projection");

            // Assign the workspace before querying GetViewer(1, 0), so the viewer is read from the
            // new grid.
            window.Workspace = workspace;
            
            String paletteId = "eveviewer.palette.clipping";
            calnera.BrowserUI.PaletteManager.showPalette(paletteId);

            // If cell (1,0) does not hold a ProjectionViewerControl, the cast yields null and the
            // next line throws.
            var targetViewer = window.GetViewer(1, 0).getViewerControl() as ProjectionViewerControl;
            targetViewer.ViewerMode = ProjectionViewerMode.Sectional;
            targetViewer.SectionalControl.AutoUpdate = true;
            // Keeps this action object reachable until the end of Run.
            GC.KeepAlive(this);
        }
    }
}
