/*
 * Base object filter that reports no work and passes every input object through unchanged,
 * returning the same list and an empty filtered list after marking the monitor done. The filters
 * here override both members.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.ImageAbstraction;
using calnera.objectstore.regionmask;

using System.Collections.Generic;

namespace calnera.analysis.segmentation.filters
{
  public class ObjectFilter : BaseProcessingStep
  {
    public override double RequiredWorkAmount(Extent extent, int step = 0)
    {
      return 0;
    }

    public virtual OperationResult Process(
      SegmentationInput request,
      Extent workingExtent, int frame,
      List<RegionMask3D> input,
      out List<RegionMask3D> output,
      out List<RegionMask3D> filteredOutput,
      IProgressMonitor monitor)
    {
      output = input;
      filteredOutput = [];
      monitor.Done();
      return OperationResult.Ok();
    }
  }
}
