using System;
namespace calnera.objectstore.figures
{
  /// <summary>
  /// Flags, so styles combine, for example Outline with Halo.
  /// </summary>
  [Flags]
  internal enum SelectionStyle
  {
    None = 0,
    Outline = 1,
    OutlineShadow = 2,
    Halo = 4,
    BoundingBox = 8,
    Shadow = OutlineShadow, // the name the figure factory uses
  }
}
