/*
 * A background job that releases the temporary preview document when it runs.
 * ReleasePreviewDocument schedules it under the model's preview job family and rule.
 */
using calnera.browser.jobs;
using calnera.datatransformation.bleachcorrection;
using calnera.ImageAbstraction;

namespace calnera.datatransformationui.bleachcorrection
{
    internal class CleanupJob : DocumentJob
    {
        /// <summary>
        /// Captures the preview document through the base constructor, so the model's
        /// PreviewDocument must still be set when the job is created.
        /// </summary>
        public CleanupJob(BleachCorrectionModel model)
          : base(model.PreviewDocument!)
        {
            m_family = model.PreviewJobFamily;
            Rule = new PreviewRule(model.PreviewJobFamily);
        }

        //-------------------------------------------------------------------------------------
        public override JobResult run(IProgressMonitor monitor)
        {
            Browser.DocumentHandler.releaseTemporaryDocument(Document);
            return JobResult.OK;
        }

        //-------------------------------------------------------------------------------------
        public override bool belongsTo(object? family)
        {
            return base.belongsTo(family == m_family);
        }

        private object m_family;
    }
}
