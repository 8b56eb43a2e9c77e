/*
 * Base for the final segmentation step, which receives the created objects and the ones filtered
 * out and publishes them. Its work estimate is the fixed region-mask complexity, and its
 * BeginFrame and FinishFrame hooks do nothing by default.
 */
using System.Collections.Generic;
using calnera.analysis.core;
using calnera.objectstore;
using calnera.ImageAbstraction;
using calnera.analysis.imageProcessing.processing;

namespace calnera.analysis.segmentation.publishers
{
	public abstract class ObjectPublisher : BaseProcessingStep
	{
		public abstract OperationResult Process(IList<StorageObject> objects, IList<StorageObject> filteredObjects, ObjectStorage objectStorage, IProgressMonitor monitor);

		public override double RequiredWorkAmount(Extent extent, int step = 0)
		{
			return RegionMaskWorkingComplexity;
		}

		public virtual void BeginFrame(ObjectStorage storage, int frame, IProgressMonitor monitor)
		{
		}

		public virtual void FinishFrame(ObjectStorage storage, int frame, IProgressMonitor monitor)
		{
		}
	}
}
