namespace Zenlelio.Micro.Imaging.Primitives;

/// <summary>
/// Defines the way how an array of Image2d objects is composed to a large 2D image
/// </summary>
public enum Image2dTileMode
{
    /// <summary>
    /// Undefined
    /// </summary>
    None = 0,

    /// <summary>
    /// All Image2d objects appear in a horizontal line
    /// </summary>
    Horizontal,

    /// <summary>
    /// All Image2d objects appear in a vertical line
    /// </summary>
    Vertical,

    /// <summary>
    /// Rows p*p of Image2d objects (p*p arrays) are arranged in a vertial line
    /// </summary>
    VerticalRows,

    /// <summary>
    /// Square distribution of Image2d objects
    /// </summary>
    Square,

    /// <summary>
    /// Image2d objects are composed to an image without change 
    /// </summary>
    TileAsIs,
    Single
};
