using calnera.browser.image;
using calnera.ImageAbstraction;

namespace calnera.browser.labelprovider
{
    /// <summary>The labels of the planes of an image set.</summary>
    public static class PlaneLabelProvider
    {
        /// <summary>The name given to the plane of the frame, empty for none.</summary>
        public static string GetLabel(IImage5D image, int frame, int plane)
        {
            ScopeBasePtr scope = image.TryGetScope();
            if (scope.IsNull || frame < 0 || frame >= scope.FrameCount || plane < 0 || plane >= scope.GetPlaneCount(frame))
            {
                return string.Empty;
            }
            return scope.GetPlaneName(frame, plane) ?? string.Empty;
        }
    }
}
