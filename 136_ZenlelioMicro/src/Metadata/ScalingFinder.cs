/*
 * Reads the X and Y pixel size in micrometers from an image container's metadata and reports
 * whether both are usable. TryGetScalingXy checks that scaling exists and converts each dimension
 * with GetScaling. It then rejects the pair through the injected validity predicate, logging a
 * warning on each failure. Default is one lazily created instance that uses IsInvalidScaling.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Imaging;

using Microsoft.Extensions.Logging;

namespace Zenlelio.Micro.Metadata;

public sealed class ScalingFinder : IScalingFinder
{
    private static readonly ILogger? DefaultLogger
        = new Diagnostics.Logger(typeof(ScalingFinder));

    private static readonly Lazy<ScalingFinder> DefaultInstance
        = new Lazy<ScalingFinder>(() => new ScalingFinder(IsInvalidScaling));

    private readonly Func<double, bool> isInvalidScaling;

    internal ScalingFinder(Func<double, bool> isInvalidScaling)
    {
        this.isInvalidScaling = isInvalidScaling;
    }

    /// <summary>
    /// Gets the default scaling finder that is capable of evaluating any image.
    /// </summary>
    [return: NotNull]
    public static IScalingFinder Default
    {
        get => DefaultInstance.Value;
    }

    [MaybeNull]
    internal ILogger Logger { get; set; } = DefaultLogger;

    public bool TryGetScalingXy([DisallowNull] IImageContainer imageContainer,
                                out double sx, out double sy)
    {
        if (imageContainer == null)
            throw new ArgumentNullException(nameof(imageContainer));

        ImageMetadataStore mdataStore = imageContainer.Metadata;

        // On the no-scaling return both outputs stay NaN. On the invalid-value return they keep
        // the values just read, so callers should rely on the return value alone.
        sx = sy = double.NaN;
        if (!mdataStore.HasScaling)
        {
            // Reading the settable Logger once into a local keeps the null check and the call on
            // the same instance.
            Microsoft.Extensions.Logging.ILogger? logger = this.Logger;
            if (logger is null)
            {
                // concurrent tampering?!?
            }
            else
            {
                logger.WarnFormat("{0}: No scaling found in metadata of {1}.", nameof(TryGetScalingXy), imageContainer);
            }
            return false;
        }

        Scaling scaling = imageContainer.Metadata.Scaling;
        sx = GetScaling(scaling, ImageDimension.X);
        sy = GetScaling(scaling, ImageDimension.Y);

        if (isInvalidScaling(sx) || isInvalidScaling(sy))
        {
            Microsoft.Extensions.Logging.ILogger? logger = this.Logger;
            if (logger is null)
            {
                // concurrent tampering?!?
            }
            else
            {
                logger.WarnFormat("{0}: Scaling in metadata of {1} is invalid (SX:{2}, SY:{3}).",
                                  nameof(TryGetScalingXy), imageContainer, sx, sy);
            }
            return false;
        }

        return true;
    }

    /// <remarks>
    /// The unit of the distance item may be non-micrometers,
    /// (in which case <see cref="DistanceUnitItem.TotalMicrometers"/> will give us
    /// the scaling *in* that unit).
    /// </remarks>
    private static double GetScaling(Scaling sca, ImageDimension dim)
    {
        // A missing dimension, or an item that is not a DistanceUnitItem, becomes NaN, which the
        // default predicate then rejects.
        return sca.HasScalingForDimension(dim)
                   ? (sca[dim] as DistanceUnitItem)?.TotalMicrometers ?? double.NaN
                   : double.NaN;
    }

    private static bool IsInvalidScaling(double scaling)
    {
        // NaN, either infinity and exactly zero are rejected; any other value, negative included,
        // passes.
        return double.IsNaN(scaling) || double.IsInfinity(scaling) || (scaling == 0);
    }
}
