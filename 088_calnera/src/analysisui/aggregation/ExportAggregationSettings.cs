/*
 * Holds the export dialog preferences. The format, open-after-export and same-location values are
 * stored as JSON in the AnalysisUI preferences node, and export folders are remembered through
 * LocationService. Create loads the saved values and then adds run-time data marked JsonIgnore
 * (source path, known folders and mode), which Save never writes.
 */
using System.IO;
using ExcelExport;
using Newtonsoft.Json;

using static calnera.Browser;

namespace calnera.analysisui.aggregation
{
    public class ExportAggregationSettings
    {
        const string ExportTableFoldersItendifier = "AggregationTableExportFolders";
        const string PrefValue = "ExportAggregationSettings";

        public static ExportAggregationSettings Create(WellPlateLevel wellPlateLevel, string sourceFilePath)
        {
            var settings = FromPreferences();

            settings.ExportFolders = LocationService.GetAllKnownPath(ExportTableFoldersItendifier);
            settings.SourceFilePath = sourceFilePath;
            settings.AggregationExportMode = wellPlateLevel;

            return settings;
        }

        public static void Save(ExportAggregationDataViewModel viewModel)
        {
            // Save builds a fresh object from the view model, and a missing format falls back to
            // ExcelXml.
            var settings = new ExportAggregationSettings 
            { 
              OpenAfterExport = viewModel.OpenAfterExport,
              SameLocationAsDataset = viewModel.TargetFileInfo.SameFolder, 
              SelectedExportFormat = viewModel.SelectedExportFormat?.ExportFormat ?? ExportFormatTypes.ExcelXml
            };

            var rootNode = PreferencesService.getPreferencesRootNode("com.calnera.browser.module.AnalysisUI");
            var prefValue = JsonConvert.SerializeObject(settings);
            rootNode.setString(PrefValue, prefValue);

            // The target file's folder is stored so that the next Create gets it back from
            // GetAllKnownPath.
            LocationService.SetKnownPath(ExportTableFoldersItendifier, Path.GetDirectoryName(viewModel.TargetFileInfo.TargetFile));
        }

        public ExportFormatTypes SelectedExportFormat { get; set; }

        [JsonIgnore]
        public string SourceFilePath { get; set; }

        [JsonIgnore]
        public string[] ExportFolders { get; set; }

        /// <summary>
        /// These true defaults apply whenever the stored JSON lacks the property, as with the "{}"
        /// default.
        /// </summary>
        public bool OpenAfterExport { get; set; } = true;
        public bool SameLocationAsDataset { get; set; } = true;

        [JsonIgnore]
        public WellPlateLevel AggregationExportMode { get; set; }
        static ExportAggregationSettings FromPreferences()
        {
            try
            {
                var rootNode = PreferencesService.getPreferencesRootNode("com.calnera.browser.module.AnalysisUI");
                // "{}" deserializes to an object with all defaults, and any failure while reading
                // or parsing also yields defaults.
                var prefValue = rootNode.getString(PrefValue, "{}");
                return JsonConvert.DeserializeObject<ExportAggregationSettings>(prefValue) ?? new ExportAggregationSettings();
            }
            catch
            {
                return new ExportAggregationSettings();
            }
        }
    }
}
