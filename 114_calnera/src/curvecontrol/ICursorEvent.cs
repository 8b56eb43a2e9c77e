/*
 * Lets an implementing type expose a settable Windows Forms cursor.
 */
using System.Windows.Forms;

namespace calnera.curvecontrol
{
    public interface ICursorEvent
    {
        Cursor Cursor
        {
            get;
            set;
        }
    }
}
