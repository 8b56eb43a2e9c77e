/*
 * Describes the multi-run view panel under a fixed id. It creates the panel only when the document
 * has a multi-run configuration whose pipeline exists in the document, and otherwise returns null.
 */
using System.Linq;

using calnera.analysisui.documents;
using calnera.browser;

namespace calnera.analysisui.multiRunPanel
{
    public class MultiRunViewPanelDescriptor : ViewPanelDescriptor
    {
        public static readonly string MULTIRUNPANEL_ID = "analysisui.multirunpanel";

        public MultiRunViewPanelDescriptor()
        {
            Id = MULTIRUNPANEL_ID;
            Name = "AnalysisMultiRunPanel";
        }

        public override IViewPanel? CreateViewPanel(ViewerContext viewerContext)
        {
            var doc = viewerContext.getDocument();
            var multiRunConfig = MultiRunConfig.GetMultiRunConfig(doc);
            var pipelineDescriptor = DocumentPipelines.GetInstance(doc)?.Pipelines
               .FirstOrDefault(pd => pd.PipelineId == multiRunConfig?.PipelineId);
            if (multiRunConfig == null || pipelineDescriptor == null)
            {
                return null;
            }

            // Each created panel is logged as opened and as a first run, with no previous
            // configuration. The total field count is the number of well-plate entries, or 0 when
            // the document has no plate.
            var panel = new MultiRunPanel(viewerContext);
            
            var totalFieldCount = doc?.ImageContainer?.WellPlate?.Wells.Count() ?? 0;
            MultiRunPALogging.LogPanelOpen(doc);
            MultiRunPALogging.LogStartMultiRun(multiRunConfig, oldConfig: null, totalFieldCount, doc?.FilePath);
            return panel;
        }
    }
}
