/*
 * Registers the tracking operation under its current identifier, adding nothing to the shared
 * tracker base; the deprecated variant uses the same name and help entry.
 */
using calnera.analysis.core;
using calnera.analysis.design;

namespace calnera.analysisoperations.tracking
{
  [OperationAttribute("calnera.analysis.tracking.Tracking", Name = "Tracking", CategoryId = "operation.category.volume", HelpId = 1053)]
  public class SegmentTrackerOperation : SegmentTrackerOperationBase
  {
    public SegmentTrackerOperation(OperationDescriptor descriptor) : base(descriptor)
    {
    }
  }
}
