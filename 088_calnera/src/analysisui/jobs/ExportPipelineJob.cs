/*
 * Saves an analysis pipeline to a file and, when upload settings are present, uploads it through a
 * connector as a second step, with both steps reporting progress on one monitor. Inputs come
 * through properties that are set before run. The save uses the live Pipeline when one is present
 * and otherwise the Descriptor. Failure text for either step is kept in Error, which stays null
 * when both steps succeed.
 */
using calnera.browser.jobs;
using calnera.browser.galratra;
using calnera.ImageAbstraction;
using System.IO;

using calnera.analysisui.actions;

namespace calnera.analysisui.jobs
{
    class ExportPipelineJob : Job
    {

        string m_error;
        

        public ExportPipelineJob()
            : base()
        {
            Name = Resources.Messages.ExportPipeline;
        }

        public ExportPipelineSettings ExportSettings { get; set; }

        public IGalraTraConnector GalraTraConnector { get; set; } = null;

        public GalraTraUploadInfo HubUploadSettings { get; set; } = null;

        public string Error { get { return m_error; } }

        public override JobResult run(IProgressMonitor monitor)
        {
            monitor.Task = Resources.Messages.SavingPipeline;

            bool result = true;
            JobResult result1 = JobResult.OK;

            // Progress is counted in whole steps: one for the save alone, or two when an upload
            // follows, so in that case each step fills half the bar.
            double numJobs = (HubUploadSettings == null) ? 1.0 : 2.0;
            monitor.BeginTask(numJobs);

            string strError;

            if (ExportSettings.Pipeline != null)
            {
                result = PipelineActions.SavePipelineToFile(ExportSettings.PipelineFileName, ExportSettings.Pipeline, out strError, ExportSettings.OpExportInfoList, ExportSettings.PipelineNeedsToBePackaged, monitor.Token);
            }
            else
            {
                result = PipelineActions.SavePipelineToFile(ExportSettings.PipelineFileName, ExportSettings.Descriptor, out strError, ExportSettings.OpExportInfoList, ExportSettings.PipelineNeedsToBePackaged, monitor.Token);
            }

            monitor.Worked();

            // Cancellation is checked before the save result, so a canceled run returns Cancel
            // without setting Error, even if saving also failed.
            if (monitor.IsCanceled)
                return JobResult.Cancel;

            if (!result)
            {

                m_error = string.IsNullOrEmpty(strError) ? Resources.Messages.SavePipelineFailed : strError;

                return JobResult.Failed;
            }

            // GalraTraConnector must be set whenever HubUploadSettings is, or this block throws.
            if (result && HubUploadSettings != null)
            {
                monitor.Task = Resources.Messages.UploadingPipeline;
                var uploadJob = GalraTraConnector.GetPipelineUploadJob(HubUploadSettings);
                // The upload runs synchronously under a sub-monitor worth one step. Its result,
                // whatever it is, becomes the job's result.
                JobRunner.RunJob(uploadJob, new SubProgressMonitor(monitor, 1.0));

                string fileName = Path.GetFileName(uploadJob.UploadInfo.FilePath);

                if (uploadJob.Result == JobResult.Failed)
                {
                    m_error = "Could not upload Pipeline " + fileName + ".";

                    if (uploadJob.ResultMessage != null)
                        m_error = "Could not upload Pipeline " + fileName + ". " + uploadJob.ResultMessage;
                }

                result1 = uploadJob.Result;
            }

            monitor.Done();
            return result1;
        }
    }
}
