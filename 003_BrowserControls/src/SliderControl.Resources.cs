/*
 * Loads the slider's PNG images from manifest resources in the assembly that defines
 * SliderControl, under the name "BrowserControls.Resources." plus the file name. Each property
 * getter decodes a new image on every access, so the caller owns what it gets and must dispose it.
 * The Tracker subclasses pass these images to Tracker setters or to createTrackerImage, and both
 * later dispose them.
 */
using System.Reflection;
using System.Drawing;

namespace BrowserControls {
    static class SliderControlResources {
        /// <summary>
        /// Casting through object lets one helper return either Image or Bitmap; a PNG stream
        /// decodes to a Bitmap, so the cast in the Bitmap properties succeeds. For a missing
        /// resource name GetManifestResourceStream returns null, and loading the image then throws.
        /// </summary>
        static T GetImage<T>(string imagename) { return (T)(object)Image.FromStream(assembly.GetManifestResourceStream("BrowserControls.Resources." + imagename)); }

        private static Assembly assembly;
        /// <summary>
        /// The static constructor captures the assembly before any getter runs, so resources always
        /// come from the control's own assembly, whichever assembly calls.
        /// </summary>
        static SliderControlResources() {
            assembly = typeof(SliderControl).Assembly;
        }

        /// <summary>
        /// Knob images feed KnobTracker's constructor, one image per state: normal, hover, disabled
        /// and selected.
        /// </summary>
        internal static Image slider_knob { get { return GetImage<Image>("slider_knob.png"); } }
        internal static Image slider_knob_hover { get { return GetImage<Image>("slider_knob_hover.png"); } }
        internal static Image slider_knob_disabled { get { return GetImage<Image>("slider_knob_disabled.png"); } }
        internal static Image slider_knob_selected { get { return GetImage<Image>("slider_knob_selected.png"); } }
        /// <summary>
        /// DecentTracker takes the normal, selected and hover images but never the disabled one, so
        /// a disabled decent tracker falls back to its other state images when drawn.
        /// </summary>
        internal static Image slider_decent { get { return GetImage<Image>("slider_decent.png"); } }
        internal static Image slider_decent_hover { get { return GetImage<Image>("slider_decent_hover.png"); } }
        internal static Image slider_decent_disabled { get { return GetImage<Image>("slider_decent_disabled.png"); } }
        internal static Image slider_decent_selected { get { return GetImage<Image>("slider_decent_selected.png"); } }
        /// <summary>
        /// The left and right decent sets go to LeftDecentTracker and RightDecentTracker. Those
        /// trackers also leave their disabled images unassigned.
        /// </summary>
        internal static Image slider_decentLeft { get { return GetImage<Image>("slider_decentLeft.png"); } }
        internal static Image slider_decentLeft_hover { get { return GetImage<Image>("slider_decentLeft_hover.png"); } }
        internal static Image slider_decentLeft_disabled { get { return GetImage<Image>("slider_decentLeft_disabled.png"); } }
        internal static Image slider_decentLeft_selected { get { return GetImage<Image>("slider_decentLeft_selected.png"); } }
        internal static Image slider_decentRight { get { return GetImage<Image>("slider_decentRight.png"); } }
        internal static Image slider_decentRight_hover { get { return GetImage<Image>("slider_decentRight_hover.png"); } }
        internal static Image slider_decentRight_disabled { get { return GetImage<Image>("slider_decentRight_disabled.png"); } }
        internal static Image slider_decentRight_selected { get { return GetImage<Image>("slider_decentRight_selected.png"); } }
        /// <summary>
        /// The plain marker set belongs to MarkerTracker, the value tracker chosen for
        /// ValueSliderStyle.Marker.
        /// </summary>
        internal static Image slider_marker { get { return GetImage<Image>("slider_marker.png"); } }
        internal static Image slider_marker_hover { get { return GetImage<Image>("slider_marker_hover.png"); } }
        internal static Image slider_marker_disabled { get { return GetImage<Image>("slider_marker_disabled.png"); } }
        internal static Image slider_marker_selected { get { return GetImage<Image>("slider_marker_selected.png"); } }
        /// <summary>
        /// The left and right marker sets feed LeftMarkerTracker and RightMarkerTracker. That pair
        /// is used for RangeSliderStyle.Normal and for every range style without a pair of its own.
        /// </summary>
        internal static Image slider_markerLeft { get { return GetImage<Image>("slider_markerLeft.png"); } }
        internal static Image slider_markerLeft_hover { get { return GetImage<Image>("slider_markerLeft_hover.png"); } }
        internal static Image slider_markerLeft_disabled { get { return GetImage<Image>("slider_markerLeft_disabled.png"); } }
        internal static Image slider_markerLeft_selected { get { return GetImage<Image>("slider_markerLeft_selected.png"); } }
        internal static Image slider_markerRight { get { return GetImage<Image>("slider_markerRight.png"); } }
        internal static Image slider_markerRight_hover { get { return GetImage<Image>("slider_markerRight_hover.png"); } }
        internal static Image slider_markerRight_disabled { get { return GetImage<Image>("slider_markerRight_disabled.png"); } }
        internal static Image slider_markerRight_selected { get { return GetImage<Image>("slider_markerRight_selected.png"); } }
        /// <summary>
        /// Snip pieces are typed Bitmap because createTrackerImage takes Bitmaps and stitches a
        /// top, a repeated middle and a bottom into an image of the requested height. Marker snips
        /// have top pieces only, so the bottom is made by flipping the top.
        /// RightMarkerTrackSizeTracker uses these same left pieces and mirrors the result
        /// horizontally.
        /// </summary>
        internal static Bitmap slider_markerLeftSnip_top { get { return GetImage<Bitmap>("slider_markerLeftSnip_top.png"); } }
        internal static Bitmap slider_markerLeftSnip_top_selected { get { return GetImage<Bitmap>("slider_markerLeftSnip_top_selected.png"); } }
        internal static Bitmap slider_markerLeftSnip_top_hover { get { return GetImage<Bitmap>("slider_markerLeftSnip_top_hover.png"); } }
        internal static Bitmap slider_markerLeftSnip_top_disabled { get { return GetImage<Bitmap>("slider_markerLeftSnip_top_disabled.png"); } }
        /// <summary>
        /// The middle marker snip exists only in normal and disabled form; the track-size marker
        /// trackers reuse the normal middle for their selected and hover images.
        /// </summary>
        internal static Bitmap slider_markerLeftSnip_middle { get { return GetImage<Bitmap>("slider_markerLeftSnip_middle.png"); } }
        internal static Bitmap slider_markerLeftSnip_middle_disabled { get { return GetImage<Bitmap>("slider_markerLeftSnip_middle_disabled.png"); } }
        /// <summary>
        /// Left-bar snips build LeftBarTracker and, flipped horizontally, RightBarTracker; every
        /// state has explicit top, middle and bottom pieces.
        /// </summary>
        internal static Bitmap slider_barLeftSnip_bottom { get { return GetImage<Bitmap>("slider_barLeftSnip_bottom.png"); } }
        internal static Bitmap slider_barLeftSnip_bottom_hover { get { return GetImage<Bitmap>("slider_barLeftSnip_bottom_hover.png"); } }
        internal static Bitmap slider_barLeftSnip_bottom_disabled { get { return GetImage<Bitmap>("slider_barLeftSnip_bottom_disabled.png"); } }
        internal static Bitmap slider_barLeftSnip_bottom_selected { get { return GetImage<Bitmap>("slider_barLeftSnip_bottom_selected.png"); } }
        internal static Bitmap slider_barLeftSnip_top { get { return GetImage<Bitmap>("slider_barLeftSnip_top.png"); } }
        internal static Bitmap slider_barLeftSnip_top_hover { get { return GetImage<Bitmap>("slider_barLeftSnip_top_hover.png"); } }
        internal static Bitmap slider_barLeftSnip_top_disabled { get { return GetImage<Bitmap>("slider_barLeftSnip_top_disabled.png"); } }
        internal static Bitmap slider_barLeftSnip_top_selected { get { return GetImage<Bitmap>("slider_barLeftSnip_top_selected.png"); } }
        internal static Bitmap slider_barLeftSnip_middle { get { return GetImage<Bitmap>("slider_barLeftSnip_middle.png"); } }
        internal static Bitmap slider_barLeftSnip_middle_hover { get { return GetImage<Bitmap>("slider_barLeftSnip_middle_hover.png"); } }
        internal static Bitmap slider_barLeftSnip_middle_disabled { get { return GetImage<Bitmap>("slider_barLeftSnip_middle_disabled.png"); } }
        internal static Bitmap slider_barLeftSnip_middle_selected { get { return GetImage<Bitmap>("slider_barLeftSnip_middle_selected.png"); } }
        /// <summary>
        /// Centre bar snips build BarTracker, which serves ValueSliderStyle.Bar and
        /// ValueSliderStyle.BarTrackSize.
        /// </summary>
        internal static Bitmap slider_barSnip_top { get { return GetImage<Bitmap>("slider_barSnip_top.png"); } }
        internal static Bitmap slider_barSnip_top_hover { get { return GetImage<Bitmap>("slider_barSnip_top_hover.png"); } }
        internal static Bitmap slider_barSnip_top_disabled { get { return GetImage<Bitmap>("slider_barSnip_top_disabled.png"); } }
        internal static Bitmap slider_barSnip_top_selected { get { return GetImage<Bitmap>("slider_barSnip_top_selected.png"); } }
        internal static Bitmap slider_barSnip_middle { get { return GetImage<Bitmap>("slider_barSnip_middle.png"); } }
        internal static Bitmap slider_barSnip_middle_hover { get { return GetImage<Bitmap>("slider_barSnip_middle_hover.png"); } }
        internal static Bitmap slider_barSnip_middle_disabled { get { return GetImage<Bitmap>("slider_barSnip_middle_disabled.png"); } }
        internal static Bitmap slider_barSnip_middle_selected { get { return GetImage<Bitmap>("slider_barSnip_middle_selected.png"); } }
        internal static Bitmap slider_barSnip_bottom { get { return GetImage<Bitmap>("slider_barSnip_bottom.png"); } }
        internal static Bitmap slider_barSnip_bottom_hover { get { return GetImage<Bitmap>("slider_barSnip_bottom_hover.png"); } }
        internal static Bitmap slider_barSnip_bottom_disabled { get { return GetImage<Bitmap>("slider_barSnip_bottom_disabled.png"); } }
        internal static Bitmap slider_barSnip_bottom_selected { get { return GetImage<Bitmap>("slider_barSnip_bottom_selected.png"); } }
    }
}
