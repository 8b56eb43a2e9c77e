namespace calnera.objectstoreui.tools
{
    /// <summary>
    /// Modes of the drawing tool
    /// </summary>
    public enum DrawToolMode
    {
        /// <summary>
        /// Mode for selection
        /// </summary>
        Select,

        /// <summary>
        /// Mode for brush drawing
        /// </summary>
        Brush,

        /// <summary>
        /// Mode to erase drawings
        /// </summary>
        Erase,

        /// <summary>
        /// Mode to create ellipse region
        /// </summary>
        Ellipse,

        /// <summary>
        /// Mode to create polygon region
        /// </summary>
        Polygon,

        /// <summary>
        /// Mode to create rect region
        /// </summary>
        Rect,

        /// <summary>
        /// SAM mode
        /// </summary>
        SAM
    }
}
