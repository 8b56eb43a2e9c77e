/*
 * Finds the first operation whose primary output port writes voxels into the given document and
 * image set, comparing both by reference.
 */
namespace calnera.analysis.core
{
    using calnera.ImageAbstraction;


    public static class PipelineUtils
    {
        public static OutputPort? FindVoxelOutputPort(this Pipeline pipeline, IDocument? document, IImage5D image)
        {
            for (int i = 0; i < pipeline.Count; ++i)
            {
                OperationAdapter operationAdapter = pipeline[i];
                // get last output
                if (operationAdapter.Operation.OutputPorts.Count > 0)
                {
                    OutputPort primaryPort = operationAdapter.Operation.GetPrimaryOutputPort()!;
                    Storage storage = primaryPort.Storage!;
                    // An operation that has outputs but no storage yet ends the whole scan, so
                    // later operations are not checked and null is returned.
                    if (storage == null)
                    {
                        break;
                    }

                    // Reference identity only: a null document matches only storage whose Document
                    // is also null.
                    if (storage is VoxelStorage voxelStorage
                        && ReferenceEquals(voxelStorage.Document, document)
                        && ReferenceEquals(voxelStorage.Scope, image))
                    {
                        return primaryPort;
                    }
                }
            }

            return null;
        }
    }
}
