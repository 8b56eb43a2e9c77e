namespace calnera.objectstoreui.tools
{
    /// <summary>
    /// Modes of the drop object tool
    /// </summary>
    internal enum DropObjectMode
    {
        /// <summary>
        /// Create a sphere object
        /// </summary>
        Sphere,

        /// <summary>
        /// Create a marker object
        /// </summary>
        Marker,

        /// <summary>
        /// Create a proposed object
        /// </summary>
        Region,
        
        /// <summary>
        /// Create a line3d object
        /// </summary>
        Line3D
    }
}
