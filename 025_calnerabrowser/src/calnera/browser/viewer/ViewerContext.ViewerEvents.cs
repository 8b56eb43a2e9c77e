using System;

namespace calnera.browser
{
    public delegate void LinkStateChangedEventHandler(ViewerContext sender, LinkStateChangedEventArgs args);

    /// <summary>The viewer was linked to other viewers or unlinked from them.</summary>
    public class LinkStateChangedEventArgs : EventArgs
    {
    }

    public partial class ViewerContext
    {
        /// <summary>Raised when the viewer's link to other viewers (shared camera) changes.</summary>
        public event LinkStateChangedEventHandler LinkStateChanged;

        public void fireLinkStateChanged()
        {
            LinkStateChanged?.Invoke(this, new LinkStateChangedEventArgs());
        }

        /// <summary>The context of the viewer the view model belongs to; null for a model no viewer context drives.</summary>
        public static ViewerContext getViewerContext(ViewModel viewModel)
        {
            return viewModel?.ViewModelEventHandler as ViewerContext;
        }

        /// <summary>
        /// A viewer drawing into its own surface reports that the mouse entered it. Nothing more to raise: the
        /// context's MouseEnter is the event of the viewer's mouse control, which raises it itself.
        /// </summary>
        public void fireMouseEnter()
        {
        }

        /// <summary>The mouse left the viewer's surface; as <see cref="fireMouseEnter"/>, the mouse control raises MouseLeave.</summary>
        public void fireMouseLeave()
        {
        }

        /// <summary>The viewer's drawing surface took a new size: the view port's bounds changed.</summary>
        public void fireViewSizeChanged(int width, int height)
        {
            fireViewPortChanged(new ViewPortChangedEventArgs(ViewPortChange.Bounds));
        }
    }
}
