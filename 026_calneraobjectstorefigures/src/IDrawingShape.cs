/*
 * Shapes under this contract can be transformed, appended to a GDI+ GraphicsPath, and report
 * integer bounds.
 */
using calnera.browser.drawing;

namespace calnera.objectstore.figures
{
  // Contract for drawing assets
  internal interface IDrawingShape
  {
    IDrawingShape Transform(Transform t);
    void AddToPath(System.Drawing.Drawing2D.GraphicsPath path);
    System.Drawing.Rectangle GetBounds();
  }
}
