/*
 * Contract for a disposable engine that resolves ObjectStyle values for stored objects from a
 * document and image set. It raises events when styles change or are cached, or when the preview
 * rule changes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using calnera.ImageAbstraction;

namespace calnera.objectstore.styles
{
    public interface IObjectStyleEngine : IDisposable
    {
        IDocument Document { get; }

        IImage5D ImageSet { get; }

        bool UseAnalysis { get; }

        string[] StylePropertiesToResolve { get; set; }

        event EventHandler<ObjectStyleEventArgs> StylesChanged;

        event EventHandler PreviewChanged;

        event EventHandler<ObjectStyleEventArgs> StylesCached;

        IPreviewEngineRule Preview { get; set; }

        RuleContext CreateContext();

        void SetSource(IDocument document, IImage5D image, bool useAnalysis);

        ObjectStyle GetStyle(long objId, CancellationToken token);

        /// <summary>
        /// Follows the Try pattern, so the returned bool tells whether the styles map was produced.
        /// </summary>
        bool TryGetStyles(IEnumerable<long> objIds, out IObjectStyleMap styles);
    }
}
