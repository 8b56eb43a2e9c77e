using calnera.analysis.core;

namespace calnera.analysis.preview
{
    /// <summary>
    /// Value type, so it is copied when passed; changes inside a callee do not reach the caller.
    /// </summary>
    public struct PreviewRequest
    {
		//Bounds of the preview in the pixel scale (same as the undercreating it).
		//Object size filters are applied to that bounds sometimes
        public Bounds4D PreviewBounds;

        // bounds for which to generate preview IN scaled pixel space GLOBAL WORLD
        // (e.g. after a 4x zoom, the resolution defined by 1W = 4P)
        public Bounds4D DesiredResolution;

        public Extent ObjectBounds;

        public bool Provide3DPreview;

        /// <summary>
        /// Z accuracy applied to previews of volumes.
        /// </summary>
        public double AccuracyInZ;
    }
}
