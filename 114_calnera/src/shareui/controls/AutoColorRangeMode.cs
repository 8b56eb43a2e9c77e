/*
 * Lists the automatic color range modes: Scope, which is zero and the default, Plane and Region.
 */
namespace calnera.shareui.controls
{
    public enum AutoColorRangeMode
    {
        Scope = 0,
        Plane,
        Region,
    }
}
