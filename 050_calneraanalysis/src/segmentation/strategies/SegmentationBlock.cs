/*
 * Describes one block of a segmentation and runs the labeler and then the object creator on it.
 * The region fields and border flags are set from outside, and the copy constructor copies all of
 * them but not Objects. Process builds a labeler request for the block, passes the labels and
 * their count to the creator, and keeps the created objects in Objects. Around this work the GC is
 * told how much memory the block will need, and that amount is released again afterwards.
 */
using System;
using System.Collections.Generic;
using calnera.analysis.segmentation.labelers;
using calnera.analysis.segmentation.creators;
using calnera.analysis.core;
using calnera.ImageAbstraction;
using calnera.objectstore.regionmask;
using calnera.analysis.imageProcessing.processing;

namespace calnera.analysis.segmentation.strategies
{
    public class SegmentationBlock
    {
        public SegmentationRequest Request;
        public ImageRegion Region;
        /// <summary>
        /// Passed to the object creator next to Region; Process itself does not use InnerRegion or
        /// the border flags.
        /// </summary>
        public ImageRegion RegionWithoutBorder;
        public ImageRegion InnerRegion;
        public bool CheckLeftBorder;
        public bool CheckRightBorder;
        public bool CheckTopBorder;
        public bool CheckBottomBorder;
        public bool CheckFrontBorder;
        public bool CheckBackBorder;
        public int Frame;
        public bool PerformPlaneWise;
        /// <summary>
        /// Filled only by a successful labeling step in Process; the copy constructor leaves it
        /// null.
        /// </summary>
        public List<RegionMask3D> Objects;

        public SegmentationBlock() { }

        /// <summary>
        /// Makes a new block with the same request, regions, frame and border flags, but without
        /// any created objects.
        /// </summary>
        public SegmentationBlock(SegmentationBlock block)
        {
            this.Request = block.Request;
            this.Region = block.Region;
            this.RegionWithoutBorder = block.RegionWithoutBorder;
            this.InnerRegion = block.InnerRegion;
            this.Frame = block.Frame;
            this.PerformPlaneWise = block.PerformPlaneWise;
            this.CheckLeftBorder = block.CheckLeftBorder;
            this.CheckRightBorder = block.CheckRightBorder;
            this.CheckTopBorder = block.CheckTopBorder;
            this.CheckBottomBorder = block.CheckBottomBorder;
            this.CheckFrontBorder = block.CheckFrontBorder;
            this.CheckBackBorder = block.CheckBackBorder;
        }

        public virtual OperationResult Process(IProgressMonitor monitor)
        {
            // Uses the request's own labeler and creator; the protected overload lets other code
            // supply different ones.
            return Process(this.Request.Labeler, this.Request.Creator, monitor);
        }

        protected OperationResult Process(Labeler labeler, ObjectCreator creator, IProgressMonitor monitor)
        {
            // The block size is quite big. To categorize the block size, we calculate the amount of memory for
            // this block and hand it over to the GC as memory pressure. .Net will then force a memory collection
            // because .Net understands the required amount of memory.
            // At the end, we need to free this amount again.
            long requiredMemory = labeler.ProcessingProperties(Request.Input.InputVoxelStorage.Extent.PixelSize, Request.Input.InputVoxelStorage.Extent.PixelType).OverallVoxelSizeDuringProcessing * Region.Volume;
            // Declared outside the try so the finally can free whatever the labeler produced, even
            // after a failure or an exception.
            object additionalLabelInformation = null;
            try
            {
                // A collection runs first, and only then is the new pressure added.
                GC.Collect();
                GC.AddMemoryPressure(requiredMemory);
                OperationResult result;

                var labelerAmount = labeler.RequiredWorkAmount(Request.Input.InputVoxelStorage.Extent, 4);
                var creatorAmount = creator.RequiredWorkAmount(Request.Input.InputVoxelStorage.Extent, 0);
                monitor.BeginTask("Process block", labelerAmount + creatorAmount);


                var labelerRequest = new LabelerRequest();
                labelerRequest.InputVoxelStorage = this.Request.Input.InputVoxelStorage;
                // The labeler works only on this block's region and frame.
                labelerRequest.Block = new Block(Region, Frame, PerformPlaneWise);
                labelerRequest.Channels = this.Request.Input.InputChannels;
                labelerRequest.CreateLabelBuffer();
                labelerRequest.CalculatePreview = this.Request.Input.CalculatePreview;
                labelerRequest.StorePreviewVoxelData = this.Request.Input.StorePreviewVoxelData;
                labelerRequest.PreviewResult = this.Request.Input.PreviewResult;

                result = labeler.Run(labelerRequest, new SubProgressMonitor(monitor, labelerAmount));
                additionalLabelInformation = labelerRequest.AdditionalLabelInformation;
                // If labeling fails, its result is returned at once, the creator is skipped, and
                // Objects stays as it was.
                if (!result.IsOk) return result;

                var creatorRequest = new ObjectCreatorRequest();
                creatorRequest.Region = Region;
                creatorRequest.RegionWithoutBorder = RegionWithoutBorder;
                creatorRequest.Labels = labelerRequest.Labels;
                creatorRequest.LabelCount = labelerRequest.LabelCount;
                creatorRequest.AdditionalLabelInformation = labelerRequest.AdditionalLabelInformation;

                result += creator.Process(creatorRequest, new SubProgressMonitor(monitor, creatorAmount));

                this.Objects = creatorRequest.Objects;
                // Once the objects are kept, the label references are cleared so the label buffers
                // are no longer held by these requests.
                labelerRequest.Labels = null;
                labelerRequest.AdditionalLabelInformation = null;
                creatorRequest.Labels = null;
                creatorRequest.AdditionalLabelInformation = null;
                return result;
            }
            finally
            {
                // Always runs, even after an early return or an exception, and pairs with the
                // AddMemoryPressure call above.
                labeler.FreeAdditionalLabelInformation(additionalLabelInformation);
                GC.RemoveMemoryPressure(requiredMemory);
            }
        }
    }
}
