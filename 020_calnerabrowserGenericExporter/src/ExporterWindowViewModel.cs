/*
 * Backs the export dialog: it holds the chosen file format, region mode, regions, RGB flag and
 * target file, and raises change notifications for bindings. The exporter sets FileFormats first
 * and then ExportSettings, which copies the settings into the view-model properties and runs a
 * region check. Changes to the format, the region mode or any property of the custom region re-run
 * the check through the selected format's writer, which sets the error, warning and message
 * properties. The export command writes the choices back into the same ExportSettings object and
 * closes the window with a positive dialog result.
 */
using calnera.ImageAbstraction;

using calnera.ImageExport;

using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;

using Vision.Wpf.Controls;
using Vision.Wpf.Controls.Parts;
using Region = calnera.ImageExport.Region;

namespace calnera.browser.GenericExporter
{
    /// <summary>
    /// View model for the GenericExporter.
    /// </summary>
    internal class ExporterWindowViewModel : PropertyChangedModel
    {
        private FileFormat[] m_fileFormats;
        private FileFormat m_selectedFileFormat;

        private ExportRegionMode m_regionMode;

        private bool m_isCustomRangeVisible;
        private Region m_customRegion;
        private Region m_fullRegion;

        private ExportSettings m_exportSettings;

        private bool m_asRgb;

        /// <summary>
        /// Shared with the save-file control; the format setter edits its FileTypes and FileName in
        /// place.
        /// </summary>
        private SaveFileInfo m_targetFileInfo = new SaveFileInfo();

        private string m_validationMessage;

        private bool m_hasWarning;
        private bool m_hasError;

        private bool m_supportsRgb;

        public ExporterWindowViewModel()
        {
            // The command parameter is the dialog window, which HandleCloseCommand closes.
            ExportCommand = new RelayCommand<Window>(HandleCloseCommand);
        }

        public ICommand ExportCommand { get; set; }

        /// <summary>
        /// For use while binding.
        /// </summary>
        public calnera.ImageExport.FileFormat[] FileFormats
        {
            get
            {
                return m_fileFormats;
            }

            set
            {
                // Notifies when the reference changes or the contents differ; a null value is
                // stored as an empty array.
                if (m_fileFormats != value
                    || (value != null && !m_fileFormats.SequenceEqual(value)))
                {
                    m_fileFormats = value ?? new FileFormat[0];
                    OnPropertyChanged("FileFormats");
                }

                // Runs on every assignment, so setting FileFormats always resets the selection to
                // the first format, or null if the list is empty; ExportSettings must be set
                // afterwards to apply a restored format.
                SelectedFileFormat = m_fileFormats.FirstOrDefault();
            }
        }

        public FileFormat SelectedFileFormat
        {
            get
            {
                return m_selectedFileFormat;
            }

            set
            {
                if (m_selectedFileFormat != value)
                {
                    // Captured before the swap so that a file name ending in the old extension can
                    // be rewritten.
                    var oldExtension = m_selectedFileFormat?.Extension;

                    m_selectedFileFormat = value;
                    OnPropertyChanged("SelectedFileFormat");

                    if (m_selectedFileFormat != null)
                    {
                        SupportsRgb = m_selectedFileFormat.SupportsRgb;

                        // Restricts the save dialog to the selected format only.
                        m_targetFileInfo.FileTypes = new FileType[] { new FileType(m_selectedFileFormat.Name, new[] { m_selectedFileFormat.Extension }) };

                        if (oldExtension != null
                            && m_targetFileInfo.FileName != null
                            && m_targetFileInfo.FileName.EndsWith(oldExtension, StringComparison.OrdinalIgnoreCase))
                        {
                            // Extensions carry no dot: with old 'tif', new 'czi' and name 'a.tif',
                            // removing three characters leaves 'a.', so the result is 'a.czi'.
                            // Names that do not end in the old extension are left as they are.
                            var pureFileName = m_targetFileInfo.FileName.Remove(m_targetFileInfo.FileName.Length - oldExtension.Length);
                            m_targetFileInfo.FileName = pureFileName + m_selectedFileFormat.Extension;
                        }
                    }
                    else
                    {
                        SupportsRgb = false;
                        m_targetFileInfo.FileTypes = null;
                    }
                }
            }
        }

        public bool SupportsRgb
        {
            get
            {
                return m_supportsRgb;
            }

            set
            {
                if (m_supportsRgb != value)
                {
                    m_supportsRgb = value;
                    OnPropertyChanged("SupportsRgb");
                }
            }
        }

        public ExportRegionMode RegionMode
        {
            get
            {
                return m_regionMode;
            }

            set
            {
                if (m_regionMode != value)
                {
                    m_regionMode = value;
                    OnPropertyChanged("RegionMode");

                    // The custom range fields are shown only in Custom mode.
                    IsCustomRangeVisible = m_regionMode == ExportRegionMode.Custom;
                    ValidateRegion();
                }
            }
        }

        private void ValidateRegion()
        {
            // Validates a copy made by the with-expression, so the current-plane adjustment below
            // never alters the stored regions.
            var region = (RegionMode == ExportRegionMode.Custom ? CustomRegion : FullRegion) with {};

            if (RegionMode == ExportRegionMode.CurrentPlane)
            {
                // For the current plane, the time range is reduced to its start and the Z range to
                // its end, so the writer checks a single plane.
                region.T2 = region.T1;
                region.Z1 = region.Z2;
            }

            // Scope is null when no settings or no document are set.
            var scope = ExportSettings?.Document?.ImageContainer.GetImage(ExportSettings.ImageId);
            var fileFormat = m_selectedFileFormat;

            bool valid = fileFormat.CreateWriter().ValidateRegion(scope, region, out var validationMessage, out var isError);

            // A failed check sets exactly one of HasError or HasWarning, depending on the writer's
            // isError flag; a passed check clears both flags and the message.
            if (!valid)
            {
                HasError = isError;
                HasWarning = !isError;
                RegionValidationMessage = validationMessage;
            }
            else
            {
                HasWarning = false;
                HasError = false;
                RegionValidationMessage = null;
            }
        }

        public Region CustomRegion
        {
            get
            {
                return m_customRegion;
            }

            set
            {
                if (m_customRegion != value)
                {
                    if (m_customRegion != null)
                    {
                        // Detaching from the old region and attaching to the new one means only
                        // edits of the current custom region trigger validation.
                        m_customRegion.PropertyChanged -= HandleCustomRegionChanged;
                    }

                    m_customRegion = value;

                    if (m_customRegion != null)
                    {
                        m_customRegion.PropertyChanged += HandleCustomRegionChanged;
                    }

                    OnPropertyChanged("CustomRegion");
                }
            }
        }

        private void HandleCustomRegionChanged(object sender, PropertyChangedEventArgs e)
        {
            ValidateRegion();
        }

        public Region FullRegion
        {
            get
            {
                return m_fullRegion;
            }

            set
            {
                if (m_fullRegion != value)
                {
                    m_fullRegion = value;
                    OnPropertyChanged("FullRegion");
                }
            }
        }

        public bool AsRgb
        {
            get
            {
                return m_asRgb;
            }

            set
            {
                if (m_asRgb != value)
                {
                    m_asRgb = value;
                    OnPropertyChanged("AsRgb");
                }
            }
        }

        public bool IsCustomRangeVisible
        {
            get
            {
                return m_isCustomRangeVisible;
            }

            set
            {
                if (m_isCustomRangeVisible != value)
                {
                    m_isCustomRangeVisible = value;
                    OnPropertyChanged("IsCustomRangeVisible");
                }
            }
        }

        public SaveFileInfo TargetFileInfo
        {
            get
            {
                return m_targetFileInfo;
            }

            set
            {
                if (m_targetFileInfo != value)
                {
                    m_targetFileInfo = value;
                    OnPropertyChanged("TargetFileInfo");
                }
            }
        }

        /// <summary>
        /// A read-only view of the save-file info; it raises no change notification of its own.
        /// </summary>
        public string TargetFileName
        {
            get
            {
                return m_targetFileInfo.TargetFile;
            }
        }

        public string RegionValidationMessage
        {
            get
            {
                return m_validationMessage;
            }
            set
            {
                if (m_validationMessage != value)
                {
                    m_validationMessage = value;
                    OnPropertyChanged("RegionValidationMessage");
                }
            }
        }

        public bool HasError
        {
            get => m_hasError;
            set
            {
                if (value != m_hasError)
                {
                    m_hasError = value;
                    OnPropertyChanged(nameof(HasError));
                }
            }
        }

        public bool HasWarning
        {
            get => m_hasWarning;
            set
            {
                if (value != m_hasWarning)
                {
                    m_hasWarning = value;
                    OnPropertyChanged(nameof(HasWarning));
                }
            }
        }

        public ExportSettings ExportSettings
        {
            get
            {
                return m_exportSettings;
            }
            internal set
            {
                // Assigning the same instance does nothing, and assigning null stores null and
                // skips the copying below.
                if (m_exportSettings == value)
                {
                    return;
                }

                m_exportSettings = value;

                if(m_exportSettings == null)
                {
                    return;
                }

                m_targetFileInfo.SourceFile = m_exportSettings.Document.getFilePath();

                // A null format, such as a restored id missing from FileFormats, keeps the
                // selection that FileFormats already made.
                SelectedFileFormat = m_exportSettings.FileFormat ?? m_selectedFileFormat;

                AsRgb = m_exportSettings.AsRgb;

                // The full and custom regions are independent copies, so editing the custom region
                // leaves the source region and the full region unchanged.
                FullRegion = m_exportSettings.SourceRegion with {};
                CustomRegion = m_exportSettings.SourceRegion with {};

                // Assigning CustomRegion does not validate by itself, so the check runs here with
                // the new scope and regions.
                ValidateRegion();
            }
        }

        private void HandleCloseCommand(Window window)
        {
            m_exportSettings.FileFormat = m_selectedFileFormat;
            // RGB is kept only when the chosen format supports it, whatever the checkbox holds.
            m_exportSettings.AsRgb = m_selectedFileFormat.SupportsRgb ? AsRgb : false;
            m_exportSettings.TargetFileName = TargetFileName;

            // Image set and current plane both export from the full region; the exporter narrows
            // it to the current plane after the dialog closes.
            switch (m_regionMode)
            {
                case ExportRegionMode.ImageSet:
                case ExportRegionMode.CurrentPlane:
                    m_exportSettings.SourceRegion = FullRegion;
                    break;
                case ExportRegionMode.Custom:
                    m_exportSettings.SourceRegion = CustomRegion;
                    break;
            }

            // A true dialog result is what makes the exporter store the settings and schedule the
            // export.
            window.DialogResult = true;
            window.Close();
        }
    }
}
