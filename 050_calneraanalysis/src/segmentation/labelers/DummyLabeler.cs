/*
 * Labeler that does nothing: Run returns success at once without touching the request, so it
 * writes neither labels nor a label count.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.ImageAbstraction;

namespace calnera.analysis.segmentation.labelers
{
    public class DummyLabeler : Labeler
    {
        public override OperationResult Run(LabelerRequest request, IProgressMonitor monitor)
        {
            return OperationResult.Ok();
        }
    }
}
