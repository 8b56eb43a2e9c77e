using calnera.browser.image;
using calnera.ImageAbstraction;

namespace calnera.browser.labelprovider
{
    public static partial class TickLabelProvider
    {
        /// <summary>The name given to the frame (time point) of the image set, empty for none.</summary>
        public static string GetLabel(IImage5D image, int frame)
        {
            ScopeBasePtr scope = image.TryGetScope();
            if (scope.IsNull || frame < 0 || frame >= scope.FrameCount)
            {
                return string.Empty;
            }
            return scope.GetFrameName(frame) ?? string.Empty;
        }
    }
}
