/*
 * Removes a constant background level from image blocks, or renders a preview of it. Prepare runs
 * once before any block is processed. It fills a table of threshold arrays, one per plane and
 * frame, either from a histogram or mean thresholder or from the filter's manual threshold. When
 * the subtraction type is PreserveDarkAndBright it also fills a shift array per frame.
 * PrepareBlocks then configures the filter, and ProcessBlock reads each block and routes it
 * through either Process or Preview. Both paths look up the block's threshold and shift, run the
 * filter and write the result. FinishBlocks releases the filter afterwards.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using calnera.analysis.binaryImageToImage.filters;
using calnera.analysis.binaryImageToImage.operations;
using calnera.analysis.core;
using calnera.analysis.imageEvaluation;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.preferences;
using calnera.analysis.preview;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.processing.data;
using calnera.processing.execution;
using calnera.processing.settings;

namespace calnera.analysis.binaryImageToImage.processing
{
    internal class BackgroundConstantCorrectionProcessor : BackgroundCorrectionBaseProcessor
    {
        public BackgroundConstantCorrectionFilter Filter;

        private PreviewLayerDescription[] m_previewLayerDescriptions;

        /// <summary>
        /// Indexed [plane, frame] relative to the cropped extent's origin. Each cell holds one
        /// threshold per pixel component. All cells are filled by Prepare before any block is
        /// processed.
        /// </summary>
        private double[,][] m_thresholds;
        /// <summary>
        /// One shift array per frame, filled only for PreserveDarkAndBright. Otherwise every entry
        /// stays null, and the filter receives a null Shift.
        /// </summary>
        private double[][] m_shifts;
        private BackgroundCorrectionAveragingMode m_averagingMode;
        private bool m_manualMethod;

        /// <summary>
        /// Cropped-extent origins captured in Prepare, so absolute block coordinates can be turned
        /// into table indices.
        /// </summary>
        private int m_frameOffset, m_planeOffset;

        public BackgroundCorrectionAveragingMode AveragingMode
        {
            get { return m_averagingMode; }
            set
            {
                if (m_averagingMode != value)
                {
                    m_averagingMode = value;
                    // Switching to SinglePlane adds the PlaneWise flag. No branch here removes it
                    // again when another mode is chosen later.
                    if (m_averagingMode == BackgroundCorrectionAveragingMode.SinglePlane)
                    {
                        ProcessingFlags |= ProcessingFlags.PlaneWise;
                    }
                }
            }
        }

        public bool ManualMethod
        {
            get { return m_manualMethod; }
            set { m_manualMethod = value; }
        }

        public Thresholder ThresholderMethod { get; set; }

        public BackgroundConstantCorrectionProcessor()
        {
            // The field is assigned directly, so the setter's flag logic does not run for this
            // default.
            m_averagingMode = BackgroundCorrectionAveragingMode.SinglePlane;
        }

        public override ProcessingProperties ProcessingProperties
        {
            get
            {
                // Starts from the filter's own per-voxel memory estimate for the input pixel size
                // and type.
                var properties = new ProcessingProperties(Filter.ProcessingProperties(InputStorage.GetPixelSize(), InputStorage.Scope.PixelType));
                // Adds room for two extra pixel-sized values per voxel. Process multiplies this
                // figure by the block volume to size its GC memory pressure.
                properties.OverallVoxelSizeDuringProcessing += InputStorage.Scope.PixelType.Info().SizeInBytes * 2;
                return properties;
            }
        }

        public override double RequiredWorkAmount(Extent extent, int step)
        {
            switch (step)
            {
                // Step 1 costs one unit per frame when any per-frame evaluation is needed:
                // automatic thresholds, a shift computation, or both.
                case 1:
                    double result = 0;
                    if (!m_manualMethod || Filter.SubtractionType == SubtractionType.PreserveDarkAndBright)
                    {
                        result = extent.CroppedBounds.SizeT;
                    }
                    return result;
                case 4:
                    return 1;
                default:
                    return 0;
            }
        }

        public override OperationResult Prepare(Extent extent, IProgressMonitor monitor)
        {
            int frameCount = extent.CroppedBounds.SizeT;
            int planeCount = extent.CroppedBounds.SizeZ;
            m_planeOffset = extent.CroppedBounds.Z1;
            m_frameOffset = extent.CroppedBounds.T1;

            // Thresholds are jagged per cell because each holds one value per component.
            m_thresholds = new double[planeCount, frameCount][];
            m_shifts = new double[frameCount][];

            var parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = MaximumNumberOfThreads };

            monitor.BeginTask("Prepare", 2);
            // The two progress units of Prepare are split between the shift and threshold phases.
            // With automatic thresholds and PreserveDarkAndBright, the split is 1 and 1. With a
            // manual threshold and PreserveDarkAndBright, it is 2 and 0. Without a shift, the
            // threshold phase gets both units.
            int histogramRatio = m_manualMethod ? 0 : 1;
            int shiftValueRatio = Filter.SubtractionType == SubtractionType.PreserveDarkAndBright ? 2 - histogramRatio : 0;
            int averageValueRatio = 2 - shiftValueRatio;
            var shiftValueMonitor = new SubProgressMonitor(monitor, shiftValueRatio);
            var histogramMonitor = new SubProgressMonitor(monitor, averageValueRatio);
            if (Filter.SubtractionType == SubtractionType.PreserveDarkAndBright)
            {
                // A single shift array is computed across all frames and shared by reference by
                // every frame.
                var frameShift = ComputeShiftValue(extent, shiftValueMonitor);
                for (int frame = 0; frame < frameCount; ++frame)
                {
                    m_shifts[frame] = frameShift;
                }
            }

            if (!m_manualMethod)
            {
                switch (AveragingMode)
                {
                    // One evaluation per frame covering all of its planes. The result is copied
                    // into every plane's slot for that frame.
                    case BackgroundCorrectionAveragingMode.MeanOverPlanes:
                        histogramMonitor.BeginTask("Calculate Thresholds", frameCount);
                        Parallel.For(0, frameCount, parallelOptions, (frame, state) =>
                        {
                            var request = new EvaluationRequest(InputStorage, InputChannel, frame + m_frameOffset, false)
                            {
                                EvaluationAmount = CalculatePreview ? EvaluationScenario.Fast : EvaluationScenario.Medium
                            };
                            var thresholds = GetThresholdValue(ThresholderMethod, request, new NullProgressMonitor(monitor));

                            // The monitor is shared by the parallel iterations, so progress
                            // updates are serialized.
                            lock (histogramMonitor)
                            {
                                histogramMonitor.Worked();
                            }

                            // Break stops new iterations from being scheduled. The current
                            // iteration still stores its thresholds below.
                            if (histogramMonitor.IsCanceled)
                            {
                                state.Break();
                            }

                            // Each iteration writes only its own frame's cells, so the table needs
                            // no lock.
                            for (int plane = 0; plane < planeCount; ++plane)
                            {
                                m_thresholds[plane, frame] = thresholds.Select(t => CastToPixelType(t, extent.PixelType.Info().ComponentType)).ToArray();
                            }
                        });
                        break;
                    // The finest mode: one evaluation per plane and frame, frameCount × planeCount
                    // in total.
                    case BackgroundCorrectionAveragingMode.SinglePlane:
                        histogramMonitor.BeginTask("Calculate Thresholds", frameCount * planeCount);
                        Parallel.For(0, frameCount, parallelOptions, (frame, state) =>
                        {
                            for (int plane = 0; plane < planeCount; ++plane)
                            {
                                var request = new EvaluationRequest(InputStorage, InputChannel, frame + m_frameOffset, plane + m_planeOffset, false)
                                {
                                    EvaluationAmount = CalculatePreview ? EvaluationScenario.Fast : EvaluationScenario.Medium
                                };
                                var thresholds = GetThresholdValue(ThresholderMethod, request, new NullProgressMonitor(histogramMonitor));

                                lock (histogramMonitor)
                                {
                                    histogramMonitor.Worked();
                                }

                                if (histogramMonitor.IsCanceled)
                                {
                                    state.Break();
                                }

                                m_thresholds[plane, frame] = thresholds.Select(t => CastToPixelType(t, extent.PixelType.Info().ComponentType)).ToArray();
                            }
                        });
                        break;
                    // One evaluation per plane, taken over all frames, then copied into every
                    // frame's slot for that plane.
                    case BackgroundCorrectionAveragingMode.MeanOverFrames:
                        histogramMonitor.BeginTask("Calculate Thresholds", planeCount);
                        Parallel.For(0, planeCount, parallelOptions, (plane, state) =>
                        {
                            // The request extent is the complete bounds narrowed to this single
                            // plane.
                            var extentPlane = new Extent(extent) { CroppedBounds = extent.CompleteBounds.SetZ(plane + m_planeOffset) };
                            var request = new EvaluationRequest(InputStorage, InputChannel, extentPlane, ProcessingFlags.SinglePlane, false)
                            {
                                EvaluationAmount = CalculatePreview ? EvaluationScenario.Fast : EvaluationScenario.Medium
                            };
                            var thresholds = GetThresholdValue(ThresholderMethod, request, new NullProgressMonitor(histogramMonitor));

                            lock (histogramMonitor)
                            {
                                histogramMonitor.Worked();
                            }

                            if (histogramMonitor.IsCanceled)
                            {
                                state.Break();
                            }

                            for (int frame = 0; frame < frameCount; ++frame)
                            {
                                m_thresholds[plane, frame] = thresholds.Select(t => CastToPixelType(t, extent.PixelType.Info().ComponentType)).ToArray();
                            }
                        });
                        break;
                    // One evaluation over the whole extent. Every cell receives its own copy of
                    // the same values.
                    case BackgroundCorrectionAveragingMode.MeanOverPlanesAndFrames:
                        histogramMonitor.BeginTask("Calculate Thresholds", 1.0);

                        var requestAll = new EvaluationRequest(InputStorage, InputChannel, extent, ProcessingFlags, false)
                        {
                            EvaluationAmount = CalculatePreview ? EvaluationScenario.Fast : EvaluationScenario.Medium
                        };
                        var thresholdsAll = GetThresholdValue(ThresholderMethod, requestAll, new NullProgressMonitor(monitor));

                        for (int plane = 0; plane < planeCount; ++plane)
                        {
                            for (int frame = 0; frame < frameCount; ++frame)
                            {
                                m_thresholds[plane, frame] = thresholdsAll.Select(t => CastToPixelType(t, extent.PixelType.Info().ComponentType)).ToArray();
                            }
                        }
                        break;
                }
            }
            else
            {
                // Manual mode puts the filter's current threshold array in every cell. All cells
                // reference that same array.
                for (int plane = 0; plane < planeCount; ++plane)
                {
                    for (int frame = 0; frame < frameCount; ++frame)
                    {
                        m_thresholds[plane, frame] = Filter.Threshold;
                    }
                }
                histogramMonitor.Done();
            }

            monitor.Done();

            return base.Prepare(extent, monitor);
        }

        public override OperationResult PrepareBlocks(Block[, ,] blocks, IProgressMonitor monitor)
        {
            // The filter gets this block's share of the thread budget. FinishBlocks resets it to
            // -1.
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
            return ProcessBlock(block, monitor, Process);
        }

        public override OperationResult FinishBlocks(Block[, ,] blocks, bool cleanUpOnly, IProgressMonitor monitor)
        {
            // Pairs with the Initialize call in PrepareBlocks.
            Filter.Release();
            Filter.MaximumNumberOfThreads = -1;

            return monitor.Result();
        }

        // Methods

        protected OperationResult ProcessBlock(Block block, IProgressMonitor monitor, Func<Block, ProcessingBlock, IProgressMonitor, OperationResult> executor)
        {
            var result = OperationResult.Ok();

            // Ten progress units: one for reading the block and nine for the executor.
            monitor.BeginTask(10);

            var input = VoxelDataLoader.ReadBlock(InputStorage, block, InputChannel, ProcessingProperties, new SubProgressMonitor(monitor, 1));

            // A null input is reported as a cancellation, the same as a user cancel.
            if (input == null || monitor.IsCanceled)
            {
                return OperationResult.Canceled();
            }

            result += executor(block, input, new SubProgressMonitor(monitor, 9));

            // A failed executor result is returned as is, without marking the monitor done.
            if (!result.IsOk)
            {
                return result;
            }

            monitor.Done();

            return result + monitor.Result();
        }

        protected OperationResult Process(Block block, ProcessingBlock input, IProgressMonitor monitor)
        {
            // Without an output storage, the output block is shaped from the input storage.
            var output = VoxelDataLoader.InitOutputBlock(OutputStorage ?? InputStorage, block, OutputChannel);

            var result = OperationResult.Ok();

            // Memory pressure equals the per-voxel estimate times the block volume. It is added
            // after a forced collection and removed in the finally block.
            var totalMemoryUsage = ProcessingProperties.OverallVoxelSizeDuringProcessing * input.Volume;
            GC.Collect();
            GC.AddMemoryPressure(totalMemoryUsage);

            try
            {
                // Back is the block's plane coordinate. For example, a plane offset of 5 and Back
                // 7 select table row 2.
                Filter.Threshold = m_thresholds[block.Region.Back - m_planeOffset, block.Frame - m_frameOffset];
                Filter.Shift = m_shifts[block.Frame - m_frameOffset];
                // The filter gets 5 units when there is no MinMaxGatherer, otherwise 4. Either
                // way, WriteBlock gets 1.
                result += Filter.Run(input, null, output, new SubProgressMonitor(monitor, (MinMaxGatherer == null) ? 5 : 4));
                if (!result.IsOk)
                {
                    return result;
                }
                WriteBlock(output, new SubProgressMonitor(monitor, 1));
            }
            finally
            {
                // Keeps both buffers reachable until the memory pressure is removed.
                GC.KeepAlive(input);
                GC.KeepAlive(output);
                GC.RemoveMemoryPressure(totalMemoryUsage);
            }

            return result;
        }

        protected OperationResult Preview(Block block, ProcessingBlock input, IProgressMonitor monitor)
        {
            IntermediateBlock previewBlock = null;

            var result = OperationResult.Ok();

            var totalMemoryUsage = ProcessingProperties.OverallVoxelSizeDuringProcessing * input.Volume;
            GC.Collect();
            GC.AddMemoryPressure(totalMemoryUsage);

            try
            {
                Filter.Threshold = m_thresholds[block.Region.Back - m_planeOffset, block.Frame - m_frameOffset];
                Filter.Shift = m_shifts[block.Frame - m_frameOffset];
                // At least two layer descriptions are needed. Index 1 is the filtered preview
                // layer and index 0 is the constant threshold layer.
                m_previewLayerDescriptions = Filter.PreviewLayerDescriptions;
                previewBlock = InitPreviewBlock(block, 1);
                result += Filter.RunPreview(input, null, previewBlock, new SubProgressMonitor(monitor, 5));
                if (!result.IsOk)
                {
                    return result;
                }

                // Copies the filtered layer into the shared preview result.
                ProcessingPreviewUtils.WriteIntoPreviewBlock(PreviewResult, InputChannel, new[] { m_previewLayerDescriptions[1] }, previewBlock, new SubProgressMonitor(monitor, 1));

                // Fills the threshold layer with the first component's threshold, narrowed to
                // float.
                WriteConstantIntoPreviewBlock(PreviewResult, InputChannel, m_previewLayerDescriptions[0], (float)Filter.Threshold[0], previewBlock, new NullProgressMonitor(monitor));
            }
            finally
            {
                GC.KeepAlive(input);
                GC.KeepAlive(previewBlock);
                GC.RemoveMemoryPressure(totalMemoryUsage);
            }

            return result;
        }

        // Create a prepared intermediate block
        protected IntermediateBlock InitPreviewBlock(Block block, int previewLayerCount)
        {
            return VoxelDataLoader.InitPreviewBlock(InputStorage, block, OutputChannel, previewLayerCount);
        }

        /// <summary>
        /// Writes a constant into the part of the preview buffer that overlaps the block. The
        /// source block contributes only its bounds, not its pixel values. If the preview result
        /// has no data for this channel and layer, nothing is written.
        /// </summary>
        private static void WriteConstantIntoPreviewBlock(PreviewResult result, ChannelIdentifier channel, PreviewLayerDescription previewLayer, float constant, IntermediateBlock source, IProgressMonitor monitor)
        {
            if (!result.TryGetData(channel, previewLayer.Id, out var previewSegmentBuffer))
            {
                return;
            }
            // Iterates over the inclusive intersection of the preview's cropped bounds and the
            // block's bounds.
            for (int z = Math.Max(result.Extent.CroppedBounds.Z1, source.Bounds.Z1); z <= Math.Min(result.Extent.CroppedBounds.Z2, source.Bounds.Z2); ++z)
            {
                int resultZ = z - result.Extent.CroppedBounds.Z1;
                for (int y = Math.Max(result.Extent.CroppedBounds.Y1, source.Bounds.Y1); y <= Math.Min(result.Extent.CroppedBounds.Y2, source.Bounds.Y2); ++y)
                {
                    int resultY = y - result.Extent.CroppedBounds.Y1;
                    // Converts x into preview-local coordinates. For example, a preview X1 of 10
                    // and a block X1 of 14 start the loop at x = 14, resultX = 4.
                    for (int x = Math.Max(result.Extent.CroppedBounds.X1, source.Bounds.X1), index = source.Bounds.Index(x, y, z), resultX = x - result.Extent.CroppedBounds.X1; x <= Math.Min(result.Extent.CroppedBounds.X2, source.Bounds.X2); ++x, ++index, ++resultX)
                    {
                        previewSegmentBuffer[resultX, resultY, resultZ] = constant;
                    }
                }
            }
        }

        /// <summary>
        /// Rounds to the nearest integer and then wraps into the component's unsigned integer
        /// range, since the conversion is unchecked. For Int8, 300.6 rounds to 301 and wraps to 45.
        /// Float values are only narrowed to single precision.
        /// </summary>
        private double CastToPixelType(double value, PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Int8:
                    return unchecked((byte)Math.Round(value));
                case PixelType.Int16:
                    return unchecked((ushort)Math.Round(value));
                case PixelType.Int32:
                    return unchecked((uint)Math.Round(value));
                case PixelType.Float:
                    return (float)value;
                default:
                    return value;
            }
        }
    }
}
