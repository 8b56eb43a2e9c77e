using System.Runtime.InteropServices;

/// <summary>
/// Native device context handle.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
public struct DeviceHandle4
{
    /// <summary>
    /// Opaque placeholder: only pointers to this type are used, never its contents.
    /// </summary>
    private int _unused;
}

/// <summary>
/// Native OpenGL render context handle.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
public struct RenderHandle4
{
    private int _unused;
}
