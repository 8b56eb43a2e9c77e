/*
 * Holds a save-file choice for data binding. TargetFile is kept in step with a separate
 * TargetFolder and FileName, alongside a list of candidate folders and one validation result.
 * Setting the folder or the name rebuilds TargetFile, and setting TargetFile splits it back into
 * its parts. A counter keeps the two directions from re-triggering each other. SourceFile supplies
 * a source folder, which SameFolder can copy into the target and which UpdateFolders adds to the
 * candidates. Changes to the target or to FileTypes end in Validate, which publishes at most one
 * message, with errors taking precedence over warnings.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Vision.Wpf.Controls.Parts
{
	public class SaveFileInfo : PropertyChangedModel
	{
		/// <summary>
		/// Nesting counter, above zero while UpdateTargetFile or OnTargetFileChanged writes the
		/// paired properties. While it is raised, the TargetFile, TargetFolder and FileName setters
		/// store the value and notify, but skip their cross-updates.
		/// </summary>
		private int m_suspendUpdate;

		private List<string> m_folders = new List<string>();

		private bool m_sameFolder;

		private string? m_sourceFile;

		private string? m_sourceFolder;

		private string?[] m_recentFolders;

		private string? m_fileName;

		private string? m_targetFile;

		private string? m_targetFolder;

		private FileType[] m_fileTypes = new FileType[0];

		private string? m_validationMessage;

		private bool m_hasWarning;

		private bool m_hasError;

		public bool SameFolder
		{
			get
			{
				return m_sameFolder;
			}
			set
			{
				m_sameFolder = value;
				OnPropertyChanged("SameFolder");
				// Only switching on copies the source folder, which rebuilds TargetFile through
				// the TargetFolder setter; switching off leaves the target where it is.
				if (m_sameFolder)
				{
					TargetFolder = m_sourceFolder;
				}
			}
		}

		public string?[] RecentFolders
		{
			get
			{
				return m_recentFolders;
			}
			set
			{
				m_recentFolders = value;
				OnPropertyChanged("RecentFolders");
				UpdateFolders();
			}
		}

		public string? TargetFile
		{
			get
			{
				return m_targetFile;
			}
			set
			{
				if (m_targetFile != value)
				{
					m_targetFile = value;
					OnPropertyChanged("TargetFile");
					if (m_suspendUpdate == 0)
					{
						OnTargetFileChanged();
					}
				}
			}
		}

		public string? SourceFile
		{
			get
			{
				return m_sourceFile;
			}
			set
			{
				if (m_sourceFile != value)
				{
					m_sourceFile = value;
					OnPropertyChanged("SourceFile");
					OnSourceFileChanged();
				}
			}
		}

		public List<string> Folders
		{
			get
			{
				return m_folders;
			}
			private set
			{
				m_folders = value;
				OnPropertyChanged("Folders");
			}
		}

		public string? TargetFolder
		{
			get
			{
				return m_targetFolder;
			}
			set
			{
				if (m_targetFolder != value)
				{
					m_targetFolder = value;
					OnPropertyChanged("TargetFolder");
					// A target folder that is not among the candidates triggers a rebuild, which
					// puts it at the front of Folders.
					if (value != null && !m_folders.Contains(value))
					{
						UpdateFolders();
					}
					if (m_suspendUpdate == 0)
					{
						UpdateTargetFile();
					}
				}
			}
		}

		public string? FileName
		{
			get
			{
				return m_fileName;
			}
			set
			{
				if (m_fileName != value)
				{
					m_fileName = value;
					OnPropertyChanged("FileName");
					if (m_suspendUpdate == 0)
					{
						UpdateTargetFile();
					}
				}
			}
		}

		public FileType[] FileTypes
		{
			get
			{
				return m_fileTypes;
			}
			set
			{
				m_fileTypes = value ?? new FileType[0];
				OnPropertyChanged("FileTypes");
				Validate();
			}
		}

		public string? ValidationMessage => m_validationMessage;

		public bool HasWarning => m_hasWarning;

		public bool HasError => m_hasError;

		public bool IsValid => !HasError;

		public SaveFileInfo()
		{
			Validate();
		}

		private void UpdateTargetFile()
		{
			m_suspendUpdate++;
			// Example: folder "C:\Out" and name "a.png" give "C:\Out\a.png". Because the counter
			// is raised, the TargetFile setter does not split the result back again.
			TargetFile = Path.Combine(m_targetFolder ?? string.Empty, m_fileName ?? string.Empty);
			m_suspendUpdate--;
			Validate();
		}

		private void OnTargetFileChanged()
		{
			m_suspendUpdate++;
			try
			{
				// Example: "C:\Out\a.png" splits into TargetFolder "C:\Out" and FileName "a.png".
				// With the counter raised, those setters do not rebuild TargetFile.
				TargetFolder = Path.GetDirectoryName(m_targetFile);
				FileName = Path.GetFileName(m_targetFile);
				// A target outside the source folder turns SameFolder off; a matching folder
				// leaves it unchanged.
				if (m_targetFolder != m_sourceFolder)
				{
					SameFolder = false;
				}
			}
			catch
			{
				// An unparsable path becomes the whole file name with no folder, so Validate
				// reports that a target folder is missing.
				TargetFolder = null;
				FileName = m_targetFile;
			}
			m_suspendUpdate--;
			Validate();
		}

		private void OnSourceFileChanged()
		{
			string? folder;
			try
			{
				folder = Path.GetDirectoryName(m_sourceFile);
			}
			catch
			{
				folder = null;
			}
			// Folders is rebuilt only when the folder really changes. A source path that cannot be
			// parsed counts as having no source folder.
			if (m_sourceFolder != folder)
			{
				m_sourceFolder = folder;
				UpdateFolders();
			}
		}

		private void UpdateFolders()
		{
			// Recent folders keep their order, then the source and target folders are each
			// inserted at the front if absent. Example: recent [A, B], source S and target T give
			// [T, S, A, B]; if the target equals A, the result is [S, A, B]. Contains compares
			// strings exactly, case included.
			List<string> folders = new List<string>();
			if (m_recentFolders != null)
			{
				folders.AddRange(m_recentFolders);
			}
			if (m_sourceFolder != null && !folders.Contains(m_sourceFolder))
			{
				folders.Insert(0, m_sourceFolder);
			}
			if (m_targetFolder != null && !folders.Contains(m_targetFolder))
			{
				folders.Insert(0, m_targetFolder);
			}
			Folders = folders;
		}

		private void Validate()
		{
			// ValidateTargetFile returns at its first error, so errors holds at most one entry.
			// Warnings can hold two, and then only the overwrite warning is shown.
			List<string> errors = new List<string>();
			List<string> warnings = new List<string>();
			ValidateTargetFile(errors, warnings);
			if (errors.Count > 0)
			{
				SetValidationResult(error: true, warning: false, errors.First());
			}
			else if (warnings.Count > 0)
			{
				SetValidationResult(error: false, warning: true, warnings.First());
			}
			else
			{
				SetValidationResult(error: false, warning: false, null);
			}
		}

		private void SetValidationResult(bool error, bool warning, string? message)
		{
			// The flags are compared before storing, so only values that differ raise
			// notifications. IsValid derives from HasError and is announced with it.
			bool errorChanged = m_hasError != error;
			bool warningChanged = m_hasWarning != warning;
			bool messageChanged = m_validationMessage != message;
			m_hasError = error;
			m_hasWarning = warning;
			m_validationMessage = message;
			if (errorChanged)
			{
				OnPropertyChanged("HasError");
				OnPropertyChanged("IsValid");
			}
			if (warningChanged)
			{
				OnPropertyChanged("HasWarning");
			}
			if (messageChanged)
			{
				OnPropertyChanged("ValidationMessage");
			}
		}

		private void ValidateTargetFile(List<string> errors, List<string> warnings)
		{
			FileInfo fileInfo;
			if (string.IsNullOrWhiteSpace(m_targetFolder))
			{
				errors.Add("Specify a target folder!");
				return;
			}
			bool folderExists = false;
			try
			{
				// Existence is checked on the directory part of TargetFile. Any exception from
				// parsing that path counts as a missing folder.
				folderExists = Directory.Exists(Path.GetDirectoryName(TargetFile));
			}
			catch
			{
			}
			if (!folderExists)
			{
				errors.Add("The specified folder does not exist.");
				return;
			}
			if (string.IsNullOrWhiteSpace(m_fileName) || string.IsNullOrWhiteSpace(m_targetFile))
			{
				errors.Add("Specify a file name!");
				return;
			}
			if (m_fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
			{
				errors.Add("The file name contains invalid characters.");
				return;
			}
			string fullPath;
			// Any exception from resolving the full path, creating the FileInfo or reading its
			// Attributes is reported as an invalid name.
			try
			{
				fullPath = Path.GetFullPath(m_targetFile);
				fileInfo = new FileInfo(fullPath);
				_ = fileInfo.Attributes;
			}
			catch
			{
				errors.Add("This is not a valid file name.");
				return;
			}
			// The limit applies to the whole resolved path: 256 characters pass, 257 fail.
			if (fullPath.Length > 256)
			{
				errors.Add("File name is too long. Use up to 255 characters.");
				return;
			}
			if (File.Exists(fullPath))
			{
				warnings.Add("A file with the given name exists in the target folder. It will be overwritten.");
			}
			// Extensions are compared without case after a dot is added. With types "png" and
			// "jpg", "shot.PNG" passes and "shot.bmp" warns. With no file types at all, every name
			// warns.
			if (m_fileName != null && !m_fileTypes.SelectMany((FileType x) => x.Extensions).Any((string ext) => m_fileName.EndsWith("." + ext, global::System.StringComparison.OrdinalIgnoreCase)))
			{
				warnings.Add("The given extension does not match the valid file formats.");
			}
		}
	}
}
