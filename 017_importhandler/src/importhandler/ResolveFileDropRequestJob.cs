using calnera.browser.jobs;
using calnera.browser.runtime;
using calnera.ImageAbstraction;
using System.Collections.Generic;
using System.IO;

namespace importhandler
{
	/// <summary>
	/// A job, that resolves dropped files (i.e. replacing directories by all contained, supported files.
	/// </summary>
	class ResolveFileDropRequestJob : Job
	{
		FileDropRequest m_fileDropRequest;
		List<string> m_filesToImport;

		public ResolveFileDropRequestJob(FileDropRequest fileDropRequest)
		{
			Name = "Collecting files to import";
			m_fileDropRequest = fileDropRequest;
			m_filesToImport = new List<string>();
		}

		public string[] FilesToImport
		{
			get { return m_filesToImport.ToArray(); }
		}

		public FileDropRequest FileDropRequest
		{
			get { return m_fileDropRequest; }
		}

		public override JobResult run(IProgressMonitor monitor)
		{
			// Each dropped entry advances the monitor once, whether it was a directory, a
			// supported file, an unsupported file or already handled.
			foreach (var file in m_fileDropRequest.Files)
			{
				if (monitor.IsCanceled)
					return JobResult.Canceled;

				monitor.Task = file.Filename;

				// Entries already marked as handled are skipped, so a request that passes through
				// this job a second time adds nothing twice.
				if (file.Handled)
				{
					monitor.Worked();
					continue;
				}

				// Handle directories.
				if ((File.GetAttributes(file.Filename) & FileAttributes.Directory) == FileAttributes.Directory)
				{
					// A directory is replaced by every supported file under it, at any depth, and
					// is then marked handled as a whole.
					ProcessDirectory(file.Filename, monitor);

					file.Handled = true;
					monitor.Worked();
					continue;
				}

				// Check if the file is supported for import.
				if (Helpers.isFileTypeSupportedImport(file.Filename))
				{
					// Unsupported files stay unhandled, so they remain in the drop request for
					// other handlers to pick up.
					m_filesToImport.Add(file.Filename);
					file.Handled = true;
				}

				// file not supported --> do not create an importer for it

				monitor.Worked();
			}

			// A cancel raised inside ProcessDirectory only ends that directory's loop, so the
			// result is checked again here.
			return monitor.IsCanceled ? JobResult.Canceled : JobResult.FinishedOK;
		}

		private void ProcessDirectory(string directory, IProgressMonitor monitor)
		{
			monitor.Task = "Directory: " + directory;

			var files = Directory.EnumerateFiles(directory, "*", SearchOption.AllDirectories);

			var filesFoundBeforeLastUpdate = 0;
			var filesFound = 0;

			foreach (var file in files)
			{
				if (monitor.IsCanceled)
					return;

				// Check if the file is supported for import.
				if (Helpers.isFileTypeSupportedImport(file))
				{
					m_filesToImport.Add(file);
				}

				// file not supported --> do not create an importer for it

				filesFound++;

				// The sub task text is refreshed once per 100 files scanned, supported or not, so
				// a folder of 250 files shows "100" and then "200".
				if (filesFound == 100)
				{
					filesFoundBeforeLastUpdate += filesFound;
					filesFound = 0;
					monitor.SubTask = (filesFoundBeforeLastUpdate) + " files found";
				}
			}

			// Clear the sub task name.
			monitor.SubTask = string.Empty;
		}
	}
}
