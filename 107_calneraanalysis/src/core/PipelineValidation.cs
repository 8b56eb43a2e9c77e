/*
 * Scans a pipeline's operations once and records, as flags, whether it has voxel operations,
 * stores a voxel result in a new document, creates objects, or stores or exports results. The
 * flags come from each operation's category, plus a separate check on VoxelResultOperation.
 */
namespace calnera.analysis.core
{
    using calnera.analysis.impl;

    public class PipelineValidation
    {
        public bool HasVoxelOperations;
        public bool StoresVoxelResult;
        public bool HasSegmenter;
        public bool HasStoreOperation;

        public static PipelineValidation ValidatePipeline(Pipeline pipeline)
        {
            var validation = new PipelineValidation();

            foreach (OperationAdapter oa in pipeline.Items)
            {
                Operation o = oa.Operation;
                OperationCategory category = o.Descriptor.Category;
                if (category == OperationCategory.VoxelOperations)
                {
                    validation.HasVoxelOperations = true;

                    if (o is IVoxelOperation vo
                        && vo.OutputMode == VoxelOperationOutputMode.NewDocument)
                    {
                        // Voxel operations count as storing a result only when they write to a new
                        // document.
                        validation.StoresVoxelResult = true;
                    }
                }
                else if (category == OperationCategory.CreateObjectsOperations)
                {
                    validation.HasSegmenter = true;
                }
                else if (category == OperationCategory.StoreOperations)
                {
                    // Store operations set the flag only when they really store objects; export
                    // operations below always do.
                    if (o is IObjectStoreOperation oso
                        && oso.StoresObjects)
                    {
                        validation.HasStoreOperation = true;
                    }
                }
                else if (category == OperationCategory.ExportOperations)
                {
                    validation.HasStoreOperation = true;
                }

                // Checked for every operation whatever its category, so a result operation with
                // mode NewDocument also marks the voxel result as stored.
                if (o is VoxelResultOperation vro)
                {
                    VoxelResultMode mode = vro.Mode;

                    if (mode == VoxelResultMode.NewDocument)
                    {
                        validation.StoresVoxelResult = true;
                    }
                }
            }

            return validation;
        }
    }
}
