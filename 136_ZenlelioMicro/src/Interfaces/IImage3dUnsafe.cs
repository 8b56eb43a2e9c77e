namespace Zenlelio.Micro.Interfaces;

/// <summary>
/// Extended property to store the Z-Position for image buffers like <c>Image3d</c>. It translate to \TIFF\ImageDepth\Z-Position.
/// The class that implements this interface should store the property when the object is cloned.
/// </summary>
public interface IImage3dUnsafe
{
    /// <summary>
    /// Name of the buffer.
    /// </summary>
    string? Name { get; set; }
}
