/*
 * Registers the scalebar plugin with the browser runtime: any extension point lookup returns the
 * plugin itself, which adds the scalebar preference page to the registry.
 */
using calnera.browser.runtime;

namespace calnera.browser.scalebar
{
    public class Plugin : IPlugin, IPreferencePageProvider
    {
        #region IPlugin Members

        public object getExtensionObject(string extensionPointId) { return this; }

        #endregion

        #region IPreferencesPageProvider Member
        public void registerPreferencePages(PreferencePageRegistry registry)
        {
            registry.registerPreferencePage(new ScalebarPreferencesPage());
        }

        #endregion
    }
}
