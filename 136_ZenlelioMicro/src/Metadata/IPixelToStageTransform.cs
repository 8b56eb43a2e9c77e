/*
 * Writable internal transform that builds a non-null WPF Transform for given XY bounds and micron
 * scaling.
 */
namespace Zenlelio.Micro.Metadata;

using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media;

internal interface IPixelToStageTransform : IXWritable
{
    [return: NotNull]
    Transform GetTransform(Rect boundsXy, double scalingXMicron, double scalingYMicron);
}
