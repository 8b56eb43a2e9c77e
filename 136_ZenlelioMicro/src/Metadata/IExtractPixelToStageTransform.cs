/*
 * Internal contract yielding a non-null IPixelToStageTransform, either built from a container and
 * a given Matrix or extracted from an ImageDocument.
 */
namespace Zenlelio.Micro.Metadata;

using System.Diagnostics.CodeAnalysis;
using System.Windows.Media;
using Zenlelio.Micro.Imaging;

internal interface IExtractPixelToStageTransform
{
    [return: NotNull]
    IPixelToStageTransform CreateTransform([NotNull] IImageContainer imageDocument, Matrix absolutePixelCoordinatesToStageCoordinates);

    [return: NotNull]
    IPixelToStageTransform ExtractTransform([DisallowNull] ImageDocument imageDocument);
}
