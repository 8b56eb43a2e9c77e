namespace Zenlelio.Micro.Interfaces;

using Zenlelio.Micro.Imaging;

/// <summary>
/// Service to swap out images.
/// </summary>
public interface IImageSubBlockSwapOutService : IService
{
    /// <summary>
    /// Adds a <see cref="ImageSubBlock"/> to the SwapOut service.
    /// </summary>
    /// <param name="subBlock"><see cref="ImageSubBlock"/>to be added.</param>
    void Add(ImageSubBlock subBlock);
    /// <summary>
    /// Removes a <see cref="ImageSubBlock"/> from the SwapOut service.
    /// </summary>
    /// <param name="subBlock"><see cref="ImageSubBlock"/>to be removed.</param>
    void Remove(ImageSubBlock subBlock);

}
