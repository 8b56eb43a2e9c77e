using System.Runtime.InteropServices;

/// <summary>
/// The native calls of the OpenGL module: OpenGL and WGL (opengl32), the GDI pixel format and
/// buffer swap (gdi32), GLEW's extension query (glew32) and the native mesh library of the module
/// (calnera.eve.opengl.native: the OpenMesh wrapper and its buffer release).
/// </summary>
internal static unsafe class NativeMethods
{
    private const string OpenGL = "opengl32.dll";
    private const string Gdi = "gdi32.dll";
    private const string Glew = "glew32.dll";
    private const string MeshLibrary = "calnera.eve.opengl.native.dll";

    [DllImport(OpenGL)] public static extern void glFlush();
    [DllImport(OpenGL)] public static extern void glFinish();
    [DllImport(OpenGL)] public static extern uint glGetError();
    [DllImport(OpenGL)] public static extern void glClearColor(float red, float green, float blue, float alpha);
    [DllImport(OpenGL)] public static extern void glClearDepth(double depth);
    [DllImport(OpenGL)] public static extern void glEnable(int cap);
    [DllImport(OpenGL)] public static extern void glDepthFunc(int func);
    [DllImport(OpenGL)] public static extern void glBlendFunc(int sfactor, int dfactor);

    [DllImport(OpenGL)] public static extern RenderHandle4* wglCreateContext(DeviceHandle4* hdc);
    [DllImport(OpenGL)] public static extern RenderHandle4* wglGetCurrentContext();
    [DllImport(OpenGL)] public static extern int wglMakeCurrent(DeviceHandle4* hdc, RenderHandle4* hglrc);
    [DllImport(OpenGL)] public static extern int wglDeleteContext(RenderHandle4* hglrc);

    [StructLayout(LayoutKind.Sequential)]
    public struct PIXELFORMATDESCRIPTOR
    {
        public ushort nSize, nVersion;
        public uint dwFlags;
        public byte iPixelType, cColorBits, cRedBits, cRedShift, cGreenBits, cGreenShift, cBlueBits, cBlueShift,
            cAlphaBits, cAlphaShift, cAccumBits, cAccumRedBits, cAccumGreenBits, cAccumBlueBits, cAccumAlphaBits,
            cDepthBits, cStencilBits, cAuxBuffers, iLayerType, bReserved;
        public uint dwLayerMask, dwVisibleMask, dwDamageMask;
    }

    [DllImport(Gdi)] public static extern int ChoosePixelFormat(DeviceHandle4* hdc, ref PIXELFORMATDESCRIPTOR ppfd);
    [DllImport(Gdi)] public static extern int SetPixelFormat(DeviceHandle4* hdc, int format, ref PIXELFORMATDESCRIPTOR ppfd);
    [DllImport(Gdi)] public static extern int SwapBuffers(DeviceHandle4* hdc);

    [DllImport(Glew)] public static extern byte glewIsSupported(sbyte* name);

    [DllImport(MeshLibrary)] public static extern void* MESH_cloneMesh(void* mesh);
    [DllImport(MeshLibrary)] public static extern void MESH_clear(void* mesh);
    [DllImport(MeshLibrary)] public static extern int MESH_n_faces(void* mesh);
    [DllImport(MeshLibrary)] public static extern void MESH_delMesh(void* mesh);
    [DllImport(MeshLibrary)] public static extern void FreeBuffer(sbyte* buffer);
}
