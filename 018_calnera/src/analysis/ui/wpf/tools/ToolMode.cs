/*
 * Names three tool modes, Point, Drag and Init, which take the implicit values 0, 1 and 2.
 */
namespace calnera.analysis.ui.wpf.tools;

public enum ToolMode
{
    Point,
    Drag,
    Init
}
