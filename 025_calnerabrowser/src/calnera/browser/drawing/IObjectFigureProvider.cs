using System.Collections.Generic;
using System.Drawing;
using System.Threading;

namespace calnera.browser.drawing
{
    /// <summary>
    /// Makes the figures of the stored objects a stack view shows (its objects, traces and tracks
    /// at its plane and time point, as its object settings choose them) in the view's zoom and
    /// offset, for a viewer's object layer. A plug-in registers it as a service
    /// (calnera.objectstore.figures does).
    /// </summary>
    public interface IObjectFigureProvider
    {
        /// <param name="region">The part of the stack the viewer shows, in the stack's pixels.</param>
        IList<ObjectFigure> LoadFigures(StackViewModel view, Rectangle region, CancellationToken cancellation);
    }
}
