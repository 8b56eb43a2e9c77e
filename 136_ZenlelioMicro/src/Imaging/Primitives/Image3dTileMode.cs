namespace Zenlelio.Micro.Imaging.Primitives;

/// <summary>
/// Defines the way how an array of Image3d objects is composed to a large 3D image for the visualization
/// </summary>
public enum Image3dTileMode
{
    /// <summary>
    /// Undefined
    /// </summary>
    None = 0,

    /// <summary>
    /// All Image3d objects appear in a horizontal line
    /// </summary>
    Horizontal,

    /// <summary>
    /// All Image3d objects appear in a vertical line
    /// </summary>
    Vertical,

    /// <summary>
    /// All Image3d objects appear in a horizontal line of a box image, depthwise
    /// </summary>
    DepthWiseHorizontal,

    /// <summary>
    /// Rows p*p of Image3d objects (p*p arrays) are arranged in a vertial line
    /// </summary>
    VerticalRows,

    /// <summary>
    /// Image3d objects adjusted in a cube
    /// </summary>
    Box,

    /// <summary>
    /// Planes of Image8u3d objects adjusted in a square of planes of images, depthwise
    /// </summary>
    DepthWiseSquare,
    Mono
};
