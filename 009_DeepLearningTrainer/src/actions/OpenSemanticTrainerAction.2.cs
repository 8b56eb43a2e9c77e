/*
 * Registers a menu action under Analysis/MachineLearning that shows the trainer view panel. It
 * then passes that panel an optional default training option derived from the user data.
 */
using calnera.browser;
using static calnera.BrowserUI;

using AITrainings;

using DeepLearningTrainer.Resources;


namespace DeepLearningTrainer.actions
{
	internal class OpenSemanticTrainerAction : UIContributionInfo
	{
		public OpenSemanticTrainerAction()
		{
			id = "deeplearning.actions.OpenTrainerPanel";
			label = ResourceStrings.DLTrainer_Title;
			sortLabel = "6";
			menubarPath = "Analysis/MachineLearning";
		}

		public override void Run(ViewerContext viewerContext, object? userData)
		{
			IViewPanel viewPanel = calnera.BrowserUI.ViewerManager.ShowViewPanel(viewerContext, "dl.trainer.viewpanel")!;
			DLTrainingOption? defaultOption = null;
			// A null userData leaves the option null. Any other value maps to
			// OptionTriClassImageObjects only when it is exactly that option. Everything else
			// becomes OptionPerPixelSegmentation, including objects that are not a
			// DLTrainingOption.
			if (userData != null)
				defaultOption = userData is DLTrainingOption option && option == DLTrainingOption.OptionTriClassImageObjects
					? DLTrainingOption.OptionTriClassImageObjects
					: DLTrainingOption.OptionPerPixelSegmentation;

			(viewPanel as FormsViewPanel)?.CheckDefaultTraining(defaultOption);
		}
	}
}
