/*
 * Mutable holder that passes an object's id to the figure builders and carries back the built
 * figure.
 */
using calnera.browser.drawing;

namespace calnera.objectstore.figures;


internal class ObjectFigureReference
{
    public long Id { get; set; }

    public DrawingObjectFigure Figure { get; set; }
}
