/*
 * Declares Face, with None plus lower and upper members for each axis pair, and HandleType, with a
 * minimum and maximum for each axis.
 */
namespace calnera.eveviewer.preview {
    public enum Face {
        None,
        XYLower,
        XYUpper,
        XZLower,
        XZUpper,
        YZLower,
        YZUpper
    }

    public enum HandleType {
        Xmin,
        Xmax,
        Ymin,
        Ymax,
        Zmin,
        Zmax
    }
}
