/*
 * Holds the options for a movie export as mutable properties with defaults: Full HD H.264 at 30
 * fps into "Movie.mp4", a 1x1 quadrant split, and existing frames kept rather than replaced.
 * QuickMovieExportSettings builds a preset from a target file and a data resolution.
 */
using System.Drawing;

namespace calnera.eveviewer.storyboard
{
    public class MovieExportSettings
    {
        public MovieExportSettings()
        {
        }

        public OverlayPosition OverlayPosition { get; set; }
        public VideoFormat VideoFormat { get; set; } = VideoFormat.MP4_h264;
        public VideoResolution VideoResolution { get; set; } = VideoResolution.FullHD;
        public int Framerate { get; set; } = 30;
        public string Filename { get; set; } = "Movie.mp4";
        public Color OverlayColor { get; set; } = Color.White;
        public float UIScaling { get; set; } = 1f;
        public Font Font { get; set; } = SystemFonts.DefaultFont;
        public Stereo Stereo {  get; set; } 
        public int ChannelOverride { get; set; } = -1;
        public int DataResolution { get; set; }
        /// <summary>
        /// Horizontal and vertical quadrant counts. The export renders every frame once per
        /// quadrant, QH times QV passes in all.
        /// </summary>
        public int QH { get; set; } = 1;
        public int QV { get; set; } = 1;
        public bool Is360 { get; set; }
        public int BlockCacheSize { get; set; }
        public bool ReplaceExisting { get; set; } = false;
        public bool UseLod { get; set; } = false;
        public int LodLevelOverride { get; set; } = 0;

        /// <summary>
        /// Builds an HD, 25 fps, H.264 preset. Fields it does not set keep the defaults above.
        /// </summary>
        public static MovieExportSettings QuickMovieExportSettings(string targetFile, int dataResolutionInPerc)
        {
            return new MovieExportSettings()
            {
                DataResolution = dataResolutionInPerc,
                VideoResolution = VideoResolution.HD,
                Framerate = 25,
                VideoFormat = VideoFormat.MP4_h264,
                Filename = targetFile,
            };
        }
    }
}
