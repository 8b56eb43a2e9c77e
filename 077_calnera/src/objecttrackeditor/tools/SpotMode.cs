using System;

namespace calnera.objecttrackeditor.tools {
    /// <summary>
    /// Different spot shapes
    /// </summary>
    internal enum SpotMode {
        /// <summary>
        /// Spheres
        /// </summary>
        Sphere,
        /// <summary>
        /// Single pixel markers
        /// </summary>
        Marker,
        /// <summary>
        /// Magic wand creation of sphere
        /// </summary>
        MagicWand
    }
}
