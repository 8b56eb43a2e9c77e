using System;

namespace calnera.browser.preview
{
    /// <summary>
    /// Hands out the preview adapter of the viewer a context shows. A viewer offers one by
    /// registering a creator; a context whose viewer has none gets no adapter, and previews and
    /// analysis tools stay off for it.
    /// </summary>
    public static partial class PreviewAdapterFactory
    {
        /// <summary>Creates the adapter for a viewer context, or null when its viewer can't preview.</summary>
        public static Func<ViewerContext, ViewerLayer, Action, IPreviewAdapter> Creator { get; set; }

        public static bool SupportsPreviewAdapter(ViewerContext context)
        {
            return context != null && Creator != null;
        }

        /// <param name="onRemoved">called when the viewer drops the adapter (for example when it closes)</param>
        public static IPreviewAdapter CreatePreviewAdapter(ViewerContext context, ViewerLayer layer, Action onRemoved)
        {
            return SupportsPreviewAdapter(context) ? Creator(context, layer, onRemoved) : null;
        }
    }
}
