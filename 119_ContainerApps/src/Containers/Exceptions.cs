namespace ContainerApps.Containers;

using System;
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Container exception.
/// </summary>
[ExcludeFromCodeCoverage]
[Serializable]
public class ContainerException : Exception
{
    /// <inheritdoc/>
    public ContainerException()
    {
    }

    /// <inheritdoc/>
    public ContainerException(string message)
        : base(message)
    {
    }

    /// <inheritdoc/>
    public ContainerException(string message, Exception inner)
        : base(message, inner)
    {
    }
}

/// <summary>
/// Container could not be found exception.
/// </summary>
[ExcludeFromCodeCoverage]
[Serializable]
public class ContainerNotFoundException : Exception
{
    /// <inheritdoc/>
    public ContainerNotFoundException()
    {
    }

    /// <inheritdoc/>
    public ContainerNotFoundException(string message)
        : base(message)
    {
    }

    /// <inheritdoc/>
    public ContainerNotFoundException(string message, Exception inner)
        : base(message, inner)
    {
    }
}
