/*
 * Exposes the import/export boolean options as static properties stored in a preferences node. The
 * node is fetched from the browser's preferences service by a fixed identifier on every get and
 * set, so nothing is cached here and a value changed elsewhere is seen on the next read.
 */
using calnera.browser.preferences;

namespace calnera.browser.importexport
{
    public static class Preferences
    {
        /// <summary>
        /// Root node identifier; options saved under a different identifier are not found here.
        /// </summary>
        const string PreferencesId = "com.calnera.browser.fragments.ImportExportCore";

        /// <summary>
        /// These key strings are the stored names: renaming one leaves earlier saved values unread
        /// and its default applies.
        /// </summary>
        const string OptionIgnoreChannelSettings = "IgnoreChannelSettings";
        const string OptionAlwaysDisableBlending = "AlwaysDisableBlending";
        const string OptionUseGZIP = "UseGZIP";
        const string OptionUseSourceDirectory = "UseSourceDirectory";
        const string OptionUseSaveJPEGCompressedSISFile = "UseSaveJPEGCompressedSISFile";

        static IPreferencesNode PreferencesNode
        {
            get
            {
                return calnera.Browser.PreferencesService.getPreferencesRootNode(PreferencesId);
            }
        }
  
        public static bool IgnoreChannelSettings
        {
            get 
            {
                return PreferencesNode.getBoolean(OptionIgnoreChannelSettings, false);   
            }
            set
            {
                PreferencesNode.setBoolean(OptionIgnoreChannelSettings, value);
            }
        }

        public static bool AlwaysDisableBlending
        {
            get
            {
                return PreferencesNode.getBoolean(OptionAlwaysDisableBlending, false);
            }
            set
            {
                PreferencesNode.setBoolean(OptionAlwaysDisableBlending, value);
            }
        }

        public static bool UseGZIP
        {
            get
            {
                // Unlike the other options, GZIP defaults to true when nothing is stored.
                return PreferencesNode.getBoolean(OptionUseGZIP, true);
            }
            set
            {
                PreferencesNode.setBoolean(OptionUseGZIP, value);
            }
        }

        public static bool UseSourceDirectory
        {
         
            get
            {
                return PreferencesNode.getBoolean(OptionUseSourceDirectory, false);
            }
            set
            {
                PreferencesNode.setBoolean(OptionUseSourceDirectory, value);
            }
        }
        
        public static bool UseSaveJPEGCompressedSISFile
        {
         
            get
            {
                return PreferencesNode.getBoolean(OptionUseSaveJPEGCompressedSISFile, false);
            }
            set
            {
                PreferencesNode.setBoolean(OptionUseSaveJPEGCompressedSISFile, value);
            }
        }
    }
}
