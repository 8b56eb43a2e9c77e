namespace calnera.browser.preferences
{
    public partial interface IPreferences
    {
        /// <summary>Writes the module's preferences to the store.</summary>
        void save();
    }

    public partial class FilePreferencesService
    {
        private partial class Preferences
        {
            /// <summary>Nothing is left to write: the file service writes every change as it is made.</summary>
            public void save()
            {
            }
        }
    }
}
