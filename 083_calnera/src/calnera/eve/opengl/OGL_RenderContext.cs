namespace calnera.eve.opengl
{
    public sealed partial class OglCore
    {
        private const uint PFD_DRAW_TO_WINDOW = 0x00000004;
        private const uint PFD_SUPPORT_OPENGL = 0x00000020;
        private const uint PFD_DOUBLEBUFFER = 0x00000001;

        /// <summary>
        /// Gives the window's device context a double-buffered RGBA pixel format with a 24-bit depth
        /// buffer and creates an OpenGL render context for it; zero when either step fails.
        /// </summary>
        private unsafe System.IntPtr InternalCreateRenderContext(System.IntPtr iptr_hdc)
        {
            lock (this)
            {
                var hdc = (DeviceHandle4*)iptr_hdc.ToPointer();
                var pfd = new NativeMethods.PIXELFORMATDESCRIPTOR
                {
                    nSize = (ushort)sizeof(NativeMethods.PIXELFORMATDESCRIPTOR),
                    nVersion = 1,
                    dwFlags = PFD_DRAW_TO_WINDOW | PFD_SUPPORT_OPENGL | PFD_DOUBLEBUFFER,
                    cColorBits = 32,
                    cAlphaBits = 8,
                    cDepthBits = 24,
                    cStencilBits = 8,
                };
                int format = NativeMethods.ChoosePixelFormat(hdc, ref pfd);
                if (format == 0 || NativeMethods.SetPixelFormat(hdc, format, ref pfd) == 0)
                {
                    System.Diagnostics.Trace.WriteLine("No OpenGL pixel format for the device context");
                    return System.IntPtr.Zero;
                }
                return (System.IntPtr)NativeMethods.wglCreateContext(hdc);
            }
        }
    }
}
