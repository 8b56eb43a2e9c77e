/*
 * Loads the custom cursors used by the curve tools the first time each is needed and keeps them
 * for later use. Each property builds its cursor from resource bytes on first access and returns
 * the same instance afterwards. All four pass true to LoadCursor, so each is built from a memory
 * stream.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;

using calnera.shareui.controls.Properties;

namespace calnera.curvecontrol
{
    public static class ToolCursors
    {
        /// <summary>
        /// LoadImage constants for a cursor image and for loading from a file path.
        /// </summary>
        const int IMAGE_CURSOR = 2;
        const int LR_LOADFROMFILE = 0x00000010;


        /// <summary>
        /// Win32 LoadImage, declared for loading a cursor from a file; it returns a handle, or zero
        /// on failure.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "LoadImage", CharSet = CharSet.Auto, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        internal static extern IntPtr LoadImageCursor(IntPtr hinst, string lpszName, int uType,
            int cxDesired, int cyDesired, int fuLoad);

        private static Cursor m_zoomIn;
        public static Cursor ZoomIn
        {
            get
            {
                // Null until first access; the loaded cursor is then kept in the static field.
                if (m_zoomIn == null)
                {
                    m_zoomIn = LoadCursor(Resources.zoomInCursor, true);
                }
                return m_zoomIn;
            }
        }

        private static Cursor m_zoomRange;
        public static Cursor ZoomRange
        {
            get
            {
                if (m_zoomRange == null)
                {
                    m_zoomRange = LoadCursor(Resources.zoomCursor, true);
                }
                return m_zoomRange;
            }
        }


        private static Cursor m_addPoint;
        public static Cursor AddPoint
        {
            get
            {
                // AddPoint and RemovePoint are the cursors PointTool shows in its Add/Adding and
                // Remove/Removing modes.
                if (m_addPoint == null)
                {
                    m_addPoint = LoadCursor(Resources.AddPoint, true);
                }
                return m_addPoint;
            }
        }

        private static Cursor m_removePoint;
        public static Cursor RemovePoint
        {
            get
            {
                if (m_removePoint == null)
                {
                    m_removePoint = LoadCursor(Resources.RemovePoint, true);
                }
                return m_removePoint;
            }
        }

        private static Cursor LoadCursor(byte[] bytes, bool ismono)
        {
            Cursor cursor;
            if (ismono)
            {
                // The stream is disposed after the Cursor constructor has read it.
                using (MemoryStream ms = new MemoryStream(bytes))
                {
                    cursor = new Cursor(ms);
                }
            }
            else
            {
                // This branch goes through a temporary file name and LoadImage; the file is
                // deleted in finally whether or not loading succeeds.
                string tmpfile = Path.GetTempFileName();
                try
                {

                    IntPtr port = ToolCursors.LoadImageCursor(IntPtr.Zero, tmpfile, IMAGE_CURSOR, 0, 0, LR_LOADFROMFILE);
                    // A zero handle yields a null cursor instead of an exception.
                    cursor = port != IntPtr.Zero ? new Cursor(port) : null;
                }
                finally
                {
                    File.Delete(tmpfile);
                }
            }
            return cursor;
        }
    }
}
