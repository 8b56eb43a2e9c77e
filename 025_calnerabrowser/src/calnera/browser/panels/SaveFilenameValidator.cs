using System;
using System.IO;
using System.Windows.Forms;

namespace calnera
{
    /// <summary>What a check of a file name to save to found.</summary>
    public enum SaveFilenameValidatorResult
    {
        Valid,
        /// <summary>The file exists and would be overwritten (a warning).</summary>
        FileExists,
        Empty,
        InvalidPath,
        NotRooted,
        FolderNotFound,
        IsFolder,
    }

    /// <summary>Checks a file name the user typed to save to.</summary>
    public static class SaveFilenameValidator
    {
        public static SaveFilenameValidatorResult Validate(string filename)
        {
            if (string.IsNullOrWhiteSpace(filename))
                return SaveFilenameValidatorResult.Empty;
            if (filename.IndexOfAny(Path.GetInvalidPathChars()) >= 0
                || Path.GetFileName(filename).IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return SaveFilenameValidatorResult.InvalidPath;
            string fullPath;
            try
            {
                if (!Path.IsPathRooted(filename))
                    return SaveFilenameValidatorResult.NotRooted;
                fullPath = Path.GetFullPath(filename);
            }
            catch (Exception)
            {
                return SaveFilenameValidatorResult.InvalidPath;
            }
            if (Directory.Exists(fullPath))
                return SaveFilenameValidatorResult.IsFolder;
            if (!Directory.Exists(Path.GetDirectoryName(fullPath)))
                return SaveFilenameValidatorResult.FolderNotFound;
            if (File.Exists(fullPath))
                return SaveFilenameValidatorResult.FileExists;
            return SaveFilenameValidatorResult.Valid;
        }

        public static bool IsError(SaveFilenameValidatorResult result)
        {
            return result != SaveFilenameValidatorResult.Valid && result != SaveFilenameValidatorResult.FileExists;
        }

        public static bool IsWarning(SaveFilenameValidatorResult result)
        {
            return result == SaveFilenameValidatorResult.FileExists;
        }

        public static string GetMessage(SaveFilenameValidatorResult result, string filename = null)
        {
            string name = string.IsNullOrEmpty(filename) ? "The file" : "\"" + filename + "\"";
            switch (result)
            {
                case SaveFilenameValidatorResult.FileExists: return name + " exists already and will be overwritten.";
                case SaveFilenameValidatorResult.Empty: return "Please enter a file name.";
                case SaveFilenameValidatorResult.InvalidPath: return name + " is not a valid file name.";
                case SaveFilenameValidatorResult.NotRooted: return "Please enter a full path.";
                case SaveFilenameValidatorResult.FolderNotFound: return "The folder of " + name + " does not exist.";
                case SaveFilenameValidatorResult.IsFolder: return name + " is a folder.";
                default: return string.Empty;
            }
        }
    }
}

namespace calnera.browser
{
    public enum BrowseFilenameAdapterMode
    {
        Open,
        Save,
    }

    /// <summary>
    /// Connects a browse button to a file name text box: the button opens a file dialog (open or
    /// save) starting at the typed name, and the chosen file is written back into the box.
    /// </summary>
    public class BrowseFilenameAdapter
    {
        private Button m_browseButton;

        public BrowseFilenameAdapter(BrowseFilenameAdapterMode mode)
        {
            Mode = mode;
        }

        public BrowseFilenameAdapterMode Mode { get; }

        public string Filter { get; set; } = "All files (*.*)|*.*";

        public TextBox FilenameTextBox { get; set; }

        public Button BrowseButton
        {
            get => m_browseButton;
            set
            {
                if (m_browseButton != null)
                    m_browseButton.Click -= OnBrowse;
                m_browseButton = value;
                if (m_browseButton != null)
                    m_browseButton.Click += OnBrowse;
            }
        }

        private void OnBrowse(object sender, EventArgs e)
        {
            using (FileDialog dialog = Mode == BrowseFilenameAdapterMode.Save ? new SaveFileDialog() : (FileDialog)new OpenFileDialog())
            {
                dialog.Filter = Filter;
                string current = FilenameTextBox?.Text;
                if (!string.IsNullOrEmpty(current))
                {
                    try
                    {
                        dialog.InitialDirectory = Path.GetDirectoryName(Path.GetFullPath(current));
                        dialog.FileName = Path.GetFileName(current);
                    }
                    catch (Exception)
                    {
                        // A name that is no path leaves the dialog at its default folder.
                    }
                }
                if (dialog.ShowDialog(m_browseButton?.FindForm()) == DialogResult.OK && FilenameTextBox != null)
                    FilenameTextBox.Text = dialog.FileName;
            }
        }
    }
}
