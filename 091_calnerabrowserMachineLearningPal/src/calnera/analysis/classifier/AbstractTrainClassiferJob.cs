/*
 * Base for jobs that train an in-memory ONNX classifier through an external Python script. The
 * constructor reserves five temp files whose paths MLPythonJob hands to the script. A derived
 * class fills the training data in PrepareTrainingSet. RunTraining runs the script, then copies
 * the model bytes, the classifier id and the feature importances into the classifier. run does one
 * prepare-and-train cycle on a 10-unit task and reports success only when the classifier ends up
 * trained.
 */
using System;
using System.Linq;
using calnera.ImageAbstraction;
using calnera.browser.jobs;
using System.IO;
using calnera.analysis.classifier.classifier.design;
using calnera.browser.MachineLearningPalette.Resources;
using calnera.analysis.classifier.classifier.model;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text;

namespace calnera.analysis.classifier
{
    /// <summary>
    /// Shape of the JSON the script writes to FeatureImportancesPath; the property names must match
    /// the script's keys.
    /// </summary>
    internal class TrainingInfoPythonData
    {
        [JsonPropertyName("featureImportances")]
        public double[] FeatureImportances { get; set; }

        [JsonPropertyName("OOB")]
        public double? OOB { get; set; }
    }

	public abstract class AbstractTrainClassiferJob : Job
	{

		private MLSciKitModel m_model;
		private readonly MLOnnxInMemoryClassifier m_classifier;
		private Guid m_classifierIdentifier = Guid.NewGuid();
		private object m_family;
		private object m_SubFamily;
		
		protected abstract void PrepareTrainingSet(TrainingSet trainingSet, IProgressMonitor monitor);

		public AbstractTrainClassiferJob(MLOnnxBaseClassifier classifier, MLSciKitModel model)
		{
			m_model = model;
			// Any classifier that is not an in-memory one, null included, is rejected with
			// ArgumentNullException.
			m_classifier = classifier as MLOnnxInMemoryClassifier ?? throw new ArgumentNullException("classifier");
			Name = "Train Classifier";
			Rule = new TrainClassifierJobScheduleRule();
			// GetTempFileName creates each file empty, so all five paths exist from construction
			// on.
			FeatureDataPath = Path.GetTempFileName();
			LabelDataPath = Path.GetTempFileName();
			ModelPath = Path.GetTempFileName();
			FeatureImportancesPath = Path.GetTempFileName();
			JsonConfigPath = Path.GetTempFileName();
		}

		public string JsonConfigPath { get; set; }
		public string FeatureDataPath { get; set; }
		public string LabelDataPath { get; set; }
		public string ModelPath { get; set; }
		public string FeatureImportancesPath { get; set; }
		public MLOnnxInMemoryClassifier Classifier
		{
			get => m_classifier;
		}

		public MLSciKitModel Model
		{
			get => m_model;
		}
		public object Family
		{
			get => m_family;
			set => m_family = value;
		}

		public object SubFamily
		{
			get => m_SubFamily;
			set => m_SubFamily = value;
		}

		public string StatusWarning { get; protected set; }

		public Exception KnownProblem { get; protected set; }
		public FeatureSet FeatureSet => m_classifier.FeatureSet;

		/// <summary>
		/// Writes the config the script reads and keeps its Guid, which RunTraining assigns to the
		/// classifier after a successful training. Without this call the classifier gets the random
		/// Guid set at construction.
		/// </summary>
		public void SetJsonConfig(MLPixelOperationConfigSettings settings)
		{
			File.WriteAllText(JsonConfigPath, settings.ToJson());
			m_classifierIdentifier = settings.Guid;
		}
		
		public override JobResult run(IProgressMonitor monitor)
		{
			TrainingSet trainingSet = m_classifier.CreateTrainingSet();

			try
			{
				// 5 units go to preparing the data and 5 to training.
				monitor.BeginTask(ResourceStrings.ImageML_Task_PrepareTrainingData, 10);
				PrepareTrainingSet(trainingSet, new SubProgressMonitor(monitor, 5));

				if (monitor.IsCanceled)
					return JobResult.Canceled;

				monitor.Task = ResourceStrings.ImageML_Task_TrainModel;

				var result = RunTraining(new SubProgressMonitor(monitor, 5));

				// RunTraining has already read the model and importances it needs, so the files
				// are removed whatever the result.
				File.Delete(FeatureDataPath);
				File.Delete(LabelDataPath);
				File.Delete(ModelPath);
				File.Delete(JsonConfigPath);
				File.Delete(FeatureImportancesPath);

				if (result == JobResult.Failed || result == JobResult.Canceled)
					return result;

				if (monitor.IsCanceled)
					return JobResult.Canceled;

				monitor.Done();

				if (m_classifier != null && m_classifier.IsTrained)
					return JobResult.Successful;

				return JobResult.Failed;
			}
			catch (TrainingMessageBoxException)
			{
				return JobResult.Failed;
			}
			catch (Exception)
			{
				return JobResult.Failed;
			}
			finally
			{
				trainingSet.Release();
			}
		}

		/// <summary>
		/// Runs the Python job under the given monitor and reads its Result once RunJob returns.
		/// Only on success are the model file, the classifier id and the importances copied into
		/// the classifier. This must happen before the caller deletes the temp files.
		/// </summary>
		internal JobResult RunTraining(IProgressMonitor monitor)
		{
			MLPythonJob trainingJob = MLPythonJob.CreateTrainingJob(this);
			JobRunner.RunJob(trainingJob, monitor);

			if (trainingJob.Result == JobResult.Successful)
			{
				Classifier.InferenceFile = File.ReadAllBytes(this.ModelPath);
				Classifier.ClassifierID = m_classifierIdentifier;
				SetFeatureImportance();
			}

			return trainingJob.Result;
		}

		public override bool belongsTo(object family)
		{
			// Compares references; when no Family is set, a null family argument also matches.
			if (family == m_family)
				return true;

			if (m_SubFamily != null && family == m_SubFamily)
				return true;

			return false;
		}

		/// <summary>
		/// Any failure to read or parse the file, including a missing featureImportances array, is
		/// swallowed, so the training still counts as successful.
		/// </summary>
		private void SetFeatureImportance()
		{
			try
			{
				var data = JsonSerializer.Deserialize<TrainingInfoPythonData>(File.ReadAllText(FeatureImportancesPath, Encoding.UTF8));
				Classifier.SetFeatureImportances(data.FeatureImportances.ToList());
			}
			catch
			{ 
			}
		}
	}

	public class TrainingMessageBoxException : Exception
	{
        /// <summary>
        /// Long text kept alongside the short one, which becomes the exception message.
        /// </summary>
        public readonly string ErrorMessageLong;
        public TrainingMessageBoxException(string errorMessageShort, string errorMessageLong)
            : base(errorMessageShort)
        {
            ErrorMessageLong = errorMessageLong;
        }
    }

    public class TrainClassifierJobScheduleRule : ISchedulingRule
	{
		/// <summary>
		/// Reports a conflict with every rule of this type, subclasses included.
		/// </summary>
		public virtual bool isConflicting(ISchedulingRule rule)
		{
			return rule is TrainClassifierJobScheduleRule;
		}
	}
}
