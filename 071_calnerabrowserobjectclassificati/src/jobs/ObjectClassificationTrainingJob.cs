/*
 * Background job that trains the configured classifier from labelled objects. Ids holds one array
 * of object ids per class, and the outer index becomes each object's integer label. Run checks for
 * cancellation and input first. It then computes one float per configured feature for every object
 * through a single feature context, and drops any object whose feature cannot be created. Finally
 * it passes the rows and labels to Train, whose return value is kept in OOB. Exceptions become
 * FAILED, with the message left in ErrorMessage.
 */
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.machinelearning.core.oc;
using calnera.ml_vigra;
using calnera.objectstore.features;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.browser.objectclassification.jobs
{
	class ObjectClassificationTrainingJob : DocumentJob
	{
		private readonly ObjectClassificationConfiguration m_configuration;

		public double OOB { get; private set; }

		public long[][] Ids { get; set; }

		public Object Family { get; set; }

		public string HistoryEntry { get; set; }

        public string ErrorMessage { get; private set; }

		public ObjectClassificationTrainingJob(Document document, ObjectClassificationConfiguration configuration) : base(document)
		{
			m_configuration = configuration;
			Name = "Train Classification";
		}

		public override JobResult run(IProgressMonitor monitor)
		{
			if (monitor.IsCanceled)
				return JobResult.CANCELLED;

			// Fails before any work if there are no classes or no features. Empty per-class arrays
			// are allowed.
			if (Ids == null || Ids.Length == 0 || !m_configuration.Bundle.Features.Any())
				return JobResult.FAILED;

			try
			{
				int objectCount = Ids.Sum(clazz => clazz.Length);
				// One unit per object plus one. For example, Ids of {[1,2],[3]} gives 4, and Done
				// closes the task after training.
				monitor.BeginTask(objectCount + 1);

				List<List<float>> featureValues = new List<List<float>>();
				List<int> labels = new List<int>();

				PrepareData(featureValues, labels, monitor);

				// PrepareData returns early on cancel with partial lists, so this check keeps them
				// from being trained.
				if (monitor.IsCanceled)
					return JobResult.CANCELLED;

				var trainingStruct = new FeatureStruct(featureValues);
				OOB = m_configuration.ObjectClassification.Train(trainingStruct, labels.ToArray());

				monitor.Done();
				return JobResult.SUCCESS;
			}
			catch (Exception ex)
			{
				monitor.Done();
				ErrorMessage = ex.Message;
				return JobResult.FAILED;
			}
		}

		/// <summary>
		/// Checks if job object this object can run on a job cue with a given family. 
		/// </summary>
		/// <param name="family">Wildcard reference</param>
		/// <returns>true if same family, else false</returns>
		public override bool belongsTo(object family)
		{
			// Compares references: only the very same family object matches.
			if (family == Family)
				return true;
			else
				return false;
		}

		private void PrepareData(List<List<float>> featureValues, List<int> labels, IProgressMonitor monitor)
		{			
			var features = m_configuration.Bundle.Features.ToList();

			var featureDescriptors = features.Select(f => f.FeatureDescriptor).ToArray();
			bool ignoreMissingFeatures = false;
			using (IFeatureContext featureContext = FeatureContextFactory.ForDocument(Document, ignoreMissingFeatures, featureDescriptors))
			{
				for (int i = 0; i < Ids.Length; i++)
				{
					var objects = Ids[i];
					foreach (long objectId in objects)
					{
						if (monitor.IsCanceled)
							return;

						List<float> values = CalculateFeatureValues(featureContext, objectId, features, monitor);
						// A null or short row is skipped together with its label, so features and
						// labels stay aligned. For example, with 3 features, an object whose
						// second feature is not created adds nothing.
						if (values != null && values.Count == features.Count)
						{
							featureValues.Add(values);
							labels.Add(i);
						}

						// Progress advances for skipped objects as well.
						monitor.Worked();
					}
				}
			}
		}

		private List<float> CalculateFeatureValues(IFeatureContext featureContext, long objectId, List<Feature> features,  ICancelMonitor monitor)
		{
			List<float> values = new List<float>();

			foreach (var feature in features)
			{
				var obj = feature.FeatureDescriptor.CreateInstance(featureContext, objectId, monitor.Token);
				if (obj != null)
					values.Add((float)obj.GetDoubleValue(feature.ValueIndex));
				else
					return null;
			}
			return values;
		}
	}
}
