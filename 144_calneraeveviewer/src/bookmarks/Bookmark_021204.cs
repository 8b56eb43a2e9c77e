/*
 * Older bookmark layout, kept for conversion by BookmarkConverter. It names the time point Frame,
 * carries only the old camera format, and has no enhancement mode or object properties.
 */
using calnera.eve;
using calnera.eveviewer.core;
using System.Drawing;

namespace calnera.eveviewer.bookmarks
{
    internal class Bookmark_021204
    {
        public CameraProperties0300 Camera = null;
        public int Frame = 0;
        public SliceProperties Slice1 = null;
        public SliceProperties Slice2 = null;
        public SliceProperties Slice3 = null;
        public ChannelProperties[] Channels = null;
        public RenderMode RenderMode;
        public ClippingRegion ClippingRegion;
        public LightingProperties_021204 Lighting = null;
        public ProjectionProperties Projection = null;
        public byte[] ThumbnailData = null;

        /// <summary>
        /// Older lighting block: an Enabled flag instead of a light mode, which BookmarkConverter
        /// maps to Auto or Disabled.
        /// </summary>
        public class LightingProperties_021204
        {
            public Color Color;
            public float Intensity;
            public float VolumeShininess;
            public float Azimuth;
            public float Elongation;
            public bool Enabled;
        }
    }
}
