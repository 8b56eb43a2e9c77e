namespace projection
{
    /// <summary>
    /// The plane that is projected and the axis along which it is projected.
    /// </summary>
    public enum ProjectionAxis
    {
        /// <summary>
        /// The name gives the plane kept first and the axis collapsed after over; the T values
        /// collapse time.
        /// </summary>
        XYoverZ = 0,
        XZoverY = 1,
        YZoverX = 2,
        XYoverT = 3,
        XZoverT = 4,
        YZoverT = 5,

        // The names other callers give the three planes (projected over Z, Y or X): view plane,
        // axis collapsed, anatomical plane.
        XY = XYoverZ,
        Z = XYoverZ,
        axisZ = XYoverZ,
        ZAxis = XYoverZ,
        PROJ_AXIS_Z = XYoverZ,
        AXIS_NONE = XYoverZ,
        XZ = XZoverY,
        Y = XZoverY,
        axisY = XZoverY,
        YAxis = XZoverY,
        PROJ_AXIS_Y = XZoverY,
        AXIS_Y = XZoverY,
        CoronalPlane = XZoverY,
        YZ = YZoverX,
        ZY = YZoverX,
        X = YZoverX,
        XAxis = YZoverX,
        PROJ_AXIS_X = YZoverX,
        AXIS_X = YZoverX,
        ALL = -1, // no single axis: the free rotation figure starts from it, so its first axis counts as a change
        SagittalPlane = YZoverX
    }
}
