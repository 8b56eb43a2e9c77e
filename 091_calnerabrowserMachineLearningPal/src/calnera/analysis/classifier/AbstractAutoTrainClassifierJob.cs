/*
 * Trains a classifier over one or more passes, pruning feature groups the last training scored as
 * unimportant and then retraining on what remains. Each pass builds a fresh training set through
 * the derived PrepareTrainingSet, writes the config from GetConfigAsJson, runs the Python training
 * through the base RunTraining and deletes the temp files the script used. Per-group importances
 * are then fed to EvaluateFeatureDeletion, which decides which groups leave the classifier's
 * feature set. With ReduceUntilExhaustion false at most two passes run; when true, passes repeat
 * until one removes nothing. GetConfigAsJson must be set before run, because every pass calls it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.ImageAbstraction;
using calnera.browser.jobs;
using calnera.browser.MachineLearningPalette.Resources;
using calnera.analysis.classifier.classifier.model;
using System.IO;
using System.Globalization;

namespace calnera.analysis.classifier
{
	public abstract class AbstractAutoTrainClassifierJob : AbstractTrainClassiferJob
	{
		public AbstractAutoTrainClassifierJob(MLOnnxInMemoryClassifier classifier, MLSciKitModel model)
			: base(classifier, model)
		{
			ReduceUntilExhaustion = false;
			// Default rule: a group is dropped only when its maximum Gini importance is exactly
			// zero.
			EvaluateFeatureDeletion = (giniFeatures, index) =>
			{
				if (giniFeatures[index].MaxGiniImportance != 0)
				{
					return false;
				}

				return true;
			};
		}

		/// <summary>
		/// Getter-only and set to false by the constructor, so exhaustive pruning needs an override
		/// in a derived class.
		/// </summary>
		public virtual bool ReduceUntilExhaustion { get; }
		internal Func<FeatureSet, MLPixelOperationConfigSettings> GetConfigAsJson { get; set; }
		public Func<List<FeatureGiniImportance>, int, bool> EvaluateFeatureDeletion { get; set; }

		public override JobResult run(IProgressMonitor monitor)
		{
            TrainingSet trainingSet = null;
            try
            {
                // Pass counter: starts at 1 and is shown as the pass number in the task text.
                int denominator = 1;
                bool loop = true;
                while (loop == true)
                {
                    // In two-pass mode the 20-unit task is begun once and each pass uses 5 + 5
                    // units. In exhaustive mode every pass begins a fresh 10-unit task, and the
                    // work done is reset to zero before the next pass.
                    if (ReduceUntilExhaustion == false)
                    {
                        if (denominator == 1)
                        {
                            monitor.BeginTask(20);
                        }
                    }
                    else
                    {
                        monitor.BeginTask(10);
                    }

                    monitor.Task = string.Format(ResourceStrings.ImageML_Task_AutoTrain,
                        denominator.ToString(),
                        GetUniqueFeatureGroupCount().ToString(CultureInfo.InvariantCulture));

                    // Releases the previous pass's set before replacing it; the finally block
                    // releases the last one.
                    trainingSet?.Release();
                    trainingSet = Classifier.CreateTrainingSet();

                    PrepareTrainingSet(trainingSet, new SubProgressMonitor(monitor, 5));

                    if (monitor.IsCanceled)
                        return JobResult.Canceled;

                    SetJsonConfig(GetConfigAsJson(Classifier?.FeatureSet));

                    var result = RunTraining(new SubProgressMonitor(monitor, 5));

                    // On success RunTraining has already copied the model and importances into the
                    // classifier, so the files are deleted whatever the result.
                    File.Delete(FeatureDataPath);
                    File.Delete(LabelDataPath);
                    File.Delete(FeatureImportancesPath);
                    File.Delete(ModelPath);
                    File.Delete(JsonConfigPath);

                    if (result == JobResult.Failed)
                    {
                        KnownProblem = new Exception("Python job failed");
                        return result;
                    }

                    if (monitor.IsCanceled || result == JobResult.Canceled)
                        return JobResult.Canceled;

                    var giniFeatureImportance = Classifier.GetFeatureEvaluation();
                    // Pruning happens only on the first pass or in exhaustive mode; in two-pass
                    // mode the second pass always ends the loop at the final else.
                    if (ReduceUntilExhaustion == true || denominator == 1)
                    {
                        // If every group scored zero, nothing is removed and the loop stops, so an
                        // all-zero result never empties the feature set.
                        if (giniFeatureImportance.FirstOrDefault(f => f.MaxGiniImportance != 0) != null)
                        {
                            int lastFeatureLength = Classifier.FeatureCount;

                            for (int i = 0; i < giniFeatureImportance.Count; i++)
                            {
                                if (EvaluateFeatureDeletion(giniFeatureImportance, i))
                                {
                                    // Removes each feature matching the group's scale, group and
                                    // 3D flag. ToArray copies the matches first, so the set is not
                                    // changed while it is being enumerated.
                                    foreach (var feature in Classifier.FeatureSet.Where(feat => feat.Scale == giniFeatureImportance[i].Scale && feat.Descriptor.Group == giniFeatureImportance[i].FeatureGroup && feat.Is3DFeature == giniFeatureImportance[i].Is3DFeature).ToArray())
                                    {
                                        Classifier.FeatureSet.Remove(feature.Descriptor.Identifier, feature.Scale, feature.Is3DFeature);
                                    }
                                }
                            }

                            int currentFeatureLength = Classifier.FeatureCount;
                            // Pruning removed every feature, leaving nothing to train on.
                            if (currentFeatureLength == 0)
                                return JobResult.Failed;

                            // Nothing was removed, so another pass would only repeat the same
                            // training.
                            if (currentFeatureLength == lastFeatureLength)
                            {
                                loop = false;
                            }
                            else
                            {
                                denominator++;

                                // Two-pass mode goes straight into the second pass. Example: pass
                                // 1 drops two zero-importance groups and denominator becomes 2;
                                // pass 2 retrains on the reduced set and the loop then ends.
                                if (ReduceUntilExhaustion == false)
                                    continue;

                                monitor.SetWorkDone(0);
                            }
                        } 
                        else
                        {
                            loop = false;
                        }
                    }
                    else
                    {
                        loop = false;
                    }
                }

                // Reflects the last training pass that ran.
                if (Classifier.IsTrained)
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
                monitor.Done();
                trainingSet?.Release();
            }
        }

        /// <summary>
        /// Counts distinct (scale, group) pairs and skips single-pixel features; the 3D flag is not
        /// part of the key. Example: group A at scale 1 in both 2D and 3D, group A at scale 2, and
        /// one single-pixel feature give 2.
        /// </summary>
        private int GetUniqueFeatureGroupCount()
        {
            var set = Classifier?.FeatureSet;
            if (set == null)
            {
                return 0;
            }

            List<FeatureGiniImportance> giniFeatureImportance = new List<FeatureGiniImportance>();

            foreach (var feature in set)
            {
                if (feature.Descriptor.Group == ClassifierFeatureGroup.SinglePixel)
                {
                    continue;
                }

                if (giniFeatureImportance.FindIndex(featCol => featCol.Scale == feature.Scale && featCol.FeatureGroup == feature.Descriptor.Group) < 0)
                {
                    FeatureGiniImportance newGroup = new FeatureGiniImportance(feature.Scale, feature.Descriptor.Group, feature.Is3DFeature);

                    giniFeatureImportance.Add(newGroup);
                }
            }

            return giniFeatureImportance.Count;
        }
	}
}
