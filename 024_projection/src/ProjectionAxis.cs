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
        YZoverT = 5
    }
}
