/*
 * Lists the label update choices for the multi-curve model: None, which is zero, Integer and
 * Float.
 */
namespace calnera.curvecontrol
{
    public enum MultiCurveLabelUpdate
    {
        None = 0,
        Integer,
        Float,
    }
}
