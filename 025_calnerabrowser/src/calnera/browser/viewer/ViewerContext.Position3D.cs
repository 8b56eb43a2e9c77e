using System;

namespace calnera.browser
{
    public delegate void Position3DChangedEventHandler(ViewModel sender, EventArgs e);

    // The 3D position (camera) of a viewer: 3D viewers report its changes, tools and linked views follow them.
    public partial class ViewerContext
    {
        /// <summary>Raised when the viewer's 3D position or camera changed; the sender is the viewer's view model.</summary>
        public event Position3DChangedEventHandler Position3DChanged;

        /// <summary>Tells the listeners that the 3D position changed; the arguments may carry the new camera.</summary>
        public void firePosition3DChanged(EventArgs args)
        {
            Position3DChanged?.Invoke(getViewModel(), args ?? EventArgs.Empty);
        }
    }
}
