using calnera.ImageAbstraction;

namespace calnera.browser.image
{
    public static class ImageScopeExtensions
    {
        /// <summary>The description (id, size, channels, pixel type) of an image's scope, as the feature registry filters by it.</summary>
        public static ScopeDescription ToScopeDescription(this IImage5D image)
        {
            return new ScopeDescription(image);
        }
    }
}
