using calnera.ImageAbstraction;
using calnera.processing.data;
using calnera.processing.execution;
using calnera.processing.impl;
using calnera.processing.settings;
using Microsoft.Extensions.Logging;

namespace calnera.processing;

/// <summary>
/// Describes one processing object: its category, its Id used as the registry key, its output
/// layers, and how to create instances of it.
/// </summary>
public abstract class ProcessingObjectDescriptor
{
    public string? Category { get; protected set; }

    public string? Id { get; protected set; }

    public IntermediateLayerDescription[]? IntermediateLayers { get; protected set; }

    /// <summary>
    /// Limit the maximum number of threads that can be used by the processing object
    /// </summary>
    /// <remarks>
    /// This is a global limit. Insure to call <see cref="ReleaseNumberOfThreadsLimit" /> once the limit is no longer needed
    /// </remarks>
    public abstract ThreadLimit LimitNumberOfThreads(int numberOfThreads);

    /// <summary>
    /// Release a limit that was set with <see cref="LimitNumberOfThreads" />
    /// </summary>
    public abstract void ReleaseNumberOfThreadsLimit(ThreadLimit limit);

    /// <summary>
    /// Creates a throwaway instance from a single settings object just to ask it for the output
    /// properties.
    /// </summary>
    public ProcessingProperties DetermineProperties(IProcessingSettings settings, PixelSize size, PixelType type)
    {
        // CreateInstance returning null is turned into an exception, so callers always get
        // properties or an exception.
        var po = CreateInstance([settings]) ?? throw new Exception("Necessary processor could not be loaded");

        return po.DetermineProperties(size, type);
    }

    /// <summary>
    /// Create processing object instance
    /// </summary>
    public abstract ProcessingObject? CreateInstance(params IProcessingSettings[] settings);

    #region DefaultProcessinObjectDescriptorProperites

    /// <summary>
    /// The layer arrays below are shared, mutable static fields. Changing an element changes it for
    /// every descriptor that uses the array.
    /// </summary>
    public static IntermediateLayerDescription[] DefaultDistanceLayers =
    [
        new IntermediateLayerDescription("Result", "Result", string.Empty, IntermediateLayerType.Distance)
    ];

    public static IntermediateLayerDescription[] DefaultImageLayers =
    [
        new IntermediateLayerDescription("Result", "Result", string.Empty, IntermediateLayerType.Intensity)
    ];

    public static IntermediateLayerDescription[] DefaultLabelLayers =
    [
        new IntermediateLayerDescription("Result", "Result", string.Empty, IntermediateLayerType.Label)
    ];

    public static IntermediateLayerDescription[] ConvertedDistanceLayers =
    [
        new IntermediateLayerDescription("Result", "Result", string.Empty, IntermediateLayerType.ConvertedDistance)
    ];

    public static IntermediateLayerDescription[] NewImageLayers =
    [
        new IntermediateLayerDescription("Result", "Result", string.Empty, IntermediateLayerType.NewIntensity)
    ];

    #endregion
}
