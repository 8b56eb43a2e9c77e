namespace Zenlelio.Micro.Imaging.Primitives;

/// <summary>
/// Initialization modes for<br/>
///     <c>MvImage32fComp3d</c><br/>
///     <c>MvImage8uComp3d</c><br/>
///     <c>Image16uComp3d</c><br/>
/// </summary>
[Flags]
public enum Image3dInitializeModes
{
    /// <summary>
    /// Use the exact extent without borders.
    /// </summary>
    Extent = 0,

    /// <summary>
    /// Use additionally a border of the given size around the extent removing the content in this border
    /// </summary>
    CopyBorders = 0x01,

    /// <summary>
    /// Use additionally a border of the given size around the extent copying the content into the border
    /// </summary>
    CopyContent = 0x02,

    /// <summary>
    /// The component contains everything - for backward compatibility with bool arg.
    /// </summary>
    All = CopyBorders | CopyContent,

    /// <summary>
    /// additionally initialize the data
    /// </summary>
    DataInit = 256
}
