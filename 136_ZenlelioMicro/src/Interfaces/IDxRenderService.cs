namespace Zenlelio.Micro.Interfaces;

using System;

/// <summary>
/// Disabling is counted rather than set. Pair every Increment with a Decrement, or the value stays
/// raised.
/// </summary>
public interface IDxRenderConfig
{
    /// <summary>
    /// Gets whether DX rendering in the image 2D view is disabled.
    /// </summary>
    bool IsDxRenderInImage2dViewDisabled { get; }

    /// <summary>
    /// Increments the IsDxRenderInImage2dViewDisabled value.
    /// </summary>
    /// <returns>Return the new IsDxRenderInImage2dViewDisabled value.</returns>
    int IncrementIsDxRenderInImage2dViewDisabled();

    /// <summary>
    /// Decrements the IsDxRenderInImage2dViewDisabled value.
    /// </summary>
    /// <returns>The new value.</returns>
    int DecrementIsDxRenderInImage2dViewDisabled();

}

/// <summary>
/// The device is typed as object, so callers cast it themselves. The result may be null, and the
/// call may throw InvalidOperationException.
/// </summary>
public interface IDxRenderService : IService, IDxRenderConfig
{
    /// <summary>
    /// Gets the default <see href="https://learn.microsoft.com/en-us/windows/win32/api/d3d11/nn-d3d11-id3d11device">ID3D11Device</see> instance of the current dispatcher.
    /// </summary>
    /// <returns>Returns an instance of the <see href="https://learn.microsoft.com/windows/win32/api/d3d11/nn-d3d11-id3d11device">ID3D11Device</see> or null if the device cannot be created.</returns>
    /// <exception cref="InvalidOperationException"/>
    object? GetDefaultD3d11DeviceInstance();

}
