using calnera.browser.preferences;

namespace DeepLearningTrainer.preferences
{
    /// <summary>
    /// The deep-learning trainer's settings, kept in the program's preferences.
    /// </summary>
    internal static class DLTrainerPreferences
    {
        private const string SHOW_SAMPLED_REGIONS = "ShowSampledRegions";

        private static IPreferencesNode Node => calnera.Browser.PreferencesService.getPreferencesRootNode("DeepLearningTrainer");

        /// <summary>Whether the sampling adds the regions it samples to the document (off unless set).</summary>
        public static bool ShowSampledRegions
        {
            get => Node.getBoolean(SHOW_SAMPLED_REGIONS, false);
            set => Node.setBoolean(SHOW_SAMPLED_REGIONS, value);
        }
    }
}
