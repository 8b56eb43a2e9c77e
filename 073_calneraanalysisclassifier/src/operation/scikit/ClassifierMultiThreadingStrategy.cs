/*
 * Adapts the segmentation Strategy for a classifier-based labeler. Initialize gives the labeler
 * half the processors and always starts the base in tiled mode. IsTilingRequired also asks for
 * tiling when the classifier's block estimate gives more than one block. SplitFrame builds a
 * splitter whose kernel is widened by the merge overlap. LabelBlocks then labels and publishes
 * every block in parallel and stops all work at the first failure or cancellation.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing;
using calnera.analysis.segmentation;
// using calnera.analysis.segmentation.regionPublishers;
using calnera.analysis.segmentation.strategies;
using calnera.processing.execution;
using calnera.ImageAbstraction;
// using calnera.Common;
// using calnera.Segmentation.Object;
using System;
using System.Threading.Tasks;
// using ImageArray = calnera.Common.ImageArray; (unused; the type exists nowhere)
using Extent = calnera.analysis.core.Extent;
using Thread = System.Threading.Thread;
// using calnera.Common.Tiling;
// using calnera.analysis.segmentation.labeler;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.utils;

namespace calnera.analysis.classifier.operation.scikit
{
	public class ClassifierMultiThreadingStrategy : Strategy
	{
		protected override void Initialize(SegmentationRequest request, Extent workingExtent, bool isTiled)
		{
			// Integer division, so 8 processors give 4 labeler threads and 3 give 1.
			int threads = Memory.AvailableProcessors() / 2;
			request.Labeler.MaximumNumberOfThreads = threads;
			// Passes true whatever isTiled was.
			base.Initialize(request, workingExtent, true);
		}

		protected override bool IsTilingRequired(SegmentationRequest request, Extent workingExtent)
		{
			// The base decision is kept, and the classifier estimate can only add tiling, never
			// remove it.
			if (base.IsTilingRequired(request, workingExtent))
				return true;

			var props = request.ProcessingProperties(workingExtent);
			// The overlap the merger needs between neighbouring blocks, taken over the full input
			// extent.
			int mergeOverlap = request.Merger.GetMinimalOverlap(request.Input.InputVoxelStorage.Extent, request.Input.InputVoxelStorage);
			BlockCount blockCount = ClassifierOperationsHelper.EstimateSplitCount(workingExtent, props, mergeOverlap);
			return blockCount.MinimumBlockCount > 1;
		}

		protected override IRegionSplitter SplitFrame(SegmentationRequest request, Extent workingExtent, int frame)
		{
			var props = request.ProcessingProperties(workingExtent);
			int mergeOverlap = request.Merger.GetMinimalOverlap(request.Input.InputVoxelStorage.Extent, request.Input.InputVoxelStorage);
			ImageRegion region = workingExtent.ToImageRegion();
			var overlapProps = new ProcessingProperties(props);
			// The kernel is twice the overlap, for example 5 gives 10, the same widening
			// EstimateSplitCount uses, so the split matches the estimate.
			overlapProps.Kernel = new KernelSize(mergeOverlap * 2);
			// Counts as no GPU when the labeler is not a ClassifierBasedLabeler or has no devices.
			bool gpuUsed = (request.Labeler as ClassifierBasedLabeler)?.ComputationDevices?.IsGPUInferenceSession ?? false;

			// Sets the strategy-wide thread count, which is also passed to the splitter as its
			// minimum processor count.
			MaximumNumberOfThreads = gpuUsed ? 1 : 2;

			return ClassifierOperationsHelper.GetSplitter(region, overlapProps, MaximumNumberOfThreads);
		}

		protected override OperationResult LabelBlocks(SegmentationBlock[,,] blocks, Extent workingExtent, IProgressMonitor monitor)
		{
			var outcome = OperationResult.Ok();
			var lockObject = new object();
			// Every block is treated as sharing the request of block [0,0,0].
			var request = blocks[0, 0, 0].Request;
			VoxelStorage input = request.Input.InputVoxelStorage;
			double labelBlockAmount = GetLabelBlockAmount(request, workingExtent);
			double objectPublishingAmount = request.Publisher.RequiredWorkAmount(workingExtent, 0);
			// Total work is the block count times the per-block label and publish amounts, and
			// each sub-monitor below reports one of these shares.
			monitor.BeginTask("Process blocks", blocks.Length * (labelBlockAmount + objectPublishingAmount));
			int dimX = blocks.GetLength(0);
			int dimY = blocks.GetLength(1);
			int dimZ = blocks.GetLength(2);
			int blockAmount = dimX * dimY * dimZ;
			try
			{
				Parallel.For(0, blockAmount, CurrentParallelOptions(monitor.Token), (index, state) =>
				{
					if (state.IsStopped)
						return;
					// Turns the flat index into x fastest, then y, then z; with dimX 2 and dimY 3,
					// index 7 gives x 1, y 0, z 1.
					int x = (index % dimX);
					int y = (index / dimX) % dimY;
					int z = index / (dimX * dimY);
					SegmentationBlock block = blocks[x, y, z];
					// Every sub-monitor shares lockObject and the loop state.
					var result = block.Process(new MultiThreadedSubProgressMonitor(lockObject, monitor, state, labelBlockAmount));
					// If another block stopped the loop, this result is dropped.
					if (state.IsStopped)
						return;

					if (!result.IsOk)
					{
						outcome = result;
						state.Stop();
						return;
					}

					// A block is published only after its labeling succeeded.
					result = PublishBlock(block, workingExtent, true, new MultiThreadedSubProgressMonitor(lockObject, monitor, state, objectPublishingAmount));
					if (state.IsStopped)
						return;

					if (!result.IsOk)
					{
						outcome = result;
						state.Stop();
						return;
					}
				});
			}
			catch (OperationCanceledException)
			{
				// Cancellation through the monitor token surfaces here.
				return OperationResult.Canceled();
			}
			finally
			{
				// Runs after success, failure and cancellation, writing -1 back to the creator and
				// publisher thread limits.
				request.Creator.MaximumNumberOfThreads = -1;
				request.Publisher.MaximumNumberOfThreads = -1;
			}
			return outcome;
		}

	}
}
