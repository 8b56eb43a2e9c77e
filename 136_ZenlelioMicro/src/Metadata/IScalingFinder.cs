/*
 * Try-pattern lookup of X and Y scaling for an image container.
 */
namespace Zenlelio.Micro.Metadata;

using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Imaging;

public interface IScalingFinder
{
    bool TryGetScalingXy([DisallowNull] IImageContainer imageContainer, out double sx, out double sy);
}
