/*
 * Drives segmentation of a request frame by frame. Run prepares the labeler for the whole working
 * extent, calls RunFrame for each time point and finishes the labeler even on failure. RunFrame
 * asks the Restrictor which extents to segment, opens a publisher frame, processes each extent
 * either as one block or as overlapping tiles, then closes the frame. Tiled blocks are labeled
 * through SegmentationBlock and joined by the request's Merger, and PublishObjects pushes masks
 * through hole closing, filtering, finalization and the Publisher. Work estimates from each step
 * size the nested progress monitors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.analysis.core;

using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;

using calnera.analysis.preferences;
using calnera.analysis.segmentation.strategies.restrictors;

using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.regionmask;
using calnera.processing.execution;
using Microsoft.Extensions.Logging;


namespace calnera.analysis.segmentation.strategies
{
	/// <summary>
	/// Subclasses can override the virtual hooks to change how extents are split, labeled and
	/// released. Assigning a different Restrictor changes which parts of a frame are segmented.
	/// </summary>
	public class Strategy : BaseProcessingStep
	{
		/// <summary>
		/// Each instance copies the plane-wise preference when it is constructed, so later
		/// preference changes do not reach an existing strategy.
		/// </summary>
		protected bool m_performPlaneWise = AnalysisPreferences.Get().PerformPlaneWise;
		/// <summary>
		/// The default restrictor returns a single copy of the working extent; assign another one
		/// to segment only parts of a frame.
		/// </summary>
		public Restrictor Restrictor = new Restrictor();

		public bool PerformPlaneWise
		{
			get { return this.m_performPlaneWise; }
			set
			{
				if (this.PerformPlaneWise != value)
				{
					this.m_performPlaneWise = value;
				}
			}
		}

		/// <summary>
		/// A fixed estimate of one unit; Run sizes its monitor from the individual steps instead.
		/// </summary>
		public override double RequiredWorkAmount(Extent extent, int step = 0)
		{
			return 1.0;
		}

		/// <summary>
		/// Calculates the amount of work required for processing one frame.
		/// </summary>
		protected double GetFrameAmount(SegmentationRequest request)
		{
			// Sums the estimates of every step a frame can pass through, each taken for the whole
			// working extent: labeler steps 2 and 4, restriction, creator step -1, filtering,
			// merging and publishing. RunFrame later subtracts the restrictor part and spreads the
			// rest over the extents by volume.
			Extent workingExtent = request.Input.WorkingExtent;

			double labelingAmount = request.Labeler.RequiredWorkAmount(request.Input.InputVoxelStorage, workingExtent, 2);
			double alphaChannelAmount = request.Labeler.RequiredWorkAmount(request.Input.InputVoxelStorage, workingExtent, 4);
			double restrictorAmount = this.Restrictor.RequiredWorkAmount(workingExtent);
			double createAmount = request.Creator.RequiredWorkAmount(workingExtent, -1);
			double filterAmount = request.Filter.RequiredWorkAmount(workingExtent);
			double mergingAmount = request.Merger.RequiredWorkAmount(workingExtent);
			double publishingAmount = request.Publisher.RequiredWorkAmount(workingExtent);


			double frameAmount = labelingAmount + alphaChannelAmount + restrictorAmount + createAmount + filterAmount + mergingAmount + publishingAmount;
			return frameAmount;
		}

		/// <summary>
		/// Calculates the amount of work required for processing one block.
		/// </summary>
		protected double GetBlockAmount(SegmentationRequest request, Extent workingExtent, bool tiled)
		{
			// In the untiled case only labeling and the creator's default-step estimate count, and
			// RunSingleBlock adds GetPublishBlockAmount for publishing. The tiled case adds
			// creation, filtering, merging and publishing.
			double labelingAmount = request.Labeler.RequiredWorkAmount(request.Input.InputVoxelStorage, workingExtent, 4);

			if (!tiled)
				return labelingAmount + request.Creator.RequiredWorkAmount(workingExtent);

			double createAmount = request.Creator.RequiredWorkAmount(workingExtent, -1);
			double filterAmount = request.Filter.RequiredWorkAmount(workingExtent);
			double mergingAmount = request.Merger.RequiredWorkAmount(workingExtent);
			double publishingAmount = request.Publisher.RequiredWorkAmount(workingExtent);

			double blockAmount = labelingAmount + createAmount + filterAmount + mergingAmount + publishingAmount;
			return blockAmount;
		}

		/// <summary>
		/// Calculates the amount of work required for labeling one block.
		/// </summary>
		protected double GetLabelBlockAmount(SegmentationRequest request, Extent workingExtent)
		{
			// Like the tiled block estimate but without merging, which RunTiled weighs separately
			// from the per-block label-and-publish work.
			double labelingAmount = request.Labeler.RequiredWorkAmount(request.Input.InputVoxelStorage, workingExtent, 4);
			double createAmount = request.Creator.RequiredWorkAmount(workingExtent, -1);
			double filterAmount = request.Filter.RequiredWorkAmount(workingExtent);
			double publishingAmount = request.Publisher.RequiredWorkAmount(workingExtent);

			double blockAmount = labelingAmount + createAmount + filterAmount + publishingAmount;
			return blockAmount;
		}

		/// <summary>
		/// Calculates the amount of work required for publishing one block.
		/// </summary>
		protected double GetPublishBlockAmount(SegmentationRequest request, Extent workingExtent)
		{
			// Matches the total that PublishObjects gives its own monitor: creator steps 1 and 2,
			// filtering and publishing.
			double extractionAmount = request.Creator.RequiredWorkAmount(workingExtent, 1);
			double smoothingAmount = request.Creator.RequiredWorkAmount(workingExtent, 2);
			double filterAmount = request.Filter.RequiredWorkAmount(workingExtent);
			double publishingAmount = request.Publisher.RequiredWorkAmount(workingExtent);

			double blockAmount = extractionAmount + smoothingAmount + filterAmount + publishingAmount;
			return blockAmount;
		}

		public OperationResult Run(SegmentationRequest request, ProcessingFlags processingFlags, IProgressMonitor monitor)
		{
			if (request == null)
				throw new ArgumentNullException("request");
			if (monitor == null)
				throw new ArgumentNullException("monitor");

			Extent workingExtent = request.Input.WorkingExtent;
			VoxelStorage voxelStorage = request.Input.InputVoxelStorage;

			// Plane-wise processing is forced into the flags when it is preferred or when the
			// whole extent does not support 3D, so both the labeler preparation and every frame
			// run with it.
			if (this.PerformPlaneWise || !request.ProcessingProperties(workingExtent).Supports3D)
			{
				processingFlags |= ProcessingFlags.PlaneWise;
			}

			double prepareAmount = request.Labeler.RequiredWorkAmount(request.Input.InputVoxelStorage, workingExtent, 1);
			double frameAmount = this.GetFrameAmount(request);

			// The total work is the preparation plus one frame amount per time point; for example,
			// prepare 10, frame 20 and SizeT 5 give 110 units.
			monitor.BeginTask("Process time point wise segmentation", prepareAmount + workingExtent.CroppedBounds.SizeT * frameAmount);
			try
			{
				//initialize labeler for extent
				OperationResult result = request.Labeler.Prepare(voxelStorage, workingExtent, request.Input.InputChannels, processingFlags, new SubProgressMonitor(monitor, prepareAmount, SubProgressMonitorStyles.SuppressSubTaskLabel));
				if (!result.IsOk)
					return result;

				// Frames run from T1 to T2 inclusive, each on a sub-monitor of frameAmount. The
				// first failing frame's result is returned and the later frames are skipped.
				for (int frame = workingExtent.CroppedBounds.T1; frame <= workingExtent.CroppedBounds.T2; frame++)
				{
					//segment frame
					result += this.RunFrame(request, frame, processingFlags, new SubProgressMonitor(monitor, frameAmount));
					if (!result.IsOk)
						return result;
				}
				return result;
			}
			finally
			{
				// Runs on success, failure, early return or exception, so the labeler is finished
				// whenever the try block was entered.
				request.Labeler.Finish(request.Input.InputChannels);
			}
		}

		/// <summary>
		/// Hook called after the labeler has prepared a frame and before any block is processed; by
		/// default it sets up the labeler for the extent's pixel size and type.
		/// </summary>
		protected virtual void Initialize(SegmentationRequest request, Extent workingExtent, bool isTiled)
		{
			request.Labeler.Initialize(workingExtent.PixelSize, workingExtent.PixelType);
		}

		/// <summary>
		/// Counterpart of Initialize. It is called from finally blocks in both processing paths, so
		/// the labeler is released even when processing fails.
		/// </summary>
		protected virtual void Release(SegmentationRequest request, bool isTiled)
		{
			request.Labeler.Release();
		}

		public OperationResult RunFrame(SegmentationRequest request, int frame, ProcessingFlags processingFlags, IProgressMonitor monitor)
		{
			Extent frameExtent = request.Input.WorkingExtent;
			ObjectStorage objectStorage = request.Input.OutputObjectStorage;
			// Maps the input frame index onto the output storage's time axis. With input T1 of 5
			// and output T1 of 0, frame 7 becomes time point 2, and the publisher frame is opened
			// and closed with that value.
			int timePoint = frame + objectStorage.Extent.CroppedBounds.T1 - request.Input.InputVoxelStorage.Extent.CroppedBounds.T1;

			//calculate work amount of restrictor and restrict request by this step
			double restrictorAmount = this.Restrictor.RequiredWorkAmount(frameExtent);
			// The restrictor's share is taken out of the frame estimate so that it is counted only
			// once; the rest is spread over the restricted extents.
			double frameAmount = this.GetFrameAmount(request) - restrictorAmount;
			monitor.BeginTask(restrictorAmount + frameAmount);

			//restrict segmentation request
			Extent[] workingExtents;
			OperationResult result = this.Restrictor.RestrictRequest(request, frame, out workingExtents, new SubProgressMonitor(monitor, restrictorAmount));
			if (!result.IsOk)
				return result;

			//check for valid working extents
			if (workingExtents == null || workingExtents.Length == 0)
			{
				// With no extents there is nothing to segment: the monitor is completed and the
				// publisher frame is never opened.
				monitor.Done();
				return OperationResult.Ok();
			}

			//calculate work amout per pixel for one single working extent
			double additionalAmount = frameAmount / workingExtents.Sum(workingExtent => workingExtent.CroppedBounds.Volume);

			//open new frame for publisher
			request.Publisher.BeginFrame(objectStorage, timePoint, new SubProgressMonitor(monitor, 0));

			//segment each working extent
			foreach (Extent workingExtent in workingExtents)
			{
				if (workingExtent.CroppedBounds.SizeX <= 0)
					continue;

				// Each extent gets work in proportion to its voxel count; with frameAmount 100 and
				// extents of 300 and 700 voxels, the sub-monitors get 30 and 70.
				double localAmount = workingExtent.CroppedBounds.Volume * additionalAmount;

				// Tiled extents carry the Tiled flag into the labeler's frame preparation, while
				// the others run as a single block with the flags unchanged.
				if (this.IsTilingRequired(request, workingExtent))
				{
					result += this.RunTiled(request, workingExtent, frame, processingFlags | ProcessingFlags.Tiled, new SubProgressMonitor(monitor, localAmount));
					if (!result.IsOk)
						return result;
				}
				else
				{
					result += this.RunSingleBlock(request, workingExtent, frame, processingFlags, new SubProgressMonitor(monitor, localAmount));
					if (!result.IsOk)
						return result;
				}
			}

			//close frame
			request.Publisher.FinishFrame(objectStorage, timePoint, new SubProgressMonitor(monitor, 0));

			// A cancellation that did not surface as a failed result is still reported as
			// Canceled, after the publisher frame has been closed.
			if (monitor.IsCanceled)
				return OperationResult.Canceled();

			return result;
		}

		/// <summary>
		/// Checks if tiling is required to process given request.
		/// </summary>
		protected virtual bool IsTilingRequired(SegmentationRequest request, Extent workingExtent)
		{
			// Tiling is needed in three cases, checked in order: plane-wise processing of an
			// extent deeper than one plane; a workspace (voxels times overall voxel size) larger
			// than Memory.AvailableMemory(); or a block (voxels times maximum voxel size) larger
			// than Memory.MaxInternalBlockSize().
			ProcessingProperties processingProperties = request.ProcessingProperties(workingExtent);

			//check for plane-wise segmentation
			if (this.PerformPlaneWise || !processingProperties.Supports3D)
			{
				//check for depth
				if (workingExtent.CroppedBounds.SizeZ > 1)
					return true;
			}

			//check that blocksize does not exceed maximum blocksize
			int maximumVoxelSize = processingProperties.MaximumVoxelSizeDuringProcessing;
			int overallVoxelSize = processingProperties.OverallVoxelSizeDuringProcessing;

			// For a 1000×1000×50 extent this is 50,000,000 voxels, so an overall voxel size of 8
			// makes the workspace check compare 400,000,000 with the available memory.
			long objectSizePerFrame = workingExtent.CroppedBounds.Volume;
			long availableMemory = Memory.AvailableMemory();

			//check overall workspace
			if (objectSizePerFrame * overallVoxelSize > availableMemory)
				return true;

			long preferredBlockSize = Memory.MaxInternalBlockSize();
			//check for maximum block size

			if (objectSizePerFrame * maximumVoxelSize > preferredBlockSize)
				return true;
			return false;
		}

		/// <summary>
		/// Calculates the splitting of a segmentation request.
		/// </summary>
		protected virtual IRegionSplitter SplitFrame(SegmentationRequest request, Extent workingExtent, int frame)
		{
			// Tiles are split plane-wise when plane-wise processing is preferred, when 3D is
			// unsupported or when the extent is not a volume. The not-a-volume case is an extra
			// condition that the other plane-wise tests do not include.
			ProcessingProperties processingProperties = request.ProcessingProperties(workingExtent);

			//check for plane-wise segmentation
			bool planeWise = this.PerformPlaneWise || !processingProperties.Supports3D || !workingExtent.IsVolume;
			int minimalOverlap = request.Merger.GetMinimalOverlap(request.Input.InputVoxelStorage.Extent, request.Input.InputVoxelStorage);

			// A copy of the properties, which leaves the request's own untouched, gets its kernel
			// grown by twice the minimal overlap on each axis; for example, a kernel 3 wide with
			// an overlap of 4 becomes 11 wide.
			ProcessingProperties newProperties = new ProcessingProperties(processingProperties);
			newProperties.Kernel = new KernelSize(
				newProperties.Kernel.SizeX + (2 * minimalOverlap),
				newProperties.Kernel.SizeY + (2 * minimalOverlap),
				newProperties.Kernel.SizeZ + (2 * minimalOverlap));

			return new RegionSplitter(
				workingExtent.ToImageRegion(),
				newProperties,
				1,
				planeWise,
				processingProperties.MaximumAllowedTileWidth,
				1);
		}

		protected virtual OperationResult RunTiled(SegmentationRequest request, Extent workingExtent, int frame, ProcessingFlags processingFlags, IProgressMonitor monitor)
		{
			VoxelStorage voxelStorage = request.Input.InputVoxelStorage;

			//initialize labeler for frame
			int depth = (int)workingExtent.CroppedBounds.SizeZ;
			double prepareAmount = request.Labeler.RequiredWorkAmount(request.Input.InputVoxelStorage, workingExtent, 2);
			double blockAmount = this.GetBlockAmount(request, workingExtent, true);
			IRegionSplitter splitter = this.SplitFrame(request, workingExtent, frame);
			monitor.BeginTask("Process plane range-wise segmentation", prepareAmount + blockAmount);

			OperationResult result = request.Labeler.PrepareFrame(voxelStorage, workingExtent, request.Input.InputChannels, frame, processingFlags, new SubProgressMonitor(monitor, prepareAmount));
			if (!result.IsOk)
				return result;

			// Initialize runs only after PrepareFrame has succeeded, and the Release in the
			// finally block pairs with it. The block-level run gets blockAmount scaled by the
			// splitter region's depth over the extent's depth, for example 50 × 10 / 10 = 50 when
			// both span 10 planes.
			try
			{
				//initialize strategy for extent
				this.Initialize(request, workingExtent, true);

				//tile segmentation request and process each region by itself
				result += this.RunTiled(request, workingExtent, frame, splitter, new SubProgressMonitor(monitor, blockAmount * splitter.Region.Depth / depth));
				if (!result.IsOk)
					return result;
			}
			finally
			{
				//release to induce garbage collection
				this.Release(request, true);
			}

			// Reached only on success, after Release has already run.
			request.Labeler.FinishFrame(request.Input.InputChannels, frame);

			return result;
		}

		protected virtual OperationResult RunTiled(SegmentationRequest request, Extent workingExtent, int frame, IRegionSplitter splitter, IProgressMonitor monitor)
		{
			VoxelStorage voxelStorage = request.Input.InputVoxelStorage;

			//segment each block
			double labelAmount = this.GetLabelBlockAmount(request, workingExtent);
			double mergeAmount = request.Merger.RequiredWorkAmount(workingExtent);
			double publishAmount = request.Publisher.RequiredWorkAmount(workingExtent);

			// Tiles run in three phases. First, every block is labeled and its inner objects are
			// published. Next, the merger joins the objects left at tile seams. Last, the objects
			// that blocks[0,0,0] holds after merging are published in full; objects left in other
			// blocks are not published here.
			monitor.BeginTask("Process block-wise segmentation", labelAmount + mergeAmount + publishAmount);

			SegmentationBlock[,,] blocks = this.InitializeBlocks(request, frame, splitter);

			OperationResult result = this.LabelBlocks(blocks, workingExtent, new SubProgressMonitor(monitor, labelAmount));

			if (!result.IsOk)
				return result;

			//merge segmentation results, this returns the merge result for each single block
			result += request.Merger.MergeBlocks(blocks, new SubProgressMonitor(monitor, mergeAmount));
			if (!result.IsOk)
				return result;

			//publish block
			result += this.PublishBlock(blocks[0, 0, 0], workingExtent, false, new SubProgressMonitor(monitor, publishAmount));

			return result;
		}

		protected virtual SegmentationBlock[,,] InitializeBlocks(SegmentationRequest request, int frame, IRegionSplitter splitter)
		{
			VoxelStorage voxelStorage = request.Input.InputVoxelStorage;
			ProcessingProperties workingProperties = request.ProcessingProperties(request.Input.WorkingExtent);
			bool planeWise = this.PerformPlaneWise || !workingProperties.Supports3D;
			// One block is made per split along each axis, and blocks are stored as [x, y, z].
			int xSplits = splitter.Splits(0);
			int ySplits = splitter.Splits(1);
			int zSplits = splitter.Splits(2);
			SegmentationBlock[,,] blocks = new SegmentationBlock[xSplits, ySplits, zSplits];

			int minimalXYOverlap = request.Merger.GetMinimalOverlap(voxelStorage.Extent, voxelStorage);
			// Blocks overlap their neighbours by the merger's minimal overlap in X and Y, and in Z
			// only when not plane-wise.
			int minimalZOverlap = planeWise ? 0 : minimalXYOverlap;

			for (int z = 0; z < zSplits; z++)
			{
				for (int y = 0; y < ySplits; y++)
				{
					for (int x = 0; x < xSplits; x++)
					{
						SegmentationBlock block = new SegmentationBlock();
						block.Request = request;
						block.Frame = frame;
						block.PerformPlaneWise = planeWise;

						block.RegionWithoutBorder = splitter.GetSplit(x, y, z);
						// Region is the split grown by the overlap and then clipped to the
						// splitter's region, so blocks on the outer edge do not extend past it.
						block.Region = ImageRegion.Expand(block.RegionWithoutBorder, minimalXYOverlap, minimalXYOverlap, minimalZOverlap);
						splitter.Region.Intersects(block.Region, out block.Region);

						//test, if block is adjacent to working extent border
						block.CheckLeftBorder = (splitter.Region.Left != block.Region.Left);
						block.CheckRightBorder = (splitter.Region.Right != block.Region.Right);
						block.CheckTopBorder = (splitter.Region.Top != block.Region.Top);
						block.CheckBottomBorder = (splitter.Region.Bottom != block.Region.Bottom);
						block.CheckFrontBorder = (splitter.Region.Front != block.Region.Front);
						block.CheckBackBorder = (splitter.Region.Back != block.Region.Back);

						// A side whose clipped edge differs from the splitter region's edge is a
						// seam with a neighbouring block. On a seam the inner edge is the split
						// edge moved inward by the overlap; on an outer side it is the block edge.
						// For example, split X 100..199 with overlap 5 gives Region 95..204 and
						// inner 105..194, while a first split 0..99 clips to 0..104, so its left
						// side is no seam and its inner range is 0..94.
						int innerLeft = block.CheckLeftBorder ? block.RegionWithoutBorder.Left + minimalXYOverlap : block.Region.Left;
						int innerRight = block.CheckRightBorder ? block.RegionWithoutBorder.Right - minimalXYOverlap : block.Region.Right;
						int innerTop = block.CheckTopBorder ? block.RegionWithoutBorder.Top + minimalXYOverlap : block.Region.Top;
						int innerBottom = block.CheckBottomBorder ? block.RegionWithoutBorder.Bottom - minimalXYOverlap : block.Region.Bottom;
						int innerFront = block.CheckFrontBorder ? block.RegionWithoutBorder.Front + minimalZOverlap : block.Region.Front;
						int innerBack = block.CheckBackBorder ? block.RegionWithoutBorder.Back - minimalZOverlap : block.Region.Back;
						// Right, Bottom and Back are inclusive, hence the +1 in the sizes. Bounds
						// that cross give a zero-sized inner region; for example, a split of
						// 100..109 with overlap 5 on both sides gives inner 105..104.
						if (innerRight < innerLeft || innerBottom < innerTop || innerBack < innerFront)
						{
							//empty region
							block.InnerRegion = new ImageRegion(innerLeft, innerTop, innerFront, 0, 0, 0);
						}
						else
						{
							//valid region
							block.InnerRegion = new ImageRegion(
								innerLeft,
								innerTop,
								innerFront,
								innerRight - innerLeft + 1,
								innerBottom - innerTop + 1,
								innerBack - innerFront + 1);
						}
						blocks[x, y, z] = block;
					}
				}
			}

			return blocks;
		}

		protected virtual OperationResult LabelBlocks(SegmentationBlock[,,] blocks, Extent workingExtent, IProgressMonitor monitor)
		{
			OperationResult result = OperationResult.Ok();
			// The request is taken from the first block, so blocks must not be empty; every block
			// built by InitializeBlocks shares the same request.
			SegmentationRequest request = blocks[0, 0, 0].Request;
			VoxelStorage voxelStorage = request.Input.InputVoxelStorage;

			//estimate block amounts
			double labelAmount = this.GetLabelBlockAmount(request, workingExtent);
			double publishAmount = request.Publisher.RequiredWorkAmount(workingExtent);

			// The monitor expects one label-plus-publish share per block; for example, 12 blocks
			// at 5 + 1 each give 72 units.
			monitor.BeginTask("Process blocks", (blocks.Length) * (labelAmount + publishAmount));

			for (int x = 0; x < blocks.GetLength(0); x++)
			{
				for (int y = 0; y < blocks.GetLength(1); y++)
				{
					for (int z = 0; z < blocks.GetLength(2); z++)
					{
						SegmentationBlock block = blocks[x, y, z];

						// Each block is labeled and its inner objects are published before the
						// next block is touched, while objects near seams stay in the block for
						// MergeBlocks.
						result += block.Process(new SubProgressMonitor(monitor, labelAmount));
						if (!result.IsOk)
							return result;

						result += this.PublishBlock(block, workingExtent, true, new SubProgressMonitor(monitor, publishAmount));
						if (!result.IsOk)
							return result;
					}
				}
			}

			return result;
		}

		protected OperationResult PublishBlock(SegmentationBlock block, Extent workingExtent, bool onlyInner, IProgressMonitor monitor)
		{
			if (block.Objects.Count == 0)
			{
				monitor.Done();
				return OperationResult.Ok();
			}

			// One of the four units covers sorting the objects and the other three cover
			// publishing them.
			monitor.BeginTask("Publishing block", 4);
			List<RegionMask3D> publishedObjects;
			if (onlyInner)
			{
				// An empty inner region defers every object: nothing is published and
				// block.Objects is left as it is.
				if (block.InnerRegion.IsEmpty)
				{
					publishedObjects = new List<RegionMask3D>();
				}
				else
				{
					// Sides that are not seams accept every object. On a seam side an object must
					// lie strictly inside the inner edge, so with an inner Left of 105, an object
					// whose X1 is 105 is deferred.
					Predicate<RegionMask3D> leftCheck = obj => true;
					Predicate<RegionMask3D> rightCheck = obj => true;
					Predicate<RegionMask3D> topCheck = obj => true;
					Predicate<RegionMask3D> bottomCheck = obj => true;
					Predicate<RegionMask3D> frontCheck = obj => true;
					Predicate<RegionMask3D> backCheck = obj => true;

					if (block.CheckLeftBorder)
						leftCheck = obj => obj.X1 > block.InnerRegion.Left;
					if (block.CheckRightBorder)
						rightCheck = obj => obj.X2 < block.InnerRegion.Right;
					if (block.CheckTopBorder)
						topCheck = obj => obj.Y1 > block.InnerRegion.Top;
					if (block.CheckBottomBorder)
						bottomCheck = obj => obj.Y2 < block.InnerRegion.Bottom;
					if (block.CheckFrontBorder)
						frontCheck = obj => obj.Z1 > block.InnerRegion.Front;
					if (block.CheckBackBorder)
						backCheck = obj => obj.Z2 < block.InnerRegion.Back;

					Predicate<RegionMask3D> isInnerObject = obj => leftCheck(obj) && rightCheck(obj) && topCheck(obj) && bottomCheck(obj) && frontCheck(obj) && backCheck(obj);

					//split objects into inner and not inner
					List<RegionMask3D> publish = new List<RegionMask3D>();
					List<RegionMask3D> later = new List<RegionMask3D>();
					foreach (RegionMask3D obj in block.Objects)
					{
						if (isInnerObject(obj))
						{
							publish.Add(obj);
						}
						else
						{
							later.Add(obj);
						}
					}
					// Only inner objects are published; the rest replace block.Objects, so merging
					// works on just those.
					publishedObjects = publish;
					block.Objects = later;
				}
			}
			else
			{
				// Without the inner check every object of the block is published, and
				// block.Objects still holds them.
				publishedObjects = block.Objects;
			}

			monitor.Worked();
			return this.PublishObjects(block.Request, workingExtent, block.Frame, publishedObjects, new SubProgressMonitor(monitor, 3));
		}

		protected virtual OperationResult RunSingleBlock(SegmentationRequest request, Extent workingExtent, int frame, ProcessingFlags processingFlags, IProgressMonitor monitor)
		{
			VoxelStorage voxelStorage = request.Input.InputVoxelStorage;
			int depth = (int)workingExtent.CroppedBounds.SizeZ;
			ProcessingProperties workingProperties = request.ProcessingProperties(request.Input.WorkingExtent);
			bool planeWise = this.PerformPlaneWise || !workingProperties.Supports3D;

			double prepareAmount = request.Labeler.RequiredWorkAmount(request.Input.InputVoxelStorage, workingExtent, 2);
			double blockAmount = this.GetBlockAmount(request, workingExtent, false);
			double publishAmount = this.GetPublishBlockAmount(request, workingExtent);
			monitor.BeginTask("Process time point", prepareAmount + blockAmount + publishAmount);

			OperationResult result = request.Labeler.PrepareFrame(voxelStorage, workingExtent, request.Input.InputChannels, frame, processingFlags, new SubProgressMonitor(monitor, prepareAmount));
			if (!result.IsOk)
				return result;

			try
			{
				//initialize strategy for extent
				this.Initialize(request, workingExtent, false);

				// A single block covers the whole extent, so its region, region without border and
				// inner region are all the same. Its objects go straight to PublishObjects,
				// without PublishBlock's inner check.
				SegmentationBlock block = new SegmentationBlock();
				block.Request = request;
				block.Region = workingExtent.ToImageRegion();
				block.RegionWithoutBorder = block.Region;
				block.InnerRegion = block.Region;
				block.Frame = frame;
				block.PerformPlaneWise = planeWise;

				result += block.Process(new SubProgressMonitor(monitor, blockAmount));
				if (!result.IsOk)
					return result;

				// The result of publishing is added to the returned result here.
				result += this.PublishObjects(request, workingExtent, frame, block.Objects, new SubProgressMonitor(monitor, publishAmount));
				if (!result.IsOk)
					return result;
			}
			finally
			{
				//release to induce garbage collection
				this.Release(request, false);
			}

			// Reached only when labeling and publishing have succeeded, after Release has run.
			request.Labeler.FinishFrame(request.Input.InputChannels, frame);

			if (monitor.IsCanceled)
				return OperationResult.Canceled();

			return result;
		}

		protected OperationResult PublishObjects(SegmentationRequest request, Extent workingExtent, int frame, List<RegionMask3D> masks, IProgressMonitor monitor)
		{
			double extractionAmount = request.Creator.RequiredWorkAmount(workingExtent, 1);
			double smoothingAmount = request.Creator.RequiredWorkAmount(workingExtent, 2);
			double filterAmount = request.Filter.RequiredWorkAmount(workingExtent);
			double publishingAmount = request.Publisher.RequiredWorkAmount(workingExtent);
			// The monitor is sized before the empty check, so an empty list still completes its
			// full share.
			monitor.BeginTask(extractionAmount + filterAmount + smoothingAmount + publishingAmount);

			if (masks.Count == 0)
			{
				monitor.Done();
				return OperationResult.Ok();
			}

			//close holes on unsmoothed mask
			OperationResult result = request.Creator.CloseHoles(masks, out masks, new SubProgressMonitor(monitor, extractionAmount));
			if (!result.IsOk)
				return result;

			// Hole closing replaces masks with its output. The filter then splits them into kept
			// masks, written back to masks, and filteredMasks.
			List<RegionMask3D> filteredMasks;
			result += request.Filter.Process(request.Input, workingExtent, frame, masks, out masks, out filteredMasks, new SubProgressMonitor(monitor, filterAmount));
			if (!result.IsOk)
				return result;

			List<StorageObject> createdObjects;
			result += request.Creator.Finalize(request.Input, frame, masks, out createdObjects, new SubProgressMonitor(monitor, smoothingAmount));
			if (!result.IsOk)
				return result;

			// The filtered-out masks are finalized too, with no progress share, so the publisher
			// receives them as objects alongside the kept ones.
			List<StorageObject> filteredObjects;
			result += request.Creator.Finalize(request.Input, frame, filteredMasks, out filteredObjects, new SubProgressMonitor(monitor, 0));
			if (!result.IsOk)
				return result;

			// Every earlier step stops at its first failing result, while the publisher's result
			// is added and returned without a further check.
			result += request.Publisher.Process(createdObjects, filteredObjects, request.Input.OutputObjectStorage, new SubProgressMonitor(monitor, publishingAmount));
			return result;
		}
	}
}
