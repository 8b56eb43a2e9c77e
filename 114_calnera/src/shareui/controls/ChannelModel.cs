using calnera.browser;
using calnera.ImageAbstraction;

namespace calnera.shareui.controls
{
    /// <summary>
    /// Exposes a channel of a scope within a document.
    /// </summary>
    public interface IChannelModel
    {
        /// <summary>
        /// Gets the Channel
        /// </summary>
        int Channel { get; }

        /// <summary>
        /// Gets the Document
        /// </summary>
        calnera.browser.Document Document { get; }

        /// <summary>
        /// Gets the Scope
        /// </summary>
        IImage5D Scope { get; }
    }

    public static class ChannelModelExtensions
    {
        /// <summary>
        /// Gets the owner of the channel; null by default.
        /// </summary>
        public static object ChannelOwner(this IChannelModel model)
        {
            return null;
        }
    }

    /// <summary>
    /// Represents which scope channel has been selected.
    /// </summary>
    public class ChannelModel : IChannelModel
    {
        /// <summary>
        /// Gets or sets the Channel
        /// </summary>
        public int Channel { get; set; }

        /// <summary>
        /// Gets or sets the Document
        /// </summary>
        public Document Document { get; set; }

        /// <summary>
        /// Gets or sets the Scope
        /// </summary>
        public IImage5D Scope { get; set; }
    }
}
