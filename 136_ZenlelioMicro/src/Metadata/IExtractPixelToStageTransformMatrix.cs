/*
 * Extracts a transform Matrix from an ImageDocument, which must not be null.
 */
namespace Zenlelio.Micro.Metadata;

using System.Diagnostics.CodeAnalysis;
using System.Windows.Media;
using Zenlelio.Micro.Imaging;

public interface IExtractPixelToStageTransformMatrix
{
    Matrix ExtractTransform([DisallowNull] ImageDocument imageDocument);
}
