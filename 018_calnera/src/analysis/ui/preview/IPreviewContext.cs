using System;
using calnera.analysis.core;
using calnera.browser;
using calnera.ImageAbstraction;

namespace calnera.analysis.ui.preview
{
    /// <summary>
    /// What an operation's preview and its settings see of the viewer: document, image, channels,
    /// colour settings and histograms.
    /// </summary>
    public interface IPreviewContext
    {
        event EventHandler<ContextChangedEventArgs> ContextChanged;

        Document Document { get; }

        IImage5D Scope { get; }

        Operation Operation { get; }

        ViewerContext Context { get; }

        System.Drawing.Rectangle ViewerBounds { get; }

        int GetCorrespondingScopeChannel(InputId channel);

        InputId[] GetVisibleChannels();

        bool GetDataRange(InputId[] channels, out double minimum, out double maximum);

        bool GetHistogram(InputId[] channels, double minimum, double maximum, out ulong[] histogram);

        ChannelSettings GetColorSettings(InputId channel);

        PixelType GetPixelType(InputId channel);

        string GetChannelName(InputId channel);
    }
}
