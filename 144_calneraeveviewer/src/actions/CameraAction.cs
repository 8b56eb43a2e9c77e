/*
 * Defines the camera toolbar and menu commands. Four subclasses of CameraAction each bind one
 * DefaultView value along with an id, a label, a sort key and an icon set. The shared Run finds
 * the EveViewer for the context, restores that preset through its view model and then resets scene
 * interaction. CameraActionRecenter derives directly from UIContributionInfo and calls ReCenter
 * instead. All five use the same toolbar and menu paths, so the numeric prefixes of their sort
 * labels set their order: Home (0), Front (1), Top (2), Left (3), Recenter (4).
 */
using calnera.browser;
using calnera.visionui.control.rendering;
using EveMath;
using calnera.eveviewer;
using BrowserControls;
using System.Drawing;
using calnera.eveviewer.viewer;
using Browser = calnera.Browser;

namespace calnera.eveviewer.actions
{
    #region Camera Actions

    internal class CameraAction : UIContributionInfo
    {
        /// <summary>
        /// The preset that Run restores. Each subclass fixes it once through the base constructor,
        /// and it never changes for that instance.
        /// </summary>
        private DefaultView view;

        public CameraAction(DefaultView view)
        {
            this.view = view;
        }

        /// <summary>
        /// As in the bookmark action, a context without a viewer returns without doing anything.
        /// </summary>
        public override void Run(ViewerContext viewerContext, object userData)
        {
            // Get viewer
            var viewerInstance = BrowserUI.ViewerManager.getViewer(viewerContext);
            if (viewerInstance == null) return;
            object viewer = viewerInstance.getViewerControl();
            EveViewer viewControl = viewer as EveViewer;
            if (viewControl == null) return;

            viewControl.ViewModel.RestoreDefaultView(view);
            // Scene interaction is reset only after the preset camera is in place. Both calls go
            // through the same view model fetched above.
            viewControl.ViewModel.InternalModel.ResetSceneInteraction();
        }
    }

    #region derived classes

    internal class CameraActionFront : CameraAction
    {
        public CameraActionFront() : base(DefaultView.Front)
        {
            id = "eveviewer.camera_front";
            sortLabel = "1-CamFront";
            label = "Front View";

            toolbarPath = Properties.Resources.camera_actions_toolbar_path;
            menubarPath = Properties.Resources.camera_actions_menubar_path;
            // The icon is one SVG plus four raster images whose resource names end in 16, 24, 32
            // and 48, all handed together to MultiresolutionImage. The other presets follow the
            // same pattern with their own resources.
            image = new MultiresolutionImage(Properties.Resources.camera_front_icon_svg, new Image[] { Properties.Resources.camera_front_icon_16, Properties.Resources.camera_front_icon_24, Properties.Resources.camera_front_icon_32, Properties.Resources.camera_front_icon_48 });
        }
    }

    internal class CameraActionTop : CameraAction
    {
        public CameraActionTop() : base(DefaultView.Top)
        {
            id = "eveviewer.camera_top";
            sortLabel = "2-CamTop";
            label = "Top View";

            toolbarPath = Properties.Resources.camera_actions_toolbar_path;
            menubarPath = Properties.Resources.camera_actions_menubar_path;
            image = new MultiresolutionImage(Properties.Resources.camera_top_icon_svg, new Image[] { Properties.Resources.camera_top_icon_16, Properties.Resources.camera_top_icon_24, Properties.Resources.camera_top_icon_32, Properties.Resources.camera_top_icon_48 });
        }
    }

    internal class CameraActionLeft : CameraAction
    {
        public CameraActionLeft() : base(DefaultView.Left)
        {
            id = "eveviewer.camera_left";
            sortLabel = "3-CamLeft";
            label = "Left View";

            toolbarPath = Properties.Resources.camera_actions_toolbar_path;
            menubarPath = Properties.Resources.camera_actions_menubar_path;
            image = new MultiresolutionImage(Properties.Resources.camera_left_icon_svg, new Image[] { Properties.Resources.camera_left_icon_16, Properties.Resources.camera_left_icon_24, Properties.Resources.camera_left_icon_32, Properties.Resources.camera_left_icon_48 });
        }
    }

    internal class CameraActionHome : CameraAction
    {
        public CameraActionHome() : base(DefaultView.Home)
        {
            id = "eveviewer.camera_home";
            sortLabel = "0-CamHome";
            label = "Home View";

            toolbarPath = Properties.Resources.camera_actions_toolbar_path;
            menubarPath = Properties.Resources.camera_actions_menubar_path;
            image = new MultiresolutionImage(Properties.Resources.camera_home_icon_svg, new Image[] { Properties.Resources.camera_home_icon_16, Properties.Resources.camera_home_icon_24, Properties.Resources.camera_home_icon_32, Properties.Resources.camera_home_icon_48 });
        }
    }

    /// <summary>
    /// This is not a CameraAction. It restores no preset, so it takes no DefaultView and supplies
    /// its own Run.
    /// </summary>
    internal class CameraActionRecenter : UIContributionInfo
    {
        public CameraActionRecenter()
        {
            id = "eveviewer.camera_recenter";
            sortLabel = "4-CamRecenter";
            label = "Recenter View";
            // Shift+Alt+C. The Windows Forms Keys flags combine with bitwise or to form the key
            // plus its modifiers.
            ShortcutKeys = System.Windows.Forms.Keys.C | System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.Alt;

            toolbarPath = Properties.Resources.camera_actions_toolbar_path;
            menubarPath = Properties.Resources.camera_actions_menubar_path;
            image = new MultiresolutionImage(Properties.Resources.camera_center_icon_svg, new Image[] { Properties.Resources.camera_center_icon_16, Properties.Resources.camera_center_icon_24, Properties.Resources.camera_center_icon_32, Properties.Resources.camera_center_icon_48 });
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            // Get viewer
            var viewerInstance = BrowserUI.ViewerManager.getViewer(viewerContext);
            if (viewerInstance == null) return;
            object viewer = viewerInstance.getViewerControl();
            EveViewer viewControl = viewer as EveViewer;
            if (viewControl == null) return;

            // Only the recenter call runs here. No scene interaction reset follows, unlike the
            // preset camera actions.
            viewControl.ReCenter();
        }
    }

    #endregion

    #endregion // Camera Actions
}
