/*
 * Debug action that flips LOD debug coloring in the view model's render settings and then raises a
 * render-settings change so the new setting takes effect.
 */
using calnera.browser;
using calnera.eve.model;

namespace calnera.eveviewer.actions
{
	class ToggleDebugShaderAction : UIContributionInfo
	{
		public ToggleDebugShaderAction() {
			id = "eveviewer.toggledebugshader";
			label = "Toggle Debug Shader";
		}

		public override void Run(ViewerContext viewerContext, object userData) {
			EveViewerModel eveViewerModel = viewerContext.getViewModel() as EveViewerModel;
			if (eveViewerModel == null) return;

			eveViewerModel.InternalModel.RenderSettings.DebugSettings.LODDebugColors = !eveViewerModel.InternalModel.RenderSettings.DebugSettings.LODDebugColors;
			// Because the new flag is ANDed in, turning debug colors off also clears
			// SuspendLoDLoadingUpdates, while turning them on leaves that setting as it was.
			eveViewerModel.InternalModel.RenderSettings.SuspendLoDLoadingUpdates &= eveViewerModel.InternalModel.RenderSettings.DebugSettings.LODDebugColors;

			// Raised only after both flags are written, so the single notification covers both
			// changes.
			eveViewerModel.InternalModel.RaiseModelChanges(EveModelChanges.RENDER_SETTINGS);
		}
	}
}
