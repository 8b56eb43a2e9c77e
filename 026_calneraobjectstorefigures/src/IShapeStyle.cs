/*
 * Declares a style hook that updates the visuals of a given Shape.
 */
using calnera.browser.drawing;

namespace calnera.objectstore.figures
{
  public interface IShapeStyle
  {
    void UpdateVisuals(Shape shape);
  }
}
