/*
 * Holds helpers for figure browsing: one filter tests whether a visible figure lies under a point,
 * another asks the object store whether a figure's object has type 30, and event data carries a
 * new cursor, where null means the default.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;

namespace calnera.objectstoreui.tools
{
    class FilterByLocation
    {
        public System.Drawing.Point Location;

        /// <summary>
        /// Checks the extended bounds first and asks the figure's own Contains only for points
        /// inside them; hidden figures never match.
        /// </summary>
        public bool IsInside(browser.drawing.ObjectFigure figure)
        {
            if (figure.Visible)
            {
                if (figure.ExtendedObjectBounds.Contains(Location))
                {
                    return figure.Contains(Location);
                }
            }
            return false;
        }
    }

    class FilterBySegmentType
    {
        public objectstore.IObjectStore ObjectStore;

        public bool IsSegment(browser.drawing.ObjectFigure figure)
        {
            // Each call opens and disposes its own command set, so ObjectStore must be set before
            // use.
            using (var cmds = ObjectStore.CreateCommands())
            {
                return cmds.GetObjectType(figure.ObjectId) == 30;
            }
        }
    }

    public class CursorChangedEventArgs
    {
        public System.Windows.Forms.Cursor NewCursor;
        public bool DefaultCursor;

        public CursorChangedEventArgs(System.Windows.Forms.Cursor newCursor)
        {
            NewCursor = newCursor;
            DefaultCursor = newCursor == null;
        }

        public CursorChangedEventArgs()
        {
            NewCursor = null;
            DefaultCursor = true;
        }
    }
}
