/*
 * Builds the two training jobs from a panel controller. Both read the trainer configuration and
 * map the selected channels to indexes through the controller. Both pass the configuration's
 * classifier, cast with as, so it is null when it is not an MLOnnxInMemoryClassifier. The train
 * job receives its settings at once, while the auto-train job gets a delegate that builds them
 * later from a feature set it supplies.
 */
using calnera.analysis.classifier;
using calnera.analysis.classifier.classifier.model;
using calnera.browser.util;
using Vision.Wpf.Controls;

namespace calnera.browser.MachineLearningPalette.model
{
	/// <summary>
	/// Factory class for creating training job instances.
	/// </summary>
	internal static class TrainJobFactory
	{
		/// <summary>
		/// Creates an AutoTrainClassifierJob from the given controller.
		/// </summary>
		internal static AutoTrainClassifierJob CreateAutoTrainJob(PCPanelController controller)
		{
			MLPixelTrainerConfig conf = controller.CreateConfiguration();
			var selectedChannelIndexes = controller.ViewModel.SelectedChannels
				.Select(x => controller.GetChannelIndex(x))
				.ToList();

			return new AutoTrainClassifierJob(
				conf.Classifier as MLOnnxInMemoryClassifier,
				controller.ViewModel.SelectedClassifierModel.Model,
				controller.ViewerContext,
				selectedChannelIndexes,
				controller.ImageSetChannelCount)
			{
				GetConfigAsJson = featureSet => CreateSettingsFromController(controller, featureSet)
			};
		}

		/// <summary>
		/// Creates a TrainClassifierJob from the given controller.
		/// </summary>
		internal static TrainClassifierJob CreateTrainJob(PCPanelController controller)
		{
			// The scope is taken from the view when the job is created.
			var roiDoc = controller.ViewerContext.getStackViewModel().getScope();
			MLPixelTrainerConfig conf = controller.CreateConfiguration();
			var selectedChannelIndexes = controller.ViewModel.SelectedChannels
				.Select(x => controller.GetChannelIndex(x))
				.ToList();

			TrainClassifierJob job = new TrainClassifierJob(
				conf.Classifier as MLOnnxInMemoryClassifier,
				controller.ViewModel.SelectedClassifierModel.Model,
				controller.ViewerContext,
				roiDoc,
				selectedChannelIndexes,
				controller.ImageSetChannelCount);

			job.SetJsonConfig(CreateSettingsFromController(controller));

			return job;
		}

		/// <summary>
		/// Creates MLPixelOperationConfigSettings from the given controller.
		/// </summary>
		private static MLPixelOperationConfigSettings CreateSettingsFromController(
			PCPanelController controller, 
			FeatureSet? featureSet = null)
		{
			// Requests a fresh configuration, separate from the one the calling factory method
			// used.
			MLPixelTrainerConfig conf = controller.CreateConfiguration();
			MLPixelOperationConfig mLPixelOperationConfig = MLPixelOperationConfig.FromTrainerConfig(conf, null);
			// Classes stored on the classifier win when it has at least one. Otherwise they are
			// built from the view model's class list, with each color converted to an integer.
			MLTrainingClass[] classes = conf.Classifier?.Classes is { Length: > 0 } storedClasses ? storedClasses : controller.ViewModel.Classes
				.Select(c => new MLTrainingClass()
				{
					Name = c.Name,
					Color = c.Color.ConvertToInteger(),
					IsBackgroundClass = c.IsBackground
				}).ToArray();

			MLTrainingClass[] array = classes;
			
			// An explicit feature set overrides the classifier's own feature set.
			return MLPixelOperationConfigSettings.CreateFromConfig(
				mLPixelOperationConfig, 
				array, 
				featureSet == null ? conf.Classifier?.FeatureSet : featureSet);
		}
	}
}
