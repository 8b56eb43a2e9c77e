/*
 * Carries the inputs of a pipeline export: the target file name, the pipeline to save as either a
 * live Pipeline or a Descriptor, the per-operation export info, and whether packaging is needed.
 */
using calnera.browser.jobs;
using calnera.browser.galratra;
using calnera.ImageAbstraction;
using calnera.analysisui.actions;

namespace calnera.analysisui.jobs
{
    public class ExportPipelineSettings
    {
        public string PipelineFileName { get; set; }
        public documents.PipelineDescriptor Descriptor { get; set; }
        public analysis.core.Pipeline Pipeline { get; set; }
        public analysis.core.OperationExportInfo[] OpExportInfoList { get; set; }
        public bool PipelineNeedsToBePackaged { get; set; }

        public ExportPipelineSettings()
        {

        }

        
    }
}
