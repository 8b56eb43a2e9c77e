/*
 * Declares the public curve editor modes and two internal enums for editor tools. The tool actions
 * include removing, selecting and adding points, which the tool modes lack. Both internal enums
 * share the range moves and the curve move.
 */
namespace calnera.shareui.controls
{
    public enum CurveEditorModes
    {
        None = 0,
        Gamma,
        Splines,
        Opacity,
    }

    internal enum CurveEditorToolActions
    {
        None = 0,
        RemovePoint,
        SelectPoint,
        AddPoint,
        AddPointOnPath,
        MoveRangeMin,
        MoveRangeMax,
        MoveRange,
        MoveCurve,
    }

    internal enum CurveEditorToolModes
    {
        None = 0,
        MovePoint,
        MoveRangeMin,
        MoveRangeMax,
        MoveRange,
        MoveCurve,
    }
}
