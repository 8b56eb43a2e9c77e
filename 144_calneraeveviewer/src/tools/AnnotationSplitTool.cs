/*
 * Provides the split tool. Activation may ask the user to switch segments to surfaces, then
 * installs a surface preview rule and hands input to the view model's split interactor.
 * Deactivation removes that preview rule and deactivates the interactor. Activation stores the
 * view model and the preview rule in fields, and deactivation relies on them.
 */
using System.Linq;
using System.Windows.Forms;
using calnera.browser;
using calnera.eve.interaction;
using calnera.eve.model;
using calnera.eveviewer.Properties;
using calnera.objectstore.styles;
using calnera.visionui;
using SharpDX;

namespace calnera.eveviewer.tools {
    class AnnotationSplitTool : ToolInfo {
        private EveViewerModel m_eveViewModel;
        private IPreviewEngineRule m_preview;

        public AnnotationSplitTool() {
            id = WindowUI.ID_PREFIX + "interactor.annotationsplit";
            label = locale.AnnotationSplitLabel;
            tooltip = locale.AnnotationSplitTooltip;
            toolbarPath = "Tools:Basic";
            image = BrowserIcons.annotationSplit;
            toolDefaultCursor = utilities.CreateCursor(Resources.splitCursor);
        }

        public override bool onActivateTool(Tool tool, bool resume, object userState) {
            m_eveViewModel = tool.getViewerContext().getViewModel() as EveViewerModel;
            if (m_eveViewModel == null) {
                return false;
            }

            // Any segment whose 3D visualization is not SURFACE leads to the notification path.
            // With no such segment, activation goes straight to the interactor.
            var criterion = m_eveViewModel.ObjectHandler.ObjectStorage.FindSegments(seg => seg.Style.Visualization3D != ObjectVisualization.SURFACE);
            if (criterion.Any()) {
                var dlg = new SegmentStyleNotificationDialog("Segment visualization will be switched to HQ Surfaces to ensure accurate splitting results.");
                // The dialog is skipped once the preference says to hide it. The dialog's checkbox
                // state is written back to that preference below.
                if (m_eveViewModel.PreferenceHandler.HideSegmentSwitchWarning || BrowserUI.WindowManager.showDialog(dlg) == DialogResult.OK) {
                    var objectVisualizationSettings = m_eveViewModel.ObjectSettings;

                    m_eveViewModel.ObjectSettings = objectVisualizationSettings;
                    m_eveViewModel.InternalModel.RaiseModelChanges(EveModelChanges.RenderNeeded);

                    m_eveViewModel.PreferenceHandler.HideSegmentSwitchWarning = dlg.HideWarning;

                    m_preview = new SurfacePreviewRule("Split Tool");
                    m_eveViewModel.ObjectStyles.Preview = m_preview;
                }
            }

            // The parent is set before Activate, which opens the split dialog. The interactor is
            // then made the active one so it receives input.
            m_eveViewModel.ObjectSplitInteractor.SetParent(tool);
            m_eveViewModel.ObjectSplitInteractor.Activate();
            m_eveViewModel.SetActiveInteractor(m_eveViewModel.ObjectSplitInteractor);

            return true;
        }

        public override bool onDeactivateTool(Tool tool, bool suspend) {
            if (m_eveViewModel != null) {
                var objectStyles = m_eveViewModel.ObjectStyles;
                // Only the preview rule this tool installed is cleared, so a rule set by another
                // component in the meantime stays in place.
                if (objectStyles.Preview == m_preview) {
                    objectStyles.Preview = null;
                }

                m_eveViewModel.ObjectSplitInteractor.Deactivate();
            }

            return true;
        }
    }
}
