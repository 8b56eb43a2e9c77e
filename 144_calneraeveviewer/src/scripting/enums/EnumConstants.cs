/*
 * Named integer codes exposed to scripts as calnera_4d.VideoFormat and calnera_4d.ExportProfiles;
 * the classes hold only static ints and have no behaviour of their own. Scripts work with the
 * numbers, so renumbering a field changes what existing scripts select.
 */
using TeltaTec.Scripting;

namespace calnera.eveviewer.scripting.enums
{
    [ScriptingType("calnera_4d.VideoFormat")]
    class PyVideoFormat
    {
        /// <summary>
        /// The private constructor stops instances from being created; only the static fields are
        /// used.
        /// </summary>
        private PyVideoFormat()
        {

        }

        #region Video Format

        [ScriptingDoc("Export as MP4(H.263)")]
        public static readonly int MP4 = 0;

        [ScriptingDoc("Export as AVI")]
        public static readonly int AVI = 1;

        [ScriptingDoc("Export as PNG")]
        public static readonly int PNG = 2;

        [ScriptingDoc("Export as MP4(H.264)")]
        public static readonly int MP4_h264 = 3;

        #endregion
    }

    [ScriptingType("calnera_4d.ExportProfiles")]
    class PyExportProfile
    {
        /// <summary>
        /// As with PyVideoFormat, the class cannot be instantiated and serves only as a holder for
        /// the codes.
        /// </summary>
        private PyExportProfile()
        {

        }

        #region Export Profile

        /// <summary>
        /// Each profile code fixes format, resolution and frame rate together, as its doc text
        /// describes. The values run from 0 to 9 without gaps.
        /// </summary>
        [ScriptingDoc("Export as MP4(H.264) with 4k resolution and 30 frames per second")]
        public static readonly int MP4_4k30 = 0;

        [ScriptingDoc("Export as MP4(H.264) with 1920x1080 resolution and 30 frames per second")]
        public static readonly int MP4_1080p30 = 1;

        [ScriptingDoc("Export as MP4(H.264) with 1280x720 resolution and 30 frames per second")]
        public static readonly int MP4_720p30 = 2;

        [ScriptingDoc("Export as AVI(H.263) with 1920x1080 resolution and 30 frames per second")]
        public static readonly int AVI_1080p30 = 3;

        [ScriptingDoc("Export as AVI(H.263) with 1280x720 resolution and 30 frames per second")]
        public static readonly int AVI_720p30 = 4;

        [ScriptingDoc("Export as PNGs with 4k resolution and 30 frames per second")]
        public static readonly int PNG_4k30 = 5;

        [ScriptingDoc("Export as PNGs with 1920x1080 resolution and 30 frames per second")]
        public static readonly int PNG_1080p30 = 6;

        [ScriptingDoc("Export as PNGs with 1280x720 resolution and 30 frames per second")]
        public static readonly int PNG_720p30 = 7;

        [ScriptingDoc("Export a 360° movie as MP4(H.264) with 4k resolution and 30 frames per second")]
        public static readonly int MP4_4k30_360 = 8;

        [ScriptingDoc("Export a 360° movie as MP4(H.264) with 6k resolution and 30 frames per second")]
        public static readonly int MP4_6k30_360 = 9;

        #endregion
    }
}
