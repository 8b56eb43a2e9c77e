namespace Zenlelio.Micro.Imaging.Primitives;

/// <summary>
/// Initialization modes for 
///     <c>Image32f</c> 
///     <c>Image8u</c> 
///     <c>Image16u</c> 
///     <c>Image8uC3</c><br/>
/// </summary>
/// <remarks>
/// <para>
/// Image*-instances which can be accessed using Image*Accessor classes are initialized as follows:
/// <list type="bullet">
/// <item>The width of the image includes the border such that no accessor border access
/// is allowed on that image.</item>
/// <item>The extent initialized by the Image*Accessor class is smaller by the border width such
/// that accessor border access is allowed on this image.</item>
/// <item>The accessor border <i>does not</i> contain any information from a <see cref="Image2dBorder"/>
/// instance since it is assumed that the border access should not be used to access image data.</item>
/// </list>
/// </para>
/// </remarks>
[Flags]
public enum Image2dInitializeModes
{
    /// <summary>
    /// Use the exact extent without borders.
    /// </summary>
    Extent = 0,

    /// <summary>
    /// Use the given <see cref="Image2dBorder"/> instance to extend the extent.
    /// </summary>
    ExtentWithBorder = 0x01,

    /// <summary>
    /// Copy the content of the <see cref="Image2dBorder"/> instance into the border of the image.
    /// </summary>
    CopyContent = 0x02,

    /// <summary>
    /// The component contains everything - for backward compatibility with bool arg.
    /// </summary>
    All = ExtentWithBorder | CopyContent,

    /// <summary>
    /// additionally initialize the data
    /// </summary>
    DataInit = 256,

    /// <summary>
    /// When this flag is enabled, accessors for the created image allow to
    /// make use of their configured border mode. In this case, the underlying <see cref="Image2d"/>
    /// is created such that the border is part of the image, and the accessor is initialized
    /// similar to Image*Accessors.<br/>
    /// If this flags is *not* set (default), the underlying <see cref="Image2d"/> is created
    /// without borders, and accessors for it do not allow to access the border via dedicated
    /// accessor methods.
    /// </summary>
    AllowAccessorBorderAccess = 0x200

}
