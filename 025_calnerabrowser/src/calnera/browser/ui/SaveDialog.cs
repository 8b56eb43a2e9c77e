using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BrowserControls;
using BrowserControls.Dialogs;
using calnera.browser.runtime;

namespace calnera.browser.ui
{
    /// <summary>What a save dialog (part) shows and checks.</summary>
    [Flags]
    public enum SaveDialogOption
    {
        None = 0,
        /// <summary>Asks before an existing file is replaced.</summary>
        OverwriteQuestion = 1 << 0,
        /// <summary>Any extension is accepted, also one the filter does not name.</summary>
        NoExtensionCheck = 1 << 1,
        /// <summary>The target must be a full path.</summary>
        DisallowRelativeTarget = 1 << 2,
        /// <summary>The folders used before for the purpose are offered while typing.</summary>
        ShowRecentPaths = 1 << 3,
        /// <summary>The file name can be typed (the default).</summary>
        EditFileName = 1 << 4,
        ShowFileName = 1 << 5,
        ShowPath = 1 << 6,
        ShowDescription = 1 << 7,
        ShowExplorerButton = 1 << 8,
        AllowNewFolder = 1 << 9,
        CreateTargetFolderButton = 1 << 10,
        Locations = 1 << 11,
        UseIdentifier = 1 << 12,
        MoveSis = 1 << 13,
        General = EditFileName | ShowPath
    }

    /// <summary>
    /// Picks the file a result is saved to: the target path in a text box with a browse button,
    /// proposed from the source document and the folder last used for the purpose
    /// (<see cref="PathIdentifier"/>, one of the KnownPaths), kept in step with the file type
    /// filter.
    /// </summary>
    public class SaveDialogPart : SaveFileDialogPart
    {
        private string m_filter = string.Empty;
        private int m_filterIndex = 1;
        private string m_lastExtension = string.Empty;
        private string m_defaultTargetExtension;

        public SaveDialogPart() : this(SaveDialogOption.General)
        {
        }

        public SaveDialogPart(SaveDialogOption options)
        {
            DialogOptions = options;
            Name = "File:";
            TextBox.TextChanged += (sender, e) => CheckExtensionChange();
        }

        public SaveDialogOption DialogOptions { get; set; }

        /// <summary>The purpose whose last used folder is proposed and remembered.</summary>
        public string PathIdentifier { get; set; } = KnownPaths.Results;

        /// <summary>The document the saved file belongs to; its name and folder are proposed.</summary>
        public Document SourceDocument { get; set; }

        /// <summary>The name of the saved kind of file in messages (e.g. "Movie").</summary>
        public string FileTypeName { get; set; }

        /// <summary>File types as "Name|*.ext|Name|*.a;*.b".</summary>
        public string Filter
        {
            get => m_filter;
            set
            {
                m_filter = value ?? string.Empty;
                ((SaveFileDialog)FileDialog).Filter = m_filter;
                m_filterIndex = Math.Max(1, FindFilterIndex(System.IO.Path.GetExtension(TargetPath ?? string.Empty)));
            }
        }

        /// <summary>
        /// The 1-based filter entry of the target. Setting it gives the target that entry's
        /// extension.
        /// </summary>
        public int FilterIndex
        {
            get => m_filterIndex;
            set
            {
                if (m_filterIndex == value)
                    return;
                m_filterIndex = value;
                string extension = FilterExtensions(value).FirstOrDefault(e => e != ".*");
                if (extension != null && !string.IsNullOrEmpty(TargetPath))
                    TargetPath = System.IO.Path.ChangeExtension(TargetPath, extension);
            }
        }

        /// <summary>The extension the target gets whenever it is proposed or set; null: any.</summary>
        public string DefaultTargetExtension
        {
            get => m_defaultTargetExtension;
            set
            {
                m_defaultTargetExtension = value;
                if (!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(TargetPath))
                    TargetPath = System.IO.Path.ChangeExtension(TargetPath, value);
            }
        }

        /// <summary>The full path of the target file.</summary>
        public string TargetPath
        {
            get => Path;
            set => Path = value;
        }

        /// <summary>The name of the target file; setting it keeps the folder.</summary>
        public string TargetFile
        {
            get => string.IsNullOrEmpty(TargetPath) ? string.Empty : System.IO.Path.GetFileName(TargetPath);
            set
            {
                string folder = string.IsNullOrEmpty(TargetPath) ? ProposedFolder() : System.IO.Path.GetDirectoryName(TargetPath);
                TargetPath = string.IsNullOrEmpty(folder) ? value : System.IO.Path.Combine(folder, value ?? string.Empty);
            }
        }

        private string ProposedFolder()
        {
            ILocationService locations = Browser.LocationService;
            return locations == null ? string.Empty : locations.GetLastKnownDocumentPath(SourceDocument, PathIdentifier) ?? locations.WorkingPath;
        }

        /// <summary>
        /// Proposes a target named after the source document with the postfix and extension, in
        /// the given folder (null: the folder last used for the purpose, else the document's).
        /// </summary>
        public void GenerateTargetFileName(string extension, string postfix, string folder = null)
        {
            if (!string.IsNullOrEmpty(m_defaultTargetExtension))
                extension = m_defaultTargetExtension;
            if (!string.IsNullOrEmpty(extension) && !extension.StartsWith("."))
                extension = "." + extension;
            string name = string.IsNullOrEmpty(SourceDocument?.FilePath) ? "Untitled" : System.IO.Path.GetFileNameWithoutExtension(SourceDocument.FilePath);
            ILocationService locations = Browser.LocationService;
            if (folder == null && locations != null)
            {
                TargetPath = locations.ResolveDocumentRelatedFilePath(SourceDocument, PathIdentifier, extension, postfix);
                return;
            }
            TargetPath = System.IO.Path.Combine(folder ?? ProposedFolder(), name + postfix + extension);
        }

        /// <summary>Replaces the target by "name (n).ext" when it exists.</summary>
        public void MakeTargetFileUnique()
        {
            if (string.IsNullOrEmpty(TargetPath))
                return;
            if (!string.IsNullOrEmpty(m_defaultTargetExtension))
                TargetPath = System.IO.Path.ChangeExtension(TargetPath, m_defaultTargetExtension);
            ILocationService locations = Browser.LocationService;
            if (locations != null)
            {
                TargetPath = locations.CreateUniqueFilename(TargetPath);
                return;
            }
            string folder = System.IO.Path.GetDirectoryName(TargetPath);
            string name = System.IO.Path.GetFileNameWithoutExtension(TargetPath);
            string ext = System.IO.Path.GetExtension(TargetPath);
            for (int i = 1; File.Exists(TargetPath); i++)
                TargetPath = System.IO.Path.Combine(folder, name + " (" + i + ")" + ext);
        }

        /// <summary>Remembers the target's folder as the last used one for the purpose.</summary>
        public void RememberLastUsedTargetFolder()
        {
            string folder = string.IsNullOrEmpty(TargetPath) ? null : System.IO.Path.GetDirectoryName(TargetPath);
            if (!string.IsNullOrEmpty(folder))
                Browser.LocationService?.SetKnownPath(PathIdentifier, folder);
        }

        /// <summary>
        /// Called when the target's extension changed; the filter entry follows it. Overrides that
        /// keep more in step call the base first.
        /// </summary>
        protected virtual void OnTargetExtensionChanged()
        {
            int index = FindFilterIndex(m_lastExtension);
            if (index > 0)
                m_filterIndex = index;
        }

        private void CheckExtensionChange()
        {
            string extension;
            try
            {
                extension = System.IO.Path.GetExtension(TargetPath ?? string.Empty).ToLowerInvariant();
            }
            catch (ArgumentException)
            {
                return;
            }
            if (extension == m_lastExtension)
                return;
            m_lastExtension = extension;
            OnTargetExtensionChanged();
        }

        /// <summary>The extensions (".ext", ".*") of a 1-based filter entry.</summary>
        private string[] FilterExtensions(int index)
        {
            string[] parts = m_filter.Split('|');
            int patterns = 2 * index - 1;
            if (index < 1 || patterns >= parts.Length)
                return new string[0];
            return parts[patterns].Split(';')
                .Select(p => p.Trim())
                .Select(p => p.StartsWith("*") ? p.Substring(1) : System.IO.Path.GetExtension(p))
                .Select(p => p.ToLowerInvariant())
                .ToArray();
        }

        /// <summary>The first filter entry naming the extension, else one for all files; 0 when none.</summary>
        private int FindFilterIndex(string extension)
        {
            int count = m_filter.Split('|').Length / 2;
            extension = (extension ?? string.Empty).ToLowerInvariant();
            for (int i = 1; i <= count; i++)
            {
                if (extension.Length > 0 && FilterExtensions(i).Contains(extension))
                    return i;
            }
            for (int i = 1; i <= count; i++)
            {
                if (FilterExtensions(i).Contains(".*"))
                    return i;
            }
            return 0;
        }

        protected override Status? DoValidate(FileInfo fileInfo)
        {
            if ((DialogOptions & SaveDialogOption.DisallowRelativeTarget) != 0 && !System.IO.Path.IsPathRooted(TargetPath))
                return Status.Error("The target must be a full path.");
            if ((DialogOptions & SaveDialogOption.NoExtensionCheck) == 0 && m_filter.Length > 0
                && FindFilterIndex(fileInfo.Extension) == 0)
                return Status.Error("The file extension does not fit the " + (FileTypeName ?? "file") + " type.");
            if (fileInfo.Directory != null && !fileInfo.Directory.Exists)
                return Status.Warning("The folder does not exist yet and will be created.");
            return base.DoValidate(fileInfo);
        }

        protected override string GetInitialDirectory()
        {
            string folder = base.GetInitialDirectory();
            return string.IsNullOrEmpty(folder) ? ProposedFolder() : folder;
        }

        protected override void OnButtonClick(object sender, EventArgs e)
        {
            ((SaveFileDialog)FileDialog).FilterIndex = m_filterIndex;
            ((SaveFileDialog)FileDialog).OverwritePrompt = (DialogOptions & SaveDialogOption.OverwriteQuestion) != 0;
            base.OnButtonClick(sender, e);
        }
    }

    /// <summary>
    /// A dialog that asks for the file a result is saved to (see <see cref="SaveDialogPart"/>).
    /// On Finish it remembers the folder for the purpose and, with
    /// <see cref="SaveDialogOption.OverwriteQuestion"/>, asks before replacing a file.
    /// </summary>
    public class SaveDialog : StatusDialog
    {
        private readonly SaveDialogPart m_part;

        public SaveDialog()
        {
            m_part = CreateSaveDialogPart();
            AddPart(m_part);
            StartPosition = FormStartPosition.CenterParent;
            AcceptButton = ButtonPanel.FinishButton;
        }

        /// <summary>The part that holds the target; derived dialogs give their own.</summary>
        protected virtual SaveDialogPart CreateSaveDialogPart()
        {
            return new SaveDialogPart();
        }

        public SaveDialogPart SaveDialogPart => m_part;

        public string HeaderText
        {
            get => ActivePanel.Header;
            set => ActivePanel.Header = value;
        }

        public string DefaultMessage
        {
            get => ActivePanel.DefaultMessage;
            set => ActivePanel.DefaultMessage = value;
        }

        public SaveDialogOption DialogOptions { get => m_part.DialogOptions; set => m_part.DialogOptions = value; }
        public string PathIdentifier { get => m_part.PathIdentifier; set => m_part.PathIdentifier = value; }
        public Document SourceDocument { get => m_part.SourceDocument; set => m_part.SourceDocument = value; }
        public string Filter { get => m_part.Filter; set => m_part.Filter = value; }
        public int FilterIndex { get => m_part.FilterIndex; set => m_part.FilterIndex = value; }
        public string TargetPath { get => m_part.TargetPath; set => m_part.TargetPath = value; }
        public string TargetFile { get => m_part.TargetFile; set => m_part.TargetFile = value; }

        public void GenerateTargetFileName(string extension, string postfix, string folder = null)
        {
            m_part.GenerateTargetFileName(extension, postfix, folder);
        }

        public void MakeTargetFileUnique()
        {
            m_part.MakeTargetFileUnique();
        }

        protected override void OnLoad(EventArgs e)
        {
            CreatePartControls();
            if (Size.Height < 160)
                Size = ApplyAutoScaleDimensions(new System.Drawing.Size(520, 180));
            base.OnLoad(e);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK && !e.Cancel)
            {
                if ((DialogOptions & SaveDialogOption.OverwriteQuestion) != 0 && File.Exists(TargetPath)
                    && System.Windows.Forms.MessageBox.Show(this, System.IO.Path.GetFileName(TargetPath) + " already exists.\nDo you want to replace it?",
                        Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
                m_part.RememberLastUsedTargetFolder();
            }
            base.OnFormClosing(e);
        }
    }
}
