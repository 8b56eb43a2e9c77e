/*
 * Subtracts a second, background image set from the input image set block by block through a
 * BackgroundVaryingCorrectionFilter, producing either output data or a preview. Prepare optionally
 * computes one shift value shared by every frame. Init opens the second image set and records
 * whether it has only one channel, frame or plane. PrepareBlocks and FinishBlocks initialize and
 * release the filter around the block calls, each of which reads the matching region of both image
 * sets and hands them to Process or Preview. Release closes the second image set storage.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.preview;
using calnera.analysis.utils;
using calnera.analysis.binaryImageToImage.filters;
using calnera.ImageAbstraction;
using calnera.processing.data;
using calnera.processing.execution;
using calnera.processing.settings;
using System;
using System.Drawing;

namespace calnera.analysis.binaryImageToImage.processing
{
    /// <summary>
    /// Holds per-run state set by Prepare and Init that the block methods read, so those two must
    /// run before any ProcessBlock call.
    /// </summary>
    internal class BackgroundImagesetSubtractionProcessor : BackgroundCorrectionBaseProcessor
    {
        /// <summary>
        /// Refilled on each Preview call from the filter; index 1 describes the filtered result
        /// layer and index 0 the second image set layer.
        /// </summary>
        private PreviewLayerDescription[] m_previewLayerDescriptions;

        public BackgroundVaryingCorrectionFilter Filter
        { get; set; }

        public String SecondImageSet
        {
            get;
            set;
        }

        /// <summary>
        /// One entry per frame of the cropped range, indexed by frame minus m_frameOffset; entries
        /// stay null unless the subtraction type is PreserveBrightAndDark, and then all share the
        /// same array.
        /// </summary>
        private double[][] m_shifts;
        private int m_frameOffset;
        /// <summary>
        /// Opened by Init and closed by Release; null when no second image set is named.
        /// </summary>
        private VoxelStorage m_tempVoxelStorage;
        /// <summary>
        /// Taken from the second image set's extent; when true, ReadBlockTempStorage uses its only
        /// channel, frame 0 or plane 0 for every input block.
        /// </summary>
        private bool m_singlePlane, m_singleFrame, m_singleChannel;
        
        public override ProcessingProperties ProcessingProperties
        {
            get
            {
                var properties = new ProcessingProperties(Filter.ProcessingProperties(InputStorage.Scope.PixelSize,InputStorage.Scope.PixelType));
                // Adds two pixels of the input type per voxel on top of the filter's own need, for
                // example 4 bytes for 2-byte pixels.
                properties.OverallVoxelSizeDuringProcessing += InputStorage.Scope.PixelType.Info().SizeInBytes * 2;
                // No kernel margin is requested around blocks.
                properties.Kernel = new KernelSize(0);
                return properties;
            }
        }


        public override OperationResult Prepare(Extent extent, IProgressMonitor monitor)
        {
            int n = extent.CroppedBounds.SizeT;
            m_frameOffset = extent.CroppedBounds.T1;
            m_shifts = new double[n][];
            // The shift is computed once over the whole extent and the same array is stored for
            // every frame, so frames 5 to 9 give five slots that all point to one array.
            if (Filter.SubtractionType == SubtractionType.PreserveBrightAndDark)
            {
                var submonitor = new SubProgressMonitor(monitor, 1.0);
                var shift = ComputeShiftValue(extent, submonitor);
                for (int i = 0; i < n; i++)
                {
                    m_shifts[i] = shift;
                }
            }
            return base.Prepare(extent, monitor);
        }

        public override OperationResult Init(Extent extent, IProgressMonitor monitor)
        {
            try
            {
                // A missing set name is reported as an error result and leaves no storage for
                // Release to close.
                if (SecondImageSet == null)
                {
                    m_tempVoxelStorage = null;
                    return OperationResult.Error("No valid second image set.");

                }
                m_tempVoxelStorage = StorageFactory.CreateSourceVoxelStorage(DocumentName, SecondImageSet, extent);
                // These flags let a background with one channel, one frame or one plane be applied
                // across a larger input.
                m_singleChannel = m_tempVoxelStorage.Extent.Channels.Length == 1;
                m_singleFrame = m_tempVoxelStorage.Extent.CompleteBounds.SizeT == 1;
                m_singlePlane = m_tempVoxelStorage.Extent.CompleteBounds.SizeZ == 1;
            }
            catch { throw new Exception("Could not access second Image Set"); }
            return base.Init(extent, monitor);
        }

        public override OperationResult Release(Extent extent, Boolean cleanUpOnly, IProgressMonitor monitor)
        {
            // The null check covers a run where Init returned early or threw before the storage
            // was opened.
            m_tempVoxelStorage?.Close(null, false, false,new NullProgressMonitor());

            return base.Release(extent, cleanUpOnly, monitor);
        }

        public override OperationResult PrepareBlocks(Block[,,] blocks, IProgressMonitor monitor)
        {
            // The filter's thread count is limited to what this processor may use per block;
            // FinishBlocks resets it to -1.
            Filter.MaximumNumberOfThreads = GetAvailableNumberOfThreadsPerBlock();
            Filter.Initialize(InputStorage.GetPixelSize(), InputStorage.Scope.PixelType);
            return base.PrepareBlocks(blocks, monitor);
        }

        public override OperationResult ProcessBlock(Block block, IProgressMonitor monitor)
        {
            if (CalculatePreview)
            {
                return ProcessBlock(block, monitor, Preview);
            }
            else
            {
                return ProcessBlock(block, monitor, Process);
            }
        }

        public override OperationResult FinishBlocks(Block[,,] blocks, Boolean cleanUpOnly, IProgressMonitor monitor)
        {
            Filter.Release();
            Filter.MaximumNumberOfThreads = -1;
            return MonitorUtils.Result(monitor);
        }

        public override Double RequiredWorkAmount(Extent extent, Int32 step)
        {
            switch (step)
            {
                case 1: 
                    // Step 1 carries one unit only when Prepare computes the shift, matching the
                    // sub-monitor of 1.0 used there.
                    return Filter.SubtractionType == SubtractionType.PreserveBrightAndDark ? 1d : 0d;
                case 4: return 1.0;
                default: return 0.0;
            }
        }

        /// <summary>
        /// Reads the second image set and then the input over the usable data bounds of the input
        /// channel, so both blocks cover the same area, and passes them to the executor; of ten
        /// progress units, one goes to each read and eight to the executor.
        /// </summary>
        protected OperationResult ProcessBlock(Block block, IProgressMonitor monitor, Func<Block, ProcessingBlock, ProcessingBlock, IProgressMonitor, OperationResult> executor)
        {
            monitor.BeginTask(10);
            ProcessingBlock input, input2;
            OperationResult result = OperationResult.Ok();

            //make source and second image set bounds equal
            Bounds4D sameBoundsForBoth = VoxelStorageUtil.GetUsableDataBoundsForChannel(InputStorage, InputChannel);


            input2 = ReadBlockTempStorage(sameBoundsForBoth, block, InputChannel, ProcessingProperties, new SubProgressMonitor(monitor, 1.0));

            input = ReadBlock(sameBoundsForBoth, block, ProcessingProperties, new SubProgressMonitor(monitor, 1.0));
            // Only the input read is checked for null and cancellation here.
            if (input == null || monitor.IsCanceled) return OperationResult.Canceled();

            result += executor(block, input, input2, new SubProgressMonitor(monitor, 8.0));
            if (!result.IsOk) return result;
            monitor.Done();

            return result + MonitorUtils.Result(monitor);
        }

        protected OperationResult Process(Block block, ProcessingBlock input, ProcessingBlock input2, IProgressMonitor monitor)
        {
            ProcessingBlock output = VoxelDataLoader.InitOutputBlock(OutputStorage ?? InputStorage, block, OutputChannel);

            OperationResult overallResult = OperationResult.Ok();

            // The block's estimated working memory is reported as GC pressure while the filter
            // runs and removed in the finally block, even on an early return.
            long blockMemory = ProcessingProperties.OverallVoxelSizeDuringProcessing * input.Volume;
            GC.Collect();
            GC.AddMemoryPressure(blockMemory);
            monitor.BeginTask(6.0);
            try
            {
                // Block frames must lie within the cropped range given to Prepare, since the
                // offset maps absolute frame numbers into m_shifts.
                Filter.Shift = m_shifts[block.Frame - m_frameOffset];

                // When a MinMaxGatherer is present the filter gets 4 of the 6 units instead of 5.
                overallResult += Filter.Run(input, input2, output, new SubProgressMonitor(monitor, MinMaxGatherer != null ? 4.0 : 5.0));

                if (!overallResult.IsOk) return overallResult;
                WriteBlock(output, new SubProgressMonitor(monitor, 1.0));
            }
            finally
            {
                GC.KeepAlive(input);
                GC.KeepAlive(output);
                GC.RemoveMemoryPressure(blockMemory);
            }

            monitor.Done();
            return overallResult;
        }

        protected OperationResult Preview(Block block, ProcessingBlock input, ProcessingBlock input2, IProgressMonitor monitor)
        {
            IntermediateBlock output = null;
            OperationResult overallResult = OperationResult.Ok();

            long blockMemory = ProcessingProperties.OverallVoxelSizeDuringProcessing * input.Volume;
            GC.Collect();
            GC.AddMemoryPressure(blockMemory);


            try
            {
                Filter.Shift = m_shifts[block.Frame - m_frameOffset];

                // The descriptions are read from the filter before the preview block is created
                // with a single layer.
                m_previewLayerDescriptions = Filter.PreviewLayerDescriptions;
                output = InitPreviewBlock(block, 1); 

                overallResult += Filter.RunPreview(input, input2, output, new SubProgressMonitor(monitor, 5.0));

                if (!overallResult.IsOk) return overallResult;
                // Layer 1 receives the filtered preview and layer 0 the unmodified second image
                // set block.
                ProcessingPreviewUtils.WriteIntoPreviewBlock(PreviewResult, InputChannel, new PreviewLayerDescription[] { m_previewLayerDescriptions[1] },
                    output, new SubProgressMonitor(monitor, 1.0));
                ProcessingPreviewUtils.WriteIntoPreviewBlock( PreviewResult, InputChannel, m_previewLayerDescriptions[0], input2, new NullProgressMonitor(monitor));

            }
            finally
            {
                GC.KeepAlive(input);
                GC.KeepAlive(output);
                GC.RemoveMemoryPressure(blockMemory);
            }
            return overallResult;
        }


        /// <summary>
        /// Reads the second image set for the block's region, using frame 0, plane 0 or its only
        /// channel where the set has just one, then sets the block bounds so they match the input
        /// block.
        /// </summary>
        private ProcessingBlock ReadBlockTempStorage(Bounds4D storageBounds, Block block, ChannelIdentifier channel, ProcessingProperties properties, IProgressMonitor monitor)
        {

            if (m_tempVoxelStorage == null || m_tempVoxelStorage.IsClosed || m_tempVoxelStorage.Extent.Channels.Length == 0)
                throw new Exception("Could not read secondary image set");
            monitor.BeginTask(1);
            
           
            var singleFrame = m_singleFrame;
            var singlePlane = m_singlePlane;

            var front = block.Frame;
            var tmpFront = block.Region.Front;
            var tmpRegion = block.Region;
            var tmpBlockFrame = block.Frame;
            // For a single-plane background the region is collapsed to plane 0, so only one plane
            // is loaded.
            if (singlePlane)
            {
                tmpRegion.Back = tmpRegion.Front = 0;
            }
            if (singleFrame)
            {
                tmpBlockFrame = 0;
            }
            Block secondBlock = new Block(tmpRegion, tmpBlockFrame, block.PerformPlaneWise);
            ChannelIdentifier extractChannel = m_singleChannel ? m_tempVoxelStorage.Extent.Channels[0] : channel;
            var data = VoxelDataLoader.InitInputBlock(m_tempVoxelStorage, storageBounds, secondBlock, extractChannel, properties);
            // Bounds are set back to the input block's plane and frame so they line up with the
            // input; a block at plane 7 of a single-plane background reads plane 0 but reports Z1
            // = Z2 = 7, and the loop below then runs once.
            if (singlePlane)
            {
                data.Bounds.Z1 = tmpFront;
                data.Bounds.Z2 = tmpFront;
            }
            if (singleFrame)
            {
                data.Bounds.T = front;
            }
            // Only the part of the block that lies inside the usable 2D bounds is read.
            Rectangle intersection = new Rectangle(data.Bounds.X1, data.Bounds.Y1, data.Bounds.SizeX, data.Bounds.SizeY);
            intersection.Intersect(storageBounds.Bounds2D);

            // Each plane takes SizeX times SizeY elements in the buffer, so successive planes are
            // written at offsets 0, one area, two areas and so on.
            Int32 areaStride = data.Bounds.SizeX * data.Bounds.SizeY;
            Int32 bufferStride = 0;

            for (Int32 z = data.Bounds.Z1; z <= data.Bounds.Z2; ++z)
            {
                var usedFrame = singleFrame ? 0 : tmpBlockFrame;
                // Input plane numbers are scaled by the input extent's ZoomZ and truncated, so
                // ZoomZ 0.5 maps plane 5 to plane 2 of the second set.
                var usedPlane = singlePlane ? 0 : (int)(InputStorage.Extent.ZoomZ * z);

                m_tempVoxelStorage.ReadZoomedChannel(InputStorage.Extent.CroppedBounds.Bounds2D, intersection, data.Buffer, bufferStride, usedFrame, usedPlane, extractChannel, default(BorderHandlingMode), null);
                bufferStride += areaStride;
                // Cancellation between planes returns null instead of a partly filled block.
                if (monitor.IsCanceled) return null;
            }

            monitor.Done();
            return data;
        }

        /// <summary>
        /// Creates a preview block for the input storage and output channel with the given number
        /// of layers.
        /// </summary>
        private IntermediateBlock InitPreviewBlock(Block block, Int32 previewLayerCount)
        {
            return VoxelDataLoader.InitPreviewBlock(InputStorage, block, OutputChannel, previewLayerCount);
        }
    }
}
