/*
 * Recomputes spot center points from a center feature chosen by center type and channel.
 * UpdateSpotCenters packs its inputs into a runner and either schedules it as a document job or
 * runs it inline, logging any error. The runner walks the spots inside one feature context and
 * writes each computed center back onto the spot.
 */
namespace calnera.objecttrackeditor.util
{
	using calnera.browser;
	using calnera.browser.jobs;
	using calnera.ImageAbstraction;
	using calnera.objectstore;
	using calnera.objectstore.featureprovider.graph;
	using calnera.objectstore.features;
	using calnera.objectstore.geometry;
	using calnera.trackeditor;
	using Microsoft.Extensions.Logging;
	using System.Collections.Generic;
	using System.Linq;

	class TrackSpotCenterCalculationJob : DocumentJob
	{
		public static bool UpdateSpotCenters(Document document, IImage5D image, bool useAnalysis, TrackCenterType centerType, int centerChannel, IEnumerable<Spot> spots, bool runInJob = true)
		{
			// Materialized once so the emptiness check and the runner see the same spots; a null
			// document or empty input counts as success with nothing done.
			Spot[] spotArray = spots.ToArray();
			if (document == null || spotArray.Length == 0)
			{
				return true;
			}
			TrackSpotCenterCalculationRunner runner = new TrackSpotCenterCalculationRunner()
			{
				Document = document,
				UseAnalysis = useAnalysis,
				CenterFeature = TrackGraphLoader.GetCenterFeature(image, centerType, centerChannel),
				Spots = spotArray
			};
			if (runInJob)
			{
				TrackSpotCenterCalculationJob job = new TrackSpotCenterCalculationJob(runner);
				Browser.JobManager.schedule(job, JobSchedulingFlags.Sync);
				// Read directly after scheduling, so this relies on the Sync flag having finished
				// the job; a canceled job reports false.
				return job.Result == JobResult.Success;
			}
			// Inline path: no progress reporting, and any exception is logged and turned into
			// false.
			try
			{
				runner.Run(new NullProgressMonitor());
			}
			catch (System.Exception e)
			{
				Log4NetCompatibility.Error(LogManager.GetLogger(runner.GetType()), "Error while calculating center positions", e);
				return false;
			}
			return true;
		}

		private TrackSpotCenterCalculationRunner m_runner;

		private TrackSpotCenterCalculationJob(TrackSpotCenterCalculationRunner runner) : base(runner.Document)
		{
			this.m_runner = runner;
			Name = "Updating center positions";
		}

		public override JobResult run(IProgressMonitor monitor)
		{
			this.m_runner.Run(monitor);
			if (monitor.IsCanceled)
			{
				return JobResult.Cancel;
			}
			return JobResult.Success;
		}
	}

	class TrackSpotCenterCalculationRunner
	{
		public Document Document;
		public bool UseAnalysis;
		public IFeatureDescriptor<IFeature> CenterFeature;
		public Spot[] Spots;
		public void Run(IProgressMonitor monitor)
		{
			monitor.BeginTask(this.Spots.Count());

			using (IFeatureContext featureContext = FeatureContextFactory.ForDocument(Document, UseAnalysis, CenterFeature))
			{
				foreach (Spot spot in this.Spots)
				{
					// Cancel stops mid-list; spots already visited keep their new centers.
					if (monitor.IsCanceled)
					{
						return;
					}
					IFeature centerFeat = this.CenterFeature.CreateInstance(featureContext, spot.Id, monitor.Token);
					// A spot whose feature cannot be created keeps its previous center and adds no
					// progress.
					if (centerFeat != null)
					{
						spot.CenterPoint = new Point3DD(centerFeat.GetDoubleValue(3), centerFeat.GetDoubleValue(4), centerFeat.GetDoubleValue(5));
						monitor.Worked();
					}
				}
			}
		}
	}
}
