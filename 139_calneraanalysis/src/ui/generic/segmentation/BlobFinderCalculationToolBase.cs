/*
 * Base for tools that compute blob-finder settings in the background. Activating the tool
 * schedules a BlobFinderRangeCalculationJob on the viewer's document, configured by the subclass's
 * SinglePlane and RangeOnly flags. When the job finishes with OK, its Range is handed to the
 * subclass's ApplyRange through BrowserUI.RunAsync. Subclasses supply only the job name, the two
 * flags and how the result is written into their property models.
 */
using calnera.analysis.imageEvaluation;
using calnera.analysis.segmentation.operations;
using calnera.analysis.ui;
using calnera.analysis.ui.wpf.tools;
using calnera.browser;
using calnera.browser.jobs;
using static calnera.Browser;

namespace calnera.analysis.ui.generic.segmentation
{
    abstract class BlobFinderCalculationToolBase : ViewerContextAwareToolModel
    {
        protected abstract string JobDescription { get; }
        protected abstract bool SinglePlane { get; }
        protected abstract bool RangeOnly { get; }
        protected abstract void ApplyRange(processing.data.ExtremaAndThreshold range);

        public BlobFinderSegmentationOperationBase Operation { get; set; }

        protected BlobFinderCalculationToolBase(BlobFinderSegmentationOperationBase operation)
        {
            Operation = operation;
            UseFlatDesign = false;
            Image = "/AnalysisGenericUI;component/Resources/auto_calc.png";
            IsEnabled = true;
        }

        protected override void Activate()
        {
            // No job can be built without a document, so activation then does nothing.
            if(m_context?.getDocument() == null)
                return;

            var job = new BlobFinderRangeCalculationJob(m_context, Operation, SinglePlane, RangeOnly);
            job.Name = JobDescription;
            // The handler is attached before scheduling, so a job that finishes quickly still
            // reports back.
            job.JobFinished += OnJobFinished;
            JobManager.schedule(job, JobSchedulingFlags.HighPriority);
            // Resets the active state right away, so the tool acts as a one-shot button while the
            // job runs on its own.
            IsActive = false;
        }

        /// <summary>
        /// The tool is offered only in the 2D stack viewer.
        /// </summary>
        protected override bool CompatibleWithContext => m_context.getViewerFactoryId() == "stackviewmodule.viewer.2D";

        void OnJobFinished(calnera.browser.jobs.Job job)
        {
            // Jobs that fail or are canceled leave the settings unchanged.
            if (job is BlobFinderRangeCalculationJob calcJob && job.Result == JobResult.OK)
            {
                BrowserUI.RunAsync(ApplyRange, calcJob.Range);
            }
        }
    }
}
