/*
 * Segments an image by intensity thresholding, block by block, and publishes the resulting objects
 * frame by frame. Each block is read from the input channel and may be converted from BGR to HSI
 * and run through a preprocessing filter, both in place. It is then thresholded into a region
 * mask, which is unioned into a per-frame mask. PrepareFrame resets that shared mask, ProcessBlock
 * grows it, and FinishFrame passes it through the modifier, the filter, the segment converter and
 * the publisher, so a frame's blocks must run between its PrepareFrame and FinishFrame. When a
 * range evaluator is present, it is prepared per run, per frame and per block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.strategies;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.imageToImage;
using calnera.analysis.segmentation.creators;
using calnera.analysis.segmentation.filters;
using calnera.analysis.segmentation.modifiers;
using calnera.analysis.segmentation.publishers;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.regionmask;
using calnera.processing.data;
using calnera.processing.execution;
using calnera.processing.settings;

namespace calnera.analysis.segmentation.operations {
    internal class IntensityThresholdSegmentationProcessor : BaseProcessor {
        private SegmentationInput m_input;
        private bool UseHSI;

        private ImageToImageFilter m_imageFilter;
        private IntensityThresholdRangeEvaluator m_rangeEvaluator;
        private ThresholdingRegionMaskCreator m_regionMaskCreator;
        private ObjectModifier m_regionMaskModifier;
        private ObjectFilter m_regionMaskFilter;
        private RegionMaskToSegmentConverter m_regionMaskToSegmentConverter;
        private ObjectPublisher m_segmentPublisher;

        private ProcessingProperties m_processingProperties;

        /// <summary>
        /// Union of the region masks of the current frame's blocks; PrepareFrame replaces it with
        /// an empty mask and FinishFrame reads it.
        /// </summary>
        private RegionMask3D m_frameMask = new RegionMask3D();


        #region Constructor

        public IntensityThresholdSegmentationProcessor(
            SegmentationInput input,
            bool useHSI,
            ImageToImageFilter imageFilter,
            IntensityThresholdRangeEvaluator rangeEvaluator,
            ThresholdingRegionMaskCreator regionMaskCreator,
            ObjectModifier modifier,
            ObjectFilter filter,
            ObjectPublisher publisher
        ) {
            m_input = input;
            UseHSI = useHSI;
            m_imageFilter = imageFilter;
            m_rangeEvaluator = rangeEvaluator;
            m_regionMaskCreator = regionMaskCreator;
            m_regionMaskModifier = modifier;
            m_regionMaskFilter = filter;
            // Unlike the other stages, the segment converter is created here and not passed in.
            m_regionMaskToSegmentConverter = new RegionMaskToSegmentConverter();
            m_segmentPublisher = publisher;

            // Without a preprocessing filter only the input pixel type is required; with one, the
            // filter derives the requirements from pixel size and type, and
            // VoxelDataLoader.ReadBlock later receives them through ProcessingProperties.
            if (m_imageFilter == null) {
                m_processingProperties = new ProcessingProperties(new[] { m_input.InputVoxelStorage.GetPixelType() });
            } else {
                m_processingProperties = m_imageFilter.ProcessingProperties(
                    m_input.InputVoxelStorage.GetPixelSize(),
                    m_input.InputVoxelStorage.GetPixelType());
            }
        }
        #endregion

        /// <summary>
        /// processing properties
        /// </summary>
        public override ProcessingProperties ProcessingProperties {
            get { return m_processingProperties; }
        }

        /// <summary>
        /// prepare processing
        /// </summary>
        /// <param name="extent">extent of image to process</param>
        /// <param name="monitor">process monitor</param>
        /// <returns>result status</returns>
        public override OperationResult Prepare(Extent extent, IProgressMonitor monitor) {
            // The filter is initialized at the start of each run and released in Finish; a null
            // filter or evaluator is skipped, and a missing evaluator yields Ok.
            m_imageFilter?.Initialize(m_input.InputVoxelStorage.GetPixelSize(), m_input.InputVoxelStorage.GetPixelType());

            return m_rangeEvaluator?.Prepare(extent, this.ProcessingFlags, monitor) ?? OperationResult.Ok();
        }

        /// <summary>
        /// prepare process on a specific frame
        /// </summary>
        /// <param name="extent">image to process</param>
        /// <param name="frame">frame to process</param>
        /// <param name="monitor">process monitor</param>
        /// <returns>result status</returns>
        public override OperationResult PrepareFrame(Extent extent, int frame, IProgressMonitor monitor) {
            // Starting from an empty mask keeps masks of the previous frame out of this frame's
            // union.
            m_frameMask = new RegionMask3D();

            return m_rangeEvaluator?.PrepareFrame(extent, frame, this.ProcessingFlags, monitor) ?? OperationResult.Ok();
        }

        /// <summary>
        /// process a single black (depth)
        /// </summary>
        /// <param name="block">input block to process</param>
        /// <param name="monitor">process monitor</param>
        /// <returns>result status</returns>
        public override OperationResult ProcessBlock(Block block, IProgressMonitor monitor) {
            // Lets the range evaluator, when present, adjust to this block before it is
            // thresholded.
            m_rangeEvaluator?.PrepareBlock(block);

            OperationResult result = OperationResult.Ok();

            monitor.BeginTask(m_imageFilter == null ? 3 : 4);

            // Reads the block's voxels for the selected channel in the form required by
            // ProcessingProperties; the steps below modify this buffer in place.
            var blockVoxelStorage = VoxelDataLoader.ReadBlock(
                m_input.InputVoxelStorage,
                block,
                m_input.InputChannel.Channel,
                ProcessingProperties,
                new SubProgressMonitor(monitor));

            // Cancellation during reading returns before any thresholding, leaving the frame mask
            // unchanged.
            if (monitor.IsCanceled) {
                return OperationResult.Canceled();
            }

            if (UseHSI) {

                // Conversion runs in place and only for pixel types whose type information
                // supports BGR; other types are thresholded unconverted even when UseHSI is set.
                if (blockVoxelStorage.Type.Info() is IBGRPixelTypeInformation typeInfo) {
                    typeInfo.BGRtoHSI(blockVoxelStorage.Buffer, blockVoxelStorage.Buffer);
                }
            }

            if (m_imageFilter != null) {
                // The same storage is passed as source and target, so filtered values replace the
                // raw ones; a failed or canceled filter ends the block before any mask is created.
                result += m_imageFilter.Run(blockVoxelStorage, blockVoxelStorage, new SubProgressMonitor(monitor));

                if (result.IsCanceled) {
                    return OperationResult.Canceled();
                }
                if (!result.IsOk) {
                    return result;
                }
            }

            // Thresholds the block within the bounds of its region for this frame and channel,
            // producing the block's own region mask.
            result += m_regionMaskCreator.Process(
                blockVoxelStorage,
                block.Region.GetBounds(block.Frame, m_input.InputChannel.Channel, m_input.InputVoxelStorage),
                out RegionMask3D regionMask,
                new SubProgressMonitor(monitor));

            if (result.IsCanceled) {
                return OperationResult.Canceled();
            }
            if (!result.IsOk) {
                return result;
            }

            // Accumulates this block's mask so FinishFrame sees the whole frame; a failed or
            // canceled block returns before this line and adds nothing.
            m_frameMask = RegionMaskOperations3D.Union(m_frameMask, regionMask);

            if (result.IsCanceled) {
                return OperationResult.Canceled();
            }

            return result;
        }

        /// <summary>
        /// finish process of frame
        /// </summary>
        /// <param name="extent">image to process</param>
        /// <param name="frame">frame to process</param>
        /// <param name="cleanUpOnly">only clean up</param>
        /// <param name="monitor">process monitor</param>
        /// <returns>result status</returns>
        public override OperationResult FinishFrame(Extent extent, int frame, bool cleanUpOnly, IProgressMonitor monitor) {

            // In clean-up mode the accumulated mask is neither modified nor published; the next
            // PrepareFrame discards it.
            if (cleanUpOnly) {
                return OperationResult.Ok();
            }

            OperationResult result = OperationResult.Ok();

            monitor.BeginTask(4);

            // The modifier receives the whole frame mask as a single-element list and returns a
            // list of masks for the filter stage.
            result += m_regionMaskModifier.Process(
                m_input,
                m_input.WorkingExtent,
                frame,
                new List<RegionMask3D> { m_frameMask },
                out IList<RegionMask3D> modifiedMasks,
                new SubProgressMonitor(monitor));

            // Each stage returns on a non-Ok result before checking the monitor, so an error is
            // reported ahead of a cancellation.
            if (!result.IsOk) { return result; }

            if (monitor.IsCanceled) {
                return OperationResult.Canceled();
            }

            // The filter splits the modified masks into two lists, seeds and regions, which are
            // converted to storage objects separately below.
            result += m_regionMaskFilter.Process(
                m_input,
                m_input.WorkingExtent,
                frame,
                modifiedMasks.ToList(),
                out List<RegionMask3D> filteredSeeds,
                out List<RegionMask3D> filteredRegions,
                new SubProgressMonitor(monitor));

            if (!result.IsOk) { return result; }

            if (monitor.IsCanceled) {
                return OperationResult.Canceled();
            }

            // Seeds take 0.75 of this sub-task's progress and regions the remaining 0.25.
            result += m_regionMaskToSegmentConverter.Transform(
                m_input,
                frame,
                filteredSeeds,
                out IList<StorageObject> seeds,
                new SubProgressMonitor(monitor, 0.75d));

            if (!result.IsOk) { return result; }

            if (monitor.IsCanceled) {
                return OperationResult.Canceled();
            }

            result += m_regionMaskToSegmentConverter.Transform(
                m_input,
                frame,
                filteredRegions,
                out IList<StorageObject> regions,
                new SubProgressMonitor(monitor, 0.25d));

            if (!result.IsOk) { return result; }

            if (monitor.IsCanceled) {
                return OperationResult.Canceled();
            }

            // BeginFrame and FinishFrame bracket Process with no early return between them, so the
            // publisher's frame is finished even when Process reports an error; only Process's
            // status is combined into the result.
            m_segmentPublisher.BeginFrame(
                m_input.OutputObjectStorage,
                frame,
                new SubProgressMonitor(monitor, SeedLoadingComplexity));

            result += m_segmentPublisher.Process(
                seeds,
                regions,
                m_input.OutputObjectStorage,
                new SubProgressMonitor(monitor, 0.8d));

            m_segmentPublisher.FinishFrame(
                m_input.OutputObjectStorage,
                frame,
                new SubProgressMonitor(monitor, SeedLoadingComplexity));

            return result;
        }

        /// <summary>
        /// finish process
        /// </summary>
        /// <param name="extent">image to process</param>
        /// <param name="cleanUpOnly">only clean up</param>
        /// <param name="monitor">process monitor</param>
        /// <returns>result status</returns>
        public override OperationResult Finish(Extent extent, bool cleanUpOnly, IProgressMonitor monitor) {
            // Releases what Prepare initialized, whatever the value of cleanUpOnly.
            m_imageFilter?.Release();

            return OperationResult.Ok();
        }
    }
}
