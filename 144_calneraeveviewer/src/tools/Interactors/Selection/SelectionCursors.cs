using System.Runtime.InteropServices;
using System.Windows.Forms;
using calnera.browser.util;

namespace calnera.eveviewer.tools.Interactors.Selection
{
    /// <summary>
    /// Cursors are loaded lazily and cached for the process lifetime. Access is not synchronised,
    /// so use them from the UI thread.
    /// </summary>
    internal static class SelectionCursors
    {
        // Windows cursor ids (winuser.h)
        private const int IDC_HAND = 32649;

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern System.IntPtr LoadCursor(System.IntPtr hInstance, int lpCursorName);

        private static Cursor pointHandCursor;
        private static Cursor selectInvertCursor;
        private static Cursor selectAddCursor;
        private static Cursor defaultSelectCursor;

        /// <summary>
        /// Hand like cursor, that can be used, if a point picking is ready
        /// </summary>
        public static Cursor PointHandCursor
        {
            get
            {
                // A load failure is swallowed and null is returned. Callers must handle a null
                // cursor, and the load is retried on the next access.
                if (pointHandCursor == null)
                {
                    try
                    {
                        var handle = LoadCursor(System.IntPtr.Zero, IDC_HAND);
                        if (handle != System.IntPtr.Zero)
                        {
                            pointHandCursor = new Cursor(handle);
                        }
                    }
                    catch
                    {
                    }
                }
                return pointHandCursor;
            }
        }

        /// <summary>
        /// Cursor that can be used to select a primitive
        /// </summary>
        public static Cursor DefaultSelectCursor
        {
            get
            {
                defaultSelectCursor = defaultSelectCursor ?? CursorFactory.LoadCursor(TeltaTec.Resources.Cursors.select_default_cursor);
                return defaultSelectCursor;
            }
        }

        /// <summary>
        /// Cursor that can be used, if the secondary button of multi selection is pressed
        /// </summary>
        public static Cursor MultiSelectInvertCursor
        {
            get
            {
                selectInvertCursor = selectInvertCursor ?? CursorFactory.LoadCursor(TeltaTec.Resources.Cursors.select_invert_cursor);
                return selectInvertCursor;
            }
        }

        /// <summary>
        /// Cursor that can be used, if the tertiary button of multi selection is pressed
        /// </summary>
        public static Cursor MultiSelectAddCursor
        {
            get
            {
                selectAddCursor = selectAddCursor ?? CursorFactory.LoadCursor(TeltaTec.Resources.Cursors.select_add_cursor);
                return selectAddCursor;
            }
        }

    }
}
