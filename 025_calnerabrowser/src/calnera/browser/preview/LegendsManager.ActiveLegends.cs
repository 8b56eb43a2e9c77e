using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using calnera.browser.legends;
using calnera.ImageAbstraction;

namespace calnera.browser.legends
{
    /// <summary>A legend a viewer can show over its content.</summary>
    public abstract partial class LegendDescriptor
    {
    }
}

namespace calnera.browser
{
    public delegate void LegendActivatedEventHandler(object sender, LegendActivatedEventArgs e);

    /// <summary>The legend of a viewer was activated, shown or hidden.</summary>
    public class LegendActivatedEventArgs : EventArgs
    {
        public LegendActivatedEventArgs(ViewerContext context, LegendDescriptor legend, bool visibility, bool isTemporary)
        {
            Context = context;
            Legend = legend;
            Visibility = visibility;
            IsTemporary = isTemporary;
        }

        /// <summary>The viewer whose legend changed.</summary>
        public ViewerContext Context { get; }

        public LegendDescriptor Legend { get; }

        public bool Visibility { get; }

        /// <summary>True when the legend shows only for the time being (its visibility is not stored with the document).</summary>
        public bool IsTemporary { get; }
    }

    // The active legend of each viewer and whether it shows; the shown state is kept per document and scope
    // so a viewer opening the same image again shows the legend as it was left.
    public partial class LegendsManager
    {
        private class LegendState
        {
            public LegendDescriptor Legend;
            public bool Visible;
        }

        private readonly ConditionalWeakTable<ViewerContext, LegendState> m_legendStates = new ConditionalWeakTable<ViewerContext, LegendState>();
        private readonly ConditionalWeakTable<Document, Dictionary<IImage5D, bool>> m_storedVisibility = new ConditionalWeakTable<Document, Dictionary<IImage5D, bool>>();

        public partial class Legend : GradientLegend
        {
        }

        /// <summary>Raised when a viewer's legend is activated or its visibility changes.</summary>
        public event LegendActivatedEventHandler LegendActivated;

        /// <summary>The legend active in the viewer, or null.</summary>
        public LegendDescriptor GetActiveLegend(ViewerContext viewerContext)
        {
            return viewerContext != null && m_legendStates.TryGetValue(viewerContext, out LegendState state) ? state.Legend : null;
        }

        public bool GetLegendVisibility(ViewerContext viewerContext)
        {
            return viewerContext != null && m_legendStates.TryGetValue(viewerContext, out LegendState state) && state.Visible;
        }

        /// <summary>A new legend for the document's scope: the time gradient objects are coloured along.</summary>
        public LegendDescriptor CreateLegend(Document document, IImage5D image)
        {
            if (document == null || image == null)
                return null;
            return new Legend { Gradient = TrackLegend.Gradient };
        }

        /// <summary>Makes the legend the active one of the viewer.</summary>
        public void ActivateLegend(ViewerContext viewerContext, LegendDescriptor legend)
        {
            if (viewerContext == null)
                return;
            LegendState state = m_legendStates.GetOrCreateValue(viewerContext);
            state.Legend = legend;
            LegendActivated?.Invoke(this, new LegendActivatedEventArgs(viewerContext, legend, state.Visible, false));
        }

        /// <summary>
        /// Shows or hides the viewer's legend; unless temporary, the state is stored for the viewer's document and scope.
        /// </summary>
        public void SetLegendVisibility(ViewerContext viewerContext, bool visible, bool isTemporary = false)
        {
            if (viewerContext == null)
                return;
            LegendState state = m_legendStates.GetOrCreateValue(viewerContext);
            state.Visible = visible;
            Document document = viewerContext.getDocument();
            IImage5D scope = viewerContext.getStackViewModel()?.getScope();
            if (!isTemporary && document != null && scope != null)
                m_storedVisibility.GetOrCreateValue(document)[scope] = visible;
            LegendActivated?.Invoke(this, new LegendActivatedEventArgs(viewerContext, state.Legend, visible, isTemporary));
        }

        /// <summary>Whether the legend was left shown for the image of the document (hidden if never stored).</summary>
        public bool LoadLegendVisibility(IImage5D image, Document document)
        {
            return image != null && document != null && m_storedVisibility.TryGetValue(document, out Dictionary<IImage5D, bool> stored)
                && stored.TryGetValue(image, out bool visible) && visible;
        }
    }
}
