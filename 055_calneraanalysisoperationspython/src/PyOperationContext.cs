/*
 * Holds the input and output storages and the progress monitor of one operation run, and hands
 * Python wrappers for them. get_input and get_output build a new voxel or object wrapper for the
 * storage at an index on each call. Output voxel wrappers also carry the offset of the output's
 * cropped bounds from those of the input at the same index. get_scaled_input derives a zoomed
 * extent and builds a zoomed voxel storage from it. Warnings are exposed only through hidden
 * accessors.
 */
using System;
using System.Collections.Generic;
using calnera.analysis.core;
using calnera.ImageAbstraction;
using TeltaTec.Scripting;
using Bounds4D = calnera.analysis.core.Bounds4D;

namespace calnera.analysis.operations.python
{
    /// <summary>
    /// Acts as a repository for the operation data storages. It provides access to inputs and outputs. 
    /// </summary>
    [ScriptingTypeAttribute("calnera_operation.OperationContext")]
    [ScriptingDoc("Acts as a repository for the operation data storages. It provides access to inputs and outputs.")]
    [ScriptingTypeScope(ScriptingTypeScope.OperationAPI)]
    public class PyOperationContext
    {
        private IProgressMonitor m_monitor;
        /// <summary>
        /// The lists are kept as passed, not copied, so later changes by the caller are seen here.
        /// </summary>
        private List<Storage> m_inputStorages;
        private List<Storage> m_outputStorages;
        private List<string> m_warningList = new List<string>();
        private bool m_hasWarnings;

        [ScriptingIgnore]
        public PyOperationContext(List<Storage> inputs, List<Storage> outputs, IProgressMonitor monitor)
        {
            m_inputStorages = inputs;
            m_outputStorages = outputs;
            m_monitor = monitor;
        }

        #region Scripting Interface
        [ScriptingDoc(@"Returns the operation's input storage with the given index (0-based). In a voxel and segmentation operation, an object of this type will return an input voxel storage. In a segment modification operation, it will return an input object storage and/or an input voxel storage.

:param index: The input (0-based index). Defaults to 0.
:return: The input voxel/object storage")]
        public IPyStorage get_input(int index = 0)
        {
            // An index outside the list makes the List indexer throw ArgumentOutOfRangeException;
            // a null entry throws ArgumentNullException.
            var storage = m_inputStorages[index];
            if (storage == null)
            {
                throw new ArgumentNullException();
            }

            // Voxel storage is checked first. A storage that is neither voxel nor object storage
            // ends in a general Exception.
            var voxelStorage = storage as VoxelStorage;
            var objectStorage = storage as ObjectStorage;
            if (voxelStorage != null)
            {
                return new PyVoxelStorage(voxelStorage);
            }
            else if (objectStorage != null)
            {
                return new PyObjectStorage(objectStorage);
            }
            throw new Exception("Invalid Type.");
        }

        [ScriptingDoc(@"Returns the output storage with the given index (0-based). In a voxel operation, an object of this type will return an output voxel storage. In a segment generation or segment modification operation, it will return an output object storage.

:param index: The output (0-based index). Defaults to 0.
:return: The output voxel/object storage ")]
        public IPyStorage get_output(int index = 0)
        {
            var storage = m_outputStorages[index];
            if (storage == null)
            {
                throw new ArgumentNullException();
            }

            if (storage is VoxelStorage voxelStorage)
            {
                // The output index also indexes the inputs, so a voxel output at index i needs an
                // input at index i.
                var input = m_inputStorages[index];
                // Example: output cropped X1 = 10 and input cropped X1 = 4 give xoffset 6; Y, Z
                // and T are derived the same way.
                var xoffset = storage.Extent.CroppedBounds.X1 - input.Extent.CroppedBounds.X1;
                var yoffset = storage.Extent.CroppedBounds.Y1 - input.Extent.CroppedBounds.Y1;
                var zoffset = storage.Extent.CroppedBounds.Z1 - input.Extent.CroppedBounds.Z1;
                var toffset = storage.Extent.CroppedBounds.T1 - input.Extent.CroppedBounds.T1;
                return new PyVoxelStorage(voxelStorage, xoffset, yoffset, zoffset, toffset);
            }
            else if (storage is ObjectStorage objectStorage)
            {
                return new PyObjectStorage(objectStorage);
            }
            throw new Exception("Invalid Type.");
        }

        [ScriptingDoc(@"Returns the downscaled version of input storage using nearest neighbor. By default, it returns the downscaled version of the first input storage.

:param factor:Union[float, tuple]; A float value which will be applied to all 3 dimensions, a tuple of two elements for x-y and z dimensions or a tuple of three elements for x_factor, y_factor, and z_factor.
:param index: int; The input (0-based index). Defaults to 0.
:return: VoxelStorage; The downscaled input voxel storage")]
        [ScriptingCustomCode(@"def get_scaled_input(self, factor:typing.Union[float, tuple], index = 0) -> 'calnera_operation.VoxelStorage':", @"           
    if(isinstance(factor, tuple)):
        if len(factor) == 2:
            (x_factor, z_factor) = factor
            y_factor = x_factor
        elif len(factor) == 3:
            (x_factor, y_factor, z_factor) = factor
        else:
            raise RuntimeError(""factor can only have one, two or three dimensions"")
    else:
        x_factor = factor
        y_factor = factor
        z_factor = factor

    result = CallRemote.call_on_object(self.instance_id, self.TYPENAME, ""get_scaled_input"",
                                [x_factor, y_factor, z_factor, index], check_return_type = list)

    return create_instance_for(result)

")]
        public PyVoxelStorage get_scaled_input(double x_factor, double y_factor, double z_factor, int index)
        {
            var sourceInput = m_inputStorages[index];

            // Object inputs are rejected here; any other non-voxel type fails later at the
            // VoxelStorage cast with InvalidCastException.
            if (sourceInput is ObjectStorage)
            {
                throw new Exception("Only voxel inputs can have scaled version.");
            }

            Extent ext;
            // The zoomed extent is derived from the same input as the source storage, so the new
            // storage and its extent match.
            CreateZoomedExtents(m_inputStorages[index].Extent, x_factor, y_factor, z_factor, out ext);

            var zoomedStorage = StorageFactory.CreateZoomedVoxelStorage((VoxelStorage)sourceInput, ext);

            // A null zoomed storage becomes an ArgumentNullException instead of a wrapper around
            // null.
            return new PyVoxelStorage(zoomedStorage ?? throw new ArgumentNullException());
        }

        [ScriptingDoc(@"Notifies the analysis pipeline of the progress of the operation in the script.

:param work_done_percentage: The current progress of the process in percent.")]
        public void notify_progress(double work_done_percentage)
        {
            // Without a monitor, progress reports are dropped silently; otherwise the value is
            // passed on unchanged.
            if (m_monitor != null)
            {
                m_monitor.SetWorkDone(work_done_percentage);
            }
        }

        [ScriptingIgnore]
        public bool has_warnings
        {
            [ScriptingHiddenAPI]
            get
            {
                return m_hasWarnings;
            }
            private set
            {
                m_hasWarnings = value;
            }
        }

        [ScriptingIgnore]
        public string[] warnings
        {
            [ScriptingHiddenAPI]
            get
            {
                // A copy is returned, so callers can't change the stored warnings.
                return m_warningList.ToArray();
            }
        }
        #endregion

        /// <summary>
        /// The extent is always cloned, but its bounds and pixel size change only when at least one
        /// factor is below 1. Factors of 1 or more on every axis return an unchanged clone.
        /// </summary>
        private static void CreateZoomedExtents(Extent inputExtent, double zoomX, double zoomY, double zoomZ, out Extent zoomedExtent)
        {
            zoomedExtent = inputExtent.Clone();

            var zoomedCompleteBounds = inputExtent.CompleteBounds;
            var zoomedCroppedBounds = inputExtent.CroppedBounds;

            if (zoomX < 1 || zoomY < 1 || zoomZ < 1)
            {
                // Once any factor is below 1, all three factors go to Scale together, for both the
                // complete and the cropped bounds.
                zoomedCompleteBounds = Bounds4D.Scale(zoomedCompleteBounds, zoomX, zoomY, zoomZ);
                zoomedCroppedBounds = Bounds4D.Scale(zoomedCroppedBounds, zoomX, zoomY, zoomZ);

                // The factors are recomputed from the sizes Scale produced, so the pixel size
                // follows the real new size. Example: SizeX 100 scaled to 50 gives zoomX 0.5, and
                // pixel X 1.0 becomes 2.0.
                zoomX = zoomedCompleteBounds.SizeX / (double)inputExtent.CompleteBounds.SizeX;
                zoomY = zoomedCompleteBounds.SizeY / (double)inputExtent.CompleteBounds.SizeY;
                zoomZ = zoomedCompleteBounds.SizeZ / (double)inputExtent.CompleteBounds.SizeZ;

                zoomedExtent.CompleteBounds = zoomedCompleteBounds;
                zoomedExtent.CroppedBounds = zoomedCroppedBounds;
                zoomedExtent.PixelSize = new PixelSize(inputExtent.PixelSize.X / zoomX, inputExtent.PixelSize.Y / zoomY, inputExtent.PixelSize.Z / zoomZ);
            }
        }
    }
}
