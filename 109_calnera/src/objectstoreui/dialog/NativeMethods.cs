/*
 * Win32 constants for window border styles and for the range of keyboard message ids.
 */
namespace calnera.objectstoreui.dialog
{
    internal static class NativeMethods
    {
        public const int WS_EX_CLIENTEDGE = 0x00000200;
        public const int WS_BORDER = 0x00800000;

        public const int WM_KEYDOWN = 0x0100;
        public const int WM_KEYFIRST = 0x0100;
        public const int WM_KEYLAST = 0x0108;
    }
}
