/*
 * Registers the tracking operation under its older identifier and marks it as deprecated. It
 * starts with bounding-box features on, and while that setting stays on, configuring it turns a
 * successful base result into a deprecation warning.
 */
using calnera.analysis.core;
using calnera.analysis.design;

namespace calnera.analysisoperations.tracking
{
  [OperationAttribute("calnera.analysis.tracking.AssignmentTracker", Name = "Tracking", CategoryId = "operation.category.volume", HelpId = 1053, IsDeprecatedOperation = true)]
  public class DeprecatedSegmentTrackerOperation : SegmentTrackerOperationBase, IDeprecatedOperation
  {
    public const string DeprecatedId = "calnera.analysis.tracking.AssignmentTracker";
    public DeprecatedSegmentTrackerOperation(OperationDescriptor descriptor) : base(descriptor)
    {
      m_settings.UseBoundingBoxForFeatures = true;
    }

    public bool IsUnsupported { get => false; }
    /// <summary>
    /// Deprecation follows UseBoundingBoxForFeatures, which the constructor turns on, so turning
    /// that setting off clears it.
    /// </summary>
    public bool IsDeprecated { get => UseBoundingBoxForFeatures; }

    public override OperationResult Configure()
    {
      OperationResult result = base.Configure();
      // A failing base result passes through unchanged; only an OK result is replaced by the
      // warning.
      if (result.IsOk && IsDeprecated)
      {
        result = OperationResult.Warning(Operation.DeprecatedWarning);
      }
      return result;
    }

  }
}
