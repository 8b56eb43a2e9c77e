/*
 * Contract for a pipeline view: its operation view parts, an error text for when there is no
 * experiment, and collapse, add-operation and scroll actions.
 */
using System.Collections.Generic;

namespace calnera.analysisui.viewpanel
{
    public interface IPipelineViewPart
    {
        IEnumerable<calnera.analysis.ui.IOperationViewPart> GetOperationViewParts();
        /// <summary>
        /// Looks up the operation view part that belongs to the given operation adapter.
        /// </summary>
        calnera.analysis.ui.IOperationViewPart FindPipelinePart(calnera.analysis.core.OperationAdapter operationAdapter);

        string NoExperimentError { get; set; }

        void SetCollapsed(bool collapsed);
        void ShowAddOperation();
        void MakeActivePreviewControlVisible();
    }
}
