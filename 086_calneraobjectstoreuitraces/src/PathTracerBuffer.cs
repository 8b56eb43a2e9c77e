using calnera.browser.jobs;
using calnera.cudaManagement;
using calnera.ImageAbstraction;
using calnera.ipl;
using calnera.objectstore.edit.utils;
using PixelType = calnera.ImageAbstraction.PixelType;
using Int3 = calnera.ipl.Int3;
using Vector3 = SharpDX.Vector3; // the line tracer (023) works in SharpDX vectors; calnera.ipl has its own

using SharpDX;

namespace calnera.objectstoreui.traces
{
    /// <summary>
    /// Holds the state of one prepared search: its finder, the world-space center of the loaded
    /// image, and the source point in image-local coordinates.
    /// </summary>
    class PathTracerBuffer
    {
        public PathFinder Finder;
        public Vector3 ImageCenterInWorldSpace;
        public Int3 Source;
    }
}
