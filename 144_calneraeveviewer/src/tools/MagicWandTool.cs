/*
 * Provides a toolbar tool that creates segments by left-clicking through a MagicWandInteractor.
 * Activation installs a new interactor. If any segment is not displayed as a 3D surface, it asks
 * the user before setting a surface preview rule, unless a preference hides that warning. It then
 * enables scene geometry and raises a SceneGeometry change. Deactivation removes the preview rule
 * only while it is still the active one, and cleans up the interactor.
 */
using calnera.eve;
using calnera.eve.model;
using calnera.eveviewer.geometry.Objects;
using calnera.eveviewer.tools.Interactors;
using calnera.objectstore.styles;
using BrowserControls;
using calnera.eveviewer.Properties;
using calnera.browser;
using calnera.browser.util;
using calnera.visionui.preferences;
using System.Linq;

namespace calnera.eveviewer.tools
{
    internal class MagicWandTool : ToolInfo
    {
        #region Ctor

        public MagicWandTool()
        {
            id = "eveviewer.tool.magicwand";
            label = "4D Magic Wand Tool";
            tooltip = "Magic Wand Tool\nLeft click to create a segment.";
            toolbarPath = "Tools:Objects";
            image = new MultiresolutionImage( Resources.magic_tool_icon_svg, Resources.magic_tool_icon_16, Resources.magic_tool_icon_24, Resources.magic_tool_icon_32, Resources.magic_tool_icon_48 );

            toolDefaultCursor = CursorFactory.LoadCursor( Resources.magic_tool_cursor );
        }

        #endregion Ctor

        #region ToolInfo

        public override bool onActivateTool( calnera.browser.Tool tool, bool resume, object userState )
        {
            // If the view model is not an EveViewerModel, activation fails before any interactor
            // or preview is set.
            m_viewerModel = tool.getViewerContext().getViewModel() as EveViewerModel;
            if( m_viewerModel == null ) 
                return false;

            //Set up interactor
           m_interactor = new MagicWandInteractor( m_viewerModel, tool );
            m_viewerModel.SetActiveInteractor( m_interactor );

            // The settings are saved here and assigned back after the dialog and preview setup, so
            // ObjectSettings end up as they were before those steps.
            var previousObjectViewSettings = m_viewerModel.ObjectSettings;

            // Switch segments' style to HQ surface ..
            var segments = m_viewerModel.ObjectHandler.ObjectStorage.FindSegments( seg => seg.Style.Visualization3D != objectstore.styles.ObjectVisualization.Surface3D );
            // The dialog is considered only when at least one segment uses a visualization other
            // than Surface3D.
            if( segments.Any() )
            {
                var switchSegmentStyleToSurfaces = new SegmentStyleNotificationDialog( "Segment visualization will be switched to HQ Surfaces in order to show the results of the Magic Wand tool." );
                // A stored preference skips the dialog and applies the preview directly; otherwise
                // only OK applies it, and any other result leaves segment styles as they were.
                if( m_viewerModel.PreferenceHandler.HideSegmentSwitchWarningMagicWand || BrowserUI.WindowManager.showDialog( switchSegmentStyleToSurfaces ) == System.Windows.Forms.DialogResult.OK )
                {
                    // ..and preview new segments as surfaces
                    m_preview = new SurfacePreviewRule( "Magic Wand Tool" );
                    m_viewerModel.ObjectStyles.Preview = m_preview;
                    m_viewerModel.PreferenceHandler.HideSegmentSwitchWarningMagicWand = switchSegmentStyleToSurfaces.HideWarning;
                }
            }
            m_viewerModel.ObjectSettings = previousObjectViewSettings;

            // Scene geometry is switched on and announced through RaiseModelChanges so the viewer
            // redraws it.
            m_viewerModel.InternalModel.SceneGeometry.Settings.ShowGeometry = true;
            m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.SceneGeometry);
            return true;
        }

        public override bool onDeactivateTool( calnera.browser.Tool tool, bool suspend )
        {
            if( m_viewerModel != null )
            {
                var styles = m_viewerModel.ObjectStyles;
                // The preview is cleared only if it is still this tool's rule, so a rule that
                // replaced it since activation is kept.
                if( styles.Preview == m_preview )
                    styles.Preview = null;
                m_interactor.Cleanup();
            }
            // Clearing the view model makes a repeated deactivation skip the cleanup block.
            m_viewerModel = null;
            return true;
        }

        #endregion ToolInfo
        #region fields

        private EveViewerModel m_viewerModel;
        private MagicWandInteractor m_interactor;
        private IPreviewEngineRule m_preview;

        #endregion fields
    }
}
