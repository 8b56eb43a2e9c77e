using System;
using System.IO;
using System.Windows.Forms;
using BrowserControls;
using BrowserControls.Dialogs;
using calnera.browser.runtime;

namespace calnera.browser.ui
{
    /// <summary>What a save dialog part offers besides the path.</summary>
    [Flags]
    public enum SaveDialogOption
    {
        General = 0,
        /// <summary>The folder is taken from and remembered under the part's path identifier.</summary>
        Locations = 1,
    }

    /// <summary>
    /// A dialog part that picks the file to save to: a path box with a browse button opening a
    /// save-file dialog with the part's filter. The name can be made from the source document and
    /// made unique; the folder used is remembered under <see cref="PathIdentifier"/>.
    /// </summary>
    public class SaveDialogPart : FileDialogPart
    {
        private string m_filter = "All files (*.*)|*.*";
        private int m_filterIndex = 1;
        private string m_lastExtension;

        public SaveDialogPart() : this(SaveDialogOption.General)
        {
        }

        public SaveDialogPart(SaveDialogOption options)
        {
            DialogOptions = options;
            Name = "Save to:";
            TextBox.TextChanged += (sender, e) => CheckExtension();
        }

        public SaveDialogOption DialogOptions { get; set; }

        /// <summary>The document the target name is made from.</summary>
        public Document SourceDocument { get; set; }

        /// <summary>The known-path id the folder is remembered under (see <see cref="KnownPaths"/>).</summary>
        public string PathIdentifier { get; set; }

        public string Filter
        {
            get => m_filter;
            set { m_filter = value; FileDialog.Filter = value; }
        }

        /// <summary>The 1-based index of the filter entry the target's extension belongs to.</summary>
        public int FilterIndex
        {
            get => m_filterIndex;
            set
            {
                if (m_filterIndex == value)
                    return;
                m_filterIndex = value;
                string extension = ExtensionOf(value);
                if (extension != null && !string.IsNullOrEmpty(TargetPath))
                    TargetPath = System.IO.Path.ChangeExtension(TargetPath, extension);
            }
        }

        public string TargetPath
        {
            get => Path;
            set => Path = value;
        }

        /// <summary>
        /// Names the target after the source document with the postfix and extension, in the
        /// folder last used for <see cref="PathIdentifier"/> (the working folder without one).
        /// </summary>
        public void GenerateTargetFileName(string extension, string postfix, string scopeName)
        {
            string name = System.IO.Path.GetFileNameWithoutExtension(SourceDocument?.getFilePath() ?? "") ;
            if (string.IsNullOrEmpty(name))
                name = "export";
            if (!string.IsNullOrEmpty(scopeName))
                name += "-" + scopeName;
            string folder = SourceDocument != null && PathIdentifier != null
                ? Browser.LocationService.GetLastKnownDocumentPath(SourceDocument, PathIdentifier)
                : PathIdentifier != null ? Browser.LocationService.GetLastKnownPath(PathIdentifier) : null;
            if (string.IsNullOrEmpty(folder))
                folder = Browser.LocationService.WorkingPath;
            TargetPath = System.IO.Path.Combine(folder, name + postfix + extension);
        }

        /// <summary>Replaces the target by the first "name (n).ext" that does not exist yet.</summary>
        public void MakeTargetFileUnique()
        {
            if (!string.IsNullOrEmpty(TargetPath))
                TargetPath = Browser.LocationService.CreateUniqueFilename(TargetPath);
        }

        /// <summary>Remembers the target's folder under <see cref="PathIdentifier"/>.</summary>
        public void RememberLastUsedTargetFolder()
        {
            if (PathIdentifier == null || string.IsNullOrEmpty(TargetPath))
                return;
            string folder = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(TargetPath));
            Browser.LocationService.SetKnownPath(PathIdentifier, folder);
        }

        /// <summary>Called when the target's extension changed (and the filter index with it).</summary>
        protected virtual void OnTargetExtensionChanged()
        {
        }

        protected override FileDialog CreateDialog()
        {
            return new SaveFileDialog { Filter = m_filter, FilterIndex = m_filterIndex, AddExtension = true, OverwritePrompt = true };
        }

        protected override Status? DoValidate(FileInfo fileInfo)
        {
            if (fileInfo.Directory == null || !fileInfo.Directory.Exists)
                return Status.Error("The folder does not exist.");
            return null;
        }

        protected override void OnButtonClick(object sender, EventArgs e)
        {
            FileDialog.FilterIndex = m_filterIndex;
            base.OnButtonClick(sender, e);
            CheckExtension();
        }

        private void CheckExtension()
        {
            string extension = System.IO.Path.GetExtension(TargetPath ?? "").ToLowerInvariant();
            if (extension == m_lastExtension)
                return;
            m_lastExtension = extension;
            string[] parts = m_filter.Split('|');
            for (int i = 1; i < parts.Length; i += 2)
            {
                foreach (string pattern in parts[i].Split(';'))
                {
                    if (pattern.Trim().TrimStart('*').ToLowerInvariant() == extension)
                    {
                        m_filterIndex = i / 2 + 1;
                        OnTargetExtensionChanged();
                        return;
                    }
                }
            }
        }

        private string ExtensionOf(int filterIndex)
        {
            string[] parts = m_filter.Split('|');
            int i = (filterIndex - 1) * 2 + 1;
            if (i < 1 || i >= parts.Length)
                return null;
            string pattern = parts[i].Split(';')[0].Trim().TrimStart('*');
            return pattern.StartsWith(".") && pattern.IndexOf('*') < 0 ? pattern : null;
        }
    }

    /// <summary>A dialog that asks for the file to save to through its save dialog part.</summary>
    public class SaveDialog : StatusDialog
    {
        public SaveDialog()
        {
            SavePart = CreateSaveDialogPart();
            AddPart(SavePart);
        }

        public SaveDialogPart SavePart { get; }

        public SaveDialogOption DialogOptions
        {
            get => SavePart.DialogOptions;
            set => SavePart.DialogOptions = value;
        }

        protected virtual SaveDialogPart CreateSaveDialogPart()
        {
            return new SaveDialogPart();
        }
    }
}
