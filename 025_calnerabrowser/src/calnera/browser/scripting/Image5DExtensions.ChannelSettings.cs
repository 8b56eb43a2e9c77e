using calnera.ImageAbstraction;
using imagecore.interop;

namespace calnera.browser.image
{
    public static partial class Image5DExtensions
    {
        /// <summary>
        /// The parts of a channel's display settings the caller asks for, read from the image's
        /// native scope; an image without one gives all its settings.
        /// </summary>
        public static ChannelSettings GetChannelSettings(this IImage5D image, int channel, ChannelSettingFields fields)
        {
            ScopeBasePtr scope = TryGetScope(image);
            return scope.IsNull ? image.GetChannelSettings(channel) : scope.GetChannelSettings(channel, fields);
        }
    }
}
