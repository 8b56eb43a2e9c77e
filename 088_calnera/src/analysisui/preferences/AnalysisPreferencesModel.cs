/*
 * A bindable model for the analysis preferences page: LoadSettings copies values from
 * AnalysisUIPreferences and the analysis preferences object into plain properties, and
 * SaveSettings writes them back and then calls RequestSync. The document folder and the gzip mode
 * are each held as a group of bools, derived by comparing the stored enum against each option. On
 * save, every true flag in a group writes its enum value, so the last true one checked wins. Only
 * UseCustomFolder, CustomPath and CustomPathError raise PropertyChanged. Changing either of the
 * first two validates the path at once and publishes the result through CustomPathError.
 */
using System;
using System.Windows.Controls;
using Vision.Wpf.Controls;

namespace calnera.analysisui.preferences
{
    /// <summary>
    /// The auto-properties below raise no PropertyChanged, so they only reach the view if they are
    /// set before binding. AnalysisPreferencesPage does this by calling LoadSettings before
    /// assigning DataContext.
    /// </summary>
    internal class AnalysisPreferencesModel : PropertyChangedModel, IDisposable
    {
        public bool ShowMissingVoxelStorageWarning { get; set; }
        public bool ShowMissingSegmentStorageWarning { get; set; }

        public bool OpenObjectsDialog { get; set; }
        public bool OpenAggregationWindow { get; set; }

        public bool OpenTrackEditor { get; set; }



        /// <summary>
        /// UseSourceFolder, UseTempFolder, UseWorkFolder and UseCustomFolder form one choice.
        /// LoadSettings sets at most one of them true, namely the one matching the stored
        /// DocumentFolder.
        /// </summary>
        public bool UseSourceFolder { get; set; }

        public bool UseTempFolder { get; set; }

        public bool UseWorkFolder { get; set; }

        /// <summary>
        /// ValidatePath reads this field directly rather than the property.
        /// </summary>
        private bool m_useCustomFolder;
        public bool UseCustomFolder 
        { 
            get { return m_useCustomFolder; }
            set
            {
                // The equality guard keeps a repeated assignment from re-raising the event and
                // re-running validation.
                if(m_useCustomFolder!=value)
                {
                    m_useCustomFolder = value;
                    
                    OnPropertyChanged(nameof(UseCustomFolder));

                    // The field is updated before the path is cleared. The CustomPath setter then
                    // validates with the option already off and gets a valid result. For example,
                    // turning the option off with path "D:\x" sets the path to null and
                    // CustomPathError to null.
                    if (!m_useCustomFolder)
                        CustomPath = null;

                    // Turning the option on while CustomPath is null or empty reports "No
                    // directory specified." through CustomPathError.
                    OnValidationRequired();
                }
            }
        }

        private string m_customPath = null;

        public string CustomPath 
        { 
            get { return m_customPath; }
            set
            {
                // Strings compare by value here, so assigning an equal path neither notifies nor
                // revalidates.
                if(m_customPath!=value)
                {
                    m_customPath = value;
                    OnPropertyChanged(nameof(CustomPath));

                    OnValidationRequired();
                }
            }
        }

        /// <summary>
        /// Stays null while the option is off or the path passes ValidatePath; otherwise it holds
        /// the message of the failed check.
        /// </summary>
        private string m_customPathError = null;

        public string CustomPathError
        {
            get { return m_customPathError; }
            set
            {
                if(m_customPathError!=value)
                {
                    m_customPathError = value;
                    OnPropertyChanged(nameof(CustomPathError));
                }
            }
        }

        /// <summary>
        /// GzipAlways, GzipAsInput and GzipNever form one choice in the same way as the folder
        /// flags, mapped to AnalysisGZipCompression.
        /// </summary>
        public bool GzipAlways { get; set; }

        public bool GzipAsInput { get; set; }

        public bool GzipNever { get; set; }

        /// <summary>
        /// Holds the inverse of AnalysisUIPreferences.ShowCompactOperations; both LoadSettings and
        /// SaveSettings negate it.
        /// </summary>
        public bool ShowCagetories { get; set; }

        public bool ShowDeprecatedOperations { get; set; }

        public bool ExtendedChannelSelection { get; set; }
        public bool ShowConnections { get; set; }
        public bool AlternateConnetionLayout { get; set; }
        public bool ShowAllConnections { get; set; }

        public void Dispose()
        {
        }

        public void LoadSettings()
        { 
            var preferences = analysis.preferences.AnalysisPreferences.Get();


            ShowConnections = AnalysisUIPreferences.ShowOperationConnections;
            AlternateConnetionLayout = AnalysisUIPreferences.UseAlternateConnectionLayout;
            ShowAllConnections = AnalysisUIPreferences.ShowAllConnections;

            // Negated, so a stored ShowCompactOperations of false shows as ShowCagetories true.
            ShowCagetories = !AnalysisUIPreferences.ShowCompactOperations;
            ShowDeprecatedOperations = AnalysisUIPreferences.ShowDeprecatedOperations;
            ExtendedChannelSelection = AnalysisUIPreferences.ExtendedChannelSelection;

            ShowMissingVoxelStorageWarning = AnalysisUIPreferences.ShowMissingVoxelStorageWarning;
            ShowMissingSegmentStorageWarning = AnalysisUIPreferences.ShowMissingSegmentStorageWarning;

            OpenObjectsDialog = AnalysisUIPreferences.OpenAnalysisProperties;
            OpenTrackEditor = AnalysisUIPreferences.OpenTrackEditor;
            OpenAggregationWindow = AnalysisUIPreferences.OpenAggregationWindow;

            UseSourceFolder = preferences.DocumentFolder == analysis.preferences.DocumentFolders.SourceDocument;
            UseTempFolder = preferences.DocumentFolder == analysis.preferences.DocumentFolders.TemporaryDirectory;
            UseWorkFolder = preferences.DocumentFolder == analysis.preferences.DocumentFolders.WorkingDirectory;
            // Setting this first runs validation while CustomPath may still be null. For a custom
            // folder, CustomPathError briefly becomes "No directory specified." and is then
            // recomputed when the path is assigned below.
            UseCustomFolder = preferences.DocumentFolder == analysis.preferences.DocumentFolders.Custom;

            // The stored custom path is loaded only when the custom option is selected; otherwise
            // CustomPath stays null.
            if (UseCustomFolder)
                CustomPath = preferences.CustomPath;

            GzipAlways = preferences.GZipCompression == analysis.preferences.AnalysisGZipCompression.Always;
            GzipAsInput = preferences.GZipCompression == analysis.preferences.AnalysisGZipCompression.AsInput;
            GzipNever = preferences.GZipCompression == analysis.preferences.AnalysisGZipCompression.Never;
        }

        public void SaveSettings()
        {
            var preferences = analysis.preferences.AnalysisPreferences.Get();

            AnalysisUIPreferences.ShowOperationConnections = ShowConnections;
            AnalysisUIPreferences.UseAlternateConnectionLayout = AlternateConnetionLayout;
            AnalysisUIPreferences.ShowAllConnections = ShowAllConnections;

            AnalysisUIPreferences.ShowCompactOperations = !ShowCagetories;
            AnalysisUIPreferences.ShowDeprecatedOperations = ShowDeprecatedOperations;
            AnalysisUIPreferences.ExtendedChannelSelection = ExtendedChannelSelection;

            AnalysisUIPreferences.ShowMissingVoxelStorageWarning = ShowMissingVoxelStorageWarning;
            AnalysisUIPreferences.ShowMissingSegmentStorageWarning = ShowMissingSegmentStorageWarning;

            AnalysisUIPreferences.OpenAnalysisProperties = OpenObjectsDialog;
            AnalysisUIPreferences.OpenTrackEditor = OpenTrackEditor;
            AnalysisUIPreferences.OpenAggregationWindow = OpenAggregationWindow;

            // These are independent ifs, not else-ifs. If several folder flags were true, the
            // later assignment overwrites the earlier one.
            if (UseSourceFolder)
                preferences.DocumentFolder = analysis.preferences.DocumentFolders.SourceDocument;

            if (UseTempFolder)
                preferences.DocumentFolder = analysis.preferences.DocumentFolders.TemporaryDirectory;

            if (UseWorkFolder)
                preferences.DocumentFolder = analysis.preferences.DocumentFolders.WorkingDirectory;

            if(UseCustomFolder)
            {
                preferences.DocumentFolder = analysis.preferences.DocumentFolders.Custom;

                // The custom path is written only with the custom option. The other options leave
                // the stored CustomPath as it was.
                preferences.CustomPath = CustomPath;
            }

            if(GzipAlways)
                preferences.GZipCompression = analysis.preferences.AnalysisGZipCompression.Always;
            
            if (GzipAsInput)
                preferences.GZipCompression = analysis.preferences.AnalysisGZipCompression.AsInput;

            if(GzipNever)
                preferences.GZipCompression = analysis.preferences.AnalysisGZipCompression.Never;

            // Called once, after every preference field has been assigned.
            preferences.RequestSync();
        }

        /// <summary>
        /// Maps ValidatePath's result onto CustomPathError: null when the result is valid, the
        /// error text otherwise.
        /// </summary>
        private void OnValidationRequired()
        {
            // Instead of requestion a validation step
            // we just do it now, since the model does not have
            // a command for saving the preferences
            var result = ValidatePath();

            if(result.IsValid)
            {
                // removed ony the error text
                CustomPathError = null;
            }
            else
            {
                // The null-conditional call yields null when ErrorContent is null, which clears
                // the message even though the result is invalid.
                CustomPathError = result.ErrorContent?.ToString();
            }
        }

        /// <summary>
        /// The checks run in order: option off means valid, then an empty path, then whether the
        /// directory exists. Only the first failing check's message is returned.
        /// </summary>
        private ValidationResult ValidatePath()
        {
            // No need to validate if option is not
            // currently active. Consider the results
            // always valid.
            if (!m_useCustomFolder)
                return ValidationResult.ValidResult;

            if(string.IsNullOrEmpty(m_customPath))
                return new ValidationResult(false, "No directory specified.");

            // Check for invalid paths

            try
            {
                // The DirectoryInfo constructor can throw for a malformed or too-long path. The
                // catch below turns the exception message into the validation message.
                var directoryInfo = new System.IO.DirectoryInfo(m_customPath);
    
                // Exists is also false when the path names a file rather than a directory.
                if (!directoryInfo.Exists)
                    return new ValidationResult(false, "The specified directory does not exists.");

                // Valid path
                return ValidationResult.ValidResult;
            }
            catch (Exception ex)
            {
                return new ValidationResult(false, ex.Message);
            }
        }
    }
}
