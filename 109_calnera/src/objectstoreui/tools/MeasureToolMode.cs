namespace calnera.objectstoreui.tools
{
    /// <summary>
    /// Modes of the measure tool
    /// </summary>
    internal enum MeasureToolMode
    {
        /// <summary>
        /// Mode to measure a line
        /// </summary>
        Line,

        /// <summary>
        /// Mode to measure a rectangle
        /// </summary>
        Rectangle,

        /// <summary>
        /// Mode to measure a polygon
        /// </summary>
        Polygon
    }
}
