/*
 * Declares storyboard enumerations, most without explicit values, so each member's number follows
 * its declaration order.
 */
namespace calnera.eveviewer.storyboard {
    internal enum KeyFrameSequenceRotation {
        None,
        Horizontal,
        Vertical
    }

    public enum OverlayPosition {
        Disabled,
        TopLLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }

    internal enum InterpolationMode {
        None,
        Linear,
        Accelerated,
        Decelerated,
        Hold,
        EaseInEaseOut,
        /// <summary>
        /// Step shares Hold's value, so the two compare equal, and ToString on either may return
        /// either name.
        /// </summary>
        Step = Hold // rotational sequences step the time point: held like Hold
    }

    /// <summary>
    /// The values run from 0 to 9 in declaration order, so inserting a member shifts every later
    /// value.
    /// </summary>
    public enum ExportProfile {
        MP4_4k30,
        MP4_1080p30,
        MP4_720p30,

        AVI_1080p30,
        AVI_720p30,

        PNG_4k30,
        PNG_1080p30,
        PNG_720p30,

        MP4_4k30_360,
        MP4_6k30_360
    }

    public enum Stereo {
        MONO,
        STEREO_SIDE_BY_SIDE,
        STEREO_TOP_BOTTOM
    }

    public enum VideoFormat {
        MP4,
        AVI,
        PNG,
        MP4_h264
    }

    public enum VideoResolution {
        SD,
        SVGA,
        XGA,
        HD,
        FullHD,
        QHD,
        UHD,

        VR_360_2K,
        VR_360_4K,
        VR_360_6K
    }
}
