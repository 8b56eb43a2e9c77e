/*
 * Base contract for deep-learning operations: the operation and model kind, input channels, a
 * running block, and a Begin/End pair around model loading.
 */
using calnera.analysis.core;
// using calnera.analysis.dl.models;

namespace calnera.analysis.operations.dl
{
    public interface IDLOperation
    {
        DLOperationTypes DLOperationType { get; }
        DLModelTypes ModelType { get; set; }
        InputId[] Channels { get; set; }
        BlockRunningOperation BlockRunningOperation { get; }

        void BeginLoadingModel();
        void EndLoadingModel();
    }
}
