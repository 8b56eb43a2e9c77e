namespace ContainerApps.Containers;
using System;
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// GPU Mounting exception.
/// </summary>
[ExcludeFromCodeCoverage]
[Serializable]
internal class GpuMountingException : Exception
{
    /// <inheritdoc/>
    public GpuMountingException()
    {
    }

    /// <inheritdoc/>
    public GpuMountingException(string message)
        : base(message)
    {
    }

    /// <inheritdoc/>
    public GpuMountingException(string message, Exception inner)
        : base(message, inner)
    {
    }
}
