/*
 * Backs the aggregation export dialog: the export format, the well or field mode, the target file,
 * and whether to open the file afterwards. The constructor seeds these choices from
 * ExportAggregationSettings and builds a SaveFileInfo whose PropertyChanged it watches. Editing
 * the target file's extension reselects the matching format, and choosing a format rewrites that
 * extension. Switching the mode swaps the "- name" suffix on the file name. Each setter raises
 * PropertyChanged only when the value actually changes.
 */
using System.IO;
using System.ComponentModel;
using Windows = calnera.analysisui.Resources.ResourceStrings;

using Vision.Wpf.Controls;
using Vision.Wpf.Controls.Parts;

namespace calnera.analysisui.aggregation
{
    public class ExportAggregationDataViewModel : PropertyChangedModel
    {
        private List<ExportFormatDescriptor> exportFormats;
        private List<WellPlateLevelDescriptor> exportModes;
        private ExportFormatDescriptor selectedExportFormat;
        private WellPlateLevelDescriptor selectedExportMode;
        private SaveFileInfo targetFileInfo;

        private bool openAfterExport = true;
        public bool OpenAfterExport
        {
            get => openAfterExport;
            set
            {
                if (openAfterExport != value)
                {
                    openAfterExport = value;
                    OnPropertyChanged(nameof(OpenAfterExport));
                }
            }
        }
        internal ExportAggregationDataViewModel(ExportAggregationSettings settings)
        {
            exportFormats = ExportFormatDescriptor.GetExcelExportFormats();
            exportModes = [WellPlateLevelDescriptor.Well, WellPlateLevelDescriptor.Field];

            // targetFileInfo is still null here, so these setters skip the file-name updates. A
            // saved format with no match leaves SelectedExportFormat null, while the mode falls
            // back to the first entry, Well. Both selections must be set before
            // CreateTargetFileInfo reads them.
            SelectedExportFormat = ExportFormats.FirstOrDefault(format => format.ExportFormat == settings.SelectedExportFormat);
            SelectedExportMode = ExportModes.FirstOrDefault(mode => mode.Level == settings.AggregationExportMode)
                                 ?? ExportModes[0];

            targetFileInfo = CreateTargetFileInfo(settings);
            OpenAfterExport = settings.OpenAfterExport;
        }


        public IReadOnlyList<WellPlateLevelDescriptor> ExportModes => exportModes;

        public WellPlateLevelDescriptor SelectedExportMode
        {
            get => selectedExportMode;
            set
            {
                // WellPlateLevelDescriptor is a record, so this compares Level and Name by value,
                // and a fresh instance equal to the current one counts as no change.
                if (selectedExportMode != value)
                {
                    var oldExportMode = selectedExportMode;
                    selectedExportMode = value;
                    // The previous mode is passed on so that its suffix can be found and replaced.
                    UpdateTargetFileNameIfNeeded(oldExportMode);
                    OnPropertyChanged(nameof(SelectedExportMode));
                }
            }
        }

        public IReadOnlyList<ExportFormatDescriptor> ExportFormats => exportFormats;

        public ExportFormatDescriptor SelectedExportFormat
        {
            get => selectedExportFormat;
            set
            {
                if (selectedExportFormat != value)
                {
                    selectedExportFormat = value;

                    if (selectedExportFormat != null && TargetFileInfo != null)
                    {
                        // If this raises a TargetFile change, the handler finds the same format
                        // again, and the equality check above ends the round trip.
                        TargetFileInfo.TargetFile = Path.ChangeExtension(TargetFileInfo.TargetFile, selectedExportFormat.FileExtension);
                    }

                    OnPropertyChanged(nameof(SelectedExportFormat));
                }
            }
        }

        public SaveFileInfo TargetFileInfo
        {
            get => targetFileInfo;
            set
            {
                if (targetFileInfo != value)
                {
                    targetFileInfo = value;
                    OnPropertyChanged(nameof(TargetFileInfo));
                }
            }
        }

        private void TargetFileInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // For example, a TargetFile of "plate.csv" yields ".csv", which matches the "csv"
            // descriptor. An extension that is not listed sets the format to null.
            if (e.PropertyName == nameof(SaveFileInfo.TargetFile))
            {
                string extension = Path.GetExtension(this.TargetFileInfo?.TargetFile);
                this.SelectedExportFormat = this.exportFormats.FirstOrDefault(format => "." + format.FileExtension == extension);
            }
        }

        private SaveFileInfo CreateTargetFileInfo(ExportAggregationSettings settings)
        {
            // With no old mode, the new mode's suffix is appended unless the name already ends
            // with it.
            var targetFileNameWithoutExtension = this.GetTargetFileNameWithoutExtension(settings.SourceFilePath, oldExportMode: null, this.SelectedExportMode);

            SaveFileInfo info = new()
            {
                SameFolder = settings.SameLocationAsDataset,
                SourceFile = settings.SourceFilePath,
                FileName = Path.ChangeExtension(targetFileNameWithoutExtension, this.SelectedExportFormat?.FileExtension),
                TargetFolder = settings.ExportFolders?.FirstOrDefault() ?? Path.GetDirectoryName(settings.SourceFilePath),
                RecentFolders = settings.ExportFolders?.Take(10).ToArray(),
                FileTypes = [.. this.exportFormats.Select(format => new FileType(format.Description, [format.FileExtension]))]
            };

            // This subscription is what lets edits to the target file's extension flow back into
            // SelectedExportFormat.
            info.PropertyChanged += this.TargetFileInfo_PropertyChanged;
            return info;
        }

        private void UpdateTargetFileNameIfNeeded(WellPlateLevelDescriptor oldExportMode)
        {
            if (TargetFileInfo != null && this.SelectedExportMode != null)
            {
                // This reads the full TargetFile path; only its file name without extension is
                // used.
                var targetFileNameWithoutExtension = this.GetTargetFileNameWithoutExtension(TargetFileInfo.TargetFile, oldExportMode, this.selectedExportMode);

                TargetFileInfo.FileName = Path.ChangeExtension(targetFileNameWithoutExtension, this.SelectedExportFormat?.FileExtension);
            }
        }

        private string GetTargetFileNameWithoutExtension(string filePath, WellPlateLevelDescriptor oldExportMode, WellPlateLevelDescriptor newExportMode)
        {
            // Example: for "run- A.xlsx", switching from mode A to mode B, the name does not end
            // with "- B" but does end with "- A", so it becomes "run- B". For "run.xlsx" it
            // becomes "run- B" too.
            var targetFile = Path.GetFileNameWithoutExtension(filePath) ?? string.Empty;

            var oldExportModeFileNameAppendix = oldExportMode == null ? string.Empty : "- " + oldExportMode.Name;
            var newExportModeFileNameAppendix = newExportMode == null ? string.Empty : "- " + newExportMode.Name;

            // A null new mode gives an empty suffix, which every string ends with, so the name is
            // returned unchanged.
            if (targetFile.EndsWith(newExportModeFileNameAppendix))
            {
                return targetFile; // nothing to do
            }

            // A null old mode gives an empty suffix, which always matches, so cutting zero
            // characters simply appends the new suffix.
            if (targetFile.EndsWith(oldExportModeFileNameAppendix))
            {
                return targetFile[..^oldExportModeFileNameAppendix.Length] + newExportModeFileNameAppendix;
            }

            return targetFile + newExportModeFileNameAppendix;
        }
    }

}
