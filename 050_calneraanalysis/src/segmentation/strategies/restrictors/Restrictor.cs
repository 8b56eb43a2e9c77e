/*
 * The default restriction step for segmentation. It costs no work and returns a single copy of the
 * request's working extent as the only region to segment in each frame. Subclasses can override
 * RestrictRequest to return several extents or none.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.ImageAbstraction;
using calnera.objectstore.regionmask;


namespace calnera.analysis.segmentation.strategies.restrictors
{
	public class Restrictor : BaseProcessingStep
	{
		public override double RequiredWorkAmount(Extent extent, int step = 0)
		{
			return 0.0;
		}

		public virtual OperationResult RestrictRequest(SegmentationRequest request, int frame, out Extent[] restrictedExtents, IProgressMonitor monitor)
		{
			Extent workingExtent = request.Input.WorkingExtent.Clone();
			restrictedExtents = new Extent[] { workingExtent };

			return OperationResult.Ok();
		}
	}
}
