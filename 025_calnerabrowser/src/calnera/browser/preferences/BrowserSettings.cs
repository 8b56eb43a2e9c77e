using calnera.browser.preferences;
using calnera.ImageAbstraction;
using imagecore.interop;

namespace calnera.browser.preferences
{
    /// <summary>
    /// The program's own settings, kept in the browser preferences ("settings" node); without a
    /// preferences service they read as their defaults and are not kept.
    /// </summary>
    public partial class BrowserSettingsValues
    {
        private IPreferencesNode Node => Browser.PreferencesService?.getBrowserPreferences()?.getRootNode().getPreferencesNode("settings");

        private bool GetBoolean(string key, bool defaultValue) => Node?.getBoolean(key, defaultValue) ?? defaultValue;

        private int GetInt32(string key, int defaultValue) => Node?.getInt32(key, defaultValue) ?? defaultValue;

        /// <summary>New document files are written compressed.</summary>
        public bool UseGZIP
        {
            get => GetBoolean("UseGZIP", false);
            set => Node?.setBoolean("UseGZIP", value);
        }

        /// <summary>How images are interpolated when shown enlarged.</summary>
        public Interpolation ImageInterpolation
        {
            get => (Interpolation)GetInt32("ImageInterpolation", (int)Interpolation.Nearest);
            set => Node?.setInt32("ImageInterpolation", (int)value);
        }

        /// <summary>How images are interpolated when shown reduced.</summary>
        public Interpolation InterpolationOnScaleDown
        {
            get => (Interpolation)GetInt32("InterpolationOnScaleDown", (int)Interpolation.Bilinear);
            set => Node?.setInt32("InterpolationOnScaleDown", (int)value);
        }

        /// <summary>How the channel colours combine into one pixel.</summary>
        public RgbMergeMode RgbMergeMode
        {
            get => (RgbMergeMode)GetInt32("RgbMergeMode", (int)RgbMergeMode.Maximum);
            set => Node?.setInt32("RgbMergeMode", (int)value);
        }

        /// <summary>An acquired image is saved when the acquisition ends.</summary>
        public bool SaveAfterAcquisition
        {
            get => GetBoolean("SaveAfterAcquisition", false);
            set => Node?.setBoolean("SaveAfterAcquisition", value);
        }

        /// <summary>A snapshot of an acquired image is made when the acquisition ends.</summary>
        public bool CreateSnapshotAfterAcquisition
        {
            get => GetBoolean("CreateSnapshotAfterAcquisition", false);
            set => Node?.setBoolean("CreateSnapshotAfterAcquisition", value);
        }
    }
}

namespace calnera
{
    public static partial class Browser
    {
        /// <summary>The program's own settings.</summary>
        public static BrowserSettingsValues BrowserSettings { get; } = new BrowserSettingsValues();
    }
}
