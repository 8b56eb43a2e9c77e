using System.Windows.Forms;

namespace calnera.browser
{
    /// <summary>
    /// A page of the preferences dialog, shown under its path ("Viewers/Scalebar").
    /// </summary>
    public interface PreferencePage
    {
        /// <summary>The control the dialog shows for this page.</summary>
        Control getPreferencePageControl();

        /// <summary>The path of the page in the dialog's tree, parts split by '/'.</summary>
        string getPreferencePagePath();

        /// <summary>Called when the user applies the dialog (OK or Apply).</summary>
        void onPreferencePageApply();

        /// <summary>Called when the dialog closes.</summary>
        void onPreferencePageClose();
    }

    /// <summary>
    /// A plug-in's extension object that contributes preference pages.
    /// </summary>
    public interface IPreferencePageProvider
    {
        void registerPreferencePages(PreferencePageRegistry registry);
    }
}
