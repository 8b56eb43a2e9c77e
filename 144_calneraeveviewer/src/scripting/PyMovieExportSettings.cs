using calnera.eveviewer.storyboard;
using System.Drawing;
using System.Security.Cryptography;

namespace calnera.eveviewer.scripting
{
	/// <summary>
	/// Python counterpart for the export settings of the storyboard, used by calnera_4d.Viewer.
	/// </summary>
	[TeltaTec.Scripting.ScriptingType("calnera_4d.MovieExportSettings")]
    [TeltaTec.Scripting.ScriptingDoc("Represents the export settings for movies made via the calnera Pro storyboard.")]
	public class PyMovieExportSettings
    {
		/// <summary>
        /// Disable overlay text.
		/// </summary>
		[TeltaTec.Scripting.ScriptingDoc("Disable overlay text.")]
		public static readonly int OVERLAY_DISABLED = 0;
        /// <summary>
        /// Show overlay text in the top left corner.
        /// </summary>
        [TeltaTec.Scripting.ScriptingDoc("Show overlay text in the top left corner.")]
        public static readonly int OVERLAY_TOP_LEFT = 1;
        /// <summary>
        /// Show overlay text in the top right corner.
        /// </summary>
        [TeltaTec.Scripting.ScriptingDoc("Show overlay text in the top right corner.")]
        public static readonly int OVERLAY_TOP_RIGHT = 2;
        /// <summary>
        /// Show overlay text in the bottom left corner.
        /// </summary>
        [TeltaTec.Scripting.ScriptingDoc("Show overlay text in the bottom left corner.")]
        public static readonly int OVERLAY_BOTTOM_LEFT = 3;
        /// <summary>
        /// Show overlay text in the bottom right corner.
        /// </summary>
        [TeltaTec.Scripting.ScriptingDoc("Show overlay text in the bottom right corner.")]
        public static readonly int OVERLAY_BOTTOM_RIGHT = 4;


		/// <summary>
		/// No Stereo.
		/// </summary>
		[TeltaTec.Scripting.ScriptingDoc("No Stereo.")]
		public static readonly int PROJECTION_MONO = 0;
		/// <summary>
		/// Stereo side by side
		/// </summary>
		[TeltaTec.Scripting.ScriptingDoc("Stereo side by side.")]
		public static readonly int PROJECTION_STEREO_SIDE_BY_SIDE = 1;
		/// <summary>
		/// Stereo top to bottom
		/// </summary>
		[TeltaTec.Scripting.ScriptingDoc("Stereo top to bottom.")]
		public static readonly int PROJECTION_STEREO_TOP_BOTTOM = 2;


		/// <summary>
		/// Data resolution as is.
		/// </summary>
		[TeltaTec.Scripting.ScriptingDoc("Data resolution as is.")]
		public static int DATA_RESOLUTION_AS_IS = -1;
		/// <summary>
		/// Data resolution auto.
		/// </summary>
		[TeltaTec.Scripting.ScriptingDoc("Data resolution auto.")]
		public static int DATA_RESOLUTION_AUTO = 0;
		/// <summary>
		/// Data resolution full.
		/// </summary>
		[TeltaTec.Scripting.ScriptingDoc("Data resolution full.")]
		public static int DATA_RESOLUTION_FULL = 100;


		/// <summary>
		/// Every getter and setter below reads or writes through this instance, so each Python
		/// object owns one settings object and changes made through it are visible to whoever holds
		/// ExportSettings.
		/// </summary>
		private MovieExportSettings exportSettings;
		/// <summary>
		/// The MovieExportSettings instance.
		/// </summary>
		public MovieExportSettings ExportSettings
        {
            // Hidden from scripts, so Python code sees only the typed snake_case members and never
            // the raw settings object.
            [TeltaTec.Scripting.ScriptingIgnore]
            get { return exportSettings; }
            // The setter is private, so the wrapped settings can only be replaced from inside this
            // class; scripts change values through the properties.
            [TeltaTec.Scripting.ScriptingIgnore]
            private set { exportSettings = value; }
        }


		/// <summary>
		/// Python constructor.
		/// </summary>
		public PyMovieExportSettings()
        {
			// A fresh wrapper starts from the defaults of MovieExportSettings, not from the
			// viewer's current export settings.
			ExportSettings = new MovieExportSettings();
		}


        /// <summary>
        /// Gets or sets the video format for this export setting.
        /// </summary>
        /// <returns>The video format. This is an advanced feature. Please use use_export_profile(), toegether with calnera_4d.ExportProfile for video export, unless you know what you're doing</returns>
		public int video_format
		{
			  // The int is a plain cast of the enum; its numbering is defined by VideoFormat, not
			  // by constants in this class.
			  [TeltaTec.Scripting.ScriptingDoc("Returns the video format for this export setting.\r\n\r\n:return: The video format. This is an advanced feature. Please use use_export_profile(), toegether with calnera_4d.ExportProfile for video export, unless you know what you're doing")]
			  get { return (int)ExportSettings.VideoFormat; }
			  // The cast does no range check, so an int that matches no VideoFormat member is
			  // stored as it is.
			  [TeltaTec.Scripting.ScriptingDoc("Sets the video format for this export setting.\r\n\r\n:param value: The new video format. This is an advanced feature. Please use use_export_profile(), toegether with calnera_4d.ExportProfile for video export, unless you know what you're doing")]
			  set { ExportSettings.VideoFormat = (VideoFormat)value; }
		}

        /// <summary>
        /// Returns the overlay position for this export setting.
        /// </summary>
        /// <returns>The overlay position. See statics in this class for further information</returns>
        public int overlay_position
		{
			// Read-only here: position and color are set together through set_overlay.
			[TeltaTec.Scripting.ScriptingDoc("Returns the overlay position for this export setting.\r\n\r\n:return: The overlay position. See statics in this class for further information")]
			get { return (int)ExportSettings.OverlayPosition; }
		}
		/// <summary>
		/// Sets the overlay's color and position with which to export this movie.
		/// </summary>
		/// <param name="position">The overlay position. Use one of the OVERLAY_? constants.</param>
		/// <param name="color">The optional overlay color as an HTML color string, e.g. 'Blue' or '#FFFFFF' for white. Defaults to White.</param>
		[TeltaTec.Scripting.ScriptingName("set_overlay")]
        [TeltaTec.Scripting.ScriptingDoc("Sets the overlay's color and position with which to export this movie.\r\n\r\n:param position: The overlay position. Use one of the OVERLAY_? constants.\r\n:param color: The optional overlay color as an HTML color string, e.g. 'Blue' or '#FFFFFF' for white. Defaults to White.")]
		public void set_overlay(int position, string color = "#FFFFFF")
		{
			// The color is parsed first, so a string ColorTranslator cannot read throws before the
			// position changes, and a failed call leaves both values as they were.
			ExportSettings.OverlayColor = System.Drawing.ColorTranslator.FromHtml(color);
			// Any int is cast without checking; the values 0 to 4 match the OVERLAY_ constants
			// above.
			ExportSettings.OverlayPosition = (OverlayPosition)position;
		}


        /// <summary>
        /// Gets or sets the stereo setting for this export setting.
        /// </summary>
        /// <returns>The stereo setting. See statics in this class for further information</returns>
        public int stereo
		{
			// The value matches the PROJECTION_ constants, 0 for mono, 1 for side by side and 2
			// for top to bottom.
			[TeltaTec.Scripting.ScriptingDoc("Returns the stereo setting for this export setting.\r\n\r\n:return: The stereo setting. See statics in this class for further information")]
			get { return (int)ExportSettings.Stereo; }
			// The cast is not range checked, so values outside the PROJECTION_ constants pass
			// through.
			[TeltaTec.Scripting.ScriptingDoc("Sets the stereo setting for this export setting.\r\n\r\n:param value: The new stereo setting. See statics in this class for further information")]
			set { ExportSettings.Stereo = (Stereo)value; }
		}

        /// <summary>
        /// Gets or sets the ui scaling for this export setting.
        /// </summary>
        /// <returns>The ui scaling.</returns>
        public float ui_scaling
		{
			  // Passed through unchanged; no range is enforced at this layer.
			  [TeltaTec.Scripting.ScriptingDoc("Returns the ui scaling for this export setting.\r\n\r\n:return: The ui scaling.")]
			  get { return ExportSettings.UIScaling; }
			  [TeltaTec.Scripting.ScriptingDoc("Sets the ui scaling for this export setting.\r\n\r\n:param value: The new ui scaling.")]
			  set { ExportSettings.UIScaling = value; }
		}

        /// <summary>
        /// Gets or sets the framerate for this export setting.
        /// </summary>
        /// <returns>The framerate.</returns>
        public int framerate
		{
			  // A profile applied later through use_export_profile resets this to 30.
			  [TeltaTec.Scripting.ScriptingDoc("Returns the framerate for this export setting.\r\n\r\n:return: The framerate.")]
			  get { return ExportSettings.Framerate; }
			  // No check at this layer, so zero or a negative rate is stored as given.
			  [TeltaTec.Scripting.ScriptingDoc("Sets the framerate for this export setting.\r\n\r\n:param value: The new framerate.")]
			  set { ExportSettings.Framerate = value; }
		}

        /// <summary>
        /// Gets or sets the data resolution for this export setting.
        /// </summary>
        /// <returns>The data resolution. See static in this class for further information</returns>
        public int data_resolution
		{
			  // Special values are -1 for as is, 0 for auto and 100 for full, matching the
			  // DATA_RESOLUTION_ statics.
			  [TeltaTec.Scripting.ScriptingDoc("Returns the data resolution for this export setting.\r\n\r\n:return: The data resolution. See static in this class for further information")]
			  get { return ExportSettings.DataResolution; }
			  [TeltaTec.Scripting.ScriptingDoc("Sets the data resolution for this export setting.\r\n\r\n:param value: The new data resolution. See static in this class for further information")]
			  set { ExportSettings.DataResolution = value; }
		}

        /// <summary>
        /// Returns the overlay color for this export setting.
        /// </summary>
        /// <returns>The overlay color as an ARGB integer value</returns>
        public int overlay_color
        {
            // ToArgb packs alpha into the top byte, so opaque white comes back as -1 and not as
            // 0xFFFFFF.
            [TeltaTec.Scripting.ScriptingDoc("Returns the overlay color for this export setting.\r\n\r\n:return: The overlay color as an ARGB integer value")]
            get { return ExportSettings.OverlayColor.ToArgb(); }
        }

		/// <summary>
		/// Sets framerate, format and resolution together. It leaves overlay, stereo, scaling and
		/// data resolution as they were.
		/// </summary>
		[TeltaTec.Scripting.ScriptingDoc("Loads the given export profile into the movie export settings.\r\n\r\n:param export_profile: The export profile. See viewer_4d.ExportProfile for more information.")]
		public void use_export_profile(int export_profile)
        {
			// The int is cast to ExportProfile unchecked. A value with no matching case reaches
			// the default branch.
			var profile = (ExportProfile)export_profile;

			// This runs before the switch, so every profile, even an unknown one, sets the
			// framerate to 30 while format and resolution stay unchanged.
			ExportSettings.Framerate = 30;

			switch (profile)
            {
				case ExportProfile.MP4_4k30:
					ExportSettings.VideoFormat = VideoFormat.MP4_h264;
					ExportSettings.VideoResolution = VideoResolution.UHD;
					break;

				case ExportProfile.MP4_1080p30:
					ExportSettings.VideoFormat = VideoFormat.MP4_h264;
					ExportSettings.VideoResolution = VideoResolution.FullHD;
					break;

				case ExportProfile.MP4_720p30:
					ExportSettings.VideoFormat = VideoFormat.MP4_h264;
					ExportSettings.VideoResolution = VideoResolution.HD;
					break;

				case ExportProfile.AVI_1080p30:
					ExportSettings.VideoFormat = VideoFormat.AVI;
					ExportSettings.VideoResolution = VideoResolution.FullHD;
					break;

				case ExportProfile.AVI_720p30:
					ExportSettings.VideoFormat = VideoFormat.AVI;
					ExportSettings.VideoResolution = VideoResolution.HD;
					break;

				case ExportProfile.PNG_4k30:
					ExportSettings.VideoFormat = VideoFormat.PNG;
					ExportSettings.VideoResolution = VideoResolution.UHD;
					break;

				case ExportProfile.PNG_1080p30:
					ExportSettings.VideoFormat = VideoFormat.PNG;
					ExportSettings.VideoResolution = VideoResolution.FullHD;
					break;

				case ExportProfile.PNG_720p30:
					ExportSettings.VideoFormat = VideoFormat.PNG;
					ExportSettings.VideoResolution = VideoResolution.HD;
					break;

                // The 360 profiles use the VR resolutions, which are separate from the flat UHD
                // resolution.
                case ExportProfile.MP4_4k30_360:
                    ExportSettings.VideoFormat = VideoFormat.MP4_h264;
                    ExportSettings.VideoResolution = VideoResolution.VR_360_4K;
                    break;

                case ExportProfile.MP4_6k30_360:
					ExportSettings.VideoFormat = VideoFormat.MP4_h264;
					ExportSettings.VideoResolution = VideoResolution.VR_360_6K;
					break;

				// An unknown profile only changes the framerate; no error is raised.
				default:
					break;
			}
		}
	}
}
