/*
 * Menu action that opens the trainer view panel and passes it a training type to preselect. The
 * constructor registers the id, localized label, sort key and menu path. Run then shows the panel
 * and forwards an option derived from the user data.
 */
using calnera.browser;
using static calnera.BrowserUI;
// using calnera.commands;

using DeepLearningTrainer.Resources;


namespace DeepLearningTrainer.actions
{
    /// <summary>
    /// UI contribution to call semantic training panel 
    /// </summary>
    internal class OpenSemanticTrainerAction : UIContributionInfo
    {
        public OpenSemanticTrainerAction()
        {
            id = $"deeplearning.actions.OpenTrainerPanel";
            label = ResourceStrings.DLTrainer_Title;
            sortLabel = "6";
            menubarPath = "Analysis/MachineLearning";
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            // Only a FormsViewPanel gets the default below; a null panel or another type skips it.
            IViewPanel? panel = calnera.BrowserUI.ViewerManager.ShowViewPanel(viewerContext, "dl.trainer.viewpanel");

            // Null user data gives null. ObjectTraining passed as a DLTrainingOption stays
            // ObjectTraining. Any other non-null value, even of an unrelated type, becomes
            // SegmentationTraining.
            AITrainings.DLTrainingOption? option = userData != null ? (userData is AITrainings.DLTrainingOption requested && requested == AITrainings.DLTrainingOption.ObjectTraining ? AITrainings.DLTrainingOption.ObjectTraining : AITrainings.DLTrainingOption.SegmentationTraining) : null;
            (panel as FormsViewPanel)?.CheckDefaultTraining(option);
        }
    }
}
