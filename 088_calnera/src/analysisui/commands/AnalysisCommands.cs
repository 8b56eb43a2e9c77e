using calnera.analysis.core;
using calnera.analysis.ui;

namespace calnera.analysisui.commands
{
    /// <summary>
    /// Pipeline edits of the analysis UI: adding, deleting and moving operations of an experiment's
    /// pipeline. Nothing changes while the pipeline is locked (a run is going on).
    /// </summary>
    public static class AnalysisCommands
    {
        /// <summary>
        /// Adds a new operation of the descriptor at the end of its category's place in the
        /// pipeline. Gives the index of the new operation, or -1 when it cannot be added.
        /// </summary>
        public static int AddOperation(Experiment experiment, OperationDescriptor descriptor)
        {
            if (experiment == null || descriptor == null)
                return -1;
            return AddOperation(experiment, new OperationAdapter(descriptor));
        }

        /// <summary>
        /// Adds the operation at the end of its category's place in the pipeline. Gives the index
        /// of the operation, or -1 when it cannot be added.
        /// </summary>
        public static int AddOperation(Experiment experiment, OperationAdapter operationAdapter)
        {
            if (experiment == null || operationAdapter == null)
                return -1;
            var range = experiment.Pipeline.GetInsertRange(operationAdapter.OperationDescriptor);
            if (!range.IsValid)
                return -1;
            return AddOperation(experiment, operationAdapter, range.Last) ? experiment.Pipeline.IndexOf(operationAdapter) : -1;
        }

        /// <summary>
        /// Adds a new operation of the descriptor at the index.
        /// </summary>
        public static bool AddOperation(Experiment experiment, OperationDescriptor descriptor, int index)
        {
            if (experiment == null || descriptor == null)
                return false;
            return AddOperation(experiment, new OperationAdapter(descriptor), index);
        }

        /// <summary>
        /// Adds the operation at the index.
        /// </summary>
        public static bool AddOperation(Experiment experiment, OperationAdapter operationAdapter, int index)
        {
            if (experiment == null || operationAdapter == null || index < 0 || experiment.IsLocked)
                return false;
            var pipeline = experiment.Pipeline;
            pipeline.Insert(index, operationAdapter);
            return pipeline.IndexOf(operationAdapter) != -1;
        }

        /// <summary>
        /// Removes the operation at the index. Operations the pipeline requires stay.
        /// </summary>
        public static bool DeleteOperator(Experiment experiment, int index)
        {
            if (experiment == null || experiment.IsLocked)
                return false;
            var pipeline = experiment.Pipeline;
            if (index < 0 || index >= pipeline.Count)
                return false;
            var operationAdapter = pipeline[index];
            if (operationAdapter.OperationDescriptor.IsRequired)
                return false;
            pipeline.Remove(operationAdapter);
            return pipeline.IndexOf(operationAdapter) == -1;
        }

        /// <summary>
        /// Moves the operation at fromIndex to toIndex.
        /// </summary>
        public static bool MoveOperation(Experiment experiment, OperationDescriptor descriptor, int fromIndex, int toIndex)
        {
            if (experiment == null || descriptor == null || experiment.IsLocked)
                return false;
            var pipeline = experiment.Pipeline;
            if (fromIndex < 0 || fromIndex >= pipeline.Count || toIndex < 0 || toIndex >= pipeline.Count)
                return false;
            var operationAdapter = pipeline[fromIndex];
            if (operationAdapter.OperationDescriptor != descriptor)
                return false;
            pipeline.Move(operationAdapter, toIndex);
            return pipeline.IndexOf(operationAdapter) == toIndex;
        }
    }
}
