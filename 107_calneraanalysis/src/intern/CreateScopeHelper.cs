using calnera.analysis.core;
using calnera.analysis.preferences;
using calnera.ImageAbstraction;

namespace calnera.analysis.intern
{
    /// <summary>
    /// helper class to properly create a scope for a voxel storage
    /// </summary>
    static class CreateScopeHelper
    {
        /// <summary>
        /// Returns the ScopeDescription for the given extent and scope name
        /// </summary>
        /// <param name="extent">the extent</param>
        /// <param name="scopeName">the scope name</param>
        /// <returns>the scope description</returns>
        public static ScopeDescription GetScopeDescription(Extent extent, string scopeName)
        {
            // Scope size comes from the cropped bounds, not the complete bounds, so only the
            // region of interest is stored.
            Bounds4D bounds = extent.CroppedBounds;

            var scope = new ScopeDescription
            {
                Id = null, // assigned by project
                Name = scopeName,
                PixelType = extent.PixelType,
                Channels = extent.Channels.Length,
                Frames = bounds.SizeT,
                Planes = bounds.SizeZ,
                Bounds = bounds.Bounds2D,
            };
            return scope;
        }

        /// <summary>
        /// Returns the PixelBounds of the given extent
        /// </summary>
        /// <param name="extent">the extent</param>
        /// <returns>the PixelBounds</returns>
        public static PixelBounds GetPixelBounds(Extent extent)
        {
            // Only the xy origin is carried over; z and t start at zero in the new scope, and only
            // their sizes come from the bounds.
            Bounds4D bounds = extent.CroppedBounds;
            int channels = extent.Channels.Length;

            var pixBounds = new PixelBounds
            {
                SizeC = channels,
                SizeT = bounds.SizeT,
                SizeZ = bounds.SizeZ,

                X = bounds.X1,
                Y = bounds.Y1,
                SizeX = bounds.SizeX,
                SizeY = bounds.SizeY,
            };
            return pixBounds;
        }
    }
}
