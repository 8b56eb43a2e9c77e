/*
 * Names four graph kinds: line, hierarchy, inverse hierarchy and general.
 */
namespace calnera.trackeditor {
    internal enum GraphType {
        Line,
        Hierarchy,
        InverseHierarchy,
        General
    }
}
