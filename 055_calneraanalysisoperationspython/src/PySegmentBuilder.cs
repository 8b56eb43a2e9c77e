/*
 * Turns labeled or binary voxel buffers sent from a Python script into objects in an object
 * storage, one time point at a time. The static factory bundles the input voxel storage, the
 * output object storage, the connectivity and the hole setting with one object creator, merger and
 * publisher that the builder keeps for its whole life. A starting at_timepoint call begins a
 * publisher frame and empties the block list. Each create_segments call then labels one buffer and
 * stores its objects as a block. The closing at_timepoint call arranges the blocks in a grid,
 * passes them to the merger, optionally closes holes, then publishes and ends the frame. The
 * Python wrapper turns at_timepoint into a context manager, so these calls bracket a with
 * statement.
 */
using calnera.analysis.core;
using calnera.analysis.segmentation;
using calnera.analysis.segmentation.creators;
using calnera.analysis.segmentation.mergers;
using calnera.analysis.segmentation.publishers;
using calnera.analysis.segmentation.strategies;
using calnera.ImageAbstraction;
using calnera.objectstore.regionmask;
using calnera.objectstore;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.execution;
using calnera.processing.settings;
using ConnectivityType = calnera.processing.settings.ConnectivityType;
using TeltaTec.Scripting;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.analysis.operations.python
{
    /// <summary>
    /// Instances carry per-time-point state (the current time point and the collected blocks), so
    /// one builder should drive only one with statement at a time.
    /// </summary>
    [ScriptingType("calnera_operation.SegmentBuilder")]
    [ScriptingDoc("This is a helper class provided by the calnera_operation module to create segments from binary or labeled images. ")]
    [ScriptingTypeScope(ScriptingTypeScope.OperationAPI)]
    [ScriptingImport("typing")]
    [ScriptingImport("contextlib")]
    public class PySegmentBuilder
    {
        /// <summary>
        /// The values 0, 1 and 2 match the cases of GetConnectivityType. segment_builder accepts
        /// any other integer without complaint, but create_segments then throws ArgumentException.
        /// </summary>
        [ScriptingDoc("An integer constant for face connectivity")]
        public static int FACE_CONNECTIVITY = 0;
        [ScriptingDoc("An integer constant for fullXY connectivity")]
        public static int FULLXY_CONNECTIVITY = 1;
        [ScriptingDoc("An integer constant for full connectivity")]
        public static int FULL_CONNECTIVITY = 2;

        /// <summary>
        /// Kept as the raw script integer and converted on every create_segments call.
        /// </summary>
        private int m_connectivity;
        /// <summary>
        /// When false, FinishTimepoint runs CloseHoles on the merged objects before finalizing
        /// them.
        /// </summary>
        private bool m_allowHoles;
        /// <summary>
        /// The number of voxels trimmed from each side of a buffer to form a block's inner region.
        /// The factory fixes it at 1.
        /// </summary>
        private int m_overlap;
        /// <summary>
        /// Set when a time point starts, then stamped on block bounds and segmentation blocks and
        /// passed to Finalize and to the publisher frame calls.
        /// </summary>
        private int m_timepoint;
        /// <summary>
        /// Shared by every block's SegmentationRequest and by Finalize.
        /// </summary>
        private SegmentationInput m_input;
        private SegmentObjectCreator m_objectCreator;
        private ObjectMerger m_objectMerger;
        private ObjectStoragePublisher m_objectPublisher;
        /// <summary>
        /// Holds one block per create_segments call. It is cleared when a time point starts and is
        /// read, but not cleared, when it finishes.
        /// </summary>
        private List<SegmentationBlock> m_outputBlocks;

        /// <summary>
        /// The constructor is private so that instances come only from segment_builder, which sets
        /// every field.
        /// </summary>
        [ScriptingIgnore]
        private PySegmentBuilder()
        {
        }

        /// <summary>
        /// The working extent is taken from the input voxel storage and preview is off. The overlap
        /// is not a parameter and is always 1.
        /// </summary>
        [ScriptingName("segment_builder")]
        [ScriptingDoc("Instantiates a segment builder with necessary parameters.\r\n\r\n:param input_voxel_storage: The input voxel storage\r\n:param output_object_storage: The output object storage\r\n:param connectivity: The connectivity. Can be one of ?_CONNECTIVITY constants. Defaults to FULL_CONNECTIVITY.\r\n:param allow_holes: The boolean value which decides wether output objects can have holes or not. Defaults to True.")]
        public static PySegmentBuilder segment_builder(PyVoxelStorage input_voxel_storage, PyObjectStorage output_object_storage, int connectivity = 2, bool allow_holes = true)
        {
            return new PySegmentBuilder
            {
                m_input = new SegmentationInput
                {
                    CalculatePreview = false,
                    InputVoxelStorage = input_voxel_storage.Storage,
                    OutputObjectStorage = output_object_storage.Storage,
                    PreviewResult = null,
                    WorkingExtent = input_voxel_storage.Extent
                },
                m_connectivity = connectivity,
                m_allowHoles = allow_holes,
                m_overlap = 1,
                m_objectCreator = new SegmentObjectCreator(),
                m_objectMerger = new ObjectMerger(),
                m_objectPublisher = new ObjectStoragePublisher(),
                m_outputBlocks = new List<SegmentationBlock>()
            };
        }

        /// <param name="timepoint">int; The time point (0-based index).</param>
        /// <summary>
        /// Starts a process of creating and merging segments at the given time point. This method is used in a with statement and takes care of merging and publishing a set of objects once the statement is left.
        /// </summary>
        [ScriptingName("at_timepoint")]
        [ScriptingDoc("Starts a process of creating and merging segments at the given time point. This method is used in a with statement and takes care of merging and publishing a set of objects once the statement is left.\r\n\r\n:param timepoint: int; The time point (0-based index).")]
        [ScriptingCustomCode(
@"@contextlib.contextmanager
def at_timepoint(self, timepoint) -> None:",
@"
    
    try:
        yield CallRemote.call_on_object(self.instance_id, self.TYPENAME, 'at_timepoint',
                            [timepoint, True],
                            check_return_type = None)
    except:
        raise
    else:
        CallRemote.call_on_object(self.instance_id, self.TYPENAME, 'at_timepoint',
                            [timepoint, False],
                            check_return_type = None)
")]
        public void at_timepoint(int timepoint, bool start)
        {
            // The Python wrapper sends true on entering the with block. It sends false only when
            // the body finishes without raising, so an exception leaves the frame begun, with
            // nothing merged or published.
            if (start)
            {
                m_timepoint = timepoint;
                // Drops blocks left from an earlier time point, including one whose with body
                // raised before finishing.
                m_outputBlocks.Clear();
                // The frame is opened here because FinishTimepoint's Process and FinishFrame calls
                // expect it to be open.
                m_objectPublisher.BeginFrame(m_input.OutputObjectStorage, m_timepoint, new NullProgressMonitor());
            }
            else
            {
                // Merges and publishes everything collected since the matching start call.
                FinishTimepoint();
            }
        }

        /// <param name="buffer">Union[array.array, numpy.array]; The input labeled/binary buffer, numpy array or array.array.</param>
        /// <param name="bounds">Union[calnera_core.Bounds3D, tuple]; A Bounding box or a tuple of starting coordinates and size of the buffer: (x, y, z, size).</param>
        /// <summary>
        /// Creates segments from labeled/binary data.
        /// </summary>
        [ScriptingCustomCode(
@"def create_segments(self, buffer, bounds: Union[calnera_core.Bounds3D, tuple]) -> None:",

@"
    # it MUst moveto the class init
    supported_types = ['array', 'ndarray']

    buffer_type = type(buffer).__name__

    if buffer_type == 'array':
        pixel_type = buffer.typecode
    elif buffer_type == 'ndarray':
        pixel_type = buffer.dtype
    else:
        raise RuntimeError('unsupported buffer type')

    if pixel_type == 'B' or pixel_type == bool:
        pixelType = 0
    elif pixel_type == 'H':
        pixelType = 1
    elif pixel_type == 'I':
        pixelType = 2
    elif pixel_type == 'f':
        pixelType = 3
    else:
        pixelType = -1
    

    if isinstance(bounds, tuple) and len(bounds) == 2:
        (start, size) = bounds
        bounds = calnera_core.Bounds3D()
        if len(start) == 3:
            (bounds.x1, bounds.y1, bounds.z1) = start
        else:
            raise Exception('start coordinates of input bounds must have three elements (x, y, z)')
        if len(size) == 2:
            (bounds.x2, bounds.y2) = (start[0] + size[0] -1, start[1]+size[1]-1)
            bounds.z2 = bounds.z1
        elif len(size) == 3:
            (bounds.x2, bounds.y2, bounds.z2) = (start[0] + size[0] -1, start[1]+size[1]-1, start[2]+size[2]-1)
        else:
            raise Exception('size of input bounds can only have two or three elements, (x, y) or (x, y, z), in case of two elements z is considered to be 1.')
    elif isinstance(bounds, calnera_core.Bounds3D):
        pass
    else:
        raise Exception('Invalid type for argument bounds. It can only be a Bounds3D or a tuple of two tuples (start, size)!')
    
    CallRemote.call_on_object(self.instance_id, self.TYPENAME, 'create_segments',
                            [{""X1"":bounds.x1, ""Y1"":bounds.y1,""Z1"":bounds.z1,""X2"":bounds.x2,""Y2"":bounds.y2,""Z2"":bounds.z2}, pixelType],
                            check_return_type = None, raw_data = buffer)
")]
        [ScriptingDoc("Creates segments from labeled/binary data.\r\n\r\n:param buffer: Union[array.array, numpy.array]; The input labeled/binary buffer, numpy array or array.array.\r\n:param bounds: Union[calnera_core.Bounds3D, tuple]; A Bounding box or a tuple of starting coordinates and size of the buffer: (x, y, z, size).")]
        public void create_segments(ScriptingRawInputData buffer, Bounds3D input_bounds, int pixelType)
        {
            // The full region covers the whole buffer. The Python wrapper builds bounds
            // inclusively, so start (10,20,5) with size (64,32) gives X2=73, Y2=51 and Z2=5, a
            // single plane.
            ImageRegion imageRegion = new ImageRegion(
                                                input_bounds.X1,
                                                input_bounds.Y1,
                                                input_bounds.Z1,
                                                input_bounds.SizeX,
                                                input_bounds.SizeY,
                                                input_bounds.SizeZ);

            // Shrinks the region by the overlap on each side, clamped so it never becomes empty.
            // For X1=0, X2=99, SizeX=100 this gives left 1 and width 98. For a one-voxel-thick
            // axis, left stays X1 and the size stays 1.
            var left = Math.Min(input_bounds.X1 + m_overlap, input_bounds.X2);
            var top = Math.Min(input_bounds.Y1 + m_overlap, input_bounds.Y2);
            var front = Math.Min(input_bounds.Z1 + m_overlap, input_bounds.Z2);
            var width = Math.Max(input_bounds.SizeX - 2 * m_overlap, 1);
            var height = Math.Max(input_bounds.SizeY - 2 * m_overlap, 1);
            var depth = Math.Max(input_bounds.SizeZ - 2 * m_overlap, 1);

            ImageRegion innerImageRegion = new ImageRegion(
                                                left, 
                                                top, 
                                                front,
                                                width,
                                                height,
                                                depth);

            PixelType type = ConvertPixelType(pixelType);
            IPixelTypeInformation pixelTypeInfo = type.Info();
            // Only scalar pixel types can be labeled.
            if (pixelTypeInfo.IsCompound)
            {
                throw new ArgumentException("Unsupported PixelType.");
            }

            // Computed as a long so large blocks cannot overflow int: 2048 × 2048 × 1024 voxels is
            // already past int.MaxValue.
            long voxelCount = (long)input_bounds.SizeX * (long)input_bounds.SizeY * (long)input_bounds.SizeZ;
            // Pixel sizes of 1.0 mean labeling works in voxel units. T records the current time
            // point.
            var processingBlock = new ProcessingBlock()
            {
                Bounds = new BlockBounds()
                {
                    X1 = input_bounds.X1,
                    X2 = input_bounds.X2,
                    Y1 = input_bounds.Y1,
                    Y2 = input_bounds.Y2,
                    Z1 = input_bounds.Z1,
                    Z2 = input_bounds.Z2,
                    T = m_timepoint,
                    PixelSizeX = 1.0,
                    PixelSizeY = 1.0,
                    PixelSizeZ = 1.0
                },
                Type = type,
                Buffer = pixelTypeInfo.CreateArray(voxelCount)
            };
            // Copies exactly as many bytes as the script sent, so the payload must be laid out in
            // the element type its code names. Buffer.BlockCopy throws ArgumentException if the
            // payload holds more bytes than the destination.
            Buffer.BlockCopy(buffer.Data.Value.Array, buffer.Data.Value.Offset, processingBlock.Buffer, 0, buffer.Data.Value.Count);

            // Receives one uint label per voxel and shares the input block's bounds.
            var labelBlock = new LabelProcessingBlock()
            {
                Bounds = processingBlock.Bounds,
                Buffer = new uint[voxelCount]
            };

            // An unsupported connectivity value throws here, after the buffer has already been
            // copied.
            var settings = new LabelImageSegmentationSettings() { Connectivity = GetConnectivityType(m_connectivity), SplitComponents = true };
            // Labels connected components in the buffer. maximumLabel reports the highest label
            // written, which the object creator uses as its label count.
            ProcessingExecutor.ProcessImageToLabel(
                        ImageSegmentationIdentifiers.LabelImageSegmentationFilterID,
                        new IProcessingSettings[] { settings },
                        processingBlock,
                        labelBlock,
                        out long maximumLabel,
                        new NullProgressMonitor());

            // Both region fields get the full buffer region, so the creator treats the whole
            // buffer as usable.
            ObjectCreatorRequest objectCreatorRequest = new ObjectCreatorRequest();
            objectCreatorRequest.Region = imageRegion;
            objectCreatorRequest.RegionWithoutBorder = imageRegion;
            objectCreatorRequest.Labels = labelBlock.Buffer;
            objectCreatorRequest.LabelCount = (int)maximumLabel;

            // Fills objectCreatorRequest.Objects with one mask per label.
            m_objectCreator.Process(objectCreatorRequest, new NullProgressMonitor());

            // All six borders are flagged for checking. The inner region is the trimmed one, while
            // the region without border equals the full region.
            SegmentationBlock segmentationBlock = new SegmentationBlock();
            segmentationBlock.CheckBackBorder = true;
            segmentationBlock.CheckBottomBorder = true;
            segmentationBlock.CheckFrontBorder = true;
            segmentationBlock.CheckLeftBorder = true;
            segmentationBlock.CheckRightBorder = true;
            segmentationBlock.CheckTopBorder = true;
            segmentationBlock.Region = imageRegion;
            segmentationBlock.RegionWithoutBorder = imageRegion;
            segmentationBlock.InnerRegion = innerImageRegion;
            segmentationBlock.Objects = objectCreatorRequest.Objects;
            segmentationBlock.Frame = m_timepoint;
            segmentationBlock.PerformPlaneWise = false;
            // Each block refers to the same shared input.
            segmentationBlock.Request = new SegmentationRequest { Input = m_input };

            m_outputBlocks.Add(segmentationBlock);
        }

        [ScriptingIgnore]
        private void FinishTimepoint()
        {
            // Finishing a time point without any create_segments call is treated as an error.
            if (m_outputBlocks.Count == 0)
            {
                throw new Exception("There is no segmentation block available. Make sure create_segments has been set and used correctly.");
            }

            // The distinct sorted block origins on each axis become the grid axes. Blocks at lefts
            // {0,100}, tops {0} and fronts {0,50} give a 2×1×2 grid, and the block at (100,0,50)
            // lands in cell [1,0,1].
            int[] leftCoordinates = m_outputBlocks.Select(block => block.RegionWithoutBorder.Left).Distinct().OrderBy(x => x).ToArray();
            int[] topCoordinates = m_outputBlocks.Select(block => block.RegionWithoutBorder.Top).Distinct().OrderBy(y => y).ToArray();
            int[] frontCoordinates = m_outputBlocks.Select(block => block.RegionWithoutBorder.Front).Distinct().OrderBy(z => z).ToArray();

            SegmentationBlock[,,] outputBlocks = new SegmentationBlock[leftCoordinates.Length, topCoordinates.Length, frontCoordinates.Length];
            // If two blocks share an origin, the one added later overwrites the earlier one in the
            // grid.
            foreach (SegmentationBlock block in m_outputBlocks)
            {
                int x = Array.IndexOf(leftCoordinates, block.RegionWithoutBorder.Left);
                int y = Array.IndexOf(topCoordinates, block.RegionWithoutBorder.Top);
                int z = Array.IndexOf(frontCoordinates, block.RegionWithoutBorder.Front);
                outputBlocks[x, y, z] = block;
            }
            // Cells with no block get a 1×1×1 placeholder with no objects, so the merger sees a
            // fully populated grid.
            for (int x = 0; x < leftCoordinates.Length; ++x)
            {
                for (int y = 0; y < topCoordinates.Length; ++y)
                {
                    for (int z = 0; z < frontCoordinates.Length; ++z)
                    {
                        if (outputBlocks[x, y, z] == null)
                        {
                            ImageRegion region = new ImageRegion(leftCoordinates[x], topCoordinates[y], frontCoordinates[z], 1, 1, 1);
                            outputBlocks[x, y, z] = new SegmentationBlock
                            {
                                Region = region,
                                RegionWithoutBorder = region,
                                InnerRegion = region,
                                PerformPlaneWise = false,
                                Objects = new List<RegionMask3D>()
                            };
                        }
                    }
                }
            }

            // The merger receives the whole grid at once.
            m_objectMerger.MergeBlocks(outputBlocks, new NullProgressMonitor());
            // The merged objects are read from the first cell of the grid.
            List<RegionMask3D> outputObjects = outputBlocks[0, 0, 0].Objects;

            if (!m_allowHoles)
            {
                // CloseHoles replaces the list with its output.
                m_objectCreator.CloseHoles(outputObjects, out outputObjects, new NullProgressMonitor());
            }

            // Turns the masks into storage objects for the shared input and the current time
            // point.
            m_objectCreator.Finalize(m_input, m_timepoint, outputObjects, out List<StorageObject> finalObjects, new NullProgressMonitor());
            // Every object is passed as new, and an empty list is passed as the second collection.
            m_objectPublisher.Process(finalObjects, new List<StorageObject>(), m_input.OutputObjectStorage, new NullProgressMonitor());
            // Closes the frame opened by the starting at_timepoint call.
            m_objectPublisher.FinishFrame(m_input.OutputObjectStorage, m_timepoint, new NullProgressMonitor());
        }

        [ScriptingIgnore]
        private ConnectivityType GetConnectivityType(int connectivity)
        {
            // Maps the script constants FACE_CONNECTIVITY, FULLXY_CONNECTIVITY and
            // FULL_CONNECTIVITY (0, 1, 2) to the library enum.
            switch (connectivity)
            {
                case 0:
                    return ConnectivityType.Face;
                case 1:
                    return ConnectivityType.FullXY;
                case 2:
                    return ConnectivityType.Full;
                default:
                    throw new ArgumentException("Unsupported Connectivity Type.");
            }
        }

        [ScriptingIgnore]
        private PixelType ConvertPixelType(int pixelType)
        {
            switch (pixelType)
            {
                case 0:
                    return PixelType.UInt8;
                case 1:
                    return PixelType.UInt16;
                case 2:
                    return PixelType.UInt32;
                case 3:
                    return PixelType.Float;
                default:
                    throw new ArgumentException("Unsupported PixelType.");
            }
        }
    }
}
