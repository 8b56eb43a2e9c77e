using System.Windows.Forms;

namespace calnera.browser
{
    /// <summary>
    /// The list view of the ColumnControl: a plain ListView that paints double buffered, so the
    /// virtual list does not flicker while it is scrolled or refreshed.
    /// </summary>
    public class DoubleBufferedListView : ListView
    {
        public DoubleBufferedListView()
        {
            DoubleBuffered = true;
        }
    }
}
