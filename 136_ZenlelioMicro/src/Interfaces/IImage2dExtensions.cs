namespace Zenlelio.Micro.Interfaces;

/// <summary>
/// Extended property to store a layer name on a <c>ICloneable&lt;IImage2d&gt;</c> like <c>Image2d</c>, <c>ShiftedImage2d</c><br/>
/// The class that implements this interface shoud store the <c>Name</c> property when the object is cloned.
/// </summary>
public interface IImage2dExtensions
{
    /// <summary>
    /// Name of the image2d.
    /// </summary>
    string? Name { get; set; }
}
