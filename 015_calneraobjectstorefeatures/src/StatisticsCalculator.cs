/*
 * Builds statistics over numeric feature values for a set of objects. The document overload looks
 * up each referenced feature in the registry, gets a context factory for the document, and passes
 * both to the sequential overload. The sequential overload opens one feature context and creates
 * each distinct descriptor's feature once per object. It then feeds that feature to every
 * FeatureStatistics that uses the descriptor. The last overload hands the same inputs to
 * ParallelStatisticsCalculator, and cancellation ends a run early with the statistics gathered so
 * far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using calnera.ImageAbstraction;
using System.Threading.Tasks;

namespace calnera.objectstore.features
{
	public static class StatisticsCalculator
	{
		/// <summary>
		/// The caller supplies the context and keeps ownership of it; if the value index is not
		/// numeric, the statistics come back empty without visiting any object.
		/// </summary>
		public static FeatureStatistics Run(IFeatureContext featureContext, long[] objectIds, IFeatureDescriptor<IFeature> featureDescriptor, int valueIndex, CancellationToken token)
		{
			FeatureStatistics statistics = new FeatureStatistics(featureDescriptor, valueIndex);
			if (statistics.IsNumericFeature)
			{
				foreach (long objectId in objectIds)
				{
					// Checked before each object, so a cancelled run returns statistics that cover
					// only the objects handled so far.
					if (token.IsCancellationRequested)
						return statistics;

					IFeature feature = statistics.Descriptor.CreateInstance(featureContext, objectId, token);
					statistics.AddValue(feature);
				}
			}
			return statistics;
		}

		public static FeatureStatistics[] Run(IProgressMonitor monitor, IDocument document, bool useAnalysisStore, long[] objectIds, FeatureValueReference[] features)
		{
			var contextFactory = FeatureContextFactory.GetFactory(document, useAnalysisStore);
			var featureRegistry = FeatureRegistry.Instance;
			// This sequence is lazy, so registry lookups happen when the next overload enumerates
			// it, once for the numeric filter and again when the context is created.
			var descriptors = features.Select(x => (featureRegistry.GetFeatureDescriptor(x.FeatureId), x.ValueIndex));

			return Run(contextFactory, descriptors, objectIds, monitor);
		}

		public static FeatureStatistics[] Run(IFeatureContextFactory featureContextFactory, IEnumerable<(IFeatureDescriptor<IFeature> Descriptor, int Index)> features, long[] objectIds, IProgressMonitor monitor)
		{
			// Only numeric (descriptor, index) pairs get a statistics object; with none, an empty
			// array returns before any context is created or progress is reported.
			var stats = features.Where(x => x.Descriptor.IsNumeric(x.Index)).Select(x => new FeatureStatistics(x.Descriptor, x.Index)).ToArray();

			if (stats.Length == 0)
				return stats;

			// Distinct means a descriptor asked for at indices 0 and 2 is instantiated once per
			// object, and both statistics read from that one feature.
			var descriptors = stats.Select(x => x.Descriptor).Distinct().ToArray();
			var token = monitor.Token;
			// The context is built from all requested descriptors, numeric or not, and the using
			// block disposes it on the cancellation return as well.
			using (var featureContext = featureContextFactory.Create(features.Select(x => x.Descriptor)))
			{
				monitor.BeginTask(objectIds.Length);
				foreach (var objectId in objectIds)
				{
					if (token.IsCancellationRequested)
						return stats;

					//create all features for an object
					Dictionary<IFeatureDescriptor<IFeature>, IFeature> objectFeatures = new Dictionary<IFeatureDescriptor<IFeature>, IFeature>(descriptors.Length);
					foreach (var descriptor in descriptors)
					{
						objectFeatures[descriptor] = descriptor.CreateInstance(featureContext, objectId, token);
					}

					//add all values from all (numeric) features to the statistics
					foreach (var s in stats)
					{
						if (objectFeatures.TryGetValue(s.Descriptor, out var feature))
						{
							s.AddValue(feature);
						}
					}

					// One progress unit per object, matching BeginTask(objectIds.Length), reported
					// only after every statistic has taken that object's value.
					monitor.Worked();
				}

				return stats;
			}
		}
		
		/// <summary>
		/// Inputs and options pass unchanged to a ParallelStatisticsCalculator, which does the
		/// work.
		/// </summary>
		public static FeatureStatistics[] Run(IFeatureContextFactory featureContextFactory, IEnumerable<(IFeatureDescriptor<IFeature> Descriptor, int Index)> features, long[] objectIds, ParallelProgressMonitor monitor, ParallelOptions options)
		{
			var calc = new ParallelStatisticsCalculator(featureContextFactory, features);
			return calc.Run(objectIds, monitor, options);
		}
	}
}
