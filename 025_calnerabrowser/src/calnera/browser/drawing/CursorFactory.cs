using System.IO;
using System.Windows.Forms;

namespace calnera.browser.util
{
    /// <summary>Cursors of the tools, made from the cursor files (.cur) in their resources.</summary>
    public static class CursorFactory
    {
        /// <summary>The cursor in the data; the default cursor without data or for data that is no cursor.</summary>
        public static Cursor LoadCursor(byte[] cursor)
        {
            if (cursor == null || cursor.Length == 0)
                return Cursors.Default;
            try
            {
                using (var stream = new MemoryStream(cursor))
                    return new Cursor(stream);
            }
            catch (System.ArgumentException)
            {
                return Cursors.Default;
            }
        }
    }
}
