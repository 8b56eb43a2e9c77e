/*
 * Persists and restores the CZI exporter's last-used folder, format id and RGB flag. It overrides
 * the base exporter's two settings hooks, so the same logic runs against its own preferences node
 * and keys. The base run method restores these settings before showing the dialog and stores them
 * after the dialog is confirmed.
 */
using System.Linq;

using static calnera.Browser;
using calnera.browser.preferences;

using calnera.ImageExport;

using System.IO;

namespace calnera.browser.GenericExporter
{
    /// <summary>
    /// Exporter implementation for the CZI image format.
    /// </summary>
    internal class CziExporter : GenericExporter
    {
        /// <summary>
        /// A separate node and prefixed keys keep CZI choices apart from those the base exporter
        /// saves.
        /// </summary>
        private const string NODE_NAME = "czi.Export.Images";

        private const string KEY_AS_RGB = "czi.as-rgb";
        private const string KEY_FORMAT = "czi.export-format";
        private const string KEY_FOLDER = "czi.last-folder";

        protected override void StoreSettings(ExportSettings exportSettings)
        {
            IPreferencesNode node = PreferencesService.getPreferencesRootNode(NODE_NAME);

            node.setString(KEY_FOLDER, Path.GetDirectoryName(exportSettings.TargetFileName));
            node.setString(KEY_FORMAT, exportSettings.FileFormat.Id);
            node.setBoolean(KEY_AS_RGB, exportSettings.AsRgb);
        }

        protected override void RestoreLastUsedSettings(ExportSettings settings, out string lastUsedFolder)
        {
            IPreferencesNode node = PreferencesService.getPreferencesRootNode(NODE_NAME);

            settings.AsRgb = node.getBoolean(KEY_AS_RGB, false);

            var formatId = node.getString(KEY_FORMAT, null);
            if (!string.IsNullOrEmpty(formatId))
            {
                // An id not in FileFormats gives null here, and the view model then keeps its
                // first format.
                settings.FileFormat = FileFormats.FirstOrDefault(f => f.Id == formatId);
            }

            lastUsedFolder = node.getString(KEY_FOLDER, null);
        }
    }
}
