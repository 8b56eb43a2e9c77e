using calnera.browser;
using calnera.data.transformation.control;
using calnera.data.transformation.geometry;

namespace calnera.data.transformation.action
{
    /// <summary>
    /// Opens the drift correction window on the viewer; the user data may name the track to
    /// correct by (a track id, as the tracks' context menu hands it over).
    /// </summary>
    internal class DriftCorrectionAction : UIContributionInfo
    {
        public DriftCorrectionAction()
        {
            id = "datatransformation.driftcorrection";
            label = "Drift Correction...";
            menubarPath = "Data/Transform";
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            DriftCorrectionDialog.ShowInstance(viewerContext, userData as long?);
        }
    }

    /// <summary>Valid when the first selected object of the viewer is a linear track.</summary>
    internal class DriftCorrectionValidator : UIContributionValidator
    {
        public override bool isValid(ViewerContext viewerContext)
        {
            StackViewModel model = viewerContext?.getStackViewModel();
            if (model == null || !viewerContext.hasDocument() || model.getViewSelection().IsEmpty)
                return false;
            using (TrackProvider tracks = new TrackProvider(viewerContext.getDocument(), model.ObjectSettings.UseAnalysis))
            {
                return tracks.IsLinearTrack(model.getViewSelection().GetFirst());
            }
        }
    }
}
