namespace calnera.browser.interop
{
    /// <summary>
    /// Volume render mode of a 3D viewer.
    /// </summary>
    public enum RenderMode
    {
        MinProjection,
        Interpolated,
        Nearest,
        MaxProjection,
        MIP,
        AverageIntensity,
        EmbossMIP,
        SingleChannelMIP
    }

    /// <summary>
    /// Render mode of a clipping slice of a 3D viewer.
    /// </summary>
    public enum SliceRenderMode
    {
        Disabled,
        Etched,
        Removed,
        Outline,
        TransparentCut,
        Interpolated,
        MaxProjection,
        MIP,
        MinProjection,
        Nearest
    }
}
