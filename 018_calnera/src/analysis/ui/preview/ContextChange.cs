namespace calnera.analysis.ui.preview
{
    /// <summary>
    /// The part of a preview context that changed.
    /// </summary>
    public enum ContextChange
    {
        Unspecified,
        ViewerContext,
        Document,
        DocumentClosing,
        Scope,
        Image,
        ViewerType,
        ViewPort,
        TimePoint,
        Frame,
        Plane,
        PixelSize,
        VisibleChannels,
        ChannelVisibility,
        ColorSettings,
        HistogramData
    }
}
