using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BrowserControls
{
    static partial class Util
    {
        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        [DllImport("gdi32.dll")]
        private static extern bool TextOut(IntPtr hdc, int x, int y, string text, int length);

        public enum DeviceCap
        {
            LOGPIXELSX = 88,  /* Logical pixels/inch in X                   */
            LOGPIXELSY = 90,  /* Logical pixels/inch in Y                   */
            ASPECTX = 40,
            ASPECTY = 42,
            ASPECTXY = 44
        }

        public static int dpi;

        private delegate IntPtr TextOutHooker(IntPtr hdc, int x, int y, string text, int length);

        public static Size MeasureString(string text, Font font)
        {
            return TextRenderer.MeasureText(text, font, new Size(), TextFormatFlags.NoPadding);
        }


        /// <summary>
        /// Assigns a new value and disposes the old value, if it has been changed.
        /// </summary>
        /// <typeparam name="T">The type of the objects to handle.</typeparam>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value to assign.</param>
        public static void AssignAndDispose<T>(ref T oldValue, T newValue) where T : IDisposable {
            // When the new value equals the old one, nothing is disposed, so reassigning the same
            // image keeps it alive.
            if (oldValue == null || !oldValue.Equals(newValue)) {
                if (oldValue != null) oldValue.Dispose();

                oldValue = newValue;
            }
        }
    }
}
