/*
 * Produces a preview of a data transformation: it restricts the transformation to the preview's
 * bounds, channels and single frame, creates a new projection storage to receive the result, runs
 * the transformation into it and then computes the projection. Without a transformation it
 * projects the original image directly at scale 1. All setup happens in updateProjectionInfo
 * before any work is counted, and any failure there or exception later ends the job as Failed.
 */
using System;
using Microsoft.Extensions.Logging;
using calnera.browser;
using calnera.browser.jobs;
using calnera.browser.filter;
using calnera.browser.image;
using calnera.ImageAbstraction;
using calnera.data.transformation.util;
using calnera.data.transformation.geometry;
using calnera.data.transformation.general;
using projection;
using Range = calnera.browser.filter.Range;

namespace calnera.data.transformation.jobs
{
	class DataTransformationPreviewJob : Job
	{
		private DataTransformationPreviewRange m_range;
		private string m_targetScopeName;
		private IImage5D m_targetScope;
		private DataTransformation m_transformation;

		public DataTransformationPreviewJob(DataTransformationPreviewRange range, DataTransformation transformation)
		{
			m_range = range;
			m_transformation = transformation;

			// init names:
			m_targetScopeName = "Transformed";

			Name = "Data Transformation Preview";
			if (m_transformation != null)
				Name += ": " + m_transformation.Description;

			// sheduling rules:
			Rule = new ProjectionStorageSchedulingRule(m_range.TargetStorage);
		}

		// Asking if this Job is handling something of family, in this case the target storage
		public override bool belongsTo(object family)
		{
			// The parameter is typed object, so this is a reference comparison against the target
			// storage and never matches when there is none.
			return m_range.TargetStorage != null && m_range.TargetStorage == family;
		}

		// method which gets called when the job is running in the JobRunner
		public override JobResult run(IProgressMonitor monitor)
		{
			// Taken before the try block so the target document is locked for both setup and
			// computation.
			AcquireDocumentLock(m_range.TargetStorage.Document, false); // need to lock the document of the projectioninfo, for additional informations
			try
			{
				// change the original create projectionstorage stuff for the new image in the other document
				if (!updateProjectionInfo())
					return JobResult.Failed;

				// Two units when a transformation runs (transformation, then projection), one
				// otherwise; each step consumes a whole unit through its sub-monitor.
				monitor.BeginTask(string.Empty, m_transformation == null ? 1 : 2);

				if (m_transformation != null)
				{	monitor.Task = "Transformation";
					SubProgressMonitor subMonitor = new SubProgressMonitor(monitor, 1.0);
					m_transformation.run(subMonitor);
					subMonitor.Done();
				}

				// A cancel during the transformation skips the projection, and the job then
				// reports Canceled.
				if (!monitor.IsCanceled)
				{	ProjectionCalculatorJob calculator = new ProjectionCalculatorJob(m_range.ProjectionInfo);
					monitor.Task = "Projection";
					SubProgressMonitor subMonitor = new SubProgressMonitor(monitor, 1.0);
					JobRunner.RunSafe(calculator, subMonitor);
					subMonitor.Done();
				}
				monitor.Done();
			}
			catch(Exception e)
			{
				LogManager.GetLogger(typeof(DataTransformationJob)).Error("Could not execute data transformation preview.", e);
				return JobResult.Failed;
			}

			if (monitor.IsCanceled)
				return JobResult.Canceled;

			return JobResult.Sucessful;
		}

		private bool updateProjectionInfo()
		{
			// Only the transformed path can fail; the untransformed path always reports success.
			if (m_transformation != null)
			{	if (!updateTransformedProjectionInfo())
					return false;
			}
			else
			{
				// here we implement the preview scale if no transformation is applied
				m_range.setProjectionScope(m_range.OriginalRange.Image, false);

				m_range.PerformedPreviewScaling = new TripletDouble(1, 1, 1);
			}
			return true;
		}
		protected bool updateTransformedProjectionInfo()
		{
			DataTransformationResultSubset resultSubSet = new DataTransformationResultSubset();
			
			resultSubSet.Bounds = new System.Drawing.Rectangle(
				m_range.PreviewBounds.Lower.X, m_range.PreviewBounds.Lower.Y,
				m_range.PreviewBounds.Width, m_range.PreviewBounds.Height);
			// The box's upper Z is one past the last plane, so 1 is subtracted: Lower.Z 2 and
			// Upper.Z 5 give planes 2 to 4.
			resultSubSet.Planes = new Range(m_range.PreviewBounds.Lower.Z, m_range.PreviewBounds.Upper.Z - 1);
			resultSubSet.Channels = m_range.PreviewChannelRange;
			resultSubSet.Frames = new Range(m_range.PreviewFrame, m_range.PreviewFrame);
			// The larger preview side limits the result resolution, e.g. a 640 by 480 preview
			// gives 640.
			resultSubSet.MaximumResolution = Math.Max(m_range.PreviewSize.Width, m_range.PreviewSize.Height);

			m_transformation.setTransformationRange(m_range.OriginalRange);
			m_transformation.setTransformationSubSet(resultSubSet);
			// transformRange throws unless the range was set just above; with the subset set it
			// also narrows the transformation's input to the preview region.
			ScopeDescription targetDescription = m_transformation.transformRange();

			m_range.invalidateProjectionScope();
			ProjectionStorage targetProjection = ProjectionStorage.CreateStorage(m_range.TargetStorage.Document, m_targetScopeName, m_targetScopeName);
			PixelSize pixelScaling = targetDescription.PixelSize;

			// Any failed initialization or missing scope returns false before the transformation
			// gets a target, so run is never reached.
			if (!targetProjection.InitTargetScope(targetDescription.PixelType, targetDescription.Channels, pixelScaling))
				return false;
			if (!targetProjection.InitTargetPlanesFrames(targetDescription.Bounds, targetDescription.Planes, targetDescription.Frames))
				return false;

			if (targetProjection.Scope == null)
				return false;

			m_targetScope = targetProjection.Scope;

			m_transformation.setTargetDocument(m_range.TargetStorage.Document);
			// Must be set before run, which throws when no target scope is set.
			m_transformation.setTargetScope(m_targetScope);

			// copy channel settings
			if (m_range.OriginalRange.Channels.Count == m_targetScope.Bounds.SizeC)
			{	int i = 0;
				foreach(int channel in m_range.OriginalRange.Channels)
				{
					m_targetScope.SetChannelSettings(i, m_range.OriginalRange.Image.GetChannelSettings(channel));
					++i;
				}
			}

			m_range.setProjectionScope(m_targetScope, true);

			// record preview scaling
			m_range.PerformedPreviewScaling = resultSubSet.PerformedScaling;

			return true;
		}
	}
}
